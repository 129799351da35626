/*
 * Abstract logger API. Implementations supply Log, IsEnabledFor, LogMethod and the level members.
 * The virtual overloads here turn level-named calls, incidents and event IDs into calls to the
 * three-argument Log.
 */
using System;
using Intuit.Spc.Foundations.Portability;

namespace Intuit.Spc.Foundations.Primary.Logging
{
    public abstract class SpcfLogger
    {
        public abstract void Log(SpcfLevel level, object obj, Exception t);
        /// <summary>
        /// Sets the EventID context value only for the duration of this one Log call. Afterwards it
        /// restores the previous value, or removes the key if none was set. A null eventId is
        /// rejected by PutContext, so the message is then logged under whatever EventID was already
        /// present.
        /// </summary>
        public virtual void Log(SpcfLevel level, object obj, Exception t,
            String eventId)
        {
            String previousEventID = SpcfLogManager.GetContext(EventIdContextKeyString);
            SpcfLogManager.PutContext(EventIdContextKeyString, eventId);
            Log(level, obj, t);
            if (previousEventID != null) SpcfLogManager.PutContext(EventIdContextKeyString, previousEventID);
            else SpcfLogManager.RemoveContext(EventIdContextKeyString);
        }
        public virtual void Log(SpcfLevel level, object obj)
        {
            Log(level, obj, null);
        }
        /// <summary>
        /// Logs the incident's ToString text at the level mapped from its priority. A priority with
        /// no level throws in ConvertPriority and is caught here, so nothing is logged.
        /// </summary>
        public virtual void Log(ISpcfIncident incident)
        {
            try
            {
                if (incident == null)
                {
                    SpcfLogManager.InternalLogError("Null incident parameter not allowed in SpcfLogger.log.", null);
                    return;
                }
                Log(SpcfLevel.ConvertPriority(incident.Priority), incident.ToString());
            }
            catch (Exception e)
            {
                SpcfLogManager.InternalLogError("Exception thrown logging incident: ", e);
            }
        }

        /// <summary>
        /// Each level check below is a fixed call of this method with one SpcfLevel.
        /// </summary>
        protected abstract bool IsEnabledFor(SpcfLevel level);
        public virtual bool IsDebugEnabled()
        {
            return IsEnabledFor(SpcfLevel.Debug);
        }

        public virtual bool IsInfoEnabled()
        {
            return IsEnabledFor(SpcfLevel.Info);
        }

        public virtual bool IsTraceEnabled()
        {
            return IsEnabledFor(SpcfLevel.Trace);
        }

        public abstract void LogMethod(String methodName, String[] parameterNames, Object[] parameterValues);
        public virtual void Trace(Object obj)
        {
            Log(SpcfLevel.Trace, obj, null);
        }

        public virtual void Trace(Object obj, Exception t) { Log(SpcfLevel.Trace, obj, t); }
        public virtual void Trace(Object obj, Exception t, String eventId) { Log(SpcfLevel.Trace, obj, t, eventId); }

        public virtual void Debug(Object obj) { Log(SpcfLevel.Debug, obj, null); }

        public virtual void Debug(Object obj, Exception t) { Log(SpcfLevel.Debug, obj, t); }
        public virtual void Debug(Object obj, Exception t, String eventId) { Log(SpcfLevel.Debug, obj, t, eventId); }

        public virtual void Info(Object obj) { Log(SpcfLevel.Info, obj, null); }

        public virtual void Info(Object obj, Exception t) { Log(SpcfLevel.Info, obj, t); }
        public virtual void Info(Object obj, Exception t, String eventId) { Log(SpcfLevel.Info, obj, t, eventId); }

        public virtual void Warn(Object obj) { Log(SpcfLevel.Warn, obj, null); }

        public virtual void Warn(Object obj, Exception t) { Log(SpcfLevel.Warn, obj, t); }
        public virtual void Warn(Object obj, Exception t, String eventId) { Log(SpcfLevel.Warn, obj, t, eventId); }

        public virtual void Error(Object obj) { Log(SpcfLevel.Error, obj, null); }

        public virtual void Error(Object obj, Exception t) { Log(SpcfLevel.Error, obj, t); }
        public virtual void Error(Object obj, Exception t, String eventId) { Log(SpcfLevel.Error, obj, t, eventId); }

        public virtual void Fatal(Object obj) { Log(SpcfLevel.Fatal, obj, null); }

        public virtual void Fatal(Object obj, Exception t) { Log(SpcfLevel.Fatal, obj, t); }
        public virtual void Fatal(Object obj, Exception t, String eventId) { Log(SpcfLevel.Fatal, obj, t, eventId); }

        public abstract SpcfLevel SetLevel(SpcfLevel newLevel);

        public abstract SpcfLevel Level { get; }

        /// <summary>
        /// Context key under which the eventId overloads store the ID while they log.
        /// </summary>
        public const String EventIdContextKeyString = "EventID";
    }
}

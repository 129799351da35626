using System;
using Intuit.Spc.Foundations.Portability.Reflect;
using Intuit.Spc.Foundations.Portability;

namespace Intuit.Spc.Foundations.Primary.Logging
{
	/// <summary>
	/// Sets a value placed into the logger context.
	/// It is up to the back-end logger to read this context and do something with it.
	/// Please consult with your backend logger team in your deployment environment for information on this.
	/// 
	/// note.
	/// This feature in Log4net is known as the MDC (mapped diagnostic context), and in Log4j1 it is known
	/// as the NDC.  NDC is slowly being replaced by MDC notion and may or may not be available in your
	/// log4j implementation.
	/// </summary>
	public abstract class SpcfLoggerContext
	{
                /// <summary>
                /// This is shared by all callers and set on first use by Instance. Being protected
                /// internal, it can also be assigned directly by code in this assembly or by a
                /// subclass.
                /// </summary>
                protected internal static SpcfLoggerContext mMDC = null;

                protected internal SpcfLoggerContext() { }

                /// <summary>
                /// Fetches the indicated context value from the logger
                /// </summary>
                /// <param name="key">The hashmap key for the value</param>
                /// <returns>The context value requested, or null if not found.</returns>
                public static String GetContext(String key)
                {
                    // Every failure is logged here and never rethrown, including a failure to load
                    // the implementation. So a null return means either the key is not found or an
                    // error occurred.
                    try
                    {
                        if (null == key)
                        {
                            SpcfLogManager.InternalLogError("Null key parameter not allowed in SpcfLoggerContext.getContext.", null);
                            return null;
                        }

                        // Instance is read only after the key check, so a rejected call never
                        // triggers loading the implementation.
                        return Instance.DoGetContext(key);
                    }
                    catch (System.Exception exp)
                    {
                        SpcfLogManager.InternalLogError("Exception thrown in SpcfLoggerContext.getContext ", exp);
                        return null;
                    }
                }

                /// <summary>
                /// places some value into the logger context
                /// </summary>
                /// <param name="key">key identifier for the value</param>
                /// <param name="val">value to be stored in the context</param>
                public static void PutContext(String key, String val)
                {
                    try
                    {
                        // A null value is rejected as well as a null key. To clear an entry, call
                        // RemoveContext instead of storing null.
                        if (null == key || null == val)
                        {
                            SpcfLogManager.InternalLogError("Null key or val parameter not allowed in SpcfLoggerContext.putContext.", null);
                            return;
                        }

                        Instance.DoPutContext(key, val);
                    }
                    catch (System.Exception exp)
                    {
                        SpcfLogManager.InternalLogError("Exception thrown in SpcfLoggerContext.put ", exp);
                    }
                }

                /// <summary>
                /// removes a value from the LoggerContext
                /// </summary>
                /// <param name="key">key identifier of the value to be removed</param>
                public static void RemoveContext(String key)
                {
                    // As in the other accessors, errors are logged and swallowed, so logging
                    // context calls never throw to the caller.
                    try
                    {
                        if (null == key)
                        {
                            SpcfLogManager.InternalLogError("Null key parameter not allowed in SpcfLoggerContext.removeContext.", null);
                            return;
                        }

                        Instance.DoRemoveContext(key);
                    }
                    catch (System.Exception exp)
                    {
                        SpcfLogManager.InternalLogError("Exception thrown in SpcfLoggerContext.remove ", exp);
                    }
                }

                /// <summary>
                /// retrieves the instance of this object.
                /// It's a singleton, and instantiates the object the first time it is invoked.
                /// </summary>
                private static SpcfLoggerContext Instance
                {
                    get
                    {
                        if (null == mMDC)
                        {
			    String DLLName;
			    String TypeName;

			    // Which platform is running decides which implementation name is loaded.
			    if (SpcfSystem.IsJavaPlatform())
			    {
				// Clear out the DLL name since it isn't used in Java
				DLLName = "";
				TypeName = "com.intuit.spc.foundations.primarySpecific.logging.SpcfLoggerContextImpl";
			    }
			    else
			    {
				DLLName = "Intuit.Spc.Foundations.Primary.LoggingSpecific.dll";
                                TypeName = "Intuit.Spc.Foundations.PrimarySpecific.Logging.SpcfLoggerContextImpl";
                            }
                            // The cast throws if the named type is not a SpcfLoggerContext. That
                            // exception reaches the caller's catch, which logs it and swallows it.
                            // mMDC then stays null, so the next call tries to create the instance
                            // again.
                            mMDC = (SpcfLoggerContext) SpcfClass.CreateInstanceFromName(DLLName, TypeName);
                        }
                        return mMDC;
                    }
                }

		/// <summary>
		/// Fetches the indicated context value from the logger
		/// </summary>
		/// <param name="key">The hashmap key for the value</param>
		protected internal abstract String DoGetContext(String key);

		/// <summary>
		/// places some value into the logger context
		/// </summary>
		/// <param name="key">key identifier for the value</param>
		/// <param name="val">value to be stored in the context</param>
		protected internal abstract void DoPutContext(String key, String val);

		/// <summary>
		/// removes a value from the LoggerContext
		/// </summary>
		/// <param name="key">key identifier of the value to be removed</param>
		protected internal abstract void DoRemoveContext(String key);

	}
}

using System;
using System.Linq;
using System.Text;
using log4net.Appender;
using log4net.Layout;
using System.Xml.Schema;
using System.Xml.Serialization;
using log4net.Util;
using System.IO;

namespace Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender
{
    /// <summary>
    ///  Extends RollingFileAppender to buffer writes to the log file.  
    /// </summary>
    public class SpcfBufferedRollingFileAppender : RollingFileAppender
    {
        /// <summary>
        /// Size limit in bytes for the in-memory buffer. A buffer larger than this is moved to a
        /// backup file at the next threshold check.
        /// </summary>
        protected const int DefaultBufferSize = 16384; //in bytes
        /// <summary>
        /// Age limit in seconds for the oldest buffered message. It is also the timer period used
        /// by StartTimer, e.g. 600 s becomes 600000 ms.
        /// </summary>
        protected const int DefaultBufferTime = 600; //in seconds
        protected int mBufferSize = DefaultBufferSize;
        protected int mBufferTime = DefaultBufferTime;

        /// <summary>
        /// Default constructor that specifies the buffering locko
        /// </summary>
        public SpcfBufferedRollingFileAppender()
        {
            // Set here so the buffering lock is in place before configuration runs.
            // ActivateOptions puts it back if configuration replaced it.
            LockingModel = new SpcfBufferingLock();                        
        }

        /// <summary>
        /// Gets or sets buffer size. The buffer is a byte array. The flush will occur when the size is exceeding the limit in bytes.
        /// </summary>
        /// <value>
        /// The buffer size value (can be set in configuration file using this tag= bufferSize).
        /// </value>
        /// <remarks>
        /// <para>
        /// <c>bufferSize</c> is an <see cref="Int32"/> value. The value must be a nonnegative integer.
        /// </para>
        /// </remarks>
        public virtual int BufferSize
        {
            get { return mBufferSize; }
            set
            {
                mBufferSize = value;
                // Negative sizes are clamped to 0, so at the next check any non-empty buffer
                // counts as over the limit.
                if (mBufferSize < 0)
                {
                    mBufferSize = 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the buffer time. The buffer is time based A background timer will call a threaded function to flush the buffer. The timer will happen in seconds.
        /// </summary>
        /// <value>
        /// The buffer time value (can be set in configuration file using this tag= bufferTime).
        /// </value>
        /// <remarks>
        /// <para>
        /// <c>bufferTime</c> is an <see cref="Int32"/> value. The value must be a nonnegative integer.
        /// </para>
        /// </remarks>
        public virtual int BufferTime
        {
            get { return mBufferTime; }
            set
            {
                mBufferTime = value;
                // Clamped to 0. With 0, any buffered message counts as overdue at the next
                // threshold check.
                if (mBufferTime < 0)
                {
                    mBufferTime = 0;
                }
            }
        }

        /// <summary>
        /// Initialize the appender based on the options set.
        /// </summary>
        public override void ActivateOptions()
        {
            base.ActivateOptions();
            // Any other locking model, such as one given in configuration, is replaced, so after
            // activation this appender always buffers.
            if (LockingModel == null || !(LockingModel is SpcfBufferingLock))
            {
                LockingModel = new SpcfBufferingLock();
            }
        }
       
        /// <summary>
        ///  Override a locking model for supporting buffering.
        /// </summary>
        public class SpcfBufferingLock : FileAppender.LockingModelBase
        {
            // BufferStream buffers the log messages in memory. The buffer is purged to BackupHistory
            // (1) If buffer size is over the limit, or
            // (2) If buffer time is over the limit, or
            // (3) Eventually it gets a chance to write to the log file.
            private MemoryStream mBufferStream = new MemoryStream();
            // mBackupHistory records the history that how log messages are written when the target file is acquired.
            // This is useful to monitor the buffer mechanism.
            private MemoryStream mBackupHistory = new MemoryStream();
            private String mFileName;
            private bool mAppend;
            private Stream mStream;
            private System.Threading.Timer mTimer;
            /// <summary>
            /// DateTime.MaxValue means nothing is queued. It is set when the first message goes
            /// into the buffer and reset whenever the buffer is emptied.
            /// </summary>
            private DateTime mFirstQueuedMessageTimestamp = DateTime.MaxValue;

            /// <summary>
            /// Open the output file.
            /// </summary>
            /// <param name="filename">The filename to use</param>
            /// <param name="append">Whether to append to the file, or overwrite</param>
            /// <param name="encoding"></param>
            /// <remarks>
            /// <para>
            /// Open the output file for this appender. Does not actually open the stream
            /// </para>
            /// </remarks>
            public override void OpenFile(string filename, bool append, System.Text.Encoding encoding)
            {
                // The file is not opened here. AcquireLock opens it lazily from the stored name
                // and mode.
                mFileName = filename;
                mAppend = append;

                // The single-argument Timer constructor leaves the timer unarmed. It fires only
                // after StartTimer gives it a due time.
                mTimer = new System.Threading.Timer(AttemptFlush);
            }


            /// <summary>
            /// Nothing to initialize: the buffers are made with the lock, the timer when the file is opened.
            /// </summary>
            public override void ActivateOptions()
            {
            }

            /// <summary>
            /// Stop the timer when the appender closes.
            /// </summary>
            public override void OnClose()
            {
                if (mTimer != null)
                {
                    mTimer.Dispose();
                }
            }

            /// <summary>
            /// Close the file when the logging is exiting. Use this thread to also dump the buffer to the backup file.
            /// </summary>
            public override void CloseFile()
            {
                // Pending buffered messages go to a backup file, not the log file, so they are
                // written out before the appender closes.
                DumpToBackupFile();
            }
           
            /// <summary>
            /// Acquire the lock on the file.
            /// </summary>
            /// <returns>A stream that is ready to be written to.</returns>
            public override System.IO.Stream AcquireLock()
            {
                // ReleaseLock always closes and nulls the stream, so each event reopens the file
                // here.
                if (mStream == null)
                {
                    try
                    {
                        using (CurrentAppender.SecurityContext.Impersonate(this))
                        {
                            
                            string dirName = System.IO.Path.GetDirectoryName(mFileName);
                            // Creates a missing log directory so the first write to a new path
                            // does not fail.
                            if (!System.IO.Directory.Exists(dirName))
                            {
                                System.IO.Directory.CreateDirectory(dirName);
                            }

                            // Only the first open can truncate. mAppend is set to true afterwards,
                            // so reopening on every event keeps earlier lines.
                            System.IO.FileMode fileOpenMode = mAppend ? System.IO.FileMode.Append : System.IO.FileMode.Create;
                            mStream = new System.IO.FileStream(mFileName, fileOpenMode, FileAccess.Write, FileShare.Read);
                        }
                    }
                    catch(Exception e)
                    {
                        Primary.Logging.SpcfLogManager.InternalLogError("Unable to acquire lock on file " + mFileName + ".", e);
                    }

                    // Next time we open the file it should be appended to
                    // if we didn't append this time.
                    mAppend = true;
                }

                // If the file could not be opened, the caller writes the event into the memory
                // buffer instead. The timer retries later.
                if (mStream == null)
                {
                    // We failed to open this time. So we queue and return the buffer.
                    if (mFirstQueuedMessageTimestamp == DateTime.MaxValue)
                    {
                        // This indicates that there are messages buffered.  Start the timer to periodically push them out, 
                        // this takes advantage of threading.
                        mFirstQueuedMessageTimestamp = DateTime.Now;
                        StartTimer();
                    }
                    DumpToBackupFileIfThresholdReached();
                    return mBufferStream;
                }
                else
                {
                    // We opened the file this time.  Dump the buffered lines into it. 
                    // This is done to make sure that (if possible) the original ordering of the lines
                    // is maintained.
                    if (mBackupHistory.Length > 0)
                    {
                        mBackupHistory.WriteTo(mStream);
                        mBackupHistory.SetLength(0);
                    }
                    if (mBufferStream.Length > 0)
                    {
                        mBufferStream.WriteTo(mStream);
                        mBufferStream.SetLength(0);
                    }

                    // Both buffers are empty now, so the queued marker is reset and the timer is
                    // disarmed.
                    mFirstQueuedMessageTimestamp = DateTime.MaxValue;
                    StopTimer();

                    return mStream;
                }
            }

            /// <summary>
            /// Release the file lock and close the file if the buffer has exceeded their allowable buffering time
            /// </summary>
            public override void ReleaseLock()
            {
                using (CurrentAppender.SecurityContext.Impersonate(this))
                {
                    // This runs after every event, so a full or old buffer is dumped even while
                    // the file keeps failing to open.
                    DumpToBackupFileIfThresholdReached();
                   
                    if (mStream != null)
                    {
                        mStream.Close();
                    }

                    mStream = null;
                }
            }

            /// <summary>
            /// Dump logs to the backup file if the specified follow conditions are met:
            /// (1) Every certain amount of time when the buffer is not empty; or
            /// (2) The backing buffer has reached its limit (defined by mBufferSize)
            /// </summary>
            protected virtual void DumpToBackupFileIfThresholdReached()
            {
                if (mBufferStream.Length == 0)
                {
                    // Nothing to do. Get out of here
                    return;
                }

                SpcfBufferedRollingFileAppender a = CurrentAppender as SpcfBufferedRollingFileAppender;
                if (a == null)
                {
                    return;
                }

                // Example with the defaults: a 20000-byte buffer, or a first message queued 601
                // seconds ago, triggers a dump.
                if (mBufferStream.Length > a.BufferSize
                    || mFirstQueuedMessageTimestamp.CompareTo(DateTime.Now.AddSeconds(-a.BufferTime)) < 0)
                {
                    // Either our backing store is full, or we've went for too long without
                    // writing it out.
                    DumpToBackupFile();
                }
            }

            /// <summary>
            /// Simply dump the buffered logs to the backup file.
            /// </summary>
            protected virtual void DumpToBackupFile()
            {
                if (mBufferStream.Length == 0)
                {
                    // Nothing to do. Get out of here
                    return;
                }

                SpcfBufferedRollingFileAppender a = CurrentAppender as SpcfBufferedRollingFileAppender;
                if (a == null)
                {
                    return;
                }

                string logFileName = mFileName;

                if (string.IsNullOrEmpty(logFileName))
                {
                    // Without a file name, backups are named Log.backup.<timestamp>.log in the
                    // working directory.
                    logFileName = "Log";
                }

                // The timestamp goes down to ten-thousandths of a second, so each dump normally
                // gets its own file, e.g. app.log.backup.<yyyyMMddHHmmssffff>.log.
                string backupFileName = logFileName + ".backup." + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".log";

                System.IO.StreamWriter backupHistoryWriter = null;

                try
                {
                    // The writer is never disposed, because disposing it would also close
                    // mBackupHistory, which AcquireLock writes out later. AutoFlush pushes each
                    // line into the stream at once.
                    backupHistoryWriter = new StreamWriter(mBackupHistory);
                    backupHistoryWriter.AutoFlush = true;
                    backupHistoryWriter.WriteLine("Could not write to rolling log file " + mFileName + ". Attempting to save events to backup file " + backupFileName + ".");
                }
                catch (Exception e)
                {
                    Primary.Logging.SpcfLogManager.InternalLogError("Unable to record backup history.", e);
                }

                try
                {
                    using (CurrentAppender.SecurityContext.Impersonate(this))
                    {
                        // Append mode means two dumps with the same timestamp add to the same file
                        // instead of overwriting it.
                        using (System.IO.FileStream backupFile = new System.IO.FileStream(backupFileName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                        {
                            mBufferStream.WriteTo(backupFile);
                        }

                        if (backupHistoryWriter != null)
                        {
                            backupHistoryWriter.WriteLine("Successfully saved events to " + backupFileName + ".");
                        }
                    }
                }
                catch(Exception e)
                {
                    Primary.Logging.SpcfLogManager.InternalLogError("Unable to acquire lock on backup file " + backupFileName + ".", e);

                    if (backupHistoryWriter != null)
                    {
                        backupHistoryWriter.WriteLine("Failed to save events to backup file " + backupFileName + ".");
                    }
                }

                // The buffer is emptied and the marker reset whether or not the backup write
                // succeeded.
                mBufferStream.SetLength(0);
                mFirstQueuedMessageTimestamp = DateTime.MaxValue;

                // The history is trimmed by dropping its first DefaultBufferSize / 2 = 8192 bytes,
                // e.g. 17000 bytes shrink to the last 8808.
                if (mBackupHistory.Length > 16834)
                {
                    // This is going to be a mess if it gets really large.  I'm not sure how to
                    // roll files in C#. I tried to use log4net , but it threw exceptions.
                    // For now we'll just shove the logs in memory and hope it doesn't happen
                    // frequently.
                    byte[] bytes = mBackupHistory.ToArray();
                    mBackupHistory.SetLength(0);
                    mBackupHistory.Write(bytes, DefaultBufferSize / 2, bytes.Length - DefaultBufferSize / 2);
                }
            }

            /// <summary>
            /// Start the timer to periodically push out the logs.  The timer amount is indicated by BufferTime.
            /// </summary>
            protected void StartTimer() 
            {
                SpcfBufferedRollingFileAppender a = CurrentAppender as SpcfBufferedRollingFileAppender;
                // Due time and period are both BufferTime seconds in milliseconds, so retries
                // repeat until StopTimer.
                mTimer.Change(a.BufferTime * 1000, a.BufferTime * 1000);
            }

            /// <summary>
            /// Stop the timer for dumping the 
            /// </summary>
            protected void StopTimer()
            {
                // Infinite for both disarms the timer without disposing it, so StartTimer can arm
                // it again.
                mTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }

            /// <summary>
            /// Try to dump the logs from the buffer to the target file.
            /// </summary>
            /// <param name="stateInfo">not used</param>
            protected void AttemptFlush(object stateInfo) 
            {
                // Take the appender's own lock, so that the flush does not run while an event is appended.
                SpcfBufferedRollingFileAppender a = CurrentAppender as SpcfBufferedRollingFileAppender;
                // This runs on a timer thread. It takes the appender's own lock so it cannot
                // interleave with an event being appended. On success the acquire/release pair
                // flushes both buffers to the file. On failure it dumps an overdue buffer to a
                // backup.
                lock (a.LockObj)
                {
                    AcquireLock();
                    ReleaseLock();
                }
            }
        }
    }
}

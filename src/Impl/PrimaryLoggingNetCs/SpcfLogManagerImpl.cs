/*
 * Builds the logging manager on log4net. It uses either log4net's default repository or a
 * privately named one, configures it from XML held in configuration data or from built-in
 * defaults, and wraps log4net loggers in cached SpcfLoggerImpl objects. All state is static, so
 * every instance shares one repository, one logger cache and one security-logging setup. Security
 * logging is set once through SetSecurityLoggingConfiguration. After that, the security loggers
 * and appenders are stripped from later general XML, thresholds are held at or below the security
 * minimum level, and DoConfigureLogger refuses security logger names. Resetting or changing the
 * repository clears the security state and reapplies the default configuration.
 */
using System;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using System.Text;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Primary.Config;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.Portability.Collections;
using log4net.Filter;
using Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender;

namespace Intuit.Spc.Foundations.PrimarySpecific.Logging
{
    public class SpcfLogManagerImpl : SpcfLogManager
    {

        /// <summary>
        /// The configured flag is static, so the defaults are applied only by the first instance,
        /// or again after a reset, not by every construction.
        /// </summary>
        public SpcfLogManagerImpl()
        {
            if (!mIsConfigured)
                SetDefaultConfiguration();
        }

        /// <summary>
        /// Configuration key that InternalSetConfiguration reads for the internal-debugging switch;
        /// the three key properties below are looked up the same way.
        /// </summary>
        public static string InternalDebugConfigStr
        {
            get { return mInternalDebugConfigStr; }
        }

        // Platform Specific logging config XML string
        public static string PlatformSpecificConfigStr
        {
            get { return mPlatformSpecificConfigStr; }
        }

        public static string SwallowNewLineStr
        {
            get { return mSwallowNewLineStr; }
        }

        public static string UseSharedRepositoryStr
        {
            get { return sUseSharedRepositoryStr; }
        }

        #region SpcfLogManager Implementation

        /// <summary>
        /// Makes sure a repository exists before any lookup. A null name maps to one lazily created
        /// wrapper around the hierarchy root, which SetDefaultConfiguration drops again by nulling
        /// rootLogger.
        /// </summary>
        protected override SpcfLogger DoGetLogger(String name)
        {
            GetLoggerRepository();
            if (name == null)
            {
                if (rootLogger == null)
                {
                    rootLogger = new SpcfLoggerImpl(((log4net.Repository.Hierarchy.Hierarchy)mLoggerRepository).Root);
                }
                return rootLogger;
            }
            // Names read from XML configuration are stored with a null value, so GetItem can
            // return null for a known name; that case falls through to creating the wrapper.
            SpcfLogger l = loggerHash.GetItem(name);
			if (l != null)
			{
				return l;
			}
			else
			{
				// log4net creates the logger on first request and returns the existing one after
				// that, so each wrapper stored here refers to the repository's single logger of
				// that name.
				l = new SpcfLoggerImpl(mLoggerRepository.GetLogger(name));
				loggerHash.Add(name, l);
				return l;
			}
        }
		
		private bool Exists(String loggerName)
		{
			return loggerHash.ContainsKey(loggerName);
		}

        #endregion
		
		#region Private Methods
        /// <summary>
        /// The isolated repository is created only once. In shared mode the default repository is
        /// fetched again on every call, so this always follows whatever log4net currently treats as
        /// its default.
        /// </summary>
        private static log4net.Repository.ILoggerRepository GetLoggerRepository()
        {
            // Locks on the module id string so that concurrent first calls cannot create the
            // repository twice.
            lock (ModuleId)
            {
                if (mLoggerRepository == null)
                {
                    InternalLogOut("Initializing Logger Repository.");
                    if (SpcfLogManager.UseSharedRepository)
                        mLoggerRepository = LogManager.GetRepository();
                    else
                        mLoggerRepository = CreateIsolatedRepository();
                }
                else if (SpcfLogManager.UseSharedRepository)
                {
                    mLoggerRepository = LogManager.GetRepository();
                }
            }

            return mLoggerRepository;
        }

        /// <summary>
        /// Applies the keys that are present and ignores the rest. The XML is applied only when the
        /// platform-specific key exists, so a configuration without it changes just the boolean
        /// switches.
        /// </summary>
        private static void InternalSetConfiguration(ISpcfImmutableConfiguration logConfigData)
        {
            //first, since changing the repository resets the configuration, SwallowNewLine included
            if (logConfigData.ContainsKey(UseSharedRepositoryStr))
            {
                SpcfLogManager.UseSharedRepository = logConfigData.GetBoolean(UseSharedRepositoryStr);
            }

            if (logConfigData.ContainsKey(InternalDebugConfigStr))
            {
                SpcfLogManager.InternalDebugging = logConfigData.GetBoolean(InternalDebugConfigStr);
            }

            if (logConfigData.ContainsKey(SwallowNewLineStr))
            {
                SpcfLogManager.SwallowNewLine = logConfigData.GetBoolean(SwallowNewLineStr);
            }

            // Resolves the repository after the shared-repository switch is applied, so the XML
            // goes into the repository that the switch selects.
            GetLoggerRepository();
            if (logConfigData.ContainsKey(PlatformSpecificConfigStr))
            {
                String configString = logConfigData.GetString(PlatformSpecificConfigStr);
                System.Xml.XmlDocument configDoc = new System.Xml.XmlDocument();
                configDoc.LoadXml(configString);

                System.Xml.XmlElement element = configDoc.DocumentElement;

                // Once security logging is set, the security loggers and appenders are removed
                // from the incoming XML so that a general configuration cannot redefine them.
                if (sIsSecurityLoggingConfigured)
                {
                    System.Xml.XmlNodeList logList = configDoc.GetElementsByTagName(SpcfLogManagerImpl.CategoryElementName);
                    int i;
                    // GetElementsByTagName returns a live list: removing a node shifts the later
                    // items down, so the index advances only when nothing was removed. For
                    // example, with items [a, sec, b], removing "sec" at index 1 leaves "b" at
                    // index 1 to be checked next.
                    for (i = 0; i < logList.Count; )
                    {
                        System.Xml.XmlNode currentNode = logList.Item(i);
                        String categoryName = currentNode.Attributes.GetNamedItem(SpcfLogManagerImpl.CategoryAttributeName).Value;

                        if (sSecurityLoggerList.Contains(categoryName))
                            currentNode.ParentNode.RemoveChild(currentNode);
                        else
                            i++;
                    }

                    // Now do the same for appenders...
                    System.Xml.XmlNodeList appList = configDoc.GetElementsByTagName(SpcfLogManagerImpl.AppenderElementName);
                    for (i = 0; i < appList.Count; )
                    {
                        System.Xml.XmlNode currentNode = appList.Item(i);
                        String appenderName = currentNode.Attributes.GetNamedItem(SpcfLogManagerImpl.AppenderAttributeName).Value;

                        if (sSecurityAppenderList.Contains(appenderName))
                            currentNode.ParentNode.RemoveChild(currentNode);
                        else
                            i++;
                    }
                }

                // log4net applies the stripped element to the current repository.
                log4net.Config.XmlConfigurator.Configure(mLoggerRepository, element);
                mIsConfigured = true;

                // Records every logger name in the XML with a null placeholder, so the names are
                // known without creating a wrapper yet; existing entries are left alone.
                System.Xml.XmlNodeList categoryNodeList = configDoc.GetElementsByTagName(SpcfLogManagerImpl.CategoryElementName);
                for (int i = 0; i < categoryNodeList.Count; i++)
                {
                    String loggerName = categoryNodeList.Item(i).Attributes.GetNamedItem(SpcfLogManagerImpl.CategoryAttributeName).Value;
                    if (!loggerHash.ContainsKey(loggerName))
                        loggerHash.Add(loggerName, null);
                }
            }
        }

        public static void SetConfiguration(ISpcfImmutableConfiguration logConfigData)
        {
            InternalSetConfiguration(logConfigData);
        }

        /// <summary>
        /// Reads the section stored under ModuleId and hands an immutable copy to the same path as
        /// the overload above.
        /// </summary>
        public static void SetConfiguration(SpcfConfigurationManager configManager)
        {
            ISpcfImmutableConfiguration config = configManager.GetConfiguration(ModuleId).ToImmutable();
            InternalSetConfiguration(config);
        }

        protected override void DoResetConfiguration()
        {
            SetDefaultConfiguration();
        }

        /// <summary>
        /// Uses a default maximum file size of 250, which the overload below turns into "250KB".
        /// </summary>
        protected override bool DoConfigureLogger(string loggerName, string fullFilePath, SpcfLevel level, bool outputToConsole)
        {
            return DoConfigureLogger(loggerName, fullFilePath, level, outputToConsole, 250);
        }

        /// <summary>
        /// Adds a rolling file appender and, if asked, a console appender to the named logger. It
        /// returns true if at least one was attached and false for security loggers or when nothing
        /// could be attached.
        /// </summary>
        protected override bool DoConfigureLogger(string loggerName, string fullFilePath, SpcfLevel level, bool outputToConsole, int logFileSize)
        {
			if (IsSecurityLogger(loggerName))
				return false;  // security logging has already been configured for this logger.

            bool isFileAppenderOn = false;
            bool isConsoleAppenderOn = false;

            // These names are only checked against the security appender list, so a security
            // appender called, for example, "AuditFileAppender" stops the file appender for logger
            // "Audit".
            SpcfStringBuilder fileAppenderName = SpcfFactory.Instance.CreateStringBuilder(loggerName + "FileAppender");
            SpcfStringBuilder consoleAppenderName = SpcfFactory.Instance.CreateStringBuilder(loggerName + "ConsoleAppender");

			String processID = SpcfSystem.CurrentProcessID;
			
			// Exists returns null for a logger that log4net has not created yet. Only such new
			// loggers later get their level set and additivity turned off, so an existing logger's
			// settings are kept.
			bool isPreviouslyConfigured = true;
			ILogger newLogger = GetLoggerRepository().Exists(loggerName);
			if (newLogger == null)
			{
				isPreviouslyConfigured = false;
				newLogger = GetLoggerRepository().GetLogger(loggerName);
			}
			
			/// add file logging
			if (!IsSecurityAppender(fileAppenderName.ToString()))
			{
				// Each line carries the date, padded level, logger name, thread and this process's
				// id, so output from several processes can be told apart.
				PatternLayout fileLayout = new PatternLayout("%d %-5p [%c] [Thread: %t]  [Process: " + processID + "] %m%n");
				// A failure while building the file appender is swallowed. The call can then still
				// succeed through the console appender, or it returns false.
				try
				{
					SpcfBufferedRollingFileAppender fileAppender = new SpcfBufferedRollingFileAppender();
					fileAppender.Layout = fileLayout;
					fileAppender.File = fullFilePath;
					fileAppender.AppendToFile = true;
					fileAppender.ActivateOptions();
					// The size is in kilobytes, with four backups, so up to five files are kept:
					// the current file and four rolled ones.
					fileAppender.MaximumFileSize = logFileSize.ToString() + "KB";
					fileAppender.MaxSizeRollBackups = 4;
					((Logger)newLogger).AddAppender(fileAppender);

					isFileAppenderOn = true;
				}
				catch (Exception)
				{
					// ignore configuration errors and let further calls try to work.
				}
			}

            /// set up console
            if (outputToConsole && !IsSecurityAppender(consoleAppenderName.ToString()))
            {
				PatternLayout consoleAppenderPatternLayout = new PatternLayout("%d %-5p [%c] [Thread: %t]  [Process: " + processID + "] %m%n");

                ConsoleAppender consoleAppender = new ConsoleAppender();
                consoleAppender.Layout = consoleAppenderPatternLayout;
                consoleAppender.ActivateOptions();
                ((Logger)newLogger).AddAppender(consoleAppender);

                isConsoleAppenderOn = true;
            }

            // Turning additivity off keeps the new logger's events out of the root's default file
            // appender, so they are not written twice.
            if (isFileAppenderOn || isConsoleAppenderOn)
            {
                if (!isPreviouslyConfigured)
                {
                    ((Logger)newLogger).Additivity = false;
                    ((Logger)newLogger).Level = SpcfLoggerImpl.ConvertLevel(level);
                }

                // put the new logger in our cache
                SpcfLogger myNewLogger = SpcfLogManager.GetLogger(loggerName);
				// Caches the wrapper in sLoggerHash only if the name is not already there, which
				// also covers names that security configuration added with a null value.
				if (!sLoggerHash.ContainsKey(loggerName))
	                sLoggerHash.Add(loggerName, myNewLogger);
                return true;
            }
            else
            {
                return false;
            }
        }

		/// <summary>
		/// Clears all security state first, including the test message, so security logging can be
		/// set up again after a reset.
		/// </summary>
		private static void SetDefaultConfiguration()
		{
            sIsSecurityLoggingConfigured = false;
            sSecurityLoggerList.Clear();
            sSecurityAppenderList.Clear();
			sSecurityLoggingTestMessage = DefaultSecurityLoggingTestMessage;
			
            // In shared mode the repository belongs to the wider process and is left as it is.
            // Only the isolated repository is reset and given the built-in XML, which sends
            // everything to a rolling file.
            if (!SpcfLogManager.UseSharedRepository)
            {
                /// XML Doc - setup the basic listener
                SpcfStringBuilder configXml = SpcfLogManagerImpl.GetDefaultConfigurationXml();
                SpcfInMemoryConfiguration tempConfig = new SpcfInMemoryConfiguration();
                tempConfig.SetString(SpcfLogManagerImpl.PlatformSpecificConfigStr, configXml.ToString());
                GetLoggerRepository().ResetConfiguration();
                SpcfLogManagerImpl.InternalSetConfiguration(tempConfig);
            }
			
			// This runs after InternalSetConfiguration, so the placeholder names it just added are
			// cleared too, along with every cached wrapper and the root wrapper.
			loggerHash.Clear();
		    SpcfLogManager.SwallowNewLine = false;
		    rootLogger = null;
            mIsConfigured = true;
		}

        /// <summary>
        /// Builds log4net XML for a size-based rolling file in the temporary directory: 250KB per
        /// file, four backups, and all levels at the root.
        /// </summary>
        private static SpcfStringBuilder GetDefaultConfigurationXml()
        {
            StringBuilder appFolder = new StringBuilder(SpcfSystem.GetCommonDirectory(SpcfCommonDirectoryEnum.Temporary));
			appFolder.Append(SpcfSystem.FileSeparator);
			appFolder.Append("Intuit");
			appFolder.Append(SpcfSystem.FileSeparator);
			appFolder.Append("SpcfLogging");

            string append = appFolder.Append(SpcfSystem.FileSeparator).Append("DefaultFileLog.log").ToString();
            // Each backslash is doubled, so a path like "T\x.log" goes into the XML as "T\\x.log".
            append = append.Replace("\\", "\\\\");

            SpcfStringBuilder configXml = SpcfFactory.Instance.CreateStringBuilder();
            // update="Merge" tells log4net to merge this configuration into the existing one
            // instead of replacing it.
            configXml.Append("<log4net update=\"Merge\" debug=\"false\">");
            configXml.Append("<appender name=\"DefaultAppender\" type=\"Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender.SpcfBufferedRollingFileAppender\" >");
            configXml.Append("<param name=\"File\" value=\"" + append + "\" />");
            configXml.Append("<param name=\"AppendToFile\" value=\"true\" />");
            configXml.Append("<param name=\"MaximumFileSize\" value=\"250KB\" />");
            configXml.Append("<param name=\"MaxSizeRollBackups\" value=\"4\" />");
            configXml.Append("<param name=\"RollingStyle\" value=\"Size\" />");
            configXml.Append("<layout type=\"log4net.Layout.PatternLayout\">");
            configXml.Append("<param name=\"ConversionPattern\" value=\"%d %-5p [%c] [%t] %m%n\"/></layout>");
            configXml.Append("</appender>");
            configXml.Append("<root>");
            configXml.Append("   <level value =\"ALL\" />");
            configXml.Append("   <appender-ref ref=\"DefaultAppender\" />");
            configXml.Append("</root>");
            configXml.Append("</log4net>");

            return configXml;
        }

        private static StringBuilder GetApplicationFolder()
        {
            return new StringBuilder(@"C:\");
        }

        protected override SpcfLevel DoGetThreshold()
        {
			return SpcfLoggerImpl.ConvertLevel(GetLoggerRepository().Threshold);
        }

        /// <summary>
        /// Returns the threshold as it was before the change.
        /// </summary>
        protected override SpcfLevel DoSetThreshold(SpcfLevel level)
        {
            SpcfLevel prevLevel = DoGetThreshold();
			// A higher LevelInt is more severe. Letting the threshold rise above the security
			// minimum would filter out messages at that minimum, so such a request is lowered to
			// the minimum.
			if (sIsSecurityLoggingConfigured && level.LevelInt > sMinimumLevel.LevelInt)
				level = sMinimumLevel;
		
			GetLoggerRepository().Threshold = SpcfLoggerImpl.ConvertLevel(level);
            return prevLevel;
        }

        #region Internal Debugging Methods

        public static void InternalLogOut(String logOutStr)
        {
            SpcfLogManager.InternalLogOut(logOutStr);
        }

        public static void InternalLogError(String logErrorStr, Exception e)
        {
            SpcfLogManager.InternalLogError(logErrorStr, e);
        }
        #endregion Internal Debugging Methods
		
		#region Platform Specific Logging Methods
		
        /// <summary>
        /// These three use log4net's MDC, which keeps the key/value context per thread, so values
        /// put on one thread are not seen by others.
        /// </summary>
        protected override String DoGetContext(String key)
        {
            return log4net.MDC.Get(key);
        }

        protected override void DoPutContext(String key, String val)
        {
            log4net.MDC.Set(key, val);
        }

        protected override void DoRemoveContext(String key)
        {
            log4net.MDC.Remove(key);
        }

		#endregion Platform Specific Methods
		
		#region Security Logging Methods

		private static bool sIsSecurityLoggingConfigured = false;
		
        /// <summary>
        /// Can succeed only once per configuration cycle. A second call throws until
        /// SetDefaultConfiguration clears the flag through a reset or a repository change.
        /// </summary>
        public static void SetSecurityLoggingConfiguration(String securityLoggingConfigXml, SpcfLevel minimumLevel)
        {
            SpcfParamValidator.CheckIsNotNull(securityLoggingConfigXml, "securityLoggingConfigXml");
            SpcfParamValidator.CheckIsNotNull(minimumLevel, "minimumLevel");
                
			if (sIsSecurityLoggingConfigured)
			{
				InternalLogError("Cannot call setSecurityLoggingConfiguration() when security logging has already been configured.", null);
	            throw new SpcfSecurityLoggingConfigurationException("Cannot call setSecurityLoggingConfiguration() after security logging has already been configured.");
			}
			
            try
            {
                // Every pair of backslashes in the input becomes four before the XML is parsed.
                String sanitizedConfigXml = securityLoggingConfigXml.Replace(@"\\", @"\\\\");
                System.Xml.XmlDocument configDoc = new System.Xml.XmlDocument();
                configDoc.LoadXml(sanitizedConfigXml);
                
                System.Xml.XmlElement element = configDoc.DocumentElement;

                // Records the security logger names before configuring. sLoggerHash.Add is not
                // guarded here, so a name that is already cached goes straight to the Add call.
                System.Xml.XmlNodeList categoryNodeList = configDoc.GetElementsByTagName(SpcfLogManagerImpl.CategoryElementName);
                System.Xml.XmlNode currentNode;
                String categoryName;
                for (int i = 0; i < categoryNodeList.Count; i++)
                {
                    currentNode = categoryNodeList.Item(i);
                    categoryName = currentNode.Attributes.GetNamedItem(SpcfLogManagerImpl.CategoryAttributeName).Value;
                    sSecurityLoggerList.Add(categoryName);
                    sLoggerHash.Add(categoryName, null);
                }

                System.Xml.XmlNodeList appenderNodeList = configDoc.GetElementsByTagName(SpcfLogManagerImpl.AppenderElementName);
                for (int i = 0; i < appenderNodeList.Count; i++)
                {
                    System.Xml.XmlNode appNode = appenderNodeList.Item(i);
                    String appenderName = appNode.Attributes.GetNamedItem(SpcfLogManagerImpl.AppenderAttributeName).Value;
                    sSecurityAppenderList.Add(appenderName);
                }

				// The security XML is applied to the current repository without the stripping that
				// InternalSetConfiguration does.
				log4net.Config.XmlConfigurator.Configure(GetLoggerRepository(), element);
				
				sMinimumLevel = minimumLevel;
				// The flag must be set before validation, because ValidateSecurityLogging throws
				// when it is false.
				sIsSecurityLoggingConfigured = true;
				ValidateSecurityLogging();
            }
            catch (SpcfSecurityLoggingConfigurationException configException)
            {
                // Security-configuration exceptions, including those thrown by validation, pass
                // through unwrapped. Any other failure is logged and wrapped.
                throw configException;
            }
            catch (Exception e)
            {
                InternalLogError("Exception thrown configuring the platform specific logger: ", e);
                throw new SpcfSecurityLoggingConfigurationException("Exception thrown configuring the platform specific security logger.", e);
            }
        }

        /// <summary>
        /// Checks and tightens the security setup. It lowers the repository threshold, logger
        /// levels, appender thresholds and range filters to the minimum level, then writes a test
        /// message through each security logger. It throws on the first problem it finds.
        /// </summary>
        public static void ValidateSecurityLogging()
        {
			if (!sIsSecurityLoggingConfigured)
			{
				InternalLogError("validateSecurityLogging - Failed - Security logging has not been configured.", null);
                throw new SpcfSecurityLoggingConfigurationException("Security logging has not been configured.");
			}
			
			// Raising the repository threshold above the minimum would filter out the test message
			// and real security messages, so it is lowered to the minimum.
			int threshold = SpcfLoggerImpl.ConvertLevel(GetLoggerRepository().Threshold).LevelInt;
			if (threshold > sMinimumLevel.LevelInt)
				GetLoggerRepository().Threshold = SpcfLoggerImpl.ConvertLevel(sMinimumLevel);
		
			if (sSecurityLoggerList.IsEmpty())
			{
				InternalLogError("validateSecurityLogging - Failed - No security loggers have been configured.", null);
                throw new SpcfSecurityLoggingConfigurationException("No security loggers have been configured.");
			}
			
			if (sSecurityAppenderList.IsEmpty())
			{
				InternalLogError("validateSecurityLogging - Failed - No security appenders have been configured.", null);
                throw new SpcfSecurityLoggingConfigurationException("No security appenders have been configured.");
			}
			
			// Only loggers that already exist in the repository are checked, so a security name
			// listed in the XML but never created there is not counted as found.
			log4net.Core.ILogger[] loggers = GetLoggerRepository().GetCurrentLoggers();
			bool foundSecurityLogger = false;
			foreach (log4net.Core.ILogger logger in loggers)
			{
                log4net.Repository.Hierarchy.Logger hLogger = (log4net.Repository.Hierarchy.Logger)logger;
				if (sSecurityLoggerList.Contains(hLogger.Name))
				{
					foundSecurityLogger = true;
					// A security logger must have its own level. An inherited level would not be
					// under this method's control, so a missing level is an error.
					if (hLogger.Level != null)
					{
						int lLevel = SpcfLoggerImpl.ConvertLevel(hLogger.Level).LevelInt;
						if (lLevel > sMinimumLevel.LevelInt)
							hLogger.Level = SpcfLoggerImpl.ConvertLevel(sMinimumLevel);
					}
					else
					{
						InternalLogError("validateSecurityLogging - Failed - No level was set on security logger \"" + hLogger.Name + "\".", null);
						throw new SpcfSecurityLoggingConfigurationException("No level was set on security logger \"" + hLogger.Name + "\".");
					}
					
					// The appenders are copied into an array before the loop.
					log4net.Appender.AppenderCollection myAppenderCollection = hLogger.Appenders;
					log4net.Appender.IAppender[] appenders = new log4net.Appender.IAppender[myAppenderCollection.Count];
					myAppenderCollection.CopyTo(appenders, 0);
					
					bool foundSecurityAppender = false;
					foreach (log4net.Appender.IAppender appender in appenders)
					{
						if (sSecurityAppenderList.Contains(appender.Name))
						{
							foundSecurityAppender = true;
							
							log4net.Appender.AppenderSkeleton appenderSkeleton = appender as log4net.Appender.AppenderSkeleton;
							if (appenderSkeleton != null)
							{
								log4net.Core.Level appenderLevel = appenderSkeleton.Threshold;
								// A null threshold on a security appender is set to All, so the
								// appender itself never filters; the logger level set above
								// decides.
								if (appenderLevel != null)
								{
									int lLevel = SpcfLoggerImpl.ConvertLevel(appenderLevel).LevelInt;
									if (lLevel > sMinimumLevel.LevelInt)
										appenderSkeleton.Threshold = SpcfLoggerImpl.ConvertLevel(sMinimumLevel);
								}
								else
								{
									// since the logger level is well defined - we know that anything that has made it this far...
									//   Needs to be logged, but was not written by the MDC Logger - default to log everything
									appenderSkeleton.Threshold = log4net.Core.Level.All;
								}
								
								// Range filters can still drop events after the threshold check,
								// so they are lowered as well.
								ValidateFilters(appenderSkeleton);
							}
						}
					}
					
					// Each security logger needs at least one of the listed security appenders
					// attached directly to it.
					if (!foundSecurityAppender)
					{
						InternalLogError("validateSecurityLogging - Failed - No security appenders have been configured for logger \"" + hLogger.Name + "\".", null);
						throw new SpcfSecurityLoggingConfigurationException("No security appenders have been configured for logger \"" + hLogger.Name + "\".");
					}
					
					try
					{
						// The test message is logged at the minimum level, which the clamped
						// thresholds above must let through, so any failure shows up while
						// configuring.
						hLogger.Log(SpcfLoggerImpl.ConvertLevel(sMinimumLevel), sSecurityLoggingTestMessage + " [Logger: \"" + hLogger.Name + "\"]", null);
					}
					catch (Exception e)
					{
						InternalLogError("validateSecurityLogging - Failed - Logger \"" + hLogger.Name + "\" threw an exception when trynig to log test message.", e);
						throw new SpcfSecurityLoggingConfigurationException("Logger \"" + hLogger.Name + "\" threw an exception when trynig to log test message.", e);
					}
				}
			}
			
			if (!foundSecurityLogger)
			{
				InternalLogError("validateSecurityLogging - Failed - No security loggers have been configured.", null);
                throw new SpcfSecurityLoggingConfigurationException("No security loggers have been configured.");
			}
        }

        /// <summary>
        /// Walks the appender's filter chain. Range filters with a lower bound above the minimum
        /// are widened to include the minimum; a minimum of All maps to the full Trace..Fatal
        /// range.
        /// </summary>
        private static void ValidateFilters(log4net.Appender.AppenderSkeleton appenderSkeleton)
        {
            for (IFilter filter = appenderSkeleton.FilterHead; filter != null; filter = filter.Next)
            {
                if (filter is log4net.Filter.LevelRangeFilter)
                {
                    log4net.Filter.LevelRangeFilter rangeFilter = ((log4net.Filter.LevelRangeFilter)filter);
                    if (sMinimumLevel == SpcfLevel.All)
                    {
                        rangeFilter.LevelMin = SpcfLoggerImpl.ConvertLevel(SpcfLevel.Trace);
                        rangeFilter.LevelMax = SpcfLoggerImpl.ConvertLevel(SpcfLevel.Fatal);
                    }
                    else
                    {
                        if (rangeFilter.LevelMin != null)
                        {
                            int rLevel = SpcfLoggerImpl.ConvertLevel(rangeFilter.LevelMin).LevelInt;
                            if (rLevel > sMinimumLevel.LevelInt)
                                rangeFilter.LevelMin = SpcfLoggerImpl.ConvertLevel(sMinimumLevel);
                        }
                        // A null LevelMax is skipped.
                        if (rangeFilter.LevelMax != null)
                        {
                            // If LevelMax is null then there is effectively not a max level filter.
                            // If ever the min level is set to something higher than the max, then change the max level to the min level.
                            //   This is consistent with lower/upper bounds on most concepts.
                            if (rangeFilter.LevelMax < rangeFilter.LevelMin)
                                rangeFilter.LevelMax = rangeFilter.LevelMin;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Returns false until security logging is configured, even for names that are in the list.
		/// </summary>
		public static bool IsSecurityLogger(String loggerName)
		{
			if (!sIsSecurityLoggingConfigured)
				return false;
			
			return sSecurityLoggerList.Contains(loggerName);
		}
		
		private static bool IsSecurityAppender(String appenderName)
		{
			if (!sIsSecurityLoggingConfigured)
				return false;
			
			return sSecurityAppenderList.Contains(appenderName);
		}
		
		/// <summary>
		/// Serves as the name of the isolated repository, as the module id for the configuration
		/// section, and as the lock object for repository changes.
		/// </summary>
		private static String ModuleId = "SpcfLogger-2";

        private static log4net.Repository.ILoggerRepository mLoggerRepository = null;
        private static bool mIsConfigured = false;
		/// <summary>
		/// Cache of wrappers for DoGetLogger. Values may be null placeholders for names read from
		/// XML.
		/// </summary>
		private static SpcfHashMap<String, SpcfLogger> loggerHash = SpcfFactory.Instance.CreateHashMap<String, SpcfLogger>();
        private static SpcfLogger rootLogger = null;

        /// <summary>
        /// Tag and attribute names looked up in log4net XML for loggers and appenders.
        /// </summary>
        private static String CategoryElementName = "logger";
        private static String AppenderElementName = "appender";
        private static String AppenderAttributeName = "name";
		private static String CategoryAttributeName = "name";

        /// <summary>
        /// Names taken from the security XML. They are consulted only while the security flag is
        /// set, and SetDefaultConfiguration clears them.
        /// </summary>
        private static SpcfList<String> sSecurityLoggerList = SpcfFactory.Instance.CreateArrayList<String>();
        private static SpcfList<String> sSecurityAppenderList = SpcfFactory.Instance.CreateArrayList<String>();
        /// <summary>
        /// Separate from loggerHash: it holds the security logger names and the wrappers added by
        /// DoConfigureLogger, and it is not cleared by SetDefaultConfiguration.
        /// </summary>
        private static SpcfHashMap<String, SpcfLogger> sLoggerHash = SpcfFactory.Instance.CreateHashMap<String, SpcfLogger>();

        /// <summary>
        /// Off until SetSecurityLoggingConfiguration replaces it with the caller's minimum level.
        /// </summary>
        private static SpcfLevel sMinimumLevel = SpcfLevel.Off;
		public static readonly String DefaultSecurityLoggingTestMessage = "Security Logger Configuration - Testing Fatal Logging.";
        private static String sSecurityLoggingTestMessage = DefaultSecurityLoggingTestMessage;
		
	    public static String SecurityLoggingTestMessage
		{
	        get { return sSecurityLoggingTestMessage; }
			// Can only be changed before security logging is configured, because validation logs
			// this message as part of that configuration.
			set 
			{ 
	            SpcfParamValidator.CheckIsNotNull(value, "securityLoggingTestMessage");
				if (sIsSecurityLoggingConfigured)
				{
					InternalLogError("Cannot call setSecurityLoggingTestMessage() when security logging has already been configured.", null);
		            throw new SpcfSecurityLoggingConfigurationException("Cannot call setSecurityLoggingTestMessage() after security logging has already been configured.");
				}
				
				sSecurityLoggingTestMessage = value; 
			}
		}
		
        /// <summary>
        /// Key names looked up in configuration data by InternalSetConfiguration.
        /// </summary>
        private static String mInternalDebugConfigStr = "SPCFLoggingInternalDebugging";
        private static String mPlatformSpecificConfigStr = "PlatformSpecificLoggerXml";
        private static String mSwallowNewLineStr = "SPCFLoggingSwallowNewLine";
        private static String sUseSharedRepositoryStr = "SPCFUseSharedRepository";

		/// <summary>
		/// Swaps the repository under the same lock as GetLoggerRepository, then reapplies the
		/// defaults. The nested lock taken inside is re-entrant on the same thread.
		/// </summary>
		protected override void OnChangeRepository() {
			
            lock (ModuleId)
            {
				if (SpcfLogManager.UseSharedRepository)
				{
					mLoggerRepository = LogManager.GetRepository();
				}
				else
				{
					mLoggerRepository = CreateIsolatedRepository();
				}	
				SetDefaultConfiguration();	
            }
		}
		
        /// <summary>
        /// Creates the repository named after ModuleId. If it already exists, log4net throws a
        /// LogException, which is logged, and the existing repository is fetched by name instead.
        /// Its configuration is reset either way.
        /// </summary>
        private static log4net.Repository.ILoggerRepository CreateIsolatedRepository()
        {
            log4net.Repository.ILoggerRepository repo = null;
            try
            {
                repo = LogManager.CreateRepository(ModuleId);
            }
            catch (log4net.Core.LogException logEx)
            {
                InternalLogError("Exception thrown getting the logger repository: ", logEx);
                InternalLogError("LogException, DomainID " + ModuleId + " already exists.", null);
            }
            catch (Exception ex)
            {
                InternalLogError("Exception thrown creating the domain: ", ex);
            }
			
            try
            {
                if (repo == null)
                    repo = LogManager.GetRepository(ModuleId);
            }
            catch (Exception e)
            {
                InternalLogError("Exception thrown getting the logger repository: ", e);
            }

            // Resetting clears whatever configuration a reused repository still held, so the
            // caller starts from an empty setup.
            repo.ResetConfiguration();

            return repo;
        }

        #endregion Security Logging Methods
        #endregion Private Methods
    }
}

using System;
using System.IO;

namespace NorvoNor
{
    /// <summary>
    /// Static logger; nothing is written until SetApplication sets LogFullName.
    /// </summary>
    public class Logger
    {
        private static LogLevel AppLogLevel = LogLevel.Warning;
        private static string LogFullName;

        /// <summary>
        /// Writes registry defaults (Warning level, JSON off) only when they are missing, then
        /// reads the level back. Any failure is swallowed, leaving the earlier path and level.
        /// </summary>
        public static void SetApplication(string appName, LogLevel appLogLevel)
        {
            try
            {
                var logOptions = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ApplicationLogging);
                //Check for option key value
                if (String.IsNullOrEmpty(logOptions))
                {
                    //Set default to Warning Level, If Not configured in the machine
                    OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.ApplicationLogging, LogLevel.Warning.ToString());
                }
                if (String.IsNullOrEmpty(OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ApplicationJSONLogging)))
                {
                    //Set default to False, If Not configured in the machine
                    OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.ApplicationJSONLogging, "False");
                }

                string applicationName = appName;
                //Setting the log file path
                string logFolder = Path.Combine(Path.GetTempPath(), "Tortavel", "SpotLightOffice");
                //create folder if it doesn't exist
                if (!Directory.Exists(logFolder)) Directory.CreateDirectory(logFolder);
                // One file per application per day, named appName + "_dd_MM_yyyy" + ".txt". The
                // date is fixed here, so a session running past midnight keeps writing to the
                // first day's file.
                var logFilename = applicationName + DateTime.Now.ToString("_dd_MM_yyyy") + ".txt";
                LogFullName = Path.Combine(logFolder, logFilename);

                //Setting the Application log level from option key value.
                logOptions = OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.ApplicationLogging);
                // Enum.Parse throws on an unknown registry value; the catch below then keeps the
                // earlier level while the path is already set.
                AppLogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), logOptions);

                Log("Application started : " + applicationName, LogLevel.Application);
            }
            catch
            {
                //Ignore Logging Errors
                //Don't Throw
            }
        }

        public static void Log(string logMessage, LogLevel logLevel = LogLevel.Application) {
            if (string.IsNullOrEmpty(LogFullName))
                return;
            // An entry is written only when its level is at or below AppLogLevel in enum order.
            if (AppLogLevel >= logLevel)
            {
                try
                {
                    // The file is opened in append mode on every call; write errors are dropped.
                    using (StreamWriter w = new StreamWriter(LogFullName, true))
                    {
                        // Timestamp padded to 23 characters and level to 11, separated by tabs.
                        w.WriteLine($"{DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss:FFF"),-23} \t {logLevel,-11} \t {logMessage}");
                        w.Close();
                    }
                }
                catch
                {
                    //Ignore Logging Errors
                    //Don't Throw
                }
            }
        }
        //Exception Logging
        public static void Log(Exception ex, LogLevel error = LogLevel.Error)
        {
            Log(ex.ToString(), error);
        }

        //Set Logging Level - Dynamic Logging control.
        public static void SetLogLevel(LogLevel logLevel)
        {
            AppLogLevel = logLevel;
        }
    }
}

using System;
using System.Diagnostics;
using System.Security.Principal;


namespace Priveria.PhotoMill.Logging
{
    /// <summary>
    /// PhotoMillLogWriter: Typical implementation of ILogWriter interface that can be used by
    /// client applications: Displays messages in the Application event log, just as PhotoMill/Printmaster
    /// have done since the first days of the applications running on Windows
    /// </summary>
    public sealed class PhotoMillLogWriter : ILogWriter
    {
        private const String C_EVENTSOURCENAME = "Priveria PhotoMill";
        private const String C_EVENTLOGNAME = "Priveria-PhotoMill";
        private EventLog _eventLog;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PhotoMillLogWriter()
        {
            // Any exception, including one from checking or creating the source, leaves _eventLog
            // null. LogMessage then returns false instead of writing.
            try
            {
                if (this.InitializeEventSource())
                    _eventLog = new EventLog(C_EVENTLOGNAME, ".", C_EVENTSOURCENAME);
            }
            catch
            {
                // We're usually running with limited privileges
            }
        }

        /// <summary>
        /// Initialize the Windows Application Log message category; Returns true if the source already
        /// exists, otherwise creates it when running as administrator
        /// </summary>
        public bool InitializeEventSource()
        {
            // SourceExists searches the logs and may throw when some of them are unreadable. The
            // constructor catches that.
            if (EventLog.SourceExists(C_EVENTSOURCENAME))
                return true;

            // Don't try to create sources unless we're running as administrator
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                // should create a regisry source
                EventLog.CreateEventSource(C_EVENTSOURCENAME, C_EVENTLOGNAME);
                // Returns true straight after creating the source, so the constructor opens the
                // log in the same run.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false and writes nothing when no event log could be opened.
        /// </summary>
        public bool LogMessage(String message, EventLogEntryType logEntryType, int? messageId = default(int?))
        {
            if (_eventLog == null)
                return false;

            if (messageId == null)
                _eventLog.WriteEntry(message, logEntryType);
            else
                _eventLog.WriteEntry(message, logEntryType, messageId.Value);
            return true;
        }

        /// <summary>
        /// The template receives Message, Source and StackTrace as {0}, {1} and {2}. A template
        /// with other placeholders, or a null exception, fails inside the try and yields false.
        /// </summary>
        public bool LogException(Exception exception, bool isRecoverable, String logMessageTemplate)
        {
            try
            {
                EventLogEntryType eventType;
                
                if (isRecoverable)
                {
                    eventType = EventLogEntryType.Warning;
                    if (String.IsNullOrEmpty(logMessageTemplate))
                        logMessageTemplate = "An unexpected error occurred in the PhotoMill, but the program was able to recover and continue.\nDetails of the error were:\nMessage:\"{0}\"\nSource:\"{1}\"\nStack Trace:\n{2}";
                }
                else
                {
                    eventType = EventLogEntryType.Error;
                    if (String.IsNullOrEmpty(logMessageTemplate))
                        logMessageTemplate = "An unexpected error occurred in PhotoMill and the program was unable to continue.\nDetails of the error were:\nMessage:\"{0}\"\nSource:\"{1}\"\nStack Trace:\n{2}";
                }

                // Log message basedo n template
                return LogMessage(String.Format(logMessageTemplate, exception.Message, exception.Source, exception.StackTrace), eventType);


            }
            catch { }
            // Logging never throws to the caller; every failure is reported as false.
            return false;
        }
    }
}

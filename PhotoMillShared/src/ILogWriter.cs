/*
 * Contract for logging messages, with an event log entry type and an optional id, and exceptions;
 * each call returns a success flag.
 */
using System;
using System.Diagnostics;

namespace Priveria.PhotoMill {
  public interface ILogWriter {

    bool LogMessage(string message, EventLogEntryType logEntryType, int? messageId = null);
    
    bool LogException(Exception exception, bool isRecoverable, string logMessageTemplate);
  }
}

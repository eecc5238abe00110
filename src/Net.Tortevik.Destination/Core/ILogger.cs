using System;

namespace Net.Tortevik.Destination.Core
{
  /// <summary>
  /// Defines the severity levels (from most specific to less specific).
  /// </summary>
  public enum Severity
  {
    /// <summary>
    /// Used to show debug information.
    /// </summary>
    Debug = 1,

    /// <summary>
    /// Used to show informational messages.
    /// </summary>
    Info = 2,

    /// <summary>
    /// Used to show warning messages.
    /// </summary>
    Warning = 3,

    /// <summary>
    /// Used to show error messages.
    /// </summary>
    Error = 4
  }

  /// <summary>
  /// Represents a single log record.
  /// </summary>
  public interface ILogRecord
  {
    DateTime TimeStamp { get; }
    Severity Severity { get; }
    String Message { get; }
  }

  /// <summary>
  /// Logger provides a logging facilities for a destination 
  /// when performing backup routines.
  /// </summary>
  public interface ILogger
  {
    /// <summary>
    /// The other Log methods are shorthand ways of building a record and logging it.
    /// </summary>
    void Log(ILogRecord record);
	  void LogDebug(String message);
  	void LogInfo(String message);
	  void LogWarning(String message);
    void LogWarning(Exception exception);
    void LogWarning(String message, Exception exception);
  	void LogError(String message);
	  void LogError(Exception exception);
    void LogException(Exception exception);
    /// <summary>
    /// Severity rises from Debug=1 to Error=4, so this minimum level filters out records below it.
    /// </summary>
    Severity Level { get; set; }

    /// <summary>
    /// Raised for each record that is logged.
    /// </summary>
    event EventHandler<LogRecordEventArgs> OnLog;
  }
}

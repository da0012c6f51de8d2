namespace de.dordato.logging {
  /// <summary>
  /// Detail level of a log entry: the higher the value, the more detailed the entry. A channel
  /// writes and a reader passes only entries at or below its own level. Stored as the number
  /// (function LogVerbosity(n) in a log line); a line without it reads as Normal (40).
  /// </summary>
  public enum LogVerbosity {
    Normal = 40,
    Highest = 100
  }
}

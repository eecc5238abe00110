namespace Net.Tortevik.Destination.FTP
{
  /// <summary>
  /// Specifies FTP data connection that may be passive (client connects to server) 
  /// or active (server connects back to client).
  /// </summary>
  public enum FtpDataConnection
  {
    /// <summary>
    /// Client connects to server.
    /// </summary>
    Passive,
    /// <summary>
    /// Server connects to client.
    /// </summary>
    Active,
  }
}

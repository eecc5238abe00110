namespace Net.Tortevik.Destination.FTP
{
  /// <summary>
  /// FTP protocol mode.
  /// </summary>
  public enum FtpProtocol
  {
    /// <summary>
    /// Use FTP protocol (default mode).
    /// </summary>
    Ftp,
    /// <summary>
    /// Use SSL implicit mode (connects using SSL protocol immediately).
    /// </summary>
    SslImplicit,
    /// <summary>
    /// Use SSL explicit mode (connects using FTP protocol and then switch to SSL).
    /// </summary>
    SslExplicit,
    /// <summary>
    /// Use SFTP (SSH file transfer protocol).
    /// </summary>
    Sftp,
  }
}

namespace MIROLIX.Net
{
  /// <summary>
  /// Run state of the socket server, reported as stopped, running or paused.
  /// </summary>
  public enum eMIROLIX_ServerState
  {
    Stopped,    // Not running, not waiting
    Running,    // Running and waiting for a connection,
    Paused
  }
}

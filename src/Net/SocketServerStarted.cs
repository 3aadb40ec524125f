/*
 * Callback signature that only passes the sender when the socket server starts.
 */
using System;

using MIROLIX.Helpers;

namespace MIROLIX.Net
{
  public delegate  void SocketServerStarted(Object sender);
}

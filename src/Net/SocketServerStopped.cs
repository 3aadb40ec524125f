/*
 * Callback signature that only passes the sender when the socket server stops.
 */
using System;

using MIROLIX.Helpers;

namespace MIROLIX.Net
{
  public delegate void SocketServerStopped(Object sender);
}

/*
 * Callback signature raised with the sender and a newly accepted TCP client.
 */
using System;
using System.Net.Sockets;

using MIROLIX.Helpers;

namespace MIROLIX.Net
{
  public delegate void SocketClientConnectionAccepted(Object sender, TcpClient pNewClient);
}

/*
 * Callback signature raised with the sender and the TCP client whose connection closed.
 */
using System;
using System.Net.Sockets;

namespace MIROLIX.Net
{
  public delegate void SocketClientConnectionClosed(Object sender, TcpClient pClient);
}

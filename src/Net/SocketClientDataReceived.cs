/*
 * Callback signature carrying the client, a byte buffer, and how many bytes are valid.
 */
using System;
using System.Net.Sockets;

namespace MIROLIX.Net
{
  public delegate void SocketClientDataReceived(Object sender, TcpClient pClient, Byte[] pData, int nDataLen);
}

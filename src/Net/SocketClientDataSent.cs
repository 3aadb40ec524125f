/*
 * Callback signature carrying the client, the bytes sent, and the count of valid bytes.
 */
using System;

using MIROLIX.Helpers;
using System.Net.Sockets;

namespace MIROLIX.Net
{
  public delegate void SocketClientDataSent(Object sender, TcpClient pClient, Byte[] pData, int nDataLen);
}

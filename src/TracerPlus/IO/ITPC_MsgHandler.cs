/*
 * Contract for a message owner: send one message, read the next from its stream, hold a settable
 * NextExpectedMessage, and expose its socket server.
 */
using System.Net.Sockets;

using MIROLIX.Net;
using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
  public interface ITPC_MsgHandler
  {
    bool sendData(TPC_Msg_Base pMsg);
    TPC_Msg_Base getNextMessageFromStream();
    
    #region properties
    TPC_Msg_Base NextExpectedMessage
    {
      get;
      set;
    }
    MIROLIX_SocketServer SocketServer
    {
      get;
    }
    #endregion
  }
}

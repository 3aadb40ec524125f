/*
 * Callback signature that hands one incoming message object to its listener.
 */
using MIROLIX.Helpers;
using MIROLIX.TracerPlus.IO;

namespace MIROLIX.Data
{
  public delegate void ServerMsgReceivedEventHandler(TPC_Msg_Base pIncomingMsg);
}

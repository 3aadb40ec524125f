/*
 * Sends and receives a logout message that has no body. createMessage writes only the base prefix
 * and suffix, and processMessage only clears the owning client's expected-message marker.
 */
using System;
using System.Xml;
using MIROLIX.Helpers;
using MIROLIX.Data;
using MIROLIX.IO;

namespace MIROLIX.TracerPlus.IO
{
    public class TPC_Msg_Logout : TPC_Msg_Base
    {
        public TPC_Msg_Logout(ITPC_MsgHandler pOwner) :
            base(pOwner)
        {
            MessageType = eTPC_MsgType.System;
            MessageID = eTPC_MsgID.Logout;
        }

        public override bool createMessage()
        {
            bool bRetVal = false;

            try
            {
                // Since this message currently has
                // no body or message data, we just create
                // message headers and close the message.
                XmlWriter pXmlWriter = _openAndWriteMsgPrefix();
                this._writeMsgSuffixAndClose(pXmlWriter);
                base.createMessage();

                bRetVal = true;
            }
            catch (System.Exception e)
            {
                writeExceptionToLog(e);
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Nothing in the message is parsed, so this always returns true; unlike the other
        /// messages, it has no exception handling of its own.
        /// </summary>
        public override bool processMessage()
        {
            if (this.TPSyncClient != null)
            {
                this.TPSyncClient.NextExpectedMessage = null;
            }

            return true;
        }
    }
}

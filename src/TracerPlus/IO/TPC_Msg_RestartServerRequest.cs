/*
 * Represents a restart request whose body is an empty md element. createMessage writes that
 * element between the base prefix and suffix. processMessage reads nothing from the message; it
 * only clears the owning client's expected-message marker and then reports success.
 */
using System;
using System.Xml;
using MIROLIX.Helpers;
using MIROLIX.Data;
using MIROLIX.IO;

namespace MIROLIX.TracerPlus.IO
{
    public class TPC_Msg_RestartServerRequest : TPC_Msg_Base
    {
        public TPC_Msg_RestartServerRequest(ITPC_MsgHandler pOwner) :
            base(pOwner)
        {
            MessageType = eTPC_MsgType.System;
            MessageID = eTPC_MsgID.Restart;
        }

        public override bool createMessage()
        {
            bool bRetVal = false;

            try
            {
                XmlWriter pXmlWriter = _openAndWriteMsgPrefix();
                // Written with no children, so the body is always an empty md element and no
                // parameters travel with a restart.
                pXmlWriter.WriteStartElement("md");

                pXmlWriter.WriteEndElement();

                this._writeMsgSuffixAndClose(pXmlWriter);
                base.createMessage();

                bRetVal = true;
            }
            catch (System.Exception e)
            {
                bRetVal = false;
                writeExceptionToLog(e);
            }

            return bRetVal;
        }

        public override bool processMessage()
        {
            bool bRetVal = false;

            try
            {
                if (this.TPSyncClient != null)
                {
                    this.TPSyncClient.NextExpectedMessage = null;
                }

                // The body is not checked; true is returned whenever clearing the marker does not
                // throw.
                bRetVal = true;
            }
            catch (System.Exception e)
            {
                bRetVal = false;
                writeExceptionToLog(e);
            }

            return bRetVal;
        }
    }
}

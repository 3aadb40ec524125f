/*
 * Builds and parses the begin-sync response, whose only payload is a process count carried as a
 * proc_cnt element inside an md element. createMessage places that element between the base
 * class's message prefix and suffix, then calls the base createMessage. processMessage clears the
 * owning client's expected-message marker and then scans the incoming XML forward for md and then
 * proc_cnt.
 */
#region Using Directives

using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

using MIROLIX.Helpers;
using MIROLIX.Data;
using MIROLIX.IO;


#endregion

namespace MIROLIX.TracerPlus.IO 
{
	/// <summary>
	/// Summary description for TPC_Msg_BeginSyncResponse.
	/// </summary>
	public class TPC_Msg_BeginSyncResponse : TPC_Msg_Base
	{
        #region Private Data Members
        /// <summary>
        /// Sent as proc_cnt; processMessage leaves it unchanged when the received text does not
        /// convert to an integer.
        /// </summary>
        private int m_nProcessCount;
        #endregion

		#region Class Constructors and Destructors
		public TPC_Msg_BeginSyncResponse(ITPC_MsgHandler pOwner) : 
			base(pOwner)
		{
			MessageType = eTPC_MsgType.System;
			MessageID = eTPC_MsgID.BeginSyncResponse;
		}
		#endregion

        #region Public Properties

        public int ProcessCount
        {
            get
            {
                return m_nProcessCount;
            }
            set
            {
                m_nProcessCount = value;
            }
        }
        #endregion

        #region Public Methods

        public override bool createMessage()
        {
            bool bRetVal = false;

            try
            {
                XmlWriter pXmlWriter = _openAndWriteMsgPrefix();
                // The md element must be closed before _writeMsgSuffixAndClose is called; a
                // ProcessCount of 3 produces <md><proc_cnt>3</proc_cnt></md>.
                pXmlWriter.WriteStartElement("md");

                pXmlWriter.WriteElementString("proc_cnt", this.ProcessCount.ToString());

                pXmlWriter.WriteEndElement();

                this._writeMsgSuffixAndClose(pXmlWriter);
                // The base result is not used: once the writer is closed without an exception,
                // this method returns true.
                base.createMessage();
                
                bRetVal = true;
            }
            catch(System.Exception e)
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
                if(this.TPSyncClient != null)
                {
                    // Cleared before any parsing, so the marker is reset even when the body turns
                    // out to be malformed.
                    this.TPSyncClient.NextExpectedMessage = null;
                }

                bRetVal = XMLReader.ReadToFollowing("md");
                if(bRetVal)
                {
                    bRetVal = XMLReader.ReadToFollowing("proc_cnt");
                }
                if(bRetVal)
                {
                    string sVal = XMLReader.ReadElementString("proc_cnt");
                    try
                    {
                        // A non-numeric value throws and is swallowed here, so the method still
                        // returns true with ProcessCount unchanged; a missing md or proc_cnt
                        // element makes it return false instead.
                        this.ProcessCount = Convert.ToInt32(sVal);
                    }
                    catch
                    {}
                }
            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }

		#endregion
	}
}

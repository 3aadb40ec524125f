/*
 * Builds and reads the server's answer to a login: approval and trial flags, a key, a
 * communication timeout, the server version and an optional comment, each as its own element under
 * md. createMessage writes them in a fixed order. processMessage reads back only auth and version
 * and returns true unless an exception occurs.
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
	/// Summary description for TPC_Msg_LoginResponse.
	/// </summary>
	public class TPC_Msg_LoginResponse : TPC_Msg_Base
	{
		#region Private Data Members
		private bool m_bApproved;
		private bool m_bTrialMode;
        /// <summary>
        /// Settable only through the write-only Key property; createMessage writes it as the key
        /// element, and processMessage never sets it.
        /// </summary>
        private string m_sKey = null;
        /// <summary>
        /// Empty by default, which keeps the comment element out of the message.
        /// </summary>
        private string m_sComment = "";
        private string m_sServerVersion = "";
        private int m_nCommTimeout = 0;
        #endregion

		#region Class Constructors and Destructors
		public TPC_Msg_LoginResponse(ITPC_MsgHandler pOwner) : 
			base(pOwner)
		{
            MessageType = eTPC_MsgType.System;
            MessageID = eTPC_MsgID.LoginResponse;
		}
		#endregion

        #region Public Properties
        public int CommTimeout
        {
            get
            {
                return m_nCommTimeout;
            }
            set
            {
                m_nCommTimeout = value;
            }
        }
		public bool Approved
		{
			get
			{
				return m_bApproved;
			}
			set
			{
				m_bApproved = value;
			}
		}
        public bool TrialMode
        {
            get
            {
                return m_bTrialMode;
            }
            set
            {
                m_bTrialMode = value;
            }
        }
        public string Comment
        {
            get
            {
                return m_sComment;
            }
            set
            {
                m_sComment = value;
            }
        }
        public string ServerVersion
        {
            get
            {
                return m_sServerVersion;
            }
            set
            {
                m_sServerVersion = value;
            }
        }
		public string Key
		{
			set
			{
                m_sKey = value;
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
                pXmlWriter.WriteStartElement("md");

                // Flags are written as "1" or "0" through bool.GetHashCode; processMessage counts
                // only the exact text "1" as approved.
                pXmlWriter.WriteElementString("auth", Approved.GetHashCode().ToString());
                pXmlWriter.WriteElementString("trial", TrialMode.GetHashCode().ToString());
                pXmlWriter.WriteElementString("key", m_sKey);
                pXmlWriter.WriteElementString("comm_timeout", CommTimeout.ToString());
                // ServerVersion and Comment must not be null here: either would throw, which is
                // caught and logged, and the method returns false.
                pXmlWriter.WriteElementString("version", ServerVersion.ToString());

                // Only a non-empty comment is written, so a reader cannot rely on a comment
                // element being present.
                if(Comment.Length > 0)
                {
                    pXmlWriter.WriteElementString("comment", this.Comment);
                }
                pXmlWriter.WriteEndElement();

                this._writeMsgSuffixAndClose(pXmlWriter);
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
                    this.TPSyncClient.NextExpectedMessage = null;
                }
                
                bRetVal = XMLReader.ReadToFollowing("md");
                if(bRetVal)
                {
                    bRetVal = XMLReader.ReadToFollowing("auth");
                }
                if(bRetVal)
                {
                    string sVal = XMLReader.ReadElementString("auth");
                    try
                    {
                        // Any text other than "1", such as "true", leaves Approved false.
                        this.Approved = sVal.Equals("1");
                    }
                    catch
                    {}
                }
                if(bRetVal)
                {
                    // Scanning forward for version skips trial, key, comm_timeout and any comment,
                    // so those values are never read back; version must come after auth to be
                    // found.
                    bRetVal = XMLReader.ReadToFollowing("version");
                }
                if(bRetVal)
                {
                    this.ServerVersion = XMLReader.ReadElementString("version");
                }
                // Forcing true means a message missing md, auth or version still counts as
                // processed, with the matching properties left as they were.
                bRetVal = true;	// ignore optionality
            }
            catch(System.Exception e)
            {
                bRetVal = false;
                writeExceptionToLog(e);
            }

			return bRetVal;
		}
		#endregion

		#region Protected Methods
		#endregion
	}
}

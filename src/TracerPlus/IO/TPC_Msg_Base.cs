/*****************************************************************************************
 * Base message class for all of the Messages used for communications between the
 * SyncServer and the SyncClients. Also provides a set of utility functions
 * for handling errors, building XML fragments, and working with the message stream.
 *****************************************************************************************/
using System;
using System.Text;
using System.IO;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Each instance is one protocol message. It is either built into RawStreamData by
    /// createMessage for sending, or filled by load from received bytes and then interpreted by
    /// processMessage. Subclasses write their body between _openAndWriteMsgPrefix and
    /// _writeMsgSuffixAndClose, then call the base createMessage to rewind the stream and record
    /// its length.
    /// </summary>
    public class TPC_Msg_Base
    {
        private eTPC_MsgType m_eMessageType = eTPC_MsgType.Unassigned;
        private eTPC_MsgID m_eMessageID = eTPC_MsgID.Unassigned;
        /// <summary>
        /// Byte length of the message body; createHeaderMessage copies it into the header that
        /// announces this message.
        /// </summary>
        private int m_nLength = 0;
        private XmlTextReader m_pXMLReader = null;
        private MemoryStream m_pRawStreamData = null;
        private ITPC_MsgHandler m_pSyncClient = null;
        private MIROLIX_EventLogger m_pEventLogger = null;
        /// <summary>
        /// Reply produced by processing, such as the error message a header builds when it cannot
        /// dispatch.
        /// </summary>
        private TPC_Msg_Base m_pResponseMsg = null;

        public TPC_Msg_Base(ITPC_MsgHandler pOwner)
        {
            this.TPSyncClient = pOwner;
        }

      #region Properties

        public ITPC_MsgHandler TPSyncClient
        {
            get { return m_pSyncClient; }
            set
            {
                if (value != m_pSyncClient)
                {
                    m_pSyncClient = value;
                }
            }
        }

        public virtual int Length
        {
            get { return m_nLength; }
            set
            {
                if (value != m_nLength)
                {
                    m_nLength = value;
                }
            }
        }

        public eTPC_MsgType MessageType
        {
            get { return m_eMessageType; }
            set
            {
                if (value != m_eMessageType)
                {
                    m_eMessageType = value;
                }
            }
        }

        public eTPC_MsgID MessageID
        {
            get { return m_eMessageID; }
            set
            {
                if (value != m_eMessageID)
                {
                    m_eMessageID = value;
                }
            }
        }

        public XmlTextReader XMLReader
        {
            get { return m_pXMLReader; }
            set
            {
                if (value != m_pXMLReader)
                {
                    m_pXMLReader = value;
                }
            }
        }

        /// <summary>
        /// Created empty on first read, so it never returns null and writers can append to it
        /// directly.
        /// </summary>
        public MemoryStream RawStreamData
        {
            get 
            {
                if (m_pRawStreamData == null)
                {
                    m_pRawStreamData = new MemoryStream();
                }

                return m_pRawStreamData; 
            }
            set
            {
                if (value != m_pRawStreamData)
                {
                    m_pRawStreamData = value;
                }
            }
        }

        public MIROLIX_EventLogger EventLogger
        {
            get { return m_pEventLogger; }
            set { m_pEventLogger = value; }
        }

        public TPC_Msg_Base ResponseMessage
        {
            get { return m_pResponseMsg; }
            set { m_pResponseMsg = value; }
        }

      #endregion

      #region Public Functions

        /// <summary>
        /// A negative nDataLen means the whole array: load(buf, -1) on a 200-byte buffer reads all
        /// 200 bytes, while load(buf, 120) reads only the first 120. A length past the end of the
        /// array makes the MemoryStream constructor throw, which is logged, and the method returns
        /// false.
        /// </summary>
        public bool load(byte[] pXMLRawMessage, int nDataLen)
        {
            try
            {
                if (pXMLRawMessage == null)
                {
                    return false;
                }

                if (nDataLen < 0)
                {
                    nDataLen = pXMLRawMessage.Length;
                }

                // The stream wraps the caller's array instead of copying it, so that buffer must
                // stay unchanged until this message has been processed.
                MemoryStream pStream = new MemoryStream(pXMLRawMessage, 0, nDataLen);
                return this.load(pStream);
            }
            catch (Exception pSSException)
            {
                this.writeExceptionToLog(pSSException);
                return false;
            }
        }

        /// <summary>
        /// Only prepares a reader at the start of the data. Nothing is parsed until a subclass's
        /// processMessage walks the XML.
        /// </summary>
        public bool load(MemoryStream pXMLRawMessage)
        {
            bool bRV = false;
            try
            {
                if (pXMLRawMessage == null)
                {
                    return false;
                }

                this.RawStreamData = pXMLRawMessage;

                // Rewinding lets a stream that was just written be read from its beginning.
                pXMLRawMessage.Position = 0;
                this.XMLReader = new XmlTextReader(pXMLRawMessage);
                // A null resolver keeps the reader from fetching external DTDs or entities named
                // in received data.
                this.XMLReader.XmlResolver = null;
                this.XMLReader.WhitespaceHandling = WhitespaceHandling.None;
                bRV = true;
            }
            catch (Exception pSSException)
            {
                this.writeExceptionToLog(pSSException);
                bRV = false;
            }

            return bRV;
        }


        /// <summary>
        /// Must run after the body is written and flushed. It rewinds RawStreamData for sending and
        /// stores its byte count as Length. A stream over int.MaxValue bytes makes Convert.ToInt32
        /// throw, and the result is then false.
        /// </summary>
        public virtual bool createMessage()
        {
            bool bRV = false;
            try
            {
                this.RawStreamData.Position = 0;                
                this.Length = Convert.ToInt32(this.RawStreamData.Length);
                bRV = true;
            }
            catch (Exception pSSException)
            {
                this.writeExceptionToLog(pSSException);
                bRV = false;
            }
            return bRV;
        }

        /// <summary>
        /// Clears the owner's NextExpectedMessage, the slot a header fills with the message it
        /// announces, so nothing stays pending after this message.
        /// </summary>
        public virtual bool processMessage()
        {
            if (this.TPSyncClient != null)
            {
                this.TPSyncClient.NextExpectedMessage = null;
            }
            return true;
        }


        /// <summary>
        /// Call after createMessage, because the header copies this message's ID, type and current
        /// Length. For a 120-byte body the header carries len 0000000120. Returns null if building
        /// fails.
        /// </summary>
        public TPC_Msg_Header createHeaderMessage()
        {
            TPC_Msg_Header pRV = null;
            try
            {
                pRV = new TPC_Msg_Header(this.TPSyncClient);
                pRV.PendingMsgID = this.MessageID;
                pRV.PendingMsgType = this.MessageType;
                pRV.PendingMsgLength = this.Length;
                pRV.createMessage();
            }
            catch (Exception pSSException)
            {
                this.writeExceptionToLog(pSSException);
                pRV = null;
            }

            return pRV;
        }

        /// <summary>
        /// Does nothing without a logger. A failure inside the logger is swallowed, so logging
        /// never turns a handled error into a new exception.
        /// </summary>
        public void writeExceptionToLog(Exception e)
        {
            try
            {
                if (this.EventLogger != null)
                {
                    this.EventLogger.logException(e);
                }
            }
            catch
            {
            }
        }

        public void writeToErrorLog(string sLogMsg, eMIROLIX_SSLoggingLevel eErrorLevel)
        {
            try
            {
                if (this.EventLogger != null)
                {
                    this.EventLogger.logMessage(sLogMsg, eErrorLevel);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// ToArray copies the whole stream regardless of Position, and the bytes are decoded as
        /// UTF-8 for log output.
        /// </summary>
        public String getRawMessageAsString()
        {
            if (this.RawStreamData == null)
            {
                return "";
            }

            byte[] pMessageBytes = this.RawStreamData.ToArray();
            UTF8Encoding pEncoder = new UTF8Encoding();

            return pEncoder.GetString(pMessageBytes);
        }

      #endregion

      #region Protected Functions

        protected XmlWriter _openAndWriteMsgPrefix()
        {
            return this._openAndWriteMsgPrefix(true);
        }

        /// <summary>
        /// Leaves the msg element open for the subclass to add its body. Returns null if the writer
        /// cannot be created.
        /// </summary>
        protected XmlWriter _openAndWriteMsgPrefix(bool bCheckForCharacters)
        {
            XmlWriter pRV = null;

            try
            {
                XmlWriterSettings ws = new XmlWriterSettings();
                // When bCheckForCharacters is false, characters that are invalid in XML are
                // written instead of raising an error.
                ws.CheckCharacters = bCheckForCharacters;
                ws.Indent = false;
                ws.IndentChars = "";
                // No indentation or newlines keeps the output byte count fixed to the content,
                // matching the length sent in the header. Line breaks inside values are kept as
                // character references, so they reach the reader unchanged.
                ws.NewLineChars = "";
                ws.NewLineHandling = NewLineHandling.Entitize;
                ws.OmitXmlDeclaration = true;
                ws.ConformanceLevel = ConformanceLevel.Fragment;
                ws.Encoding = System.Text.Encoding.ASCII;

                // The writer appends to RawStreamData at its current position, so a message is
                // built once per instance.
                pRV = XmlWriter.Create(this.RawStreamData, ws);

                pRV.WriteStartElement("msg");
                // For an enum backed by int, GetHashCode returns its numeric value, and the 000
                // format pads it to three digits: a value of 7 is written as "007".
                pRV.WriteAttributeString("type", String.Format("{0:000}", this.MessageType.GetHashCode()));
                pRV.WriteAttributeString("id", String.Format("{0:000}", this.MessageID.GetHashCode()));
            }
            catch (Exception pSSException)
            {
                this.writeExceptionToLog(pSSException);
                pRV = null;
            }
            
            return pRV;
        }

        /// <summary>
        /// Closes the msg element opened by the prefix and flushes. The flush must happen before
        /// base.createMessage measures the stream. The writer is not disposed.
        /// </summary>
        protected void _writeMsgSuffixAndClose(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
            }
            catch (Exception pSSException)
            {               
                this.writeExceptionToLog(pSSException);
            }
        }

      #endregion

    }
}

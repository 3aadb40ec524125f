/*
 * Builds and parses two XML message kinds: a response that carries one last-login text, and a
 * command request that carries a type, reader id, group id, device name and two descriptions. Each
 * createMessage writes its payload under md, between the prefix and suffix written by shared
 * helpers, and then calls the base createMessage. Each processMessage clears TPSyncClient's
 * NextExpectedMessage and then moves XMLReader forward through msg and md to its payload. The
 * reader only moves forward, so elements must arrive in the order they are written. When a single
 * field fails to parse, it falls back to a default instead of failing the whole message.
 */
using System;
using System.Xml;

using MIROLIX.Helpers;
using MIROLIX.Net;

namespace MIROLIX.TracerPlus.IO
{
  /// <summary>
  /// Carries one text field, Message, which round-trips through a single lastloginmsg element under
  /// md.
  /// </summary>
  public class TPC_Msg_CommandResponse_DeviceLastLoginMsg : TPC_Msg_Base
  {
    /// <summary>
    /// Starts as an empty string, so Message is null only if a caller assigns null.
    /// </summary>
    private string m_sMessage = "";
    #region Properties
    public string Message
    {
      get { return m_sMessage; }
      set { m_sMessage = value; }
    }
    #endregion

    #region Constructor
    public TPC_Msg_CommandResponse_DeviceLastLoginMsg(ITPC_MsgHandler pOwner)
      : base(pOwner)
    {
      MessageType = eTPC_MsgType.System;
      MessageID = eTPC_MsgID.DeviceLastLoginMsgResponse;
    }
    #endregion

    #region Create Message
    public override bool createMessage()
    {
      bool bRet = false;
      try
      {
        // create our message
        XmlWriter xmlWriter = _openAndWriteMsgPrefix();
        // The payload is md > lastloginmsg, and WriteString escapes markup: a Message of a<b is
        // written as a&lt;b and is read back as a<b.
        xmlWriter.WriteStartElement("md");
        xmlWriter.WriteStartElement("lastloginmsg");
        xmlWriter.WriteString(this.Message);
        xmlWriter.WriteEndElement();

        // Closes md, pairing with the start element at the top of the payload.
        xmlWriter.WriteEndElement();
        _writeMsgSuffixAndClose(xmlWriter);
        // Runs only after the suffix helper has closed the writer; any exception before this point
        // skips it, is logged, and makes the method return false.
        base.createMessage();
        bRet = true;
      }
      catch (Exception ex)
      {
        writeExceptionToLog(ex);
        bRet = false;
      }
      return bRet;
    }
    #endregion

    #region Process Message
    public override bool processMessage()
    {
      bool bRet = false;
      try
      {
        // Cleared before any parsing, so it is reset even when the reader is missing or the
        // payload is malformed.
        if (this.TPSyncClient != null)
        {
          this.TPSyncClient.NextExpectedMessage = null;
        }
        if (this.XMLReader == null)
        {
          writeToErrorLog("XMLReader unassigned in message[TPC_Msg_CommandResponse_StartStopDevice.ProcessMessage]",
                          eMIROLIX_SSLoggingLevel.Warning);
          // Apart from an exception, this is the only path that returns false.
          return false;
        }
        // We start after the def element. if you include def, the compare functions
        // in TPC_MsgHandler will fail.

        // And Move ahead to the MsgEnv section
        bRet = this.XMLReader.ReadToFollowing("msg");
        if (bRet == true)
        {
          // And Move ahead to the MsgData section
          bRet = this.XMLReader.ReadToFollowing("md");
        }
        if (bRet == true)
        {
          // If msg, md or lastloginmsg is absent, bRet becomes false, the read is skipped and
          // Message keeps its earlier value.
          bRet = this.XMLReader.ReadToFollowing("lastloginmsg");
        }
        if (bRet == true)
        {
          try
          {
            // ReadString returns the element's text content; if it throws, Message becomes empty
            // rather than the whole message failing.
            string message = this.XMLReader.ReadString();
            this.Message = message;
          }
          catch
          {
            this.Message = "";
          }
        }
        // Forced to true so that a missing section still counts as processed; only the outer catch
        // reports false.
        bRet = true;
      }
      catch (Exception ex)
      {
        bRet = false;
        writeExceptionToLog(ex);
      }
      return bRet;
    }
    #endregion
  }

  #region client -> server
  /// <summary>
  /// Asks for a command of CommandType for a reader id, group id and device name, with two
  /// descriptive strings; -1 marks an id that was never set or failed to parse.
  /// </summary>
  public class TPC_Msg_CommandRequest : TPC_Msg_Base
  {
    private int m_nReaderId = -1;
    private int m_nGroupId = -1;
    private string m_sDeviceName = "";
    private string m_sCommandDescription = "";
    private string m_sStartDescription = "";
    /// <summary>
    /// Has no initializer, so it starts at the enum's zero value until it is assigned or parsed.
    /// </summary>
    private eTPC_CommandRequestType m_eCommandType;

    #region Properties
    public int ReaderId
    {
      get { return m_nReaderId; }
      set
      {
        if (value != m_nReaderId)
        {
          m_nReaderId = value;
        }
      }
    }
    public int GroupId
    {
      get { return m_nGroupId; }
      set
      {
        if (value != m_nGroupId)
        {
          m_nGroupId = value;
        }
      }
    }
    public string DeviceName
    {
      get { return m_sDeviceName; }
      set
      {
        if (value != m_sDeviceName)
        {
          m_sDeviceName = value;
        }
      }
    }

    public string CommandDescription
    {
      get { return m_sCommandDescription; }
      set
      {
        if (m_sCommandDescription != value)
        {
          m_sCommandDescription = value;
        }
      }
    }
    public string StartDescription
    {
      get { return m_sStartDescription; }
      set
      {
        if (m_sStartDescription != value)
        {
          m_sStartDescription = value;
        }
      }
    }
    public eTPC_CommandRequestType CommandType
    {
      get { return m_eCommandType; }
      set { m_eCommandType = value; }
    }
    #endregion

    #region Constructor
    public TPC_Msg_CommandRequest(ITPC_MsgHandler pOwner)
      : base(pOwner)
    {
      MessageType = eTPC_MsgType.System;
      MessageID = eTPC_MsgID.CommandRequest;
    }
    #endregion

    #region Create Message
    public override bool createMessage()
    {
      bool bRet = false;
      try
      {
        // create our message
        XmlWriter xmlWriter = _openAndWriteMsgPrefix();
        // Writes md > opts > type, id, groupid, name, description, startevent. The inner braces
        // are only scope blocks, and opts is not closed until after startevent, so description and
        // startevent also sit inside opts.
        xmlWriter.WriteStartElement("md");
        {
          xmlWriter.WriteStartElement("opts");
          {
            // The enum is written as its integer: a CommandType with value 2 and ReaderId 5 gives
            // <type>2</type><id>5</id>, and an unset group gives <groupid>-1</groupid>.
            xmlWriter.WriteElementString("type",
                                         ((int)CommandType).ToString());
            xmlWriter.WriteElementString("id",
                                         ReaderId.ToString());

            xmlWriter.WriteElementString("groupid",
                                         GroupId.ToString());

            xmlWriter.WriteElementString("name",
                                          DeviceName);
          }
          xmlWriter.WriteElementString("description",
                                       CommandDescription);

          xmlWriter.WriteElementString("startevent",
                                       StartDescription);

          // Closes opts; the next end element closes md.
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
        _writeMsgSuffixAndClose(xmlWriter);
        base.createMessage();
        bRet = true;
      }
      catch (Exception ex)
      {
        writeExceptionToLog(ex);
        bRet = false;
      }
      return bRet;
    }
    #endregion

    #region Process Message
    public override bool processMessage()
    {
      bool bRet = false;
      try
      {
        if (this.TPSyncClient != null)
        {
          this.TPSyncClient.NextExpectedMessage = null;
        }
        if (this.XMLReader == null)
        {
          writeToErrorLog("XMLReader unassigned in message[MIROLIX_SSMessage_System_DeleteData.ProcessMessage]",
                          eMIROLIX_SSLoggingLevel.Warning);
          return false;
        }
        // We start after the def element. if you include def, the compare functions
        // in TPC_MsgHandler will fail.

        // And Move ahead to the MsgEnv section
        bRet = this.XMLReader.ReadToFollowing("msg");
        if (bRet == true)
        {
          // And Move ahead to the MsgData section
          bRet = this.XMLReader.ReadToFollowing("md");
        }
        if (bRet == true)
        {
          bRet = this.XMLReader.ReadToFollowing("opts");
        }
        if (bRet == true)
        {
          bRet = this.XMLReader.ReadToFollowing("type");
        }

        if (bRet == true)
        {
          try
          {
            // The default is set before reading, so a missing or non-numeric type leaves
            // GetDeviceList. The cast does not check range, so a type of 99 yields an enum value
            // that has no name.
            this.CommandType = eTPC_CommandRequestType.GetDeviceList;
            string sType = this.XMLReader.ReadElementString("type");
            this.CommandType = (eTPC_CommandRequestType)Convert.ToInt32(sType);
          }
          catch
          {
            this.CommandType = eTPC_CommandRequestType.GetDeviceList;
          }

          try
          {
            // ReadElementString consumes elements in document order, so id, groupid, name,
            // description and startevent must follow type in the same sequence that createMessage
            // writes them.
            string sId = this.XMLReader.ReadElementString("id");
            this.ReaderId = Convert.ToInt32(sId);
          }
          catch
          {
            // A non-numeric id such as abc makes Convert.ToInt32 throw, and ReaderId is reset to
            // -1; groupid is handled the same way below.
            this.ReaderId = -1;
          }
          try
          {
            string sGroupId = this.XMLReader.ReadElementString("groupid");
            GroupId = Convert.ToInt32(sGroupId);
          }
          catch
          {
            this.GroupId = -1;
          }
          try
          {
            // If this read fails, DeviceName keeps its previous value, which is empty for a new
            // message; the two descriptions behave the same way.
            string sDevice = this.XMLReader.ReadElementString("name");
            this.DeviceName = sDevice;
          }
          catch
          { }

          try
          {
            this.CommandDescription = this.XMLReader.ReadElementString("description");
          }
          catch
          { }
          try
          {
            this.StartDescription = this.XMLReader.ReadElementString("startevent");
          }
          catch
          { }
        }
        // Returns true whether or not opts and type were found; the fields simply keep their
        // defaults.
        bRet = true;
      }
      catch (Exception ex)
      {
        bRet = false;
        writeExceptionToLog(ex);
      }
      return bRet;
    }
    #endregion
  }
  #endregion
}

/*
 * Turns a list of devices into one XML response and rebuilds that list from an incoming one.
 * createMessage writes each entry of DeviceList as a device element, with its fields as attributes
 * and its name as text. processMessage clears TPSyncClient's NextExpectedMessage, walks to
 * devicelist and appends one new device object per element to DeviceList. Neither method reads or
 * writes Tag, ReaderIdId, GroupId or SyncProcessList.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using MIROLIX.Helpers;
using MIROLIX.Net;
using MIROLIX.IO;

namespace MIROLIX.TracerPlus.IO
{
  public class TPC_Msg_CommandResponse_DeviceList : TPC_Msg_Base
  {
    private object m_pTag;
    /// <summary>
    /// Both list getters create an empty list on first use, so they never return null; a null
    /// assigned through a setter is replaced by a new list on the next get.
    /// </summary>
    private List<MIROLIX_SyncProcess> m_aSyncProcessList;
    private List<MIROLIX_Device_IP> m_aDeviceList;
    private int m_nReaderIdId = -1;
    private int m_nGroupId = -1;


    #region properties
    public int ReaderIdId
    {
      get { return m_nReaderIdId; }
      set
      {
        if (value != m_nReaderIdId)
        {
          m_nReaderIdId = value;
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
    public object Tag
    {
      get { return m_pTag; }
      set
      {
        if (value != m_pTag)
        {
          m_pTag = value;
        }
      }
    }
    public List<MIROLIX_SyncProcess> SyncProcessList
    {
      get
      {
        if (m_aSyncProcessList == null)
        {
          m_aSyncProcessList = new List<MIROLIX_SyncProcess>();
        }
        return m_aSyncProcessList;
      }
      set
      {
        if (value != m_aSyncProcessList)
        {
          m_aSyncProcessList = value;
        }
      }
    }
    public List<MIROLIX_Device_IP> DeviceList
    {
      get
      {
        if (this.m_aDeviceList == null)
        {
          m_aDeviceList = new List<MIROLIX_Device_IP>();
        }
        return m_aDeviceList;
      }
      set
      {
        if (value != m_aDeviceList)
        {
          m_aDeviceList = value;
        }
      }
    }
    #endregion

    #region Constructor
    public TPC_Msg_CommandResponse_DeviceList(ITPC_MsgHandler pOwner)
      : base(pOwner)
    {
      MessageType = eTPC_MsgType.System;
      MessageID = eTPC_MsgID.DeviceListResponse;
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
        xmlWriter.WriteStartElement("md");
        xmlWriter.WriteStartElement("devicelist");
        foreach (MIROLIX_Device_IP device in this.DeviceList)
        {
          xmlWriter.WriteStartElement("device");
          // id is the device's position as found by IndexOf, so three distinct devices get 0, 1
          // and 2. On read this value goes into DeviceId.
          xmlWriter.WriteAttributeString("id", this.DeviceList.IndexOf(device).ToString());
          xmlWriter.WriteAttributeString("groupid", device.GroupId.ToString());
          xmlWriter.WriteAttributeString("comment", device.Comment);
          // Started is written as True or False, which is the form Convert.ToBoolean accepts when
          // the message is read back.
          xmlWriter.WriteAttributeString("active", device.Started.ToString());
          xmlWriter.WriteAttributeString("host", device.HostName);
          xmlWriter.WriteAttributeString("port", device.Port.ToString());
          xmlWriter.WriteAttributeString("type", device.DeviceType);
          // The name goes in as element text, escaped by the writer, and comes back through
          // ReadString.
          xmlWriter.WriteString(device.Name);
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();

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
          bRet = this.XMLReader.ReadToFollowing("devicelist");
        }
        if (bRet == true)
        {
          string sName;
          try
          {
            // The first device is found anywhere after devicelist; each later one is searched for
            // as a sibling of the previous one.
            for (bRet = this.XMLReader.ReadToFollowing("device");
                 bRet;
                 bRet = this.XMLReader.ReadToNextSibling("device"))
            {
              if (!bRet)
              {
                break;
              }
              string sId        = this.XMLReader.GetAttribute("id");
              string sGroupId   = this.XMLReader.GetAttribute("groupid");
              string sComment   = this.XMLReader.GetAttribute("comment");
              string sActive    = this.XMLReader.GetAttribute("active");
              string sHostName  = this.XMLReader.GetAttribute("host");
              string sHostPort  = this.XMLReader.GetAttribute("port");
              string sType      = this.XMLReader.GetAttribute("type");
              // All attributes are read before this call because ReadString moves the reader off
              // the device element.
              sName             = this.XMLReader.ReadString();

              MIROLIX_Device_IP device = new MIROLIX_Device_IP();
              device.Name       = sName; 
              // A missing attribute becomes 0 or false through Convert.ToInt32 and
              // Convert.ToBoolean, but UInt32.Parse below throws on a missing or non-numeric port.
              device.DeviceId   = Convert.ToInt32(sId);
              device.GroupId    = Convert.ToInt32(sGroupId);
              device.Comment    = sComment;
              device.Started    = Convert.ToBoolean(sActive);
              device.HostName   = sHostName;
              device.Port       = UInt32.Parse(sHostPort);
              device.DeviceType = sType;

              // Appends to whatever the list already holds. If any conversion above throws, for
              // example port="x", the empty catch ends the loop; devices added before that stay in
              // the list and the method still returns true.
              this.DeviceList.Add(device);
            }
          }
          catch
          { }
        }
        // As in the other messages, the result is true unless the reader was unset or the outer
        // code threw.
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
}

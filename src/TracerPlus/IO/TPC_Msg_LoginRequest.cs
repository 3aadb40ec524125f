/*
 * Carries a device's login details as attributes of one client element under md: manufacturer,
 * model, OS type and version, software version, ID, registration code, screen size and three
 * flags. createMessage writes the full attribute set and returns whatever the base createMessage
 * returns. processMessage walks msg, md and client in that order and reads the attributes back,
 * falling back to defaults for numbers and flags that are absent or unparsable. The flags travel
 * as "1" or "0", because in .NET a bool's GetHashCode is 1 for true and 0 for false.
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
	/// Summary description for TPC_Msg_LoginRequest.
	/// </summary>
	public class TPC_Msg_LoginRequest : TPC_Msg_Base
	{
		#region Private Data Members
		/// <summary>
		/// Zero is also the value processMessage stores when the screen attribute is missing or is
		/// not an integer.
		/// </summary>
		private int m_nScreenHeight = 0;
		private int m_nScreenWidth = 0;
		private bool m_bKeepAliveRequest = false;
		private bool m_bLiveMode = false;
		private string m_sDeviceManuf = "";
		private string m_sDeviceModel = "";
		private string m_sDeviceOSType = "";
		private string m_sDeviceOSVersion = "";
		private string m_sDeviceTPVersion = "";
		private string m_sDeviceID = "";
		private string m_sRegistrationCode = "";
		/// <summary>
		/// Defaults to true, unlike the other two flags; processMessage uses the same true fallback
		/// when encr_sup cannot be read.
		/// </summary>
		private bool m_bEncryptionSupported = true;
		#endregion

		#region Class Constructors and Destructors
		public TPC_Msg_LoginRequest(ITPC_MsgHandler pOwner) : 
			base(pOwner)
		{
			MessageType = eTPC_MsgType.System;
			MessageID = eTPC_MsgID.LoginRequest;
		}
		#endregion

		#region Public Properties
		public string DeviceManuf
		{
			get
			{
				return m_sDeviceManuf;
			}
			set
			{
				m_sDeviceManuf = value;
			}
		}
		public string DeviceModel
		{
			get
			{
				return m_sDeviceModel;
			}
			set
			{
				m_sDeviceModel = value;
			}
		}		
		public string DeviceOSType
		{
			get
			{
				return m_sDeviceOSType;
			}
			set
			{
				m_sDeviceOSType = value;
			}
		}
		public string DeviceOSVersion
		{
			get
			{
				return m_sDeviceOSVersion;
			}
			set
			{
				m_sDeviceOSVersion = value;
			}
		}
		public string DeviceTPVersion
		{
			get
			{
				return m_sDeviceTPVersion;
			}
			set
			{
				m_sDeviceTPVersion = value;
			}
		}
		public string DeviceID
		{
			get
			{
				return m_sDeviceID;
			}
			set
			{
				m_sDeviceID = value;
			}
		}
		public string DeviceRegistrationCode
		{
			get
			{
				return m_sRegistrationCode;
			}
			set
			{
				m_sRegistrationCode = value;
			}
		}
		public int DeviceScreenWidth
		{
			get
			{
				return m_nScreenWidth;
			}
			set
			{
				m_nScreenWidth = value;
			}
		}
		public int DeviceScreenHeight
		{
			get
			{
				return m_nScreenHeight;
			}
			set
			{
				m_nScreenHeight = value;
			}
		}
		public bool KeepAliveRequest
		{
			get
			{
				return m_bKeepAliveRequest;
			}
			set
			{
				m_bKeepAliveRequest = value;
			}
		}
		public bool LiveMode
		{
			get
			{
				return m_bLiveMode;
			}
			set
			{
				m_bLiveMode = value;
			}
		}

		public bool EncryptionSupported
		{
			get
			{
				return m_bEncryptionSupported;
			}
			set
			{
				m_bEncryptionSupported = value;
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
                pXmlWriter.WriteStartElement("client");

                // These attribute names must match the GetAttribute names in processMessage;
                // renaming only one side makes the reader get nothing for that field.
                pXmlWriter.WriteAttributeString("d_mnf", this.DeviceManuf);
                pXmlWriter.WriteAttributeString("d_mdl", this.DeviceModel);
                pXmlWriter.WriteAttributeString("d_os", this.DeviceOSType);
                pXmlWriter.WriteAttributeString("d_osv", this.DeviceOSVersion);
                pXmlWriter.WriteAttributeString("d_tpv", this.DeviceTPVersion);
                pXmlWriter.WriteAttributeString("d_id", this.DeviceID);
                pXmlWriter.WriteAttributeString("d_reg", this.DeviceRegistrationCode);
                pXmlWriter.WriteAttributeString("d_scrnw", this.DeviceScreenWidth.ToString());
                pXmlWriter.WriteAttributeString("d_scrnh", this.DeviceScreenHeight.ToString());
                // GetHashCode turns each flag into "1" for true or "0" for false, and the reading
                // side passes that text to StringToBool.
                pXmlWriter.WriteAttributeString("conn_keepalive", this.KeepAliveRequest.GetHashCode().ToString());
                pXmlWriter.WriteAttributeString("live", this.LiveMode.GetHashCode().ToString());
                pXmlWriter.WriteAttributeString("encr_sup", this.EncryptionSupported.GetHashCode().ToString());
                
                // Closes client; the next WriteEndElement closes md, and both must be closed
                // before the suffix is written.
                pXmlWriter.WriteEndElement();

                pXmlWriter.WriteEndElement();
                this._writeMsgSuffixAndClose(pXmlWriter);
                // Unlike most messages here, the base result becomes this method's result, so a
                // base failure returns false without any exception being raised.
                bRetVal = base.createMessage();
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
                    // Cleared first, so the marker is reset whatever the outcome of parsing.
                    this.TPSyncClient.NextExpectedMessage = null;
                }
                // ReadToFollowing only moves forward, so client must come after md, which must
                // come after msg; if any of them is missing, the method returns false and no
                // property is changed.
                bRetVal = XMLReader.ReadToFollowing("msg");
                if(bRetVal)
                {
                    bRetVal = XMLReader.ReadToFollowing("md");
                }
                if(bRetVal)
                {
                    bRetVal = XMLReader.ReadToFollowing("client");
                }
                if(bRetVal)
                {
                    // GetAttribute returns null for an absent attribute, so these string
                    // properties can become null rather than keep their empty-string defaults.
                    this.DeviceManuf = XMLReader.GetAttribute("d_mnf");
                    this.DeviceModel = XMLReader.GetAttribute("d_mdl");
                    this.DeviceOSType = XMLReader.GetAttribute("d_os");
                    this.DeviceOSVersion = XMLReader.GetAttribute("d_osv");
                    this.DeviceTPVersion = XMLReader.GetAttribute("d_tpv");
                    this.DeviceID = XMLReader.GetAttribute("d_id");
                    this.DeviceRegistrationCode = XMLReader.GetAttribute("d_reg");
                    try
                    {
                        // Convert.ToInt32 maps a missing (null) attribute to 0 and throws on text
                        // such as "wide", which the catch also turns into 0; "480" gives 480.
                        this.DeviceScreenWidth = Convert.ToInt32(XMLReader.GetAttribute("d_scrnw"));
                    }
                    catch
                    {
                        this.DeviceScreenWidth = 0;
                    }
                    try
                    {
                        this.DeviceScreenHeight = Convert.ToInt32(XMLReader.GetAttribute("d_scrnh"));
                    }
                    catch
                    {
                        this.DeviceScreenHeight = 0;
                    }
                    string sVal = "";
                    try
                    {
                        sVal = (XMLReader.GetAttribute("conn_keepalive"));
                        // The second argument to StringToBool is false here and for live but true
                        // for encr_sup, matching each catch block's fallback value.
                        this.KeepAliveRequest = MIROLIX_GenHelper.StringToBool(sVal, false);
                    }
                    catch
                    {
                        this.KeepAliveRequest = false;
                    }
                    sVal = "";
                    try
                    {
                        sVal = (XMLReader.GetAttribute("live"));
                        this.LiveMode = MIROLIX_GenHelper.StringToBool(sVal, false);
                    }
                    catch
                    {
                        this.LiveMode = false;
                    }

                    sVal = "";
                    try
                    {
                        sVal = (XMLReader.GetAttribute("encr_sup"));
                        // A peer that omits encr_sup is handled with the same true that the field
                        // starts with.
                        this.EncryptionSupported = MIROLIX_GenHelper.StringToBool(sVal, true);
                    }
                    catch
                    {
                        this.EncryptionSupported = true;
                    }
                }
            }
            catch(System.Exception e)
            {
                // Only an exception outside the per-attribute try blocks reaches here; failures
                // while parsing the attributes above are absorbed, and the method still returns
                // true.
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

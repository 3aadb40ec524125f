/*
 * Alerts for one sync process are kept in a bindable list, hooked to its data sets, and written to
 * and read from XML. MIROLIX_Alert_Mgr numbers each alert and subscribes its onAlert to the
 * AlertEvent of the process's source and destination data sets. When either data set raises that
 * event, the alert checks the event result against its Condition in _evaluate. If the check
 * passes, it hands the event to the source data set's onAlert. Loading goes through
 * addAlert(eType), so reloaded alerts are subscribed again and get fresh IDs rather than the
 * written id attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MIROLIX.IO;
using MIROLIX.Helpers;

namespace MIROLIX.Data
{
    /// <summary>
    /// Holds the alert type and an untyped result for an alert event; both are set once in the
    /// constructor and are read-only afterwards.
    /// </summary>
    public class MIROLIX_Alert_EventArgs : EventArgs
    {
        private eMIROLIX_AlertType m_eEventType;
        private object m_pResult;

        public eMIROLIX_AlertType EventType
        {
            get { return m_eEventType; }
        }
        public object Result
        {
            get { return m_pResult; }
        }

        public MIROLIX_Alert_EventArgs(eMIROLIX_AlertType eType, object pResult)
        {
            m_eEventType = eType;
            m_pResult = pResult;
        }
    }

    public class MIROLIX_Alert_Mgr
    {
        public static String XML_ELE_ALERTS = "alerts";
        public static String XML_ELE_ALERT = "alert";

        /// <summary>
        /// Created on first read of Alerts, so callers never see null; as a BindingList, controls
        /// bound to it see each add and remove.
        /// </summary>
        private System.ComponentModel.BindingList<MIROLIX_Alert> m_aAlerts;
        private MIROLIX_SyncProcess m_pProcess;

        public System.ComponentModel.BindingList<MIROLIX_Alert> Alerts
        {
            get
            {
                if (m_aAlerts == null)
                {
                    m_aAlerts = new System.ComponentModel.BindingList<MIROLIX_Alert>();
                }
                return m_aAlerts;
            }
        }

        public MIROLIX_Alert_Mgr(MIROLIX_SyncProcess pParent)
        {
            m_pProcess = pParent;
        }
        /// <summary>
        /// Returns null and adds nothing when the manager has no process. Otherwise it subscribes
        /// the alert to each data set present at this moment, before the ID is assigned and the
        /// alert is listed.
        /// </summary>
        public MIROLIX_Alert addAlert(eMIROLIX_AlertType eType)
        {
            if ( m_pProcess == null )
            {
                return null;
            }
            MIROLIX_Alert pAlert = new MIROLIX_Alert(m_pProcess);
            pAlert.AlertType = eType;

            if ( m_pProcess.DataSet_Source != null )
            {
                // The new alert evaluates its own condition for each data set event.
                m_pProcess.DataSet_Source.AlertEvent += new MIROLIX_OnAlert(pAlert.onAlert);
            }

            if (m_pProcess.DataSet_Dest != null)
            {
                m_pProcess.DataSet_Dest.AlertEvent += new MIROLIX_OnAlert(pAlert.onAlert);
            }

            return addAlert(pAlert);
        }

        /// <summary>
        /// Overwrites any ID the alert already had. An empty list gives ID 1. Alerts passed
        /// straight to this overload are listed but not subscribed to any data set event.
        /// </summary>
        public MIROLIX_Alert addAlert(MIROLIX_Alert pAlert)
        {
            if (pAlert == null)
            {
                return null;
            }

            // The new ID is one more than the highest in use, so with alerts 1, 2, 3 and 2
            // removed, the next gets 4.
            pAlert.ID = 1;
            foreach (MIROLIX_Alert pExisting in Alerts)
            {
                pAlert.ID = Math.Max(pAlert.ID, pExisting.ID + 1);
            }
            Alerts.Add(pAlert);
            return pAlert;
        }

        /// <summary>
        /// Does nothing for an alert that is not in the list. Unsubscribing with a new delegate
        /// works because delegates with the same target and method compare equal; a data set
        /// replaced since the alert was added simply has nothing to remove.
        /// </summary>
        public void removeAlert(MIROLIX_Alert pAlert)
        {
            if (Alerts.Contains(pAlert))
            {
                Alerts.Remove(pAlert);
                // Detached where addAlert(eType) attached it, so a removed alert passes no events on.
                if ((m_pProcess != null) && (m_pProcess.DataSet_Source != null))
                {
                    m_pProcess.DataSet_Source.AlertEvent -= new MIROLIX_OnAlert(pAlert.onAlert);
                }
                if ((m_pProcess != null) && (m_pProcess.DataSet_Dest != null))
                {
                    m_pProcess.DataSet_Dest.AlertEvent -= new MIROLIX_OnAlert(pAlert.onAlert);
                }
            }
        }

        /// <summary>
        /// Writes the alerts element with one child for each alert.
        /// </summary>
        public void toXml(System.Xml.XmlWriter pXmlDest)
        {
            if (pXmlDest == null)
            {
                return;
            }
            pXmlDest.WriteStartElement(XML_ELE_ALERTS);
            foreach (MIROLIX_Alert pAlert in Alerts)
            {
                pAlert.toXml(pXmlDest);
            }
            pXmlDest.WriteEndElement();
        }

        /// <summary>
        /// Reads each alert child of the alerts element back through addAlert.
        /// </summary>
        public void fromXml(System.Xml.XmlNode pNode)
        {
            if (pNode == null)
            {
                return;
            }
            foreach (System.Xml.XmlNode pChild in pNode.ChildNodes)
            {
                // The element name must match exactly, including case; other children are skipped.
                if (pChild.Name.Equals(XML_ELE_ALERT))
                {
                    // The type attribute is read before the alert exists because addAlert needs
                    // it; DataInsert_Dest is passed as the fallback. pAlert.fromXml then reads the
                    // same attribute again.
                    MIROLIX_Alert pAlert = addAlert((eMIROLIX_AlertType)MIROLIX_XmlHelper.AttributeAsEnum(pChild, MIROLIX_Alert.XML_ATTRIB_ALERTTYPE, typeof(eMIROLIX_AlertType), eMIROLIX_AlertType.DataInsert_Dest));
                    if (pAlert != null)
                    {
                        pAlert.fromXml(pChild);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A MIROLIX alert handles data and/or activity if 
    /// the alert conditions are met
    /// </summary>
    public class MIROLIX_Alert
    {
        public static String XML_ATTRIB_ALERTID = "id";
        public static String XML_ATTRIB_ALERTNAME = "name";
        public static String XML_ATTRIB_ALERTTYPE = "type";
        public static String XML_ATTRIB_CONDITION = "condition";
        public static String XML_ATTRIB_PROCESSID = "processid";

        private MIROLIX_SyncProcess m_pProcess;
        private MIROLIX_DataSet m_pDataSet;
        private eMIROLIX_AlertType m_eAlertType;
        private string m_sAlertName = "(new alert)";
        private object m_pCondition;
        /// <summary>
        /// Stays -1 until the manager assigns an ID in addAlert.
        /// </summary>
        private int m_nId = -1;
        private Type m_tAlertType;
        public event MIROLIX_OnAlert OnAlert;

        public int ID
        {
            get { return m_nId; }
            set { m_nId = value; }
        }

        public String AlertName
        {
            get { return m_sAlertName; }
            set { m_sAlertName = value; }
        }

        public object Condition
        {
            get { return m_pCondition; }
            set { m_pCondition = value; }
        }

        public MIROLIX_DataSet DataSet
        {
            set { m_pDataSet = value; }
        }

        public eMIROLIX_AlertType AlertType
        {
            get { return m_eAlertType; }
            set { m_eAlertType = value; }
        }

        public MIROLIX_Alert(MIROLIX_SyncProcess pParent)
        {
            m_pProcess = pParent;
        }


        /// <summary>
        /// Passes an alert on to the source data set of the process
        /// when the alert condition is met.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eEventInfo"></param>
        public void onAlert(object sender, MIROLIX_DataSet_EventArgs eEventInfo)
        {
            // An alert without a process neither evaluates nor forwards. The event is forwarded to
            // the source data set even when it came from the destination data set.
            if ( m_pProcess == null )
            {
                return;
            }

            if (_evaluate(eEventInfo) == false)
            {
                return;
            }

            if (m_pProcess.DataSet_Source != null)
            {
                m_pProcess.DataSet_Source.onAlert(sender, eEventInfo);
            }
        }

        /// <summary>
        /// Compares an integer result of the event with the condition;
        /// any other result passes.
        /// </summary>
        /// <param name="eEventInfo"></param>
        /// <returns></returns>
        private bool _evaluate(MIROLIX_DataSet_EventArgs eEventInfo  )
        {
            // Expects a non-null argument. Worked cases: with result 5, condition 5 passes,
            // condition "5" passes and condition "7" fails. With result "x" every condition
            // passes, and with an int result a null condition, or one of any type other than int
            // or string, also passes.
            bool bRtn = true;

            if (eEventInfo.Result is int)
            {
                if (Condition is int)
                {
                    if ((int)eEventInfo.Result != (int)Condition)
                    {
                        bRtn = false;
                    }
                }
                else if (Condition is string)
                {
                    // A non-numeric condition string matches no result.
                    int nCondition;
                    if (!Int32.TryParse(Condition as string, out nCondition) || ((int)eEventInfo.Result != nCondition))
                    {
                        bRtn = false;
                    }
                }
            }
            return bRtn;
        }

        public  void toXml(System.Xml.XmlWriter pXmlDest)
        {
            if ( pXmlDest == null )
            {
                return;
            }

            pXmlDest.WriteStartElement(MIROLIX_Alert_Mgr.XML_ELE_ALERT);
            pXmlDest.WriteAttributeString(MIROLIX_Alert.XML_ATTRIB_ALERTID, ID.ToString());
            pXmlDest.WriteAttributeString(MIROLIX_Alert.XML_ATTRIB_ALERTNAME, AlertName);
            // A condition that was never set is written empty.
            pXmlDest.WriteAttributeString(MIROLIX_Alert.XML_ATTRIB_CONDITION, Convert.ToString(Condition));
            pXmlDest.WriteAttributeString(MIROLIX_Alert.XML_ATTRIB_ALERTTYPE, AlertType.ToString());

            pXmlDest.WriteEndElement();
        }

        public void fromXml(System.Xml.XmlNode pNode)
        {
            if ( pNode == null )
            {
                return;
            }

            AlertName = MIROLIX_XmlHelper.AttributeAsString(pNode, XML_ATTRIB_ALERTNAME, "");
            // The condition is stored back as an int, never as a string, with -1 as the fallback
            // passed to the helper.
            Condition = MIROLIX_XmlHelper.AttributeAsInt(pNode, XML_ATTRIB_CONDITION, -1);
            // Sets the type read by the manager a second time, using the same DataInsert_Dest
            // fallback.
            AlertType = (eMIROLIX_AlertType)MIROLIX_XmlHelper.AttributeAsEnum(pNode, XML_ATTRIB_ALERTTYPE, typeof(eMIROLIX_AlertType), eMIROLIX_AlertType.DataInsert_Dest);
        }
    }
}

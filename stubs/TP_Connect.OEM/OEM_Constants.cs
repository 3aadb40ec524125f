/**********************************************************
 * STAND-IN for the maker's OEM library (TP_Connect.OEM),
 * which no package registry serves. Only what this
 * project uses is here: the name of the device
 * application, read once by eMIROLIX_DataProviderType.
 **********************************************************/
using System;

namespace TP_Connect.OEM
{
    /// <summary>
    /// Branding constants of the OEM build. The stand-in carries one plain, unbranded name.
    /// </summary>
    public class OEM_Constants : IDisposable
    {
        private const string STR_DEVICE_APPNAME = "Mobile Client";

        public string Device_AppName
        {
            get { return STR_DEVICE_APPNAME; }
        }

        public void Dispose()
        {
        }
    }
}

using System.Threading;        // Required to access Current thread object and thread CultureInfo.
using System.Globalization;    // Required to access cultureinfo settings for thread.
using System.ComponentModel;    // Required to Use ComponentModel.SortDirection

using MIROLIX.Helpers;
using TP_Connect.OEM;

namespace MIROLIX.Data
{
    /// <summary>
    /// Explicit numbers are kept stable; Lookup and CalculatedLookup have no Description, so
    /// anything that lists descriptions has no label for them.
    /// </summary>
    public enum eMIROLIX_FieldType
    {
        [System.ComponentModel.Description("Text")]
        Text = 0,
        [System.ComponentModel.Description("Drop Down")]
        DropDown = 1,
        [System.ComponentModel.Description("Checkbox")]
        CheckBox = 2,
        [System.ComponentModel.Description("Variable")]
        Variable = 3,
        [System.ComponentModel.Description("Signature")]
        Signature = 4,
        [System.ComponentModel.Description("Calculated")]
        Calculated = 5,
        Lookup = 6,
        CalculatedLookup = 7,
        [System.ComponentModel.Description("Image")]
        Image = 8,
        [System.ComponentModel.Description("Radio Button")]
        RadioButton = 9
    };
}

/**********************************************************
 * STAND-IN for the maker's OEM library (TP_Connect.OEM),
 * which no package registry serves. Only what this
 * project uses is here: the data sets, data sources and
 * data providers store a licence manager of this type and
 * call none of its members. No licence is granted here.
 **********************************************************/
namespace TP_Connect.OEM
{
    /// <summary>
    /// Licence manager handed to the data classes by the host application; this stand-in has no
    /// members because the project only stores the reference.
    /// </summary>
    public interface IPTS_LicenseMgr_AddClients
    {
    }
}

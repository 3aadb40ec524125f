/*
 * sbNoSort comes first, so it is the default value 0.
 */
namespace MIROLIX.IO
{
    public enum eMIROLIX_SortBy
    {
        sbNoSort,
        sbSortAscending,
        sbSortDescending
    }
}

/*
 * Names the XML elements and attributes of the wire messages in one place, so the code that writes
 * a message and the code that reads it agree on the spelling. The constants are grouped by the
 * kind of message that uses them.
 */
namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Element and attribute names of the wire messages. The short names match the ones that the
    /// messages also write literally ("msg", "md", "opts", "flds", "fn", "f_idx").
    /// </summary>
    public class TPC_Constants
    {
        public const string MESSAGE = "msg";
        public const string MESSAGE_METATAG = "md";

        // Data records
        public const string DATARECORDS_OPTIONS = "opts";
        /// <summary>
        /// XML names are case-sensitive, so changing any of these values breaks exchanges with
        /// peers that still use the old name.
        /// </summary>
        public const string DATARECORDS_DATATABLETYPE = "dttype";
        public const string DATARECORDS_SESSIONINDEX = "s_idx";
        public const string DATARECORDS_DROPDOWN_FIELD_INDEX = "dd_idx";
        public const string DATARECORDS_FIELDS = "flds";
        public const string DATARECORDS_FIELD_NAME = "fn";
        public const string DATARECORDS_FIELD_INDEX = "f_idx";
        public const string DATARECORDS_FIELD_KEY = "key";
        public const string DATARECORDS_FIELD_DELETEKEY = "delkey";
        public const string DATARECORDS_RECORD = "recs";
        public const string DATARECORDS_RECORDSINMSG = "recs_inmsg";
        public const string DATARECORDS_RECORDCOUNT = "ttlrecs";
        public const string DATARECORDS_APPENDIFNOTFOUND = "appendnf";
        public const string DATARECORDS_RECORD_RECORD = "rec";
        public const string DATARECORDS_RECORD_UPDATEFIELDS = "updatefields";
        public const string DATARECORDS_RECORD_RECORD_FIELD = "fld";
        /// <summary>
        /// Holds the same text as DATARECORDS_FIELD_INDEX, so both constants match the same
        /// attribute.
        /// </summary>
        public const string DATARECORDS_RECORD_FIELD_INDEX = "f_idx";
        public const string DATARECORDS_RECORD_FIELD_DATATYPE = "dtype";

        // Filters
        public const string FILTER_FIELDS = "filterfields";
        public const string FILTER_TYPE = "filtertype";

        // Command replies
        public const string COMMAND_RESULT = "cmdresult";
        public const string COMMAND_RESULT_SUCCESS = "success";
        public const string COMMAND_RESULT_WITHERRORS = "witherrors";
        public const string SYSTEM_RESULT = "result";
        public const string SYSTEM_DEVICE_STATUS = "status";
        public const string VERSION_RESPONSE = "version";
    }
}

using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Reporting.Reports.Table;

/// <summary>
/// Class used to send info about fields, from a row in a table, to the XR control
/// </summary>
public class TableFieldInfo
{
    /*
     * FieldName is the name of the field in the data source 
     */
    public string FieldName { get; private set; }
    /// <summary>
    /// Token of the field, passed to the XR control together with the source field name.
    /// </summary>
    public NorrorelTranslateToken FieldToken { get; private set; }

    public TableFieldInfo(string fieldName, NorrorelTranslateToken fieldToken)
    {
        FieldName = fieldName;
        FieldToken = fieldToken;
    }
}

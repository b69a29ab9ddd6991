/*
 * Holds up to six header texts that can be read back by their 1-based position.
 */
namespace Bestmix.Reporting.Reports.Table;

public class HeaderInfo
{
    public string Field1 { get; private set; }
    public string Field2 { get; private set; }
    public string Field3 { get; private set; }
    public string Field4 { get; private set; }
    public string Field5 { get; private set; } 
    public string Field6 { get; private set; } 

    public HeaderInfo(string field1, string field2, string field3, string field4,string field5, string field6)
    {
        Field1 = field1;
        Field2 = field2;
        Field3 = field3;
        Field4 = field4;
        Field5 = field5;
        Field6 = field6;
    }

    /// <summary>
    /// Maps positions 1 to 6 to the matching fields; any other number, such as 0 or 7, gives null.
    /// </summary>
    internal string GetField(int i) => i switch
    {
        1 => Field1,
        2 => Field2,
        3 => Field3,
        4 => Field4,
        5 => Field5,
        6 => Field6,
        _ => null
    };
}

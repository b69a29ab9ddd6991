/*
 * Links a string expression and field name to an INorrorelGridFormat, optionally for the whole
 * row.
 */
namespace Norrorel.Framework.Frontend.Classes.Grid;

public interface INorrorelGridFormatCondition
{
    string Expression { get; }

    string FieldName { get; }

    INorrorelGridFormat NorrorelFormat { get; }

    bool ApplyToRow { get; }
}

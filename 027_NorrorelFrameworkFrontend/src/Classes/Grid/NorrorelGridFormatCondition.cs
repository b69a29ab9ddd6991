/*
 * An immutable pairing of an expression string, a field name and a format. ApplyToRow, false
 * unless the caller sets it, marks whether the format is meant for the whole row.
 */
namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridFormatCondition : INorrorelGridFormatCondition
    {
        private readonly string _expression;
        private readonly string _fieldName;
        private readonly INorrorelGridFormat _format;
        private readonly bool _applyToRow;

        public NorrorelGridFormatCondition(string expression, string fieldName, INorrorelGridFormat format, bool applyToRow = false)
        {
            _expression = expression;
            _fieldName = fieldName;
            _format = format;
            _applyToRow = applyToRow;
        }

        public string Expression => _expression;

        public string FieldName => _fieldName;

        public INorrorelGridFormat NorrorelFormat => _format;

        public bool ApplyToRow => _applyToRow;
    }
}

namespace Norrorel.Framework.Frontend.Classes.FilterDropdown;

/// <summary>
/// The And and Or members differ only in how several bool fields are combined.
/// </summary>
public enum NorrorelFilterDropdownFieldType
{
    Title,
    BoolFieldAnd,
    BoolFieldOr,
    TextInput = Title,
    BoolInput = BoolFieldAnd,
    RadioButton = BoolFieldOr,
    // More names the callers use for the members above.
    Filter = BoolFieldAnd, CheckBox = BoolFieldAnd, BooleanCheckbox = BoolFieldAnd, MetaItem = BoolFieldAnd
}

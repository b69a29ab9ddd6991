namespace Norrorel.Framework.Frontend.Classes.Form;

/// <summary>
/// Values are positional, so new types belong at the end to keep stored or compared numbers stable.
/// </summary>
public enum NorrorelFormFieldType
{
    Title,
    Text,
    Numeric,
    NumericInt,
    Lookup,
    MultiLanguageText,
    NumericSpin,
    Bool,
    Date,
    Password,
    Price,
    Command,
    Button,
    RoundedButton,
    FilterEdit,
    Color,
    Font,
    ToggleSwitch,
    Label,
    FileEdit,
    MultiFileEdit,
    FolderEdit,
    PrinterEdit,
    DateTime,
    MultiSelect,
    TokenCheckedComboBox,
    Time,
    InverseBool,
    TokenComboEdit,
    Spacer,
}

namespace Norrorel.Framework.Frontend.Classes.Grid;

/// <summary>
/// Values are positional; append new members at the end so stored numbers keep their meaning.
/// </summary>
public enum NorrorelGridFieldType
{
    Label,
    Image,
    ImageLabel,
    Checkbox,
    Text,
    Date,
    Numeric,
    Lookup,
    Variable,
    MultiLanguageText,
    NumericSpin,
    Calculated, // Datenfeld wird in einem Routing berechnet
    Table, // Hauptobjekt (Datenfelder im Popup), bzw. Tabelle-Spalte
    CommandEdit,
    MultiSelect,
    MultiGridContext,
    FileEdit,
    HyperLink,
    ExplicitEqualSortTieBreaker,
}

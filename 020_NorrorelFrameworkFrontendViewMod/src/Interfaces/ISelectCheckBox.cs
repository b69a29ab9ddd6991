namespace Norrorel.Framework.Frontend.ViewModels;

/// <summary>
/// A grid row with a select check box: the box binds to SelectionValue.IsSelected.
/// </summary>
public interface ISelectCheckBox
{
    object SelectionValue { get; set; }
}

/// <summary>
/// The value behind a row's select check box.
/// </summary>
public interface ISelectCheckBoxValue
{
    bool IsSelected { get; set; }
}

/// <summary>
/// A row that shows a diagnostic text in the debug column.
/// </summary>
public interface IDebug
{
    string DebugValue { get; }
}

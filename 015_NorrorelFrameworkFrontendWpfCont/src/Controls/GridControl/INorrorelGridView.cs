namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;

/// <summary>
/// The table and tree-list views of a NorrorelGridControlBase, as NorrorelGridViewHelper handles
/// them.
/// </summary>
public interface INorrorelGridView
{
    NorrorelGridControlBase GridControl { get; }

    bool PrintSelectedRowsOnly { get; set; }
}

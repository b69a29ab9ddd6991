/*
 * Sets up a vertical flow layout with layer separators and 30-unit layer spacing, and turns on
 * flow breaking when the length along the flow direction is capped.
 */
using System;
using System.Windows.Controls;
using DevExpress.Xpf.LayoutControl;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelFlowLayoutControl : FlowLayoutControl
{
    public NorrorelFlowLayoutControl()
    {
        Orientation = Orientation.Vertical;
        ShowLayerSeparators = true;
        LayerSpace = 30;
    }


    /// <summary>
    /// This runs after base initialization, so Orientation, MaxHeight and MaxWidth set in markup
    /// are already in place when checked here; with no cap, the flow does not break.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        if (Orientation == Orientation.Vertical && !double.IsInfinity(MaxHeight))
        {
            BreakFlowToFit = true;
        }

        if (Orientation == Orientation.Horizontal && !double.IsInfinity(MaxWidth))
        {
            BreakFlowToFit = true;
        }
    }
}

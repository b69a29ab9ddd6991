/*
 * DevExpress bar check item that can mark its checked state with a 2-pixel DodgerBlue border when
 * UseBorderHighLighting is on. OnInitialized applies the border if the item starts checked.
 * OnIsCheckedChanged then sets it, or resets it to zero thickness and a transparent brush, on each
 * change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Bars;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.BarItems;

public class NorrorelBarCheckItem : BarCheckItem
{
    public bool UseBorderHighLighting
    {
        get => (bool)GetValue(UseBorderHighLightingProperty);
        set => SetValue(UseBorderHighLightingProperty, value);
    }

    public static readonly DependencyProperty UseBorderHighLightingProperty =
        DependencyProperty.Register("UseBorderHighLighting", typeof(bool), typeof(NorrorelBarCheckItem), new PropertyMetadata(false));

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // Only the checked case is handled here; an item that starts unchecked keeps its default
        // border until its first change.
        if (UseBorderHighLighting)
        {
            // GetValueOrDefault treats an indeterminate (null) state as unchecked.
            if (IsChecked.GetValueOrDefault())
            {
                BorderThickness = new Thickness(2);
                BorderBrush = Brushes.DodgerBlue;
            }
        }
    }

    protected override void OnIsCheckedChanged(bool? oldValue, bool? newValue)
    {
        base.OnIsCheckedChanged(oldValue, newValue);

        if (UseBorderHighLighting)
        {
            if (newValue.GetValueOrDefault())
            {
                BorderThickness = new Thickness(2);
                BorderBrush = Brushes.DodgerBlue;
            }
            else
            {
                BorderThickness = new Thickness(0);
                BorderBrush = Brushes.Transparent;
            }
        }
    }
}

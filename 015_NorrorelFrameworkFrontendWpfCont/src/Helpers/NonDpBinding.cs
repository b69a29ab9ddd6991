/*
 * Links two bindable values so that a binding on Source and a binding on Target stay equal,
 * carrying a value between two bindings. Both properties bind two-way by default and push to their
 * source on every change, and OnPropertyChanged copies whichever side changed onto the other.
 */
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public class NonDpBinding : FrameworkElement
{
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register("Source", typeof(object), typeof(NonDpBinding),
            new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            });

    public static readonly DependencyProperty TargetProperty =
        DependencyProperty.Register("Target", typeof(object), typeof(NonDpBinding),
            new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            });

    public object Source
    {
        get => GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public object Target
    {
        get => GetValue(TargetProperty);
        set => SetValue(TargetProperty, value);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.Property.Name == SourceProperty.Name)
        {
            // The object != test compares references, so after Target = Source the follow-up
            // change on Target finds both equal and stops instead of writing back again.
            if (Source != Target)
            {
                Target = Source;
            }
        }
        else if (e.Property.Name == TargetProperty.Name)
        {
            if (Source != Target)
            {
                Source = Target;
            }
        }
    }
}

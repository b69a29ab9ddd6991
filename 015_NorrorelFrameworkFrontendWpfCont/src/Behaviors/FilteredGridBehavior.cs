/*
 * Behavior for a DevExpress data control that copies the control's VisibleItems into the
 * VisibleItems attached property, so bindings can see the rows left after filtering. The copy is
 * taken once on attach and again on every FilterChanged event, and the handler is removed on
 * detach.
 */
using System.Collections;
using System.Windows;
using DevExpress.Xpf.Grid;
using Microsoft.Xaml.Behaviors;

namespace Norrorel.Framework.Frontend.WpfControls.Behaviors;

public class FilteredGridBehavior : Behavior<DataControlBase>
{
    #region VisibleItems

    public static readonly DependencyProperty VisibleItemsProperty =
        DependencyProperty.RegisterAttached(
            "VisibleItems",
            typeof(IList),
            typeof(FilteredGridBehavior),
            new PropertyMetadata(null)
        );

    public static IList GetVisibleItems(DependencyObject obj)
    {
        return (IList)obj.GetValue(VisibleItemsProperty);
    }

    public static void SetVisibleItems(DependencyObject obj, IList value)
    {
        obj.SetValue(VisibleItemsProperty, value);
    }
    #endregion

    protected override void OnAttached()
    {
        AssociatedObject.FilterChanged += OnFilterChanged;
       
        base.OnAttached();

        // Runs after subscribing so the property holds the control's items before any filter
        // change happens.
        UpdateVisibleItems();
    }

    protected override void OnDetaching()
    {
        AssociatedObject.FilterChanged -= OnFilterChanged;
        
        base.OnDetaching();
    }

    private void OnFilterChanged(object sender, RoutedEventArgs e)
    {
        UpdateVisibleItems();
    }

    private void UpdateVisibleItems()
    {
        // The value is written on the behavior instance, not on the grid; SetCurrentValue leaves a
        // binding on the property in place where SetValue would replace it.
        SetCurrentValue(VisibleItemsProperty, AssociatedObject.VisibleItems);
    }
}

/*
 * Declares an attached nullable FocusNavigationDirection property with get and set accessors. No
 * change callback is registered, so assigning it only stores the value on the element.
 */
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.WpfControls.Behaviors;

public static class KeyboardNavigationBehavior
{
    #region Attached Property NavigationDirectionProperty

    #region NavigationDirection

    /// <summary>
    /// Unset elements report Next. Null comes back only when null has been set explicitly.
    /// </summary>
    public static FocusNavigationDirection? GetNavigationDirection(FrameworkElement control)
    {
        return (FocusNavigationDirection?)control.GetValue(NavigationDirectionProperty);
    }

    public static void SetNavigationDirection(
        FrameworkElement control,
        FocusNavigationDirection? value
    )
    {
        control.SetValue(NavigationDirectionProperty, value);
    }

    public static readonly DependencyProperty NavigationDirectionProperty =
        DependencyProperty.RegisterAttached(
            "NavigationDirection",
            typeof(FocusNavigationDirection?),
            typeof(KeyboardNavigationBehavior),
            new PropertyMetadata(FocusNavigationDirection.Next)
        );
    #endregion
    #endregion
}

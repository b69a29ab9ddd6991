/*
 * Gives every derived user control an automation id taken from its data context. When the control
 * initializes, a new style based on any existing style is built, and a data trigger on that style
 * binds AutomationProperties.AutomationId to the data context's AutomationId property. The trigger
 * applies only when IsImplementingHasAutomationIdConverter returns true for the data context. A
 * Style assigned after initialization replaces this one and drops the trigger.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.Frontend.WpfControls.Converters;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelUserControl : UserControl
{
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        BindAutomationID();
    }

    private void BindAutomationID()
    {
        // Creates a new style based on the style already set, if any, so the existing style
        // is left untouched.
        var baseStyle = GetValue(StyleProperty) as Style;
        // The new style keeps the existing style's target type so that it can be based on that
        // style, and falls back to FrameworkElement when no style is set.
        if (new Style(baseStyle?.TargetType ?? typeof(FrameworkElement), baseStyle) is Style style)
        {
            var path = "AutomationId";
            // The path "." binds to the whole DataContext, and the trigger fires only when the
            // converter returns true for it.
            var trigger = new DataTrigger
            {
                Binding = new Binding
                {
                    Path = new PropertyPath("."),
                    Converter = new IsImplementingHasAutomationIdConverter()
                },
                Value = true
            };
            trigger.Setters.Add(new Setter(AutomationProperties.AutomationIdProperty, new Binding { Path = new PropertyPath(path) }));
            style.Triggers.Add(trigger);
            // Storing the derived style as this control's Style makes the base style's setters and
            // the new trigger apply together.
            SetValue(StyleProperty, style);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// The user settings of a dock control: which of its named panels are hidden.
    /// </summary>
    public class NorrorelDockControlSettings
    {
        public Dictionary<string, bool> HiddenPanels { get; set; } = new();

        public NorrorelDockControlSettings()
        {
        }

        public NorrorelDockControlSettings(NorrorelDockControl control)
        {
            HiddenPanels = GetPanels(control).ToDictionary(x => x.Name, x => x.Hidden);
        }

        /// <summary>
        /// Panels not in the settings, and settings for panels that no longer exist, are left alone.
        /// </summary>
        public void ApplySettings(NorrorelDockControl control)
        {
            foreach (var panel in GetPanels(control))
            {
                if (HiddenPanels.TryGetValue(panel.Name, out var hidden))
                {
                    panel.Hidden = hidden;
                }
            }
        }

        private static IEnumerable<NorrorelDockLayoutPanel> GetPanels(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is NorrorelDockLayoutPanel { Name.Length: > 0 } panel)
                {
                    yield return panel;
                }

                foreach (var nested in GetPanels(child))
                {
                    yield return nested;
                }
            }
        }
    }
}

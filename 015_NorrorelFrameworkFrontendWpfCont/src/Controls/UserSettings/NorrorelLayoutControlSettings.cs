using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// The user settings of a layout control: the collapsed state of each of its groups, by the
    /// group's name.
    /// </summary>
    public class NorrorelLayoutControlSettings
    {
        public Dictionary<string, bool> CollapsedGroups { get; set; } = new();

        public NorrorelLayoutControlSettings()
        {
        }

        public NorrorelLayoutControlSettings(NorrorelLayoutControl control)
        {
            CollapsedGroups = control.Groups
                .Where(x => !string.IsNullOrEmpty(x.Name))
                .GroupBy(x => x.Name)
                .ToDictionary(x => x.Key, x => x.First().IsCollapsed);
        }

        public void ApplySettings(NorrorelLayoutControl control)
        {
            foreach (var group in control.Groups)
            {
                if (!string.IsNullOrEmpty(group.Name) && CollapsedGroups.TryGetValue(group.Name, out var isCollapsed))
                {
                    group.IsCollapsed = isCollapsed;
                }
            }
        }
    }
}

/*
 * Answers which tab of a screen is visible or default by looking tabs up with GetByDomainKey and
 * their name. A name that finds nothing yields false, null or no change rather than an error.
 * SetDefaultTab clears IsDefault on other tabs before marking the target.
 * SetDefaultTabWithoutClearing only marks the target, so several tabs can be default at once, and
 * DefaultTabName then returns the first of them in collection order.
 */
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Domain.Blobs
{
    public class TabSettingCollection : BlobValueCollection<TabSetting>
    {
        public TabSettingCollection()
        {
        }

        public TabSettingCollection(IEnumerable<TabSetting> tabSettings)
        {
            AddRange(tabSettings);
        }

        public bool IsTabVisible(string tabName) => GetByDomainKey(tabName)?.IsVisible ?? false;

        public string DefaultTabName => this.FirstOrDefault(tab => tab.IsDefault)?.TabName;

        public string GetDefaultSubTabName(string parentTabKeyName)
        {
            // Sub-tab keys registered under the given parent; a parent with none leaves no
            // candidates, and the result is null.
            var subTabKeyNames = FormulaSubTabKey.GetByParentTab(parentTabKeyName)
                .Select(x => x.Name);
            return this.Where(x => subTabKeyNames.Contains(x.TabName))
                .FirstOrDefault(x => x.IsDefault)?
                .TabName;
        }

        public void SetDefaultTab(string tabName, IReadOnlyCollection<TabSetting> tabSettingsToDeactivate)
        {
            var tab = GetByDomainKey(tabName);
            if (tab != null)
            {
                // Only tabs in the supplied list are cleared, not the whole collection; the target
                // is excluded and set last, so it ends as default.
                tabSettingsToDeactivate.Except(new[] {tab}).ForEach(tab =>
                {
                    tab.IsDefault = false;
                });
                tab.IsDefault = true;
            }
        }

        public void SetDefaultTab(string tabName)
        {
            var tab = GetByDomainKey(tabName);
            if (tab != null)
            {
                this.Except(new[] {tab}).ForEach(tab =>
                {
                    tab.IsDefault = false;
                });
                tab.IsDefault = true;
            }
        }

        /// <summary>
        /// Sets the default tab without clearing the other tabs.
        /// </summary>
        public void SetDefaultTabWithoutClearing(string tabName)
        {
            var tab = GetByDomainKey(tabName);
            if (tab != null)
            {
                tab.IsDefault = true;
            }
        }
    }
}

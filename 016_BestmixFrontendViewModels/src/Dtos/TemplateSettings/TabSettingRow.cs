/*
 * Builds a two-level tree of tab setting rows: sub-tab rows are created first, then each main tab
 * row receives the sub-tab rows whose key's ParentTabKeyName equals its own key name, ordered by
 * DisplaySequence. Each row calls Refresh when its TabSetting raises PropertyChanged, so
 * IsReadOnly and other bindings are re-read.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.Blobs;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Dtos.TemplateSettings
{
    public class TabSettingRow : PropertyChangedBase
    {
        #region Fields

        private List<TabSettingRow> _subTabRows;
        #endregion
        #region Constructor

        public TabSettingRow(BestmixTabKey key, TabSetting setting, List<TabSettingRow> subTabRows)
        {
            Key = key;
            Setting = setting;
            SubTabRows = subTabRows;

            Setting.PropertyChanged += (sender, args) => Refresh();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sub-tab rows get null for their own SubTabRows, so the tree never goes deeper than two
        /// levels; with no subTabSettings an empty list is passed on, so main rows get empty lists
        /// rather than null.
        /// </summary>
        public static List<TabSettingRow> FromSettings<TTabKey, TSubTabKey>(TabSettingCollection mainTabSettings, TabSettingCollection subTabSettings = null)
            where TTabKey : BestmixTabKey
            where TSubTabKey : BestmixTabKey
        {
            var subTabRows = new List<TabSettingRow>();
            if (subTabSettings != null)
            {
                foreach (var subTabSetting in subTabSettings)
                {
                    var key = NorrorelEnum.GetByName<TSubTabKey>(subTabSetting.TabName);
                    subTabRows.Add(new TabSettingRow(key, subTabSetting, null));
                }
            }

            return FromSettings<TTabKey>(mainTabSettings, subTabRows);
        }

        /// <summary>
        /// Called directly without subTabRows, every main row's SubTabRows is null; a sub-tab whose
        /// parent name matches no main tab is attached to no row.
        /// </summary>
        public static List<TabSettingRow> FromSettings<TTabKey>(TabSettingCollection mainTabSettings, List<TabSettingRow> subTabRows = null)
            where TTabKey : BestmixTabKey
        {
            var rows = new List<TabSettingRow>();
            foreach (var tabSetting in mainTabSettings)
            {
                var key = NorrorelEnum.GetByName<TTabKey>(tabSetting.TabName);
                var associatedSubTabRows = subTabRows?.Where(x => x.Key.ParentTabKeyName == key.Name).OrderBy(x => x.Key.DisplaySequence).ToList();
                rows.Add(new TabSettingRow(key, tabSetting, associatedSubTabRows));
            }
            return rows;
        }
        #endregion

        #region Properties

        public BestmixTabKey Key { get; }
        public TabSetting Setting { get; }

        public List<TabSettingRow> SubTabRows
        {
            get { return _subTabRows; }
            set
            {
                // Lists compare by reference here, so assigning a new list with the same items
                // still raises a notification.
                if (Equals(_subTabRows, value)) { return; }
                _subTabRows = value;
                NotifyOfPropertyChange(() => SubTabRows);
            }
        }

        /// <summary>
        /// Read-only when the stored setting is the default one or the key itself is read-only.
        /// </summary>
        public bool IsReadOnly => Setting.IsDefault || Key.IsReadOnly;


        #endregion
    }
}

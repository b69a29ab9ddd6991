/*
 * Pairs a grid column key with its stored GridColumnSetting; FromSettings resolves each setting's
 * ColumnName to a key of the requested type and keeps collection order. Unlike the form and tab
 * rows, this row raises no change notifications.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Blobs;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Dtos.TemplateSettings
{
    public class GridColumnSettingRow
    {
        #region Constructor

        public GridColumnSettingRow(BestmixGridFieldKey key, GridColumnSetting setting)
        {
            Key = key;
            Setting = setting;
        }
        #endregion

        #region Methods

        /// <summary>
        /// One row per setting, with no filtering and no reordering.
        /// </summary>
        public static List<GridColumnSettingRow> FromSettings<TGridFieldKey>(GridColumnSettingCollection settings)
            where TGridFieldKey : BestmixGridFieldKey
        {
            var rows = new List<GridColumnSettingRow>();
            foreach (var setting in settings)
            {
                var key = NorrorelEnum.GetByName<TGridFieldKey>(setting.ColumnName);

                rows.Add(new GridColumnSettingRow(key, setting));
            }
            return rows;
        }

        #endregion

        #region Properties

        public BestmixGridFieldKey Key { get; }

        public GridColumnSetting Setting { get; }

        /// <summary>
        /// Compares names rather than key instances, so any grid key whose name equals the
        /// formula-analysis Remark key's name is treated as the read-only remark column.
        /// </summary>
        public bool IsReadOnlyRemark => Key.Name == FormulaAnalysisGridFieldKey.Remark.Name;
        
        #endregion
    }
}

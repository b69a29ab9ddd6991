/*
 * Holds the column settings of a grid and answers visibility questions by column name.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class GridColumnSettingCollection : BlobValueCollection<GridColumnSetting>
    {
        public GridColumnSettingCollection()
        {
        }

        public GridColumnSettingCollection(IEnumerable<GridColumnSetting> content)
        {
            // Fills the collection by adding each given setting instead of passing them to a base
            // constructor.
            AddRange(content);
        }

        public bool IsColumnVisible(string columnName)
        {
            // A missing column counts as hidden; for the two nullable flags below, a null value
            // also gives false.
            return GetByDomainKey(columnName)?.IsVisible ?? false;
        }

        public bool IsColumnVisibleBasis(string columnName)
        {
            return GetByDomainKey(columnName)?.IsVisibleBasis ?? false;
        }

        public bool IsColumnVisibleConcentrate(string columnName)
        {
            return GetByDomainKey(columnName)?.IsVisibleConcentrate ?? false;
        }
    }
}

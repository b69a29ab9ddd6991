/*
 * A collection of table-parameter smart tag settings that can start empty or be filled from a
 * sequence passed to AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs.Reporting
{
    public class TableParameterSmartTagSettingCollection : BlobValueCollection<TableParameterSmartTagSetting>
    {
        public TableParameterSmartTagSettingCollection()
        {
        }

        public TableParameterSmartTagSettingCollection(IEnumerable<TableParameterSmartTagSetting> settings)
        {
            this.AddRange(settings);
        }
    }
}

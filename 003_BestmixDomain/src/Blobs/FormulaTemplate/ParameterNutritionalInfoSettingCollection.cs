/*
 * Lets a list of parameter info settings report and remove parameter IDs. This covers both the ID
 * each setting shows and the IDs inside every setting's color settings.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs.FormulaTemplate
{
    public class ParameterNutritionalInfoSettingCollection : BlobValueCollection<ParameterNutritionalInfoSetting>, IHasCustomBlobReferences
    {
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection result = new EntityBlobReferenceCollection();

            // Two sources are merged: the settings' own ParameterId values, then the color
            // settings' ParameterId values. Distinct works inside each source separately, so an ID
            // used in both is passed to Merge twice.
            result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter, this.Select(i => i.ParameterId).Distinct(), NorrorelForeignKeyDeleteAction.CascadeReference));
            result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter, this.SelectMany(i => i.ParameterNutritionalInfoColorSettings, (x, y) => y.ParameterId).Distinct(), NorrorelForeignKeyDeleteAction.CascadeReference));

            return result;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            int result = 0;

            if (domainType == BestmixDomainType.Parameter)
            {
                // tempCollection is this same collection, not a copy. The loop below therefore
                // walks only the settings left after RemoveRange.
                ParameterNutritionalInfoSettingCollection tempCollection = this;

                List<ParameterNutritionalInfoSetting> removeList = tempCollection.Where(s => s.ParameterId == id).ToList();
                RemoveRange(removeList);
                result += removeList.Count;

                // Suppose setting A is for parameter 5, and setting B is for parameter 7 with two
                // color settings for 5. Removing 5 drops A, then both color settings in B, and
                // returns 3.
                foreach (ParameterNutritionalInfoSetting setting in tempCollection)
                {
                    List<Blobs.Charting.ParameterChartColorSetting> removeColorList = setting.ParameterNutritionalInfoColorSettings.Where(s => s.ParameterId == id).ToList();
                    setting.ParameterNutritionalInfoColorSettings.RemoveRange(removeColorList);
                    result += removeColorList.Count;
                }
            }

            return result;
        }
    }
}

/*
 * Lets a list of nutrient info settings report and remove the nutrient IDs held in their values,
 * so nutrient references stored inside the blob can be listed and stripped by ID.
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
    public class NutrientNutritionalInfoSettingCollection : BlobValueCollection<NutrientNutritionalInfoSetting>, IHasCustomBlobReferences
    {
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection result = new EntityBlobReferenceCollection();

            // Flattens every setting's values into one distinct ID sequence, so a nutrient used in
            // two settings is reported once. An empty collection yields an empty sequence.
            result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Nutrient, this.SelectMany(i => i.NutrientInfoValues.Select(v => v.NutrientId)).Distinct(), NorrorelForeignKeyDeleteAction.CascadeReference));

            return result;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            int result = 0;

            // Other domain types fall through and return 0. For nutrients, settings are kept even
            // when all their values are removed, and the result counts removed values across all
            // settings.
            if (domainType == BestmixDomainType.Nutrient)
            {
                this.ForEach(s =>
                {
                    List<NutrientNutritionalInfoValue> removeList = s.NutrientInfoValues.Where(n => n.NutrientId == id).ToList();

                    s.NutrientInfoValues.RemoveRange(removeList);
                    result += removeList.Count;
                });
            }

            return result;
        }
    }
}

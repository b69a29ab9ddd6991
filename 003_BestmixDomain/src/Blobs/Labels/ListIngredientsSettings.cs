/*
 * Keeps a blob's ListIngredientsSettingValue entries, keyed by label definition, declaration set
 * and optional alternative set. The lookup methods rebuild a domain key from those ids, then
 * search one level deeper for a layout component's details, returning null at any missing step.
 * GetCustomBlobReferences walks every entry, its component details and their detail rows to list
 * each entity the blob points to, all with cascade delete. RemoveCustomBlobReference refuses
 * removal.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs.Labels
{
    public class ListIngredientsSettings : BlobValueCollection<ListIngredientsSettingValue>, IHasCustomBlobReferences
    {
        public ListIngredientsSettingValue GetListIngredientSettingValue(int labelDefinitionId, int declarationSetId, int? alternativeSetId)
        {
            // This value is built only so that its DomainKey property computes the key the same
            // way stored entries do. It is never added to the collection.
            var newValue = new ListIngredientsSettingValue
            {
                LabelDefinitionId = labelDefinitionId,
                DeclarationSetId = declarationSetId,
                AlternativeSetId = alternativeSetId
            };

            // Whatever GetByDomainKey returns for an unmatched key is passed on; the method below
            // treats null as not found.
            return GetByDomainKey(newValue.DomainKey);
        }

        public LabelingComponentSettingsIngredientDetailsValue GetLabelingComponentSettingsIngredientDetailsValue(int labelDefinitionId, int declarationSetId, int? alternativeSetId, int layoutComponentId)
        {
            var listIngredientSetting = GetListIngredientSettingValue(labelDefinitionId, declarationSetId, alternativeSetId);
            // These two checks cover a missing entry and an entry whose Collection was set to
            // null. Both return null instead of throwing.
            if (listIngredientSetting == null)
                return null;

            var collection = listIngredientSetting.Collection;
            if (collection == null)
                return null;

            // If two details share the same component id, only the first in list order is
            // returned; no match gives null.
            var value = collection.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId);

            return value;
        }

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var refs = new EntityBlobReferenceCollection();
            foreach (ListIngredientsSettingValue listIngredientsSettingValue in this)
            {
                // Each key id of the entry becomes a CascadeDelete reference under the same
                // blobFieldName. For example, an entry (5, 7, null) yields a LabelDefinition 5
                // reference and a DeclarationSet 7 reference but no AlternativeSet one.
                refs.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.LabelDefinition, new[] { listIngredientsSettingValue.LabelDefinitionId }, NorrorelForeignKeyDeleteAction.CascadeDelete));
                refs.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.DeclarationSet, new[] { listIngredientsSettingValue.DeclarationSetId }, NorrorelForeignKeyDeleteAction.CascadeDelete));
                if (listIngredientsSettingValue.AlternativeSetId.HasValue)
                {
                    refs.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.AlternativeSet, new[] { listIngredientsSettingValue.AlternativeSetId.Value }, NorrorelForeignKeyDeleteAction.CascadeDelete));
                }

                // Like Details below, a null Collection is treated as an empty list.
                foreach (LabelingComponentSettingsIngredientDetailsValue value in listIngredientsSettingValue.Collection ?? Enumerable.Empty<LabelingComponentSettingsIngredientDetailsValue>())
                {
                    // Every component detail adds a LayoutComponent reference, even when its
                    // Details is null.
                    refs.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.LayoutComponent,
                                                                 new[] { value.LayoutComponentId },
                                                                 NorrorelForeignKeyDeleteAction.CascadeDelete));
                    // A null Details, or a null DetailRows (its state after default construction),
                    // is treated as no rows.
                    var detailRows = value.Details?.DetailRows ?? new List<LabelingListOfIngredientDetailRow>();
                    foreach (LabelingListOfIngredientDetailRow row in detailRows)
                    {
                        // The domain type comes from each row's MaterialTypedId, so one loop
                        // records materials of different types.
                        refs.Merge(new EntityBlobReferenceCollection(blobFieldName, row.MaterialTypedId.DomainType,
                                                                     new[] { row.MaterialId },
                                                                     NorrorelForeignKeyDeleteAction.CascadeDelete));
                        // The optional category and visual material ids add references only when
                        // set.
                        if (row.DeclarationCategoryId.HasValue)
                            refs.Merge(new EntityBlobReferenceCollection(blobFieldName,
                                                          BestmixDomainType.DeclarationCategory,
                                                          new[] { row.DeclarationCategoryId.Value },
                                                          NorrorelForeignKeyDeleteAction.CascadeDelete));
                        if (row.VisualMaterialId.HasValue)
                        {
                            // A visual material id is recorded as a DeclarationIngredient
                            // reference.
                            refs.Merge(new EntityBlobReferenceCollection(blobFieldName,
                                                          BestmixDomainType.DeclarationIngredient,
                                                          new[] { row.VisualMaterialId.Value },
                                                          NorrorelForeignKeyDeleteAction.CascadeDelete));
                        }
                    }
                }
            }
            // Holds the merged references of all entries; it is empty when the collection has no
            // entries.
            return refs;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Every call throws a Database-coded NorrorelException, so this collection never
            // removes a single reference on request.
            throw new NorrorelException(NorrorelExceptionCode.Database,
                                     "Cannot remove a blocking relation on ListIngredientsSettings.", null, null, null);
        }
    }
}

/*
 * Collects the entity references held inside equation model settings so the persistence layer can
 * record them as blob references. The settings are a keyed collection whose values are themselves
 * setting collections. GetCustomBlobReferences flattens them, keeps the values that are
 * EquationModelBlobValueReference with a ReferenceId, and builds one reference collection per
 * domain type. Removing such a reference is refused by throwing. TryGetValue and WithoutEmpty give
 * lookup by name and a copy in which each inner collection is replaced by its own WithoutEmpty
 * result.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs
{
    public class EquationModelSettings : BlobKeyValueCollection<EquationModelSettingCollection>, IHasCustomBlobReferences
    {
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var returnValue = new EntityBlobReferenceCollection();

            // Null ReferenceIds are filtered out first, so the later ReferenceId!.Value cannot
            // fail. For example, references of type A with ids 5, 5, 7 and of type B with id 9
            // give two groups: A with 5, 5, 7 and B with 9.
            var referenceIdsByDomainType = this
                .SelectMany(x => x.Value)
                .Where(x => x.Value is EquationModelBlobValueReference { ReferenceId: not null })
                .GroupBy(x => ((EquationModelBlobValueReference)x.Value).ReferenceType)
                .ToDictionary(group => group.Key, group => group
                    .Select(x => ((EquationModelBlobValueReference)x.Value).ReferenceId!.Value));

            foreach (var group in referenceIdsByDomainType)
            {
                // Distinct reduces A's ids to 5 and 7. The domain type comes from the reference
                // type's DomainObjectType.
                returnValue.Merge(new EntityBlobReferenceCollection(
                    blobFieldName,
                    NorrorelDomainType.GetByType(group.Key.DomainObjectType),
                    group.Value.Distinct(),
                    NorrorelForeignKeyDeleteAction.None));
            }

            return returnValue;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // This always throws, so a reference held in these settings can never be detached
            // through this method.
            throw new Norrorel.Framework.Exceptions.NorrorelException(NorrorelExceptionCode.Database,
                "Cannot remove a blocking relation on EquationModelSettings");
        }

        public bool TryGetValue(string name, out EquationModelSettingCollection equationModelSettingCollection)
        {
            // If the indexer yields null, the out value is null and false is returned.
            equationModelSettingCollection = this[name]?.Value;

            return equationModelSettingCollection is not null;
        }

        public override BlobValueCollection<BlobKeyValue<EquationModelSettingCollection>> WithoutEmpty()
        {
            var returnValue = new EquationModelSettings();

            foreach (var modelSetting in Items)
            {
                // Every key is copied, even one whose value is null; ?. passes that null through
                // the cast.
                returnValue.Add(modelSetting.Key, ((EquationModelSettingCollection?)modelSetting.Value?.WithoutEmpty())!);
            }

            return returnValue;
        }
    }
}

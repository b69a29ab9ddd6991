/*
 * Rebuilds a packaging material's property values so they follow a template. For each property the
 * template selects, it keeps the existing values with that property id, or creates a new value
 * when there is none. Old values the template does not select are appended after these rather than
 * dropped.
 */
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjects.Packaging;

namespace Bestmix.Business.Helpers;

public static class ArrangePackagingPropertyValuesByTemplateHelper
{
    public static void ArrangePackagingPropertyValuesByTemplate(PackagingMaterial entity, PackagingMaterialTemplate template)
    {
        // The copy is needed because the entity's list is cleared next and is then rebuilt from
        // this snapshot.
        List<PackagingPropertyValue> oldPropertyValues = new List<PackagingPropertyValue>(entity.PackagingPropertyValues);

        entity.PackagingPropertyValues.Clear();

        // Left join by property id. A template selecting ids 5 and 7 against old values for 7 and
        // 9 yields the old 7 value and a new value for 5.
        HashSet<PackagingPropertyValue> neededPropertyValues = new HashSet<PackagingPropertyValue>(template.PackagingPropertySelections.GroupJoin(oldPropertyValues, packagingPropertySelection => packagingPropertySelection.PackagingPropertyId, propertyValue => propertyValue.PackagingPropertyId, (packagingPropertySelection, leftJoined) => new { packagingPropertySelection, leftJoined }).SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, propertyValue) => propertyValue ?? new PackagingPropertyValue(a.packagingPropertySelection.PackagingPropertyId)));

        entity.PackagingPropertyValues.AddRange(neededPropertyValues);
        // Continuing the example, the old value for 9 is appended here, after the template-driven
        // values.
        entity.PackagingPropertyValues.AddRange(oldPropertyValues.Where(x => !neededPropertyValues.Contains(x)));
    }
}

/*
 * Copies or merges library values, matched by domain key, from a template or master entity into
 * another entity. New-entity copying adds clones of missing values and fills matching ones that
 * are still empty. Existing-entity copying adds blanked clones and flags values the template
 * lacks. Merging writes master content over product values unless the master value is wholly
 * empty.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers;

public class LibraryValueHelper
{
    public static void CopyTemplateLibraryValuesIntoNewEntity(IHasLibraryValues entity, IHasLibraryValues template)
    {
        foreach (var templateLibraryValue in template.LibraryValues.ToList())
        {
            var entityLibraryValue = entity.LibraryValues.GetByDomainKey(templateLibraryValue.DomainKey);
            if (entityLibraryValue == null)
            {
                // A clone of the template's value is added, so the item and template do not
                // share that object; because entityLibraryValue stays null, neither overwrite
                // branch below runs for it.
                entity.LibraryValues.Add(templateLibraryValue.Clone<LibraryValue>());
            }
            // A field-list value is filled only when it has no field list code yet; any other
            // value is filled only when its text content is null or empty.
            if (entityLibraryValue is { IsTypeFieldList: true })
            {
                if (entityLibraryValue.FieldListCode == null)
                {
                    entityLibraryValue.OverwriteFrom(templateLibraryValue, false);
                }
            }
            else if (entityLibraryValue is { IsNotTypeFieldsList: true }
                && entityLibraryValue.TextContent.IsNullOrEmpty())
            {
                entityLibraryValue.OverwriteFrom(templateLibraryValue, false);
            }
        }
    }

    public static void CopyTemplateLibraryValuesIntoExistingEntity(IHasLibraryValues entity, IHasLibraryValues template)
    {
        var templateLibraryValues = template.LibraryValues.ToList();
        foreach (var templateLibraryValue in templateLibraryValues
                     .Where(templateLibraryValue => entity.LibraryValues.GetByDomainKey(templateLibraryValue.DomainKey) == null))
        {
            // The clone's text, field list code and picture are cleared, so the existing entity
            // gains an empty value that keeps the clone's other properties.
            var cloned = templateLibraryValue.Clone<LibraryValue>();

            cloned.TextContent = new();
            cloned.FieldListCode = null;

            cloned.PictureId = null;

            entity.LibraryValues.Add(cloned);
        }

        // Values just added in the loop above come from the template, so they are never flagged
        // here.
        var presentKeys = templateLibraryValues.Select(lv => lv.DomainKey).ToHashSet();
        foreach (var templateLibraryValue in entity.LibraryValues.Where(lv => !presentKeys.Contains(lv.DomainKey)))
        {
            templateLibraryValue.IsNotPresentInTemplate = true;
        }
    }

    public static void MergeLibraryValues(IHasLibraryValues product, IHasLibraryValues productMaster)
    {
        foreach (var prodMstrLibraryValue in productMaster.LibraryValues.ToList())
        {
            var productLibraryValue = product.LibraryValues.GetByDomainKey(prodMstrLibraryValue.DomainKey);

            if (productLibraryValue == null)
            {
                var clonedPmlv = prodMstrLibraryValue.Clone<LibraryValue>();
                product.LibraryValues.Add(clonedPmlv);
            }
            else
            {
                // An empty master value is skipped, so it cannot wipe product data.
                if (!prodMstrLibraryValue.TextContent.HasActualContent()
                    && !prodMstrLibraryValue.FieldListCode.IsNotNullOrWhiteSpace()
                    && prodMstrLibraryValue.PictureId == null)
                {
                    continue;
                }

                // All three fields are overwritten together, so a master value holding only a
                // picture also replaces the product's text and field list code.
                productLibraryValue.TextContent = prodMstrLibraryValue.TextContent;
                productLibraryValue.FieldListCode = prodMstrLibraryValue.FieldListCode;
                productLibraryValue.PictureId = prodMstrLibraryValue.PictureId;
            }
        }
    }
}

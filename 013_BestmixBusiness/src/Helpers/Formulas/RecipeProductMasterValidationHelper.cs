/*
 * Decides whether recipe creation may go ahead with respect to automatic product master creation.
 * It returns false only when automatic creation is on, the caller may create product masters, and
 * the settings lack a folder or a template for the given recipe template.
 */
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.Formulas
{
    public class RecipeProductMasterValidationHelper
    {
        public static bool ValidateProductMasterCreation(int recipeTemplateId, IPermissionSet permissions, ApplicationSettings applicationSettings)
        {
            bool hasPermission = permissions.HasPermissionForGivenDomainType(BestmixDomainType.ProductMaster,
                minimalEntityPermission: Norrorel.Framework.Enums.EntityPermission.Create);
            // The single & evaluates both operands, which for bools gives the same result as &&;
            // if either is false the method returns true.
            if (applicationSettings.AutomaticallyCreateProductMaster & hasPermission)
            {
                
                var productMasterDetailSettings = applicationSettings.ApplicationSettingsByKey
                    .GetValueForKey(BestmixApplicationSettingKey.Product_ProductMasterDetails.Name)
                    ?.Value as ProductMasterDetailSettings;

                // Built only to get the DomainKey for this recipe template, which is the key its
                // settings entry is looked up by.
                var recipeTemplateProductMasterTemplateSetting = new ProductMasterDetailsSettingValue() { RecipeTemplateId = recipeTemplateId };
                int? folderId = productMasterDetailSettings?.SettingValues?.GetByDomainKey(recipeTemplateProductMasterTemplateSetting.DomainKey)?.ProductMasterFolderId;
                int? templateId = productMasterDetailSettings?.SettingValues?.GetByDomainKey(recipeTemplateProductMasterTemplateSetting.DomainKey)?.ProductMasterTemplateId;
                // A configured folder without a template still returns false, and a missing
                // settings entry leaves both null, which also returns false.
                if (!folderId.HasValue || !templateId.HasValue)
                {
                    return false;
                }

            }
            return true;
        }
    }
}

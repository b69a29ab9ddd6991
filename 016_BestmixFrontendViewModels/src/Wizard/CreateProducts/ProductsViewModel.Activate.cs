/*
 * Builds the overview form for this product-creation wizard page each time it is activated. It
 * creates a form context bound to this view model, adds fields only for the features that are
 * switched on (recipe price list, version and validity settings, tags), then publishes the context
 * as OverviewContext. Most fields read and write values on SharedState. The default price list and
 * the tag list are loaded asynchronously before their fields are added.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
{
    protected async Task Activate()
    {
        // NoValidationRequired is set to false, so validation stays on for this form, including
        // the required flags set on the fields below.
        var formContext = new NorrorelFormContext<ProductsViewModel>(this)
        {
            NoValidationRequired = false
        };


        if (ShowSelectPriceList)
        {
            // The price-list lookup is added only when there are product master ids whose prices
            // will be saved; with an empty list no price-list field appears, even if
            // ShowSelectPriceList is true.
            if (SharedState.SaveProductPriceProductMasterIds.Any())
            {
                // Awaited before the field is added, so the default price list is in place when
                // the lookup is built.
                await SetDefaultRecipePriceList();
                // The lookup lists only RecipePriceLists entries whose HasUpdatePermission equals
                // true. A selection writes PostProcessingRecipePricelist and also calls
                // SetRecipePriceList, and the field is required.
                formContext.AddFieldForeignKeyLookup
                    <ProductsViewModel, ListRecipePricelist>(
                        viewmodel: null,
                        owner: this,
                        label: BestmixToken.Field_RecipePricelist,
                        foreignKeyObjectProperty: x => x.PostProcessingRecipePricelist,
                        lookupItemList: RecipePriceLists,
                        filter: new NorrorelFilter<ListRecipePricelist>(NorrorelBooleanOperator.And, new NorrorelFilter<ListRecipePricelist>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equal, true)),
                        additionalOnSelectItemChanged: SetRecipePriceList
                        )
                    .WithIsRequired(true);
            }
        }


        // Called before the fields below that read VersionInfoMandatory, ValidFromMandatory,
        // ValidTillMandatory and TagsMandatory.
        CheckForMandatoryFields();


        // Version and validity fields appear only when the post-processing settings apply to all
        // products.
        if (SharedState.PostProcessingApplySettingsForAllProducts())
        {
            formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.SharedState.VersionInformation, DisplayWidth.NormalWide)
                .WithKey(Bestmix.Domain.NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.VersionInformation)
                .WithIsRequired(VersionInfoMandatory);

            formContext.AddFieldDateTime(BestmixToken.Field_ValidFrom, x => x.SharedState.ValidFromLocal, DisplayWidth.Small)
                .WithKey(Bestmix.Domain.NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.ValidFrom)
                .WithIsRequired(ValidFromMandatory);

            formContext.AddFieldDateTime(BestmixToken.Field_ValidTill, x => x.SharedState.ValidTillLocal, DisplayWidth.Small)
                .WithKey(Bestmix.Domain.NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.ValidTill)
                .WithIsRequired(ValidTillMandatory);

            formContext.AddFieldCheckBox(BestmixToken.UiLabel_SetValidTillDateForPreviousProductVersion, x => x.SharedState.SetValidTillDateForPreviousProductVersion,
                SetValidTillDateForPreviousProductVersion);

        }


        if (ShowTags)
        {
            var tagBackup = SharedState.SharedProductTags;

            // The full tag list is fetched again from the API on every activation.
            tagBackup.AllTags = await ApiClient.GetListObjects<ListTag>();

            // The user setting holds the folder id as JSON for a nullable int; if it is null, the
            // application's default product tag folder is used.
            var key = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name).FromJson<int?>();
            var folderId = key ?? _applicationSettings.DefaultProductTagFolderId;

            // Checks create permission on a temporary Tag in that folder; if both sources are
            // null, GetValueOrDefault uses folder id 0.
            bool canCreateInFolder = Permissions.HasDataPermission(
                new Tag () { FolderId = folderId.GetValueOrDefault() },
                EntityPermission.Create,
                false
            );

                
            // Creating new tags requires both the general Tag create permission and create
            // permission in the chosen folder.
            formContext.AddFieldTokenEditComboBox(BestmixDomainType.Tag.TranslateTokenPlural,
                    x => x.SharedState.SharedProductTags.LinkedTagCodes,
                    DisplayWidth.NormalWide, () => SharedState.SharedProductTags.AllTagCodes, OnTagEdited)
                .WithAllowCreateNew(
                    Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Tag, EntityPermission.Create) && canCreateInFolder)
                .WithKey(Bestmix.Domain.NorrorelEnums.FormFieldKeys.FormulaFormFieldKey.Tags)
                .WithIsRequired(TagsMandatory);
        }

        // The entity is set after all fields are added, then the finished context replaces
        // OverviewContext.
        formContext.Entity = this;
        OverviewContext = formContext;
    }
}

/*
 * Builds the form for the overview page of the legacy product wizard, bound to this view model and
 * its shared wizard state. SetOverview fills a fresh form context with up to three optional groups
 * of fields: a required recipe price list lookup, version and validity fields, and a tag editor.
 * Each group depends on view model flags or shared state. CheckForMandatoryFields runs before the
 * fields that read the mandatory flags are added. The finished context is published through
 * OverviewContext only at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    /// <summary>
    /// Input fields for Products.
    /// </summary>
    public partial class ProductsLegacyViewModel : WizardExPageViewModelBase,
        IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        #region Methods

        public async Task SetOverview()
        {
            // Validation is explicitly left enabled for this form context.
            var formContext = new NorrorelFormContext<ProductsLegacyViewModel>(this) { NoValidationRequired = false };

            // The price list lookup is added only when price list selection is shown and at least
            // one product master id is waiting for a saved price.
            if (ShowSelectPriceList && SharedState.SaveProductPriceProductMasterIds.Any())
            {
                // create filter for recipe price lists
                await SetDefaultRecipePriceList();
                // An And filter with a single condition, so the lookup is limited to recipe price
                // lists whose HasUpdatePermission is true.
                NorrorelFilter<ListRecipePricelist> permissionFilter = new(NorrorelBooleanOperator.And,
                    new NorrorelFilter<ListRecipePricelist>(x => x.HasUpdatePermission, NorrorelFilterOperator.IsEqualTo, true));


                // SetDefaultRecipePriceList is awaited before this field is added. A chosen list
                // is handed to SetRecipePriceList, and the field is marked required.
                formContext.AddFieldForeignKeyLookup(viewmodel: null, this, BestmixToken.Field_RecipePricelist,
                        x => x.PostProcessingRecipePricelist, RecipePriceLists, permissionFilter,
                        null, SetRecipePriceList)
                    .WithIsRequired(true);
            }

            // Called before the WithIsRequired calls below read VersionInfoMandatory,
            // ValidFromMandatory, ValidTillMandatory and TagsMandatory.
            CheckForMandatoryFields();

            // Version information and validity dates are bound to SharedState and are offered only
            // when post-processing settings apply to all products.
            if (SharedState.PostProcessingApplySettingsForAllProducts())
            {
                formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, 
                        x => x.SharedState.VersionInformation, 
                        DisplayWidth.XLarge)
                    .WithKey(FormulaFormFieldKey.VersionInformation)
                    .WithIsRequired(VersionInfoMandatory);

                formContext.AddFieldDateTime(BestmixToken.Field_ValidFrom, x => x.SharedState.ValidFromLocal, DisplayWidth.Large)
                    .WithKey(FormulaFormFieldKey.ValidFrom)
                    .WithIsRequired(ValidFromMandatory);

                formContext.AddFieldDateTime(BestmixToken.Field_ValidTill, x => x.SharedState.ValidTillLocal, DisplayWidth.Large)
                        .WithKey(FormulaFormFieldKey.ValidTill)
                    .WithIsRequired(ValidTillMandatory);
            }

            if (ShowTags)
            {
                // make a overview field here with tags as fields
                // add tag colums
                // the tag column needs to display it's folder name as column-header. 
                SharedProductTagsViewModelHelper sharedTags = SharedState.SharedProductTags;

                // lijstje met alle tags wordt gebruikt voor autom. aanmaken van tags bij invoer gebruiker.
                sharedTags.AllTags = await ApiClient.GetListObjects<Domain.ListObjects.ListTag>();

                // The user's tag folder id is stored as JSON under a user setting key and reads as
                // null when absent.
                int? folderId = JsonExtensions.FromJson<int?>(UserSettingsService.Data.GetValueForKey(Domain.NorrorelEnums.UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name), null);
                // The folder falls back to the application default. For example, a null setting
                // with default 5 gives FolderId 5, and if both are null GetValueOrDefault yields
                // 0.
                bool tagWritePermission = Permissions.HasDataPermission(new Bestmix.Domain.DomainObjects.Tag { FolderId = (folderId ?? _applicationSettings.DefaultProductTagFolderId).GetValueOrDefault() }, EntityPermission.Update);

                // Creating new tags requires both update permission on the Tag domain type and
                // update permission on the tag folder resolved above.
                formContext.AddFieldTokenEditComboBox(Domain.DomainTypes.BestmixDomainType.Tag.TranslateTokenPlural, x => x.SharedState.SharedProductTags.LinkedTagCodes, DisplayWidth.XLarge,
                        () => SharedState.SharedProductTags.AllTagCodes, OnTagEdited)
                    .WithAllowCreateNew(Permissions.HasPermissionForGivenDomainType(Domain.DomainTypes.BestmixDomainType.Tag, EntityPermission.Update) && tagWritePermission)
                    .WithKey(FormulaFormFieldKey.Tags)
                    .WithIsRequired(TagsMandatory);
            }

            // The entity and OverviewContext are set only after every field has been added, so the
            // published context is complete.
            formContext.Entity = this;
            OverviewContext = formContext;
        }

        #endregion


    }
}

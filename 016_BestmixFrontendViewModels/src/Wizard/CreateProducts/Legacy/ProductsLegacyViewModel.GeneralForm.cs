/*
 * Builds the product detail form of the legacy products wizard page for the currently selected
 * product. It reads the post-processing action rows and application settings to decide which
 * fields appear. When those features are on, it loads article and status lists from the API. It
 * then binds the selected product and applies the product template's intermediate-screen settings.
 * The result replaces GeneralProductFormContext, and it is an empty form when no detail is shown.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public partial class ProductsLegacyViewModel
    {
        /// <summary>
        /// Builds the general product-detail form for the selected product and assigns it to
        /// GeneralProductFormContext, the same form the products page builds; the legacy shared
        /// state has no previous-version setting, so that checkbox is not offered here.
        /// </summary>
        private async Task CreateAndSetGeneralProductFormContext()
        {
            // A new form context is created on every call and assigned even when no detail is
            // shown, so an unselected product gets an empty form instead of keeping the previous
            // product's fields.
            var formContext = new NorrorelFormContext<Product>(null);

            // The selected product's action row is looked up first among main-level rows and then
            // among sub-level rows. If no row matches, the version fields are left out.
            PostProcessingActionRow? actionRow = SharedState.MainLevelActionRows
                .FirstOrDefault(x => x.ProductMasterId == SelectedProduct?.ProductMasterId);
            // The ??= keeps a main-level match; sub-level rows are searched only when no
            // main-level row matched.
            actionRow ??= SharedState.SubLevelActionRows
                .FirstOrDefault(x => x.ProductMasterId == SelectedProduct?.ProductMasterId);
            // No matching row and a row whose SaveProducts is false both give false, and false
            // keeps the Version and ActiveVersion fields out of the form.
            bool saveProductsForActionRow = actionRow?.SaveProducts ?? false;

            // A product that is set but not marked IsSelected hides the detail like a null product.
            ShowProductDetail = SelectedProduct?.IsSelected ?? false;

            // Inside this block SelectedProduct is never null, because ShowProductDetail is true
            // only when SelectedProduct?.IsSelected was true. The direct SelectedProduct
            // dereferences below rely on this.
            if (ShowProductDetail)
            {
                // One-way binding plus read-only means the form only displays Code and never
                // writes it back. Folder, Site, Customer, Type and AnimalType are built the same
                // way.
                formContext
                    .AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code, DisplayWidth.Width150)
                        .WithIsOneWayBinding(true)
                        .WithIsReadOnly(true)
                        .WithKey(FormulaFormFieldKey.Code);

                formContext
                    .AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, DisplayWidth.Width600)
                        .WithKey(FormulaFormFieldKey.Descr);

                formContext
                    .AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription, DisplayWidth.Width600)
                        .WithKey(FormulaFormFieldKey.ExtDescr);

                formContext
                    .AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, DisplayWidth.Width300)
                        .WithIsOneWayBinding(true)
                        .WithIsReadOnly(true)
                        .WithKey(FormulaFormFieldKey.Folder);

                if (_applicationSettings.UseArticles)
                {
                    // The article list is requested once per build, filtered on HasReadPermission
                    // and with forceRefetch false. Picking an article passes its Id to
                    // SetForeignKeyForArticle.
                    IList<ListArticle> articles = await ApiClient.GetListObjects<ListArticle>(
                        Norrorel.Framework.Core.ApiFilter.ForField("HasReadPermission", true),
                        forceRefetch: false);

                    formContext.AddFieldForeignKeyLookup(
                            null,
                            this,
                            BestmixToken.Field_Article,
                            x => x.Article,
                            articles,
                            null,
                            null,
                            async article => await SetForeignKeyForArticle(article.Id))
                        .WithKey(FormulaFormFieldKey.Article)
                        .WithDisplayWidth(DisplayWidth.Width600);
                }

                if (saveProductsForActionRow)
                {
                    // OnLostFocus is assigned on the field object that the chain returns, so
                    // version edits reach OnVersionChanged while typing and OnVersionLostFocus
                    // when the field is left.
                    formContext
                        .AddFieldNumericInt(NorrorelTranslateToken.Field_Version,
                            x => x.Version,
                            DisplayWidth.Width300,
                            OnVersionChanged)
                        .WithKey(FormulaFormFieldKey.Version)
                        .OnLostFocus = OnVersionLostFocus;

                    // Whether ActiveVersion is read-only is taken from the product's
                    // ActiveVersionReadOnly once, when the form is built; later changes to that
                    // flag do not affect this form.
                    formContext
                        .AddFieldCheckBox(BestmixToken.Field_ActiveVersion, x => x.ActiveVersion)
                            .WithIsReadOnly(SelectedProduct.ActiveVersionReadOnly)
                            .WithKey(FormulaFormFieldKey.ActiveVersion);
                }

                formContext
                    .AddFieldText(BestmixToken.Field_Site, x => x.Site, DisplayWidth.Width300)
                        .WithIsOneWayBinding(true)
                        .WithIsReadOnly(true)
                        .WithKey(FormulaFormFieldKey.Site);

                // A CustomerId of -1 means the product has no customer.
                if (SelectedProduct.CustomerId != -1)
                {
                    // This field gets no WithKey, so it is the only field in the form without a
                    // FormulaFormFieldKey.
                    formContext
                        .AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth.Width300)
                            .WithIsOneWayBinding(true)
                            .WithIsReadOnly(true);
                }

                formContext
                    .AddFieldText(NorrorelTranslateToken.Field_Type, x => x.ProductMasterTemplate.DomainSubType, DisplayWidth.Width300)
                        .WithIsOneWayBinding(true)
                        .WithIsReadOnly(true)
                        .WithKey(FormulaFormFieldKey.Type);

                formContext
                    .AddFieldText(BestmixToken.Field_AnimalType, x => x.AnimalType, DisplayWidth.Width300)
                        .WithIsOneWayBinding(true)
                        .WithIsReadOnly(true)
                        .WithKey(FormulaFormFieldKey.AnimalType);

                if (_applicationSettings.UseStatuses)
                {
                    IList<ListStatus> statuses = await ApiClient.GetListObjects<ListStatus>(
                        Norrorel.Framework.Core.ApiFilter.ForField("HasReadPermission", true),
                        forceRefetch: false);

                    // Narrows the status lookup to statuses whose ForDomainTypeName equals the
                    // Product domain type's name. The selection handler passes status?.Id, so a
                    // null status passes a null id.
                    NorrorelFilter<ListStatus> statusFilter =
                        new(x => x.ForDomainTypeName, NorrorelFilterOperator.Equals,
                            BestmixDomainType.Product.Name);

                    formContext.AddFieldForeignKeyLookup(
                            null,
                            this,
                            BestmixToken.Field_Status,
                            x => x.Status,
                            statuses,
                            statusFilter,
                            null,
                            async status => await SetForeignKeyForStatus(status?.Id))
                        .WithKey(FormulaFormFieldKey.Status);
                }

                // Version information and the validity dates are edited per product only when the
                // post-processing settings are not applied to all products at once.
                bool editPerProduct = !SharedState.PostProcessingApplySettingsForAllProducts();

                // editPerProduct is checked in two places with Memo in between, which keeps the
                // field order: VersionInformation before Memo, and the two validity dates after
                // it.
                if (editPerProduct)
                {
                    formContext
                        .AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation, DisplayWidth.Width600)
                            .WithKey(FormulaFormFieldKey.VersionInformation);
                }

                formContext
                    .AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.Width600)
                        .WithDisplayHeightInPixels(100)
                        .WithKey(FormulaFormFieldKey.Memo);

                if (editPerProduct)
                {
                    formContext
                        .AddFieldDateTime(BestmixToken.Field_ValidFrom, x => x.ValidFromLocal, DisplayWidth.Width300, false)
                            .WithKey(FormulaFormFieldKey.ValidFrom);

                    formContext
                        .AddFieldDateTime(BestmixToken.Field_ValidTill, x => x.ValidTillLocal, DisplayWidth.Width300, false)
                            .WithKey(FormulaFormFieldKey.ValidTill);
                }

                // Template settings are applied after the entity is set, so they act on the
                // complete field set.
                formContext.Entity = SelectedProduct;

                // The settings come from the product master template's intermediate-screen
                // settings, taken in their form for a new Product.
                formContext.ApplyTemplateSettings(TemplateSettingsHelper
                    .GetFormTemplateSettingsForNew<FormulaFormFieldKey>(
                         ProductMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings,
                         BestmixDomainType.Product,
                         null));
            }

            // Assigned only after every field and the entity are set, so GeneralProductFormContext
            // never holds a half-built form.
            GeneralProductFormContext = formContext;
        }
    }
}

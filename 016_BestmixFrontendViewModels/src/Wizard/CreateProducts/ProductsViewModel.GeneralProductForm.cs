/*
 * Builds the product-detail form that the create-products wizard page shows for the selected
 * product, and publishes it through GeneralProductFormContext. Which fields are added depends on
 * several things: whether the product is selected, whether its post-processing action row saves
 * products, the article and status application settings, and the shared
 * apply-settings-for-all-products choice. Article and status lookups are loaded through ApiClient
 * before their fields are added. When all fields exist, the product becomes the form's entity and
 * the screen's template settings are applied.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ProductsViewModel
        : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
{
    //
    // Builds the general product-detail form for the selected product and
    // assigns it to GeneralProductFormContext.
    //
    private async Task PopulateGeneralProductFormContextAsync()
    {
        // The context starts with no entity. SelectedProduct is attached only after every field
        // has been added.
        var formContext = new NorrorelFormContext<Product>(null);

        // The selected product's action row is looked up first among main-level rows and then among sub-level
        // rows. SingleOrDefault throws if either list holds the same product master twice. If no row matches,
        // saveProductsForActionRow stays false and the version fields are left out.
        PostProcessingActionRow? actionRow = SharedState.MainLevelActionRows
            .SingleOrDefault(x => x.ProductMasterId == SelectedProduct?.ProductMasterId);
        actionRow ??= SharedState.SubLevelActionRows
            .SingleOrDefault(x => x.ProductMasterId == SelectedProduct?.ProductMasterId);
        bool saveProductsForActionRow = actionRow?.SaveProducts ?? false;

        // A null SelectedProduct yields false and skips the whole block. So the later direct uses
        // of SelectedProduct, such as its ActiveVersionReadOnly and CustomerId, only run when it
        // is not null.
        ShowProductDetail = SelectedProduct?.IsSelected ?? false;

        if (ShowProductDetail)
        {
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

            // The binding goes through the nested Folder.DisplayValue path and is read-only, so
            // the folder is displayed but never edited here.
            formContext
                .AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, DisplayWidth.Width300)
                    .WithIsOneWayBinding(true)
                    .WithIsReadOnly(true)
                    .WithKey(FormulaFormFieldKey.Folder);

            if (_applicationSettings.UseArticles)
            {
                // The read-permission condition is added as a string key and value pair "True" on
                // the filter's dictionary view. The status lookup below builds the same condition
                // with ApiFilter.ForField and a bool.
                Norrorel.Framework.Core.ApiFilter articleFilter = new();
                ((Dictionary<string, string>)articleFilter).Add("HasReadPermission", "True");

                IList<ListArticle> articles = await ApiClient.GetListObjects<ListArticle>(
                    articleFilter,
                    forceRefetch: false);

                // The fetched article list feeds the lookup. OnSelectedArticleChanged is passed as
                // the selection-changed callback, and the width is set after the key.
                formContext.AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_Article,
                        x => x.Article,
                        articles,
                        null,
                        null,
                        OnSelectedArticleChanged)
                    .WithKey(FormulaFormFieldKey.Article)
                    .WithDisplayWidth(DisplayWidth.Width600);
            }

            if (saveProductsForActionRow)
            {
                // OnVersionChanged is passed with the field. OnVersionLostFocus is assigned to the
                // OnLostFocus of the object that WithKey returns.
                formContext
                    .AddFieldNumericInt(NorrorelTranslateToken.Field_Version,
                        x => x.Version,
                        DisplayWidth.Width300,
                        OnVersionChanged)
                    .WithKey(FormulaFormFieldKey.Version)
                    .OnLostFocus = OnVersionLostFocus;
            }

            if (saveProductsForActionRow)
            {
                // Whether the checkbox is editable comes from the product's own
                // ActiveVersionReadOnly flag, not from the action row.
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

            // A CustomerId of -1 hides the customer field. Unlike most fields here, it gets no
            // key.
            if (SelectedProduct.CustomerId != -1)
            {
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

                // Restricts the lookup to statuses whose ForDomainTypeName equals the Product
                // domain type name. The fetched list itself is limited only by read permission.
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
                        OnSelectedStatusChanged)
                    .WithKey(FormulaFormFieldKey.Status);
            }

            // True when SharedState reports that post-processing settings are not applied to all
            // products. In that case the version information, the validity dates and the
            // previous-version checkbox are added to this product's form.
            bool applySettingsForAllProducts = !SharedState.PostProcessingApplySettingsForAllProducts();

            if (applySettingsForAllProducts)
            {
                formContext
                    .AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation, DisplayWidth.Width600)
                        .WithKey(FormulaFormFieldKey.VersionInformation);
            }

            // A fixed height of 100 pixels gives the memo room for several lines.
            formContext
                .AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.Width600)
                    .WithDisplayHeightInPixels(100)
                    .WithKey(FormulaFormFieldKey.Memo);

            if (applySettingsForAllProducts)
            {
                formContext
                    .AddFieldDateTime(BestmixToken.Field_ValidFrom, x => x.ValidFromLocal, DisplayWidth.Width300, false)
                        .WithKey(FormulaFormFieldKey.ValidFrom);

                formContext
                    .AddFieldDateTime(BestmixToken.Field_ValidTill, x => x.ValidTillLocal, DisplayWidth.Width300, false)
                        .WithKey(FormulaFormFieldKey.ValidTill);

                // SetValidTillDateForPreviousProductVersion is passed as this checkbox's callback.
                // No key is set, unlike the two date fields above it.
                formContext
                    .AddFieldCheckBox(BestmixToken.UiLabel_SetValidTillDateForPreviousProductVersion, x => x.SetValidTillDateForPreviousProductVersion, SetValidTillDateForPreviousProductVersion);
            }

            formContext.Entity = SelectedProduct;

            // Template settings come from the product master template's intermediate-screen
            // settings for the Product domain type. The keys set with WithKey are
            // FormulaFormFieldKey values, the same type given to GetFormTemplateSettingsForNew.
            formContext.ApplyTemplateSettings(TemplateSettingsHelper
                .GetFormTemplateSettingsForNew<FormulaFormFieldKey>(
                     ProductMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings,
                     BestmixDomainType.Product,
                     null));
        }

        // Assigned in both cases. For an unselected product, an empty context with no entity
        // replaces the previous form.
        GeneralProductFormContext = formContext;
    }
}

/*
 * Builds the general-details form for the product currently selected in the legacy product wizard
 * and publishes it through GeneralProductFormContext. Which fields appear depends on shared
 * post-processing state (whether products are saved, whether settings apply to all products), on
 * application settings for articles and statuses, and on the selected product itself. Lookup lists
 * for articles and statuses are fetched from the API while the form is built. Template settings
 * for new items are applied once every field and the entity are in place.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using AutoMapper;
using System.Reflection.Metadata;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Autofac;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Microsoft.VisualStudio.Services.Common;
using Jaldatia.Shared.Environment;
using System.Runtime.CompilerServices;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy;

public partial class ProductsLegacyViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>
{
    /// <summary>
    /// Always replaces GeneralProductFormContext with a new context. When no product is selected,
    /// that context has no fields and no entity.
    /// </summary>
    public async Task CreateGeneralItemFormContextAsync()
    {
        NorrorelFormContext<Product> context = new NorrorelFormContext<Product>(null);
        // SingleOrDefault throws if more than one main-level row carries the Product type name.
        PostProcessingActionRow? actionRow = SharedState.MainLevelActionRows.SingleOrDefault(x => x.FormulaTypeName == BestmixDomainType.Product.Name);
        // A main-level row wins even when its SaveProducts is false, because its non-null value
        // stops the fallback. For example, with no main row and a sub-level row whose SaveProducts
        // is true, the result is true. With neither row, it is false.
        bool saveProducts = actionRow?.SaveProducts ?? SharedState.SubLevelActionRows.SingleOrDefault(x => x.FormulaTypeName == BestmixDomainType.Product.Name)?.SaveProducts ?? false;

        // A null SelectedProduct counts as not selected, so the whole field block is skipped.
        ShowProductDetail = SelectedProduct?.IsSelected ?? false;

        if (ShowProductDetail)
        {
            context.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code, DisplayWidth.Width150)
                .WithIsOneWayBinding().WithIsReadOnly().WithKey(FormulaFormFieldKey.Code);
            context.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, DisplayWidth.Width600)
                .WithKey(FormulaFormFieldKey.Descr);
            context.AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription, DisplayWidth.Width600)
                .WithKey(FormulaFormFieldKey.ExtDescr);
            context.AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, DisplayWidth.Width300).WithIsOneWayBinding().WithIsReadOnly()
                .WithKey(FormulaFormFieldKey.Folder);

            if (_applicationSettings.UseArticles)
            {
                // Only articles the user may read are offered. The request is made on each rebuild
                // while articles are enabled.
                IList<ListArticle> articles = await ApiClient.GetListObjects<ListArticle>(new ApiFilter
                {
                    { "HasReadPermission", "True" }
                });

                // OnEditValueChangedArticle runs in addition to the lookup's own handling of a
                // changed selection.
                context.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Article, x => x.Article, articles, additionalOnSelectItemChanged: OnEditValueChangedArticle)
                    .WithKey(FormulaFormFieldKey.Article)
                    .WithDisplayWidth(DisplayWidth.Width600);
            }

            if (saveProducts)
            {
                // Version is editable only when products are saved. OnVersionChanged reacts to
                // value changes, and OnVersionLostFocus is set on the returned field for when
                // focus leaves it.
                context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, DisplayWidth.Width300, OnVersionChanged)
                    .WithKey(FormulaFormFieldKey.Version)
                    .OnLostFocus = OnVersionLostFocus;
            }

            if (saveProducts)
            {
                // The read-only state is read from SelectedProduct once, when the form is built,
                // so later changes to ActiveVersionReadOnly need a rebuild to show.
                context.AddFieldCheckBox(BestmixToken.Field_ActiveVersion, x => x.ActiveVersion)
                    .WithIsReadOnly(SelectedProduct.ActiveVersionReadOnly)
                    .WithKey(FormulaFormFieldKey.ActiveVersion);
            }


            context.AddFieldText(BestmixToken.Field_Site, x => x.Site, DisplayWidth.Width300).WithIsOneWayBinding().WithIsReadOnly()
                .WithKey(FormulaFormFieldKey.Site);
            // The customer field is shown only when CustomerId is not -1. Unlike its neighbours,
            // it gets no FormulaFormFieldKey.
            if (SelectedProduct.CustomerId != -1)
            {
                context.AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth.Width300).WithIsOneWayBinding().WithIsReadOnly();
            }
            context.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.ProductMasterTemplate.DomainSubType, DisplayWidth.Width300)
                .WithIsOneWayBinding().WithIsReadOnly()
                .WithKey(FormulaFormFieldKey.Type);
            context.AddFieldText(BestmixToken.Field_AnimalType, x => x.AnimalType, DisplayWidth.Width300).WithIsOneWayBinding().WithIsReadOnly()
                .WithKey(FormulaFormFieldKey.AnimalType);

            if (_applicationSettings.UseStatuses)
            {
                IList<ListStatus> statusList = await ApiClient.GetListObjects<ListStatus>(Norrorel.Framework.Core.ApiFilter.ForField("HasReadPermission", true));

                // Narrows the status lookup to statuses whose ForDomainTypeName equals the Product
                // type name.
                NorrorelFilter<ListStatus> statusFilter = new NorrorelFilter<ListStatus>(x => x.ForDomainTypeName, NorrorelFilterOperator.Equals, BestmixDomainType.Product.Name);
                context.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Status, x => x.Status, statusList, statusFilter, additionalOnSelectItemChanged: OnEditValueChangedStatus)
                    .WithKey(FormulaFormFieldKey.Status);
            }

            // When post-processing settings apply to all products, the per-product version
            // information and validity dates are hidden.
            bool showVersionFields = !SharedState.PostProcessingApplySettingsForAllProducts();

            if (showVersionFields)
            {
                context.AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation, DisplayWidth.Width600)
                    .WithKey(FormulaFormFieldKey.VersionInformation);
            }

            context.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.Width600).WithDisplayHeightInPixels(100)
                .WithKey(FormulaFormFieldKey.Memo);

            if (showVersionFields)
            {
                // Binds the local-time ValidFromLocal and ValidTillLocal properties rather than
                // stored values.
                context.AddFieldDateTime(BestmixToken.Field_ValidFrom, x => x.ValidFromLocal, DisplayWidth.Width300)
                    .WithKey(FormulaFormFieldKey.ValidFrom);
                context.AddFieldDateTime(BestmixToken.Field_ValidTill, x => x.ValidTillLocal, DisplayWidth.Width300)
                    .WithKey(FormulaFormFieldKey.ValidTill);
            }


            // The entity is attached only after every field is added. The settings are then
            // applied from the master template's intermediate-screen settings for new items.
            context.Entity = SelectedProduct;
            context.ApplyTemplateSettings(TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormulaFormFieldKey>(ProductMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings, BestmixDomainType.Product, null));
        }

        // Assigned on both paths, so an unselected product clears any form built earlier.
        GeneralProductFormContext = context;
    }
}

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
using Norrorel.Framework.Extensions.Domain;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Commands;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Log;
using Norrorel.Framework.Frontend.Classes.Modals;
using Norrorel.Framework.Frontend.Classes.Modals.Base;
using Norrorel.Framework.Frontend.Classes.Tabs;
using Norrorel.Framework.Frontend.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Navigation;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UnitOfWork;
using Autofac;
using Jaldatia.Business.Services.Implementation.Wizards.CreateProducts;
using Jaldatia.Business.Services.Interfaces.Wizards.CreateProducts;
using Jaldatia.Domain;
using Jaldatia.Domain.DomainObjects.Formulas;
using Jaldatia.Domain.DomainObjects.User;
using Jaldatia.Domain.Dtos.Additions;
using Jaldatia.Domain.Dtos.Components;
using Jaldatia.Domain.Dtos.MasterTemplates;
using Jaldatia.Domain.Dtos.Packagings;
using Jaldatia.Domain.Dtos.PostProcessing;
using Jaldatia.Domain.Dtos.ProductIntermediates;
using Jaldatia.Domain.Dtos.Symbols;
using Jaldatia.Domain.NorrorelEnums.FormFieldKeys;
using Jaldatia.Domain.DomainTypes;
using Jaldatia.Domain.Dtos.Products;
using Jaldatia.Domain.DomainObjects.Formulas.Component;
using Jaldatia.Domain.ListObjects;
using Jaldatia.Domain.Status;
using Jaldatia.Domain.Tags;
using Jaldatia.Domain.TranslateTokens;
using Jaldatia.Frontend.ViewModels.Builders;
using Jaldatia.Frontend.ViewModels.Controllers.Formulas.General;
using Jaldatia.Frontend.ViewModels.Exceptions;
using Jaldatia.Frontend.ViewModels.Helpers;
using Jaldatia.Frontend.ViewModels.Interfaces.Formulas;
using Jaldatia.Frontend.ViewModels.Tabs;
using Jaldatia.Frontend.ViewModels.Wizard.CalculateRecipe;
using Jaldatia.Frontend.ViewModels.Wizard.CalculateRecipe.Symbols;
using Jaldatia.Frontend.ViewModels.Wizard.CreateProducts.JaldatiaItems;
using Jaldatia.Frontend.ViewModels.Wizard.CreateProducts.ItemDetails.ProductStatus;
using Jaldatia.Frontend.ViewModels.Wizard.CreateProducts.Legacy;
using Jaldatia.Frontend.ViewModels.Wizard.CreateProducts.Views;
using Jaldatia.Frontend.ViewModels.Wizard.CreateProducts.Views.Decoration.Breakdowns;
using Jaldatia.Frontend.ViewModels.Wizard.CreateProducts.Views.Decoration.ComponentCategories;
using Jaldatia.Frontend.ViewModels.Wizard.CreateProducts.Views.Decoration.Decoration;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.ActionComponents;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.ActionProducts;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.Additions;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.ComponentCategory;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.CompositionWarnings;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.FormControls;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.Packagings;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.Products;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.ProductStatus;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.ProductStatus.Existing;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.ProductStatus.IntoDb;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.Symbols;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.Totals;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Processing.Totals.Models;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Show.Components;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Show.Market;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Show.ProductsList;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Show.SymbolHelp;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Show.Symbols;
using Jaldatia.Frontend.ViewModels.Wizard.FormulaItems.Show.Symbols.GastzHelper;
using Jaldatia.Frontend.ViewModels.Wizard.ProductProcessing;
using Microsoft.VisualStudio.Services.Common;
using Jaldatia.Shared.Environment;
using System.Runtime.CompilerServices;

namespace Jaldatia.Frontend.ViewModels.Wizard.CreateProducts.Legacy;

public partial class ProductsLegacyViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>
{
    /// <summary>
    /// Rebuilds the detail form for the selected product and always replaces
    /// GeneralProductFormContext, even when nothing is shown, so a deselected product leaves an
    /// empty form instead of the previous product's fields.
    /// </summary>
    public async Task CreateGeneralItemFormContextAsync()
    {
        // The entity is left null while fields are added and set only after all fields exist, just
        // before the template settings are applied.
        NorrorelFormContext<Product> context = new NorrorelFormContext<Product>(null);
        PostProcessingActionRow? actionRow = SharedState.MainLevelActionRows.SingleOrDefault(x => x.LevelDomainType == JaldatiaDomainType.Product);
        // The main-level action row for products wins; the sub-level row is consulted only when no
        // main-level product row exists, and with neither the version fields stay hidden.
        // SingleOrDefault throws if a level holds more than one product row.
        bool saveProducts = actionRow?.SaveProducts ?? SharedState.SubLevelActionRows.SingleOrDefault(x => x.LevelDomainType == JaldatiaDomainType.Product)?.SaveProducts ?? false;

        // A null or unselected product hides the detail; the empty context is still assigned
        // below.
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

            // Articles are fetched only when the setting is on, so no request is made otherwise;
            // only articles the user may read are offered.
            if (_applicationSettings.UseArticles)
            {
                IList<ListArticle> articles = await ApiClient.GetListObjects<ListArticle>(new ApiFilter
                {
                    { "HasReadPermission", "True" }
                });

                context.AddFieldForeignKeyLookup(null, this, JaldatiaToken.Field_Article, x => x.Article, articles, onIsChanged: OnArticleChangedAsync)
                    .WithKey(FormulaFormFieldKey.Article)
                    .WithDisplayWidth(DisplayWidth.Width600);
            }

            // Version and active-version fields appear only when products are saved by
            // post-processing, because they describe the stored version.
            if (saveProducts)
            {
                context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, DisplayWidth.Width300, OnVersionChanged)
                    .WithKey(FormulaFormFieldKey.Version)
                    .OnLostFocus = OnVersionLostFocus;
            }

            if (saveProducts)
            {
                // Read-only state is taken from the product once, when the form is built; later
                // changes to ActiveVersionReadOnly need a rebuild of the form to show.
                context.AddFieldCheckBox(JaldatiaToken.Field_ActiveVersion, x => x.ActiveVersion)
                    .WithIsReadOnly(SelectedProduct.ActiveVersionReadOnly)
                    .WithKey(FormulaFormFieldKey.ActiveVersion);
            }


            context.AddFieldText(JaldatiaToken.Field_Site, x => x.Site, DisplayWidth.Width300).WithIsOneWayBinding().WithIsReadOnly()
                .WithKey(FormulaFormFieldKey.Site);
            // A customer id of -1 means the product has no customer, so the field is left out. It
            // carries no key, so the template layout cannot place or hide it.
            if (SelectedProduct.CustomerId != -1)
            {
                context.AddFieldText(JaldatiaToken.Field_Customer, x => x.Customer, DisplayWidth.Width300).WithIsOneWayBinding().WithIsReadOnly();
            }
            context.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.ProductMasterTemplate.DomainSubType, DisplayWidth.Width300)
                .WithIsOneWayBinding().WithIsReadOnly()
                .WithKey(FormulaFormFieldKey.Type);
            context.AddFieldText(JaldatiaToken.Field_AnimalType, x => x.AnimalType, DisplayWidth.Width300).WithIsOneWayBinding().WithIsReadOnly()
                .WithKey(FormulaFormFieldKey.AnimalType);

            if (_applicationSettings.UseStatuses)
            {
                // The list holds every readable status; the filter below narrows the lookup to
                // statuses whose domain type name is Product.
                IList<ListStatus> statusList = await ApiClient.GetListObjects<ListStatus>(Norrorel.Framework.Core.ApiFilter.ForField("HasReadPermission", true));

                NorrorelFilter<ListStatus> statusFilter = new NorrorelFilter<ListStatus>(x => x.ForDomainTypeName, NorrorelFilterOperator.Equals, JaldatiaDomainType.Product.Name);
                context.AddFieldForeignKeyLookup(null, this, JaldatiaToken.Field_Status, x => x.Status, statusList, statusFilter, onIsChanged: OnStatusChangedAsync)
                    .WithKey(FormulaFormFieldKey.Status);
            }

            // When the post-processing settings apply to all products, version information and
            // validity dates are shared rather than per product, so they are not edited here.
            bool showVersionFields = !SharedState.PostProcessingApplySettingsForAllProducts();

            if (showVersionFields)
            {
                context.AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation, DisplayWidth.Width600)
                    .WithKey(FormulaFormFieldKey.VersionInformation);
            }

            // Memo sits between the two version-field blocks so the field order matches the
            // intended layout before template settings run.
            context.AddFieldText(JaldatiaToken.Field_Memo, x => x.Memo, DisplayWidth.Width600).WithDisplayHeightInPixels(100)
                .WithKey(FormulaFormFieldKey.Memo);

            if (showVersionFields)
            {
                context.AddFieldDateTime(JaldatiaToken.Field_ValidFrom, x => x.ValidFromLocal, DisplayWidth.Width300)
                    .WithKey(FormulaFormFieldKey.ValidFrom);
                context.AddFieldDateTime(JaldatiaToken.Field_ValidTill, x => x.ValidTillLocal, DisplayWidth.Width300)
                    .WithKey(FormulaFormFieldKey.ValidTill);
            }


            context.Entity = SelectedProduct;
            // Template settings are applied last because they work on the fields already added,
            // matched by their FormulaFormFieldKey; a field without a key is untouched by them.
            context.ApplyTemplateSettings(TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormulaFormFieldKey>(ProductMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings, JaldatiaDomainType.Product, null));
        }

        GeneralProductFormContext = context;
    }
}

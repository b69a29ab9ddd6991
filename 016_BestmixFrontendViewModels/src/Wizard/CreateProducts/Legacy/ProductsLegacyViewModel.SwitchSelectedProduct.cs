/*
 * Opens the product shown in the legacy products wizard page. When the selected product changes,
 * the tab to show is taken from the first post-processing tab setting flagged as default in the
 * product's configuration, mapped to a fixed tab index, and the tab content is rebuilt after that.
 * The general tab's content is a form context built around the selected product, filled with
 * sorted selection lists, change-log IDs, value constraints, availability rules, session labels
 * and default properties, with a handler for format changes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using AutoMapper;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy;

public partial class ProductsLegacyViewModel : WizardExPageViewModelBase, Bestmix.Frontend.ViewModels.Interfaces.Formulas.IFormulaCompositionViewModelConductor<Bestmix.Domain.DomainObjects.Formulas.Product>, Norrorel.Framework.Frontend.Interfaces.ViewModels.ICanHaveMultipleViews, Norrorel.Framework.DomainObjectInterfaces.IHasFieldErrors
{
    private async Task SwitchSelectedProduct()
    {
        var configuration = GetConfigurationForSelectedProduct();

        // Takes the first setting with IsDefault set, with no ordering applied; a missing
        // configuration or missing tab settings leave this null, which reaches the default branch
        // below.
        var tabSortedByTabPosition = configuration?.Settings.PostProcessingTabSettings?.FirstOrDefault(x => x.IsDefault);

        // Matching on nameof keeps the cases in step with the property names; indexes run General
        // 0, Parameters 1, Composition 2, Declaration 3, Links 4.
        switch (tabSortedByTabPosition?.TabName)
        {
            case nameof(ProductDetailPostProcessingViewModel.General):
                SelectedProductSelectedTabIndex = 0;
                break;
            case nameof(ProductDetailPostProcessingViewModel.Parameters):
                SelectedProductSelectedTabIndex = 1;
                break;
            case nameof(ProductDetailPostProcessingViewModel.Composition):
                SelectedProductSelectedTabIndex = 2;
                break;
            // Declaration and Links count only when visible; for example, a default tab of Links
            // with IsLinksTabVisible false falls through to the fallback index.
            case nameof(ProductDetailPostProcessingViewModel.Declaration) when IsDeclarationTabVisible:
                SelectedProductSelectedTabIndex = 3;
                break;
            case nameof(ProductDetailPostProcessingViewModel.Links) when IsLinksTabVisible:
                SelectedProductSelectedTabIndex = 4;
                break;
            default:
                SelectedProductSelectedTabIndex = GetFallbackTabIndex();
                break;
        }

        // Runs only after SelectedProductSelectedTabIndex has been assigned, so the rebuild sees
        // the chosen tab.
        await BuildSelectedProductTabContent();
    }

    private async Task BuildSelectedProductGeneralContent()
    {
        // Without a selected product the existing ProductFormContext is left as it is.
        if (SelectedProduct == null) return;
        // Distinct parent entity IDs from the change log are handed to the form context.
        var idsInLog             = (await ChangeLog.GetChangeLogAsync()).Select(x => x.ParentEntityId).Distinct().ToArray();
        var articles             = await GetListArticles();
        var statuses             = await GetListStatuses();
        var forms                = await GetListFormats();
        var purposesOfUse        = await GetListPurposesOfUse();
        var forageAreas          = await GetListForageAreas();
        // Keeps every country collection that contains an item whose Id equals the
        // delivery-country enum value, then flattens all items of those collections and sorts them
        // by name.
        var countriesDeliveredTo = MainViewModel.CountryCollection
           .Where(x => x.Items.Any(y => y.Id == (int)CountryCollections.ListCountryDelivery))
           .SelectMany(x => x.Items).OrderBy(x => x.Name);
        // Production types are loaded only for master products; otherwise null is later assigned
        // to the combo's item source.
        var productionTypes = SelectedProduct.IsMasterProduct ? await GetListProductionTypes() : null;

        // Articles, statuses, formats and purposes of use are sorted by name here; forage areas
        // keep their loaded order, and countries keep the name order set above.
        ProductFormContext = new NorrorelFormContext<Product>(SelectedProduct, idsInLog, Bestmix.Frontend.ViewModels.Helpers.Formulas.FormFactory.CreateProductFormFromConfiguration,
            LegendProvider, ValidatorProvider)
        {
            ControlSelectionLists =
            {
                { nameof(Product.ArticleId), articles.Cast<INorrorelAutomaticIdHasIsUniqueName>().OrderBy(x => x.Name).ToObservableCollection() },
                { nameof(Product.ListStatusId), statuses.Cast<INorrorelAutomaticIdHasIsUniqueName>().OrderBy(x => x.Name).ToObservableCollection() },
                { nameof(Product.ListFormatId), forms.Cast<INorrorelAutomaticIdHasIsUniqueName>().OrderBy(x => x.Name).ToObservableCollection() },
                { nameof(Product.ListPurposeUseId), purposesOfUse.Cast<INorrorelAutomaticIdHasIsUniqueName>().OrderBy(x => x.Name).ToObservableCollection() },
                { nameof(Product.ListForageAreaId), forageAreas.Cast<INorrorelAutomaticIdHasIsUniqueName>().ToObservableCollection() },
                { nameof(Product.ListCountryDeliveredId), countriesDeliveredTo.Cast<INorrorelAutomaticIdHasIsUniqueName>().ToObservableCollection() },
            }
        }
           .SetExportableProperties()
           .AddValueConstraints<IProductValueConstraints>(MainViewModel.ValueConstraintProvider, false)
           .SetValueConstraintsForSelectedComposition(SelectedProduct.CurrentComposition, MainViewModel.ValueConstraintProvider, false)
           .SetAvailabilityProvider(MainViewModel.ConfigFieldAvailabilityProvider)
           .OverrideLabelsFromSession(SessionValueCollection)
           .AddFlags() as NorrorelFormContext<Product>;
        ProductFormContext.IgnoreUpdateAvailabilityProperty = false;
        ProductFormContext.SetDefaultProperties(MainViewModel.WfDefaultSettings.GetProductProperties());
        // The list is set only when the form has a ProductionType field that is a combo.
        if (ProductFormContext.TryGetFormFieldBase(nameof(Product.ProductionType), out var productionTypeField) && productionTypeField is INorrorelComboFormbase productionTypeCombo)
        {
            productionTypeCombo.ListItemsSource = productionTypes;
        }

        var ctrl = ProductFormContext.GetFormFieldBaseByName(nameof(Product.ListFormat));
        // Removing the handler before adding it keeps a single FormatChanged subscription if the
        // same control is returned across rebuilds; removing a handler that is not attached does
        // nothing.
        ctrl.SelectionChanged -= FormatChanged;
        ctrl.SelectionChanged += FormatChanged;

        // Called last, after defaults and handlers are in place.
        ProductFormContext.ListenPropertyAvailabilityChanged();
    }
}

/*
 * Backs the edit screen for a label definition: it builds the header and preview-settings forms,
 * loads the lookup lists and keeps the entity's product, language and serving choices in step with
 * a label data source fetched from the backend. OnInitialized runs first and wires the preview
 * delegate. OnAfterEntityOpened then loads the lists, fills the product-version lookup and only at
 * its end unlocks product-master handling and data-source fetching. The export-definition tab
 * lazily builds an XML structure tree and a layout grid over the entity's ExportXMLStructure and
 * ExportXMLLayout. Saving runs up to three confirmation checks before the base save.
 * PushLayoutFlag is raised around backend calls that touch the layout.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Reporting.Common;
using Bestmix.Reporting.Labeling.Builders;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    /// <summary>
    /// Entity is a LabelDefinition; tab selection, product selection and export-definition editing
    /// all read and write that entity directly rather than a copy.
    /// </summary>
    public class LabelDefinitionEditViewModel : EditViewModelBase<LabelDefinition>
      , IHasTabIndexValidation
      , IHasVersionLinkedToProduct
      , IHasIncludedProductionOrders
    {
        /// <summary>
        /// Values of SelectedTabIndex. General and Layout map to form contexts in GetFieldsOnTab,
        /// while UsedEntities and ExportDefinition trigger work in TabChanged.
        /// </summary>
        private const int TabIndexGeneral = 0;

        private const int TabIndexLayout = 1;

        private const int TabIndexExportDefinition = 2;

        private const int TabIndexUsedEntities = 3;

        /// <summary>
        /// Stays false until OnAfterEntityOpened has filled the product-version lookup, so
        /// ProductMasterSelected ignores edit callbacks raised while the form is still being built.
        /// </summary>
        private bool _isProductMasterSelectedDelegateUnlocked;

        /// <summary>
        /// Until OnAfterEntityOpened sets this, GetLabelDataSourceFromBackend returns null, so
        /// neither the preview delegate nor CreateLabelContext fetches product data early.
        /// </summary>
        private bool _initializeDataSource;

        /// <summary>
        /// Title of the preview settings panel; SetPreviewSettingsToken rebuilds it with the
        /// selected product master's display value, or an empty string when no master is set.
        /// </summary>
        public NorrorelTranslateToken PreviewSettingsToken
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(PreviewSettingsToken));
            }
        }

        public NorrorelTranslateToken PreviewToken
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(PreviewToken));
            }
        }

        /// <summary>
        /// Assigned in OnInitialized and handed to the full-screen designer, so the designer
        /// fetches data through the same guarded backend call as this screen.
        /// </summary>
        public Func<Task<Norrorel.Framework.Reporting.NorrorelReportDataSource>> GetDataSourceForPreview
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(GetDataSourceForPreview));
            }
        }

        public int SelectedTabIndex
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// One error flag per tab index; the array has room for ten tabs while only four indices
        /// are defined here.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        /// <summary>
        /// Returns the names of fields bound on a tab so validation errors can be attributed to it.
        /// Only General and Layout have form contexts; any other index yields an empty list, so no
        /// field error is reported there.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            if (tabIndex == TabIndexGeneral)
            {
                return this.TabValidator.GetBoundFields(this.HeaderFormContext);
            }
            else if (tabIndex == TabIndexLayout)
            {
                return this.TabValidator.GetBoundFields(this.PreviewSettingsFormContext);
            }
            return [];
        }

        /// <summary>
        /// These three permission checks also choose the starting tab in OnAfterEntityOpened, and
        /// the export one decides whether the save and load checks on parameter settings and XML
        /// sync run at all.
        /// </summary>
        public bool IsLayoutTabVisible => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.LabelDefinition_TabLayout);

        public bool IsExportDefinitionTabVisible => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.LabelDefinition_TabExportDefinition);

        public bool IsUsedItemsTabVisible => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.LabelDefinition_TabUsedItems);

        /// <summary>
        /// Filled inside OnAfterEntityOpened; the declaration-set lookup reads it through a lambda,
        /// so the list shows up even though the header form is built before it is loaded.
        /// </summary>
        public IList<ListDeclarationSet> AllDeclarationSets
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(AllDeclarationSets));
            }
        }

        /// <summary>
        /// Only the alternative sets allowed by the entity's current declaration set, as computed
        /// by FillAlternativeSets; the list is empty while no declaration set is chosen.
        /// </summary>
        public IList<ListAlternativeSet> AvailableAlternativeSets
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(AvailableAlternativeSets));
            }
        }

        public IList<ListServing> AllServings
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(AllServings));
            }
        }

        public IList<ListDataLanguage> AllDataLanguages
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(AllDataLanguages));
            }
        }

        /// <summary>
        /// Derived from IsFullScreenDesigning; its setter raises the change for this property as
        /// well, because nothing else would notify bindings of LayoutVisible.
        /// </summary>
        public bool LayoutVisible => !IsFullScreenDesigning;

        public bool IsFullScreenDesigning
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(LayoutVisible));
                OnPropertyChanged(nameof(IsFullScreenDesigning));
            }
        }

        public bool UsedEntitiesVisible
        {
            get;
            private set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(UsedEntitiesVisible));
            }
        }

        /// <summary>
        /// Set true before a save, a used-entities refresh, a layout load or a data-source fetch
        /// that runs after opening, and set back to false once that work returns, so bindings can
        /// react while the entity's layout is being read or replaced.
        /// </summary>
        public bool PushLayoutFlag
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(PushLayoutFlag));
            }
        }

        public INorrorelGridContext StructureGridContext
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(StructureGridContext));
            }
        }

        public INorrorelGridContext UsedEntitiesGridContext
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(UsedEntitiesGridContext));
            }
        }

        public NorrorelFormContext2<LabelDefinitionEditViewModel> PreviewSettingsFormContext
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(PreviewSettingsFormContext));
            }
        }

        public IControlUserSetting UserSettings
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(UserSettings));
            }
        }

        /// <summary>
        /// Read by the dynamic visibility of the start and end character fields;
        /// OnPrintRecognitionNumberChanged raises its change because the value comes from the
        /// entity, not from this class.
        /// </summary>
        public bool RecognitionNumberFieldsVisible => Entity.PrintSettings.PrintRecognitionNumber;

        /// <summary>
        /// The setter also raises Product, since Product is looked up from this list and would
        /// otherwise show a stale version.
        /// </summary>
        public List<ListProduct> ProductsFromMaster
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(Product));
                OnPropertyChanged(nameof(ProductsFromMaster));
            }
        }

        /// <summary>
        /// Picks the entry whose Id equals Entity.ProductId. Example: list ids {5, 7} and ProductId
        /// 7 give entry 7. A null list, a null entity or no matching id gives null.
        /// </summary>
        public ListProduct Product
        {
            get
            {
                var list = ProductsFromMaster;
                return list?.FirstOrDefault(p => p.Id == Entity?.ProductId);
            }
        }

        public List<ProductionOrder> IncludedProductionOrders => null;

        /// <summary>
        /// Version selection stays read-only until a product master is set on the entity, because
        /// the version list is filtered by that master.
        /// </summary>
        public bool IsVersionSelectionReadOnly => Entity?.ProductMasterId == null;

        public NorrorelFilter<ListProduct> ProductsFilter
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ProductsFilter));
            }
        }

        public IDisposable CreateButtonBarDisabler()
        {
            return null;
        }

        /// <summary>
        /// Raises change notifications for every property that depends on the product master, plus
        /// the entity's own ProductMaster, so both this screen and bindings on the entity refresh.
        /// </summary>
        public void NotifyEntityProductMasterUpdated(bool restorePrevious)
        {
            NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
            NotifyOfPropertyChange(nameof(ProductsFilter));
            NotifyOfPropertyChange(nameof(Product));
            Entity?.NotifyOfPropertyChange(nameof(LabelDefinition.ProductMaster));
        }

        public void NotifyEntityProductVersionUpdated()
        {
            NotifyOfPropertyChange(nameof(Product));
        }

        /// <summary>
        /// Use this method for the initialization of Async code.
        /// Then at the opening of the screen, this method will already have finished and all code will be set to the CPU already.
        /// Network or Disk I/O will then already be completed before the form opens.
        /// </summary>
        /// <returns></returns>
        public override async Task OnInitialized()
        {
            // Each of these three lists is awaited and its result discarded. The same types are
            // fetched again later, in OnAfterEntityOpened and FillAlternativeSets.
            await base.OnInitialized();
            await ApiClient.GetListObjects<ListParameter>();
            await ApiClient.GetListObjects<ListDeclarationSet>();
            await ApiClient.GetListObjects<ListAlternativeSet>();

            // The null-conditional chain leaves the grid context null when there is no entity or
            // no layout; TabChanged rebuilds it once the used-entities tab is shown.
            this.UsedEntitiesGridContext = this.Entity?.Layout?.UsedEntities.CreateUsedEntitiesGridContext();
            this.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.ReportDesigner);

            // The lambda defers to GetLabelDataSourceFromBackend, so it returns null until opening
            // has finished and while another fetch is still running.
            GetDataSourceForPreview = () =>
            {
                return GetLabelDataSourceFromBackend();
            };
        }

        /// <summary>
        /// Copied into PushLayoutFlag by CreateLabelContext. It is false during OnAfterEntityOpened
        /// and true afterwards, so the data fetch done while opening does not raise PushLayoutFlag
        /// but later fetches do.
        /// </summary>
        public bool OpenPushLayoutFlag
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(OpenPushLayoutFlag));
            }
        }

        public override async Task OnAfterEntityOpened()
        {
            // Reset first so that CreateLabelContext calls made during this method keep
            // PushLayoutFlag false.
            OpenPushLayoutFlag = false;

            await base.OnAfterEntityOpened();

            // When edit: first TabPage should be shown
            // When new: first TabPage should be shown, but when there's nothing to show (new entity an licence is for reporting): second TabPage should be shown
            SelectedTabIndex = !IsNewlyCreatedEntity
                ? IsLayoutTabVisible ? TabIndexLayout : TabIndexGeneral
                : IsLayoutTabVisible ? TabIndexGeneral : TabIndexLayout;

            // Index 1 is TabIndexXmlLayout, so the first visit to the export-definition tab builds
            // the layout grid, helper and preview XML rather than the structure tree.
            SelectedSubTabIndex = 1;
            // The preview form is built before the lists below are loaded; its lookups read
            // AllServings and AllDataLanguages through lambdas and pick up the data once it
            // arrives.
            await CreatePreviewSettingsFormContext();
            // The list loading runs on a thread-pool thread and in sequence inside it. The
            // property setters therefore raise their change notifications from that thread.
            await Task.Run(async () =>
            {
                IList<ListDeclarationSet> declarationSets = await this.ApiClient.GetListObjects<ListDeclarationSet>();
                this.AllDeclarationSets = declarationSets;
                await FillAlternativeSets();

                IList<ListDataLanguage> dataLanguages = await this.ApiClient.GetListObjects<ListDataLanguage>();
                // Languages are sorted by their display description, which is what the lookup and
                // checked combo box show.
                AllDataLanguages = dataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();

                IList<ListServing> servings = await this.ApiClient.GetListObjects<ListServing>();
                this.AllServings = servings;
            });
            // A null master id is mapped to 0 inside FillProductVersionsLookup, so a label without
            // a product master still gets a (filtered) version list.
            await FillProductVersionsLookup(this.Entity.ProductMasterId);
            SetPreviewSettingsToken();

            // The command reads NewGroupCode when executed, so the text box value at click time
            // becomes the new group's code.
            CreateXmlItemNode = new RelayCommand(AddStructureItem);

            // Both flags must be set before CreateLabelContext; otherwise
            // GetLabelDataSourceFromBackend would return null and the entity's DataSource would be
            // overwritten with null.
            _isProductMasterSelectedDelegateUnlocked = true;
            _initializeDataSource = true;
            await CreateLabelContext();

            // From here on, data-source fetches triggered by the user raise PushLayoutFlag while
            // they run.
            OpenPushLayoutFlag = true;
        }

        /// <summary>
        /// Input for a new export-structure group code; AddStructureItem clears it to null only
        /// after a node was actually added.
        /// </summary>
        public string NewGroupCode
        {
            get;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(NewGroupCode));
            }
        }

        public RelayCommand CreateXmlItemNode
        {
            get
            {
                return field;
            }
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(CreateXmlItemNode));
            }
        }

        /// <summary>
        /// Runs up to three warnings in order; each one that the user does not confirm resets
        /// PushLayoutFlag and cancels the save. Only when all pass does the base save decide the
        /// result.
        /// </summary>
        public override async Task<bool> OnBeforeEntitySave()
        {
            PushLayoutFlag = true;
            // First check, only with the export tab permission: the same parameter is used with
            // differing format settings. OK continues, and any other answer, including a dialog
            // that returns null, cancels.
            if (IsExportDefinitionTabVisible && !ValidateForMultipleParameterControlsDifferentSettings())
            {
                var result = DialogProvider.ShowMessageBox(
                  this,
                  message: BestmixToken.MsgBox_LabelMultipleParameterControlsDifferentSettings,
                  title: BestmixToken.Navigation_ExportDefinition,
                  buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.OKCancel,
                  image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);

                if (result != true)
                {
                    PushLayoutFlag = false;
                    return false;
                }
            }

            // Second check runs only when an export XML structure exists and the helper reports
            // that it no longer matches the label definition. Yes saves anyway, No cancels.
            if (IsExportDefinitionTabVisible && this.Entity.ExportXMLStructure.IsNotNullOrEmpty() && !new LabelDefinitionReferenceHelper().IsExportXmlInSyncWithLabelDefinition(this.Entity))
            {
                var result = DialogProvider.ShowMessageBox(
                  this,
                  message: BestmixToken.MsgBox_LayoutChangesNotLoaded,
                  title: BestmixToken.Navigation_ExportDefinition,
                  buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo,
                  image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);

                if (result != true)
                {
                    PushLayoutFlag = false;
                    return false;
                }
            }

            // Third check runs regardless of tab permissions: a combination exported as a total
            // must not contain a serving component, directly or nested.
            if (!ValidateServings())
            {
                var result = DialogProvider.ShowMessageBox(
                  this,
                  message: BestmixToken.MsgBox_CombinationContainsLayoutComponentOfTypeServing,
                  title: BestmixToken.Navigation_ExportDefinition,
                  buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.OKCancel,
                  image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);

                if (result != true)
                {
                    PushLayoutFlag = false;
                    return false;
                }
            }

            // PushLayoutFlag stays true through the base save and is cleared after it returns.
            var returnBool = await base.OnBeforeEntitySave();
            PushLayoutFlag = false;
            return returnBool;
        }

        public override async Task OnBeforeEntityClosed()
        {
            await base.OnBeforeEntityClosed();

            // The preview settings form context is created by this class, so it is disposed here
            // after the base closing logic has run.
            this.PreviewSettingsFormContext?.Dispose();
        }

        public override async Task OnAfterEntityClosed()
        {
            await base.OnAfterEntityClosed();

            // A preview window may still be open; closing it also runs its close callback, which
            // resets _labelPreview.
            if (_labelPreview != null)
            {
                await _labelPreview.TryCloseAsync();
            }

            IsPreviewPanelClosed = true;
        }

        public override async Task OnAfterEntityRefreshed()
        {
            await base.OnAfterEntityRefreshed();

            // The backend refreshes references on the entity first; layout rows are then
            // re-derived only if the layout grid was already built, since otherwise FillLayoutData
            // runs on the first visit to that sub tab.
            await UpdateReferencesInLabelDefinition();

            if (_isLayoutTabInitialized)
            {
                FillLayoutData();
            }
        }

        /// <summary>
        /// Lazy-initialisation flags for the two export sub tabs; nothing here resets them, so each
        /// grid is built once per view model.
        /// </summary>
        private bool _isStructureTabInitialized;
        private bool _isLayoutTabInitialized;

        /// <summary>
        /// Called when the main tab changes. The used-entities tab recomputes references on the
        /// backend before rebuilding its grid so it lists current usage; the export tab hands off
        /// to SubTabChanged.
        /// </summary>
        public async Task TabChanged()
        {
            if (this.SelectedTabIndex == TabIndexUsedEntities)
            {
                PushLayoutFlag = true;
                await UpdateReferencesInLabelDefinition();
                this.UsedEntitiesGridContext = this.Entity.Layout.UsedEntities.CreateUsedEntitiesGridContext();
                PushLayoutFlag = false;
            }
            else if (this.SelectedTabIndex == TabIndexExportDefinition)
            {
                SubTabChanged();
            }
        }

        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            // Both buttons go into button group 100 and are enabled while the user has read
            // access; preview and full-screen only read the label, so edit access is not needed.
            buttonGroupsCollection.AddToSpecificGroup(100,
                new NorrorelMenuButton(BestmixToken.Button_LabelPreview, NorrorelImage.PrintPreview, CommandBuilder.CreateAsync(Preview), () => HasAccessRead)
            );

            buttonGroupsCollection.AddToSpecificGroup(100,
                new NorrorelMenuButton(BestmixToken.Button_EntityFullScreen, BestmixImage.FullScreen, CommandBuilder.CreateAsync(FullScreen), () => HasAccessRead)
            );
        }

        /// <summary>
        /// Adds the declaration set (required) and alternative set lookups, nutrient set lookups
        /// only with the food or pet-food feature, general print settings, an equation lookup only
        /// with the equations feature, and the recognition-number fields.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<LabelDefinition> ctx)
        {
            await base.CustomizeHeaderFormContext(ctx);

            // A lambda rather than the list itself, because AllDeclarationSets is still empty when
            // this form is built and is filled later.
            var declarationSetGridContext = GridContextBuilder.CreateLookupEditContext<ListDeclarationSet>(() => AllDeclarationSets);
            declarationSetGridContext.HideLookupEditValueWhenNoPermission = true;
            declarationSetGridContext.HideSystemEntities = true;
            declarationSetGridContext.HideEntitiesBlockedBySecurity = true;
            ctx.AddFieldLookupedit(BestmixToken.Field_DeclarationSet, x => x.DeclarationSet, declarationSetGridContext, displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300, onFieldUserEdited: DeclarationSetSelected).WithIsRequired(true);

            var alternativeSetGridContext = GridContextBuilder.CreateLookupEditContext<ListAlternativeSet>(() => this.AvailableAlternativeSets);
            alternativeSetGridContext.HideLookupEditValueWhenNoPermission = true;
            alternativeSetGridContext.HideSystemEntities = true;
            alternativeSetGridContext.HideEntitiesBlockedBySecurity = true;
            ctx.AddFieldLookupedit(BestmixToken.Field_AlternativeSet, x => x.AlternativeSet, alternativeSetGridContext, displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300, onFieldUserEdited: AlternativeSetSelected);

            if (this.Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
            {
                // Fetched once and shared by both nutrient set lookups, the general one and the
                // one for reference intakes.
                IList<ListNutrientSet> nutrientSets = await this.ApiClient.GetListObjects<ListNutrientSet>();

                var nutrientSetGridContext = GridContextBuilder.CreateLookupEditContext<ListNutrientSet>(() => nutrientSets);
                nutrientSetGridContext.HideLookupEditValueWhenNoPermission = true;
                nutrientSetGridContext.HideSystemEntities = true;
                nutrientSetGridContext.HideEntitiesBlockedBySecurity = true;
                ctx.AddFieldLookupedit(BestmixToken.Field_NutrientSet, x => x.NutrientSet, nutrientSetGridContext, displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300, onFieldUserEdited: NutrientSetSelected)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.LabelDefinition, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_NutrientSet), BestmixToken.UiLabel_LabelDefinition_NutrientSetInformationExceptRi, this));

                ctx.AddFieldLookupedit(BestmixToken.Field_NutrientSetForRi, x => x.NutrientSetForRi, nutrientSetGridContext, displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300, onFieldUserEdited: NutrientSetForRiSelected)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.LabelDefinition, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_NutrientSetForRi), BestmixToken.UiLabel_LabelDefinition_NutrientSetForRiInformation, this));
            }

            ctx.AddFieldText(BestmixToken.Field_LanguageSeparator, x => x.PrintSettings.LanguageSeparator);

            ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations, x => x.PrintSettings.MarkMissingTranslations);

            ctx.AddFieldEnumLookup(BestmixToken.Field_DateFormat, x => x.PrintSettings.DateFormat, BestmixDateFormat.GetAllExceptXmlFormat(), null, Norrorel.Framework.Enums.DisplayWidth.Auto).WithIsOneWayBinding(false);

            ctx.AddFieldEnumLookup(BestmixToken.Field_DecimalSign, x => x.PrintSettings.DecimalSign, BestmixDecimalSign.GetOnlyDecimalSigns(), null, Norrorel.Framework.Enums.DisplayWidth.Auto).WithIsOneWayBinding(false);

            ctx.AddFieldEnumLookup(BestmixToken.Field_ThousandSeparator, x => x.PrintSettings.ThousandSeparator, BestmixDecimalSign.GetAll(), null, Norrorel.Framework.Enums.DisplayWidth.Auto).WithIsOneWayBinding(false);

            if (this.Permissions.HasFeature(BestmixFeature.UseEquations))
            {
                // Only equations whose domain subtype is the label equation type are offered.
                var equations = await this.ApiClient.GetListObjects<ListEquation>(Norrorel.Framework.Core.ApiFilter.ForField("DomainSubTypeName", BestmixEquationType.LabelEquation.Name));
                ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Equation, x => x.Equation, equations);
            }

            ctx.AddFieldCheckBox(BestmixToken.Field_UseNewXmlFormat, x => x.PrintSettings.UseNewXmlFormat);

            // The change callback writes the flag to the entity and then toggles the visibility of
            // the two indented character fields below.
            ctx.AddFieldCheckBox(BestmixToken.Field_PrintRecognitionNumber, x => x.PrintSettings.PrintRecognitionNumber, OnPrintRecognitionNumberChanged);
            ctx.AddFieldText(BestmixToken.Field_StartCharacter, x => x.PrintSettings.RecognitionNumberStartCharacter).WithIndentation(25).WithDynamicIsVisible(() => RecognitionNumberFieldsVisible);
            ctx.AddFieldText(BestmixToken.Field_EndCharacter, x => x.PrintSettings.RecognitionNumberEndCharacter).WithIndentation(25).WithDynamicIsVisible(() => RecognitionNumberFieldsVisible);
        }

        /// <summary>
        /// The value is written before the change notification so that
        /// RecognitionNumberFieldsVisible already reads the new setting when bindings re-query it.
        /// </summary>
        private async Task OnPrintRecognitionNumberChanged(bool arg)
        {
            Entity.PrintSettings.PrintRecognitionNumber = arg;
            NotifyOfPropertyChange(() => RecognitionNumberFieldsVisible);
        }

        /// <summary>
        /// Ignored before opening has finished and when the master did not change. It clears the
        /// version, reloads versions, then picks the first active one. Example: versions A inactive
        /// and B active select B; a master with no active version shows a message and leaves both
        /// master and version null.
        /// </summary>
        private async Task ProductMasterSelected(ListProductMaster arg)
        {
            if (!this._isProductMasterSelectedDelegateUnlocked)
            {
                return;
            }

            // A null selection on an entity without a master also counts as unchanged, because
            // null equals null.
            if (Entity.ProductMasterId == arg?.Id)
            {
                return;
            }

            var productMasterId = arg?.Id;

            // The old version is cleared first so it can never remain paired with a different
            // master.
            Entity.ProductId = null;
            await FillProductVersionsLookup(productMasterId);

            Entity.ProductId = ProductsFromMaster.FirstOrDefault(p => p.ActiveVersion)?.Id;
            if (arg != null)
            {
                var activeVersion = ProductsFromMaster.Any(p => p.ActiveVersion);
                if (!activeVersion)
                {
                    DialogProvider.ShowMessageBox(this,
                                                  message: BestmixToken.MsgBox_ProductMasterNoActiveProduct,
                                                  title: BestmixToken.UILabel_NoActiveProduct);

                    productMasterId = null;
                }
            }

            // The entity's master is written only after the version list and active version are
            // settled, and the preview titles and dependent bindings are refreshed afterwards.
            Entity.ProductMasterId = productMasterId;
            SetPreviewSettingsToken();
            NotifyEntityProductMasterUpdated(false);
        }

        /// <summary>
        /// Sets the version filter and loads the master's products from the backend, storing the
        /// list both here and on the entity. A null master becomes 0 in both the filter and the
        /// backend argument.
        /// </summary>
        private async Task FillProductVersionsLookup(int? productMasterId)
        {
            ProductsFilter = new NorrorelFilter<ListProduct>(p => p.ProductMasterId, NorrorelFilterOperator.Equals, productMasterId ?? 0);

            // The empty Product instance only carries the domain type for the call; the master id
            // travels in the integer argument and the response is JSON.
            var productsLinkedToMasterResponse = await this.ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Bestmix.Domain.DomainObjects.Formulas.Product(), new FunctionArgument().WithInt(productMasterId ?? 0));
            ProductsFromMaster = productsLinkedToMasterResponse.Result.Json.FromJson<List<ListProduct>>();
            Entity.PossibleVersions = ProductsFromMaster;
        }

        /// <summary>
        /// Changing the version changes the product data the label shows, so the data source is
        /// rebuilt right away.
        /// </summary>
        private async Task ProductVersionSelected(ListProduct arg)
        {
            this.Entity.ProductId = arg?.Id;
            NotifyEntityProductVersionUpdated();
            await CreateLabelContext();
        }

        /// <summary>
        /// The alternative-set choices depend on the declaration set, so they are recomputed after
        /// each change; the entity's AlternativeSetId itself is left as it was.
        /// </summary>
        private async Task DeclarationSetSelected(ListDeclarationSet arg)
        {
            this.Entity.DeclarationSetId = arg?.Id;
            await FillAlternativeSets();
        }

        /// <summary>
        /// Intersects all alternative sets with those the declaration set allows. Example: the
        /// declaration set allows {3, 5} and the list holds 1, 3 and 4, giving [3]. No declaration
        /// set, or id 0, gives an empty list.
        /// </summary>
        private async Task FillAlternativeSets()
        {
            if (Entity.DeclarationSetId == null || Entity.DeclarationSetId == 0)
            {
                AvailableAlternativeSets = new List<ListAlternativeSet>();
                return;
            }

            var declSet = await ApiClient.Get<DeclarationSet>(Entity.DeclarationSetId.Value);
            var altSets = await ApiClient.GetListObjects<ListAlternativeSet>();
            // A hash set keeps the containment test constant-time per alternative set.
            var altSetIds = new HashSet<int>(declSet.AvailableAlternativeSets.EntityIds);
            AvailableAlternativeSets = altSets.Where(x => altSetIds.Contains(x.Id)).ToList();
        }

        private Task AlternativeSetSelected(ListAlternativeSet arg)
        {
            this.Entity.AlternativeSetId = arg?.Id;
            return Task.CompletedTask;
        }

        private Task NutrientSetSelected(ListNutrientSet arg)
        {
            this.Entity.NutrientSetId = arg?.Id;
            return Task.CompletedTask;
        }

        private Task NutrientSetForRiSelected(ListNutrientSet arg)
        {
            this.Entity.NutrientSetForRiId = arg?.Id;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the full-screen designer on the same entity and data-source delegate. Once
        /// ShowWindow returns, the entity's UpdateDesigner callback, if any, refreshes the embedded
        /// designer.
        /// </summary>
        private Task FullScreen()
        {
            var frame = new LabelDesignerFullScreenViewModel(Entity, GetDataSourceForPreview);
            DialogProvider.ShowWindow(frame, true, this);
            Entity.UpdateDesigner?.Invoke();
            return Task.FromResult(true);
        }

        /// <summary>
        /// The single open preview window; the close callback passed to it resets this field so a
        /// later Preview can open a new one.
        /// </summary>
        private LabelViewerViewModel _labelPreview;

        /// <summary>
        /// A second request while a preview is open does nothing, so at most one preview window
        /// exists per screen.
        /// </summary>
        private Task Preview()
        {
            if (_labelPreview != null)
            {
                return Task.FromResult(true);
            }

            _labelPreview = new LabelViewerViewModel(Entity, this, false, () => _labelPreview = null);
            DialogProvider.ShowWindow(_labelPreview, false);

            return Task.FromResult(true);
        }

        public ReportTypeLabel ReportTypeLabel
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(ReportTypeLabel));
            }
        }

        /// <summary>
        /// Asks the backend to update the references stored on the label definition; the response
        /// is not read here.
        /// </summary>
        private async Task UpdateReferencesInLabelDefinition()
        {
            await this.ExecuteFunction(ApiFunction.UpdateReferencesInLabelDefinition, this.Entity);
        }

        #region " Export Definition Grids "

        /// <summary>
        /// Built on the first visit to the layout sub tab, with a flag saying whether the
        /// product-specification permission applies; it renders PreviewXml from the entity.
        /// </summary>
        private ExportXmlLayoutHelper _xmlHelper;
        /// <summary>
        /// Values of SelectedSubTabIndex inside the export-definition tab.
        /// </summary>
        private const int TabIndexXmlStructure = 0;
        private const int TabIndexXmlLayout = 1;

        public int SelectedSubTabIndex
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(SelectedSubTabIndex));
            }
        }

        /// <summary>
        /// The structure tree is built once. Every visit to the layout sub tab re-sequences the
        /// structure, rebuilds the structure choices and regenerates the preview XML; the first
        /// visit also fills row data, grid, settings and helper.
        /// </summary>
        public void SubTabChanged()
        {
            if (this.SelectedSubTabIndex == TabIndexXmlStructure && !_isStructureTabInitialized)
            {
                this.StructureGridContext = CreateStructureGridContext();
                _isStructureTabInitialized = true;
            }
            else if (this.SelectedSubTabIndex == TabIndexXmlLayout)
            {
                if (!_isLayoutTabInitialized)
                {
                    FillLayoutData();
                    LayoutGridContext = CreateLayoutGridContext();
                    LayoutTabUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.LabelDefinition, UserSettingKey.Label_XmlLayoutTab.Name));
                    _isLayoutTabInitialized = true;
                    _xmlHelper = new ExportXmlLayoutHelper(this.Permissions.IsProductSpecification());
                }

                this.Entity.ExportXMLStructure.SetSequences();
                // Keeps only leaf nodes, those no other node names as parent, in sequence order.
                // Example: nodes 1, 2 (parent 1) and 3 give the choices 2 and 3.
                StructureItems = new ExportXMLStructureCollection(Entity.ExportXMLStructure.Where(node => Entity.ExportXMLStructure.All(x => x.ParentId != node.Id)).OrderBy(x => x.Sequence));

                PreviewXml = this._xmlHelper.BuildPreviewXml(this.Entity);
            }
        }

        /// <summary>
        /// Validates NewGroupCode and appends a new structure node. A blank code is ignored
        /// silently; invalid XML tag characters and duplicates each show an error.
        /// </summary>
        private void AddStructureItem(object commandParameter)
        {
            var code = NewGroupCode;
            // The id is the current maximum plus one, so it is unique within the structure even
            // after removals.
            var id = Entity.ExportXMLStructure.GetMaxId() + 1;
            if (string.IsNullOrWhiteSpace(code))
            {
                return;
            }

            if (!code.IsValidXmlTag())
            {
                DialogProvider.ShowMessageBox(
                  this,
                  message: BestmixToken.ErrMsg_TheGroupNameContainsInvalidCharactersRenameTheGroup,
                  title: BestmixToken.ErrMsg_WrongCharactersTitle,
                  buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK,
                  image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Error);

                return;
            }

            // Duplicates are matched ignoring case, so "Header" is refused when "header" already
            // exists.
            if (Entity.ExportXMLStructure.Any(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase)))
            {
                DialogProvider.ShowMessageBox(
                  this,
                  message: BestmixToken.ErrMsg_ThisGroupAlreadyExistsInTheStructureRenameTheGroup,
                  title: BestmixToken.ErrMsg_DuplicateGroupTitle,
                  buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK,
                  image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Error);

                return;
            }

            Entity.ExportXMLStructure.Add(new ExportXmlItemNode(id, code));
            NewGroupCode = null;
        }

        /// <summary>
        /// Tree grid over the entity's structure nodes, with column headers hidden, reordering by
        /// drag and drop, and multi-select. The context menu offers edit and remove, with the
        /// Delete key bound to remove.
        /// </summary>
        public NorrorelGridContext<ExportXmlItemNode> CreateStructureGridContext()
        {
            var ctx = GridContextBuilder.CreateTreeContext<ExportXmlItemNode>(() => Entity.ExportXMLStructure);
            ctx.ShowColumnHeaders = false;
            ctx.DragDropMode = NorrorelGridDragDropMode.Order;
            ctx.DragDropRelocationHandledByGridControl = true;
            ctx.ShowGridLines = true;
            ctx.IsMultiSelect = true;
            // Lets NodeDropping veto moves of nodes that layout rows refer to.
            ctx.ItemsDropping = NodeDropping;
            ctx.ContextMenuItems = new NorrorelMenuItemCollection(
              new NorrorelMenuButton(BestmixToken.Button_EditGroup, NorrorelImage.Edit, CommandBuilder.CreateAsync(async _ => { await EditXmlStructureNode(ctx.SelectedItems); }), () => HasAccessRead),
              new NorrorelMenuButton(BestmixToken.Button_RemoveGroups, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => { await RemoveXmlStructureNode(ctx.SelectedItems); }, null, Key.Delete), () => HasAccessRead)
            );
            return ctx;
        }

        /// <summary>
        /// Only one group can be edited at a time. An empty selection does nothing.
        /// </summary>
        private Task EditXmlStructureNode(NorrorelObservableCollection<ExportXmlItemNode> selectedItems)
        {
            if (selectedItems.Count > 1)
            {
                DialogProvider.ShowMessageBox(
                  this,
                  message: BestmixToken.ErrMsg_NotPossibleToEditMultipleGroups,
                  title: NorrorelTranslateToken.Button_Edit,
                  buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK,
                  image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Error);

                return Task.CompletedTask;
            }

            var selectedItem = selectedItems.FirstOrDefault();
            if (selectedItem == null)
            {
                return Task.CompletedTask;
            }

            // The code is captured before the dialog because the dialog edits the node in place;
            // layout rows pointing at the old code are re-pointed below so they are not left
            // orphaned.
            var oldCode = selectedItem.Code;

            var editDialog = new EditGroupDialogViewModel(this, selectedItem, Entity);
            ApplicationServices.DialogProvider.ShowDialog(editDialog);

            // Assigning null first makes bindings see the grid go away and come back, rather than
            // only swapping one context for another.
            this.StructureGridContext = null;
            this.StructureGridContext = CreateStructureGridContext();

            if (oldCode != selectedItem.Code)
            {
                foreach (var row in Entity.ExportXMLLayout.Where(x => x.Structure == oldCode))
                {
                    row.Structure = selectedItem.Code;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancels the drop when any dragged node's code is used as a Structure by a layout row.
        /// Example: dragging group "Totals" while a layout row has Structure "Totals" returns
        /// false.
        /// </summary>
        private Task<bool> NodeDropping(IList<object> objects, ExportXmlItemNode row, Norrorel.Framework.Enums.DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            var selectedCode = objects.OfType<ExportXmlItemNode>().Select(x => x.Code);
            var structureCodes = Entity.ExportXMLLayout.Select(x => x.Structure);
            if (selectedCode.Intersect(structureCodes).Any())
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Asks for confirmation, then removes the selected nodes unless any node has one of them
        /// as parent.
        /// </summary>
        private Task RemoveXmlStructureNode(IList<ExportXmlItemNode> selectedItems)
        {
            var doYouWantToRemove = this.DialogProvider.ShowMessageBox(
              this,
              message: BestmixToken.MsgBox_AreYouSureYouWantToRemoveTheSelectedGroups_Message,
              title: BestmixToken.Button_RemoveGroups,
              buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo,
              image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Question);

            if (doYouWantToRemove == false)
            {
                return Task.CompletedTask;
            }

            var idsToRemove = selectedItems.Select(x => x.Id).ToList();

            // The check includes children that are themselves selected, so a parent and its child
            // cannot be removed together; the child has to go in an earlier removal.
            if (Entity.ExportXMLStructure.Where(x => x.ParentId.HasValue).Select(x => x.ParentId).Where(x => idsToRemove.Contains(x.Value)).Any())
            {
                DialogProvider.ShowMessageBox(
                  this,
                  message: BestmixToken.ErrMsg_TheSelectedGroupContainsSubgroupsYouAlsoHaveToRemoveTheSubgroups,
                  title: BestmixToken.ErrMsg_NotPossibleToRemove,
                  buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK,
                  image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Error);

                return Task.CompletedTask;
            }

            Entity.ExportXMLStructure.RemoveRange(selectedItems);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The leaf structure nodes set by SubTabChanged; they are the options of the Structure
        /// column in the layout grid.
        /// </summary>
        public ExportXMLStructureCollection StructureItems
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(StructureItems));
            }
        }

        public INorrorelGridContext LayoutGridContext
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(LayoutGridContext));
            }
        }

        public IControlUserSetting LayoutTabUserSettings
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(LayoutTabUserSettings));
            }
        }

        /// <summary>
        /// XML text rendered by the export helper from the entity, refreshed on each visit to the
        /// layout sub tab and by GeneratePreview.
        /// </summary>
        public string PreviewXml
        {
            get;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(PreviewXml));
            }
        }

        /// <summary>
        /// Set true once the entity has been closed and any preview window has been asked to close.
        /// </summary>
        public bool IsPreviewPanelClosed
        {
            get;
            private set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(IsPreviewPanelClosed));
            }
        }

        /// <summary>
        /// Guard for GetLabelDataSourceFromBackend: while true, a second request returns null
        /// instead of starting an overlapping backend call.
        /// </summary>
        public bool CallInProcess
        {
            get;
            private set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(CallInProcess));
            }
        }

        #region " Layout grid "

        /// <summary>
        /// Layout grid over the entity's ExportXMLLayout rows: read-only text columns, an editable
        /// Structure lookup and an export type whose read-only state comes from each row's flag.
        /// </summary>
        private INorrorelGridContext CreateLayoutGridContext()
        {
            var uiToken = new NorrorelGridContext<ExportXMLLayoutValue>();

            uiToken.AddFieldText(NorrorelTranslateToken.Field_ItemType, x => x.ItemTypeDisplayValue);
            uiToken.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.TypeDisplayValue);
            uiToken.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code);
            uiToken.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Description);
            uiToken.AddFieldText(BestmixToken.Field_ItemDetail, x => x.ItemDetailDisplayValue);
            uiToken.AddFieldText(NorrorelTranslateToken.Field_Language, x => x.Language.DescriptionOrNoDescription);

            // Value and display are both the node code, so rows store the structure as a code
            // string; this is why group renames rewrite rows by code.
            var structureGridContext = GridContextBuilder.CreateComboBoxContext(() => StructureItems, null, x => x.Code, row => row.Code);

            uiToken.AddFieldLookup(BestmixToken.Navigation_Structure, x => x.Structure, structureGridContext, true)
              .WithShowClearButton(true);

            // Read-only per row, using the IsExportTypeReadonly value that FillLayoutData sets.
            uiToken.AddFieldEnumLookup(BestmixToken.Field_ExportType, x => x.ExportType, ExportDefinitionExportType.GetAll())
              .WithDynamicIsReadonly<ExportXMLLayoutValue>(x => x.IsExportTypeReadonly);

            uiToken.ContextMenuItems = new NorrorelMenuItemCollection(
              new NorrorelMenuButton(NorrorelTranslateToken.Button_Clear, NorrorelImage.Delete, CommandBuilder.CreateAsync(ClearGrid), () => true)
            );

            // Column settings for this grid are stored under their own key, separate from the sub
            // tab's settings.
            uiToken.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.LabelDefinition, UserSettingKey.Label_XmlLayoutGrid.Name));

            // Items are read through a delegate, so the grid sees the entity's current list even
            // after the backend replaces rows.
            uiToken.DynamicItems = () => this.Entity.ExportXMLLayout;

            return uiToken;
        }

        /// <summary>
        /// Removes every layout row from the entity; the change is saved only with the entity.
        /// </summary>
        private Task ClearGrid()
        {
            this.Entity.ExportXMLLayout.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The backend loads the layout into the entity, and the rows are then re-derived for
        /// display. The parameter-settings warning afterwards only informs; unlike on save it
        /// offers no cancel.
        /// </summary>
        public async Task LoadLabelLayout()
        {
            this.PushLayoutFlag = true;
            await this.ExecuteFunction(ApiFunction.LoadLabelLayout, this.Entity);

            FillLayoutData();
            PushLayoutFlag = false;

            if (IsExportDefinitionTabVisible && !ValidateForMultipleParameterControlsDifferentSettings())
            {
                this.DialogProvider.ShowMessageBox(
                  this,
                  message: BestmixToken.MsgBox_LabelMultipleParameterControlsDifferentSettings,
                  title: BestmixToken.Navigation_ExportDefinition,
                  buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK,
                  image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);
            }
        }

        /// <summary>
        /// Rebuilds the label data source before rendering, so the preview XML reflects the current
        /// product and languages.
        /// </summary>
        public async void GeneratePreview()
        {
            await CreateLabelContext();
            this.PreviewXml = this._xmlHelper.BuildPreviewXml(Entity);
        }

        /// <summary>
        /// Checks layout rows that export a layout component as a total. The first such row that is
        /// a combination decides the result, and false means it contains a serving somewhere.
        /// </summary>
        private bool ValidateServings()
        {
            foreach (var rowToCheck in Entity.ExportXMLLayout.Where(x => x.ExportTypeName == ExportDefinitionExportType.Total.Name && x.ItemTypeName == ExportDefinitionItemType.LayoutComponent.Name))
            {
                var listComponent = rowToCheck.Item as ListLayoutComponent;
                if (listComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentCombination.Name)
                {
                    return !CombinationContainsServings(listComponent.LayoutSettingsCombination.LayoutComponents);
                }
            }
            return true;
        }

        /// <summary>
        /// Recursive: true if any direct component is a serving, otherwise descends into each
        /// nested combination. Example: combination A holds combination B, which holds a serving,
        /// so A returns true.
        /// </summary>
        private static bool CombinationContainsServings(LayoutSettingsCombinationValueCollection combinationLayoutComponents)
        {
            if (combinationLayoutComponents.Any(x => x.LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentServing.Name))
            {
                return true;
            }

            foreach (var combVAlue in combinationLayoutComponents.Where(x => x.LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentCombination.Name))
            {
                if (CombinationContainsServings(combVAlue.LayoutComponent.LayoutSettingsCombination.LayoutComponents))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Derives display and edit state for each layout row from its item type. Serving
        /// components, GHS signal words and ingredient statements, and pictograms are forced to
        /// individual export and locked. Parameter, table-parameter and library rows get a labelled
        /// detail text and locked export type.
        /// </summary>
        private void FillLayoutData()
        {
            for (int i = 0; i < Entity.ExportXMLLayout.Count; i++)
            {
                var row = Entity.ExportXMLLayout[i];

                if (row.ItemTypeName == ExportDefinitionItemType.LayoutComponent.Name)
                {
                    // A row of the layout-component item type is expected to hold a
                    // ListLayoutComponent as its Item.
                    var component = (ListLayoutComponent)row.Item;

                    row.Type = component?.DomainSubType;
                    row.Code = component?.Code;
                    row.Description = component?.DescriptionText;
                    row.ItemDetailDisplayValue = GetItemDetailDisplayValueForComponent(row, component);
                    if ((component.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentServing.Name) || (component.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentGhs.Name && (component.LayoutSettingsGhs.GhsLayoutComponentTypeName == BestmixGhsLayoutComponentType.SignalWords.Name || component.LayoutSettingsGhs.GhsLayoutComponentTypeName == BestmixGhsLayoutComponentType.LabelStatementsIngredient.Name)))
                    {
                        row.ExportTypeName = ExportDefinitionExportType.Individual.Name;
                        row.IsExportTypeReadonly = true;
                    }
                }
                else if (row.ItemTypeName == ExportDefinitionItemType.Pictogram.Name)
                {
                    row.Type = BestmixLayoutComponentType.LayoutComponentGhs;
                    row.ExportTypeName = ExportDefinitionExportType.Individual.Name;
                    row.IsExportTypeReadonly = true;
                }
                else if (row.ParameterId.GetValueOrDefault() != 0)
                {
                    // The detail shows the domain type's translated name, a colon and the
                    // parameter's display value.
                    row.ItemDetailDisplayValue = $@"{BestmixDomainType.Parameter.TranslateToken.TokenTranslatedValue}: {row.Parameter.DisplayValue}";
                    row.IsExportTypeReadonly = true;
                }
                else if (row.TableParameterId.GetValueOrDefault() != 0)
                {
                    row.ItemDetailDisplayValue = $@"{BestmixParameterType.TableParameter.TranslateToken.TokenTranslatedValue}: {row.TableParameter.DisplayValue}";
                    row.IsExportTypeReadonly = true;
                }
                else if (row.LibraryId.GetValueOrDefault() != 0)
                {
                    row.ItemDetailDisplayValue = $@"{BestmixDomainType.Library.TranslateToken.TokenTranslatedValue}: {row.Library.DisplayValue}";
                    row.IsExportTypeReadonly = true;
                }
                else
                {
                    // Fallback for any other row: the stored detail is shown as is, and the export
                    // type is locked.
                    row.ItemDetailDisplayValue = row.ItemDetail;
                    row.IsExportTypeReadonly = true;
                }
            }
        }

        /// <summary>
        /// Only analysis, allergen and claim components with a non-empty ItemDetail treat it as a
        /// set id. With a language the result is "set - language option", for example nutrient set
        /// 42 with main language gives its description, " - " and the main-language label. Without
        /// a set only the language text is shown.
        /// </summary>
        private string GetItemDetailDisplayValueForComponent(ExportXMLLayoutValue row, ListLayoutComponent layoutComponent)
        {
            bool gridCellNutrientSet = layoutComponent?.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentAnalysis.Name && !string.IsNullOrEmpty(row.ItemDetail);
            bool gridCellAllergenSet = layoutComponent?.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentAllergens.Name && !string.IsNullOrEmpty(row.ItemDetail);
            bool gridCellClaimSet = layoutComponent?.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentClaim.Name && !string.IsNullOrEmpty(row.ItemDetail);
            if (row.LanguageId != null)
            {
                // A row that does not use the main-language option is shown as using a fixed
                // language.
                string languageDesc = row.LabelLanguageOptionName == BestmixLabelLanguageOption.MainLanguage.Name ? BestmixToken.Field_MainLanguage.TokenTranslatedValue : BestmixToken.Field_FixedLanguage.TokenTranslatedValue;
                if (gridCellNutrientSet)
                {
                    string nutrientSetDescription = this.GetNutrientSetDescriptionOrNoDescription(row.ItemDetail);
                    if (nutrientSetDescription != null)
                    {
                        return string.Join(" - ", nutrientSetDescription, languageDesc);
                    }
                }
                else if (gridCellAllergenSet)
                {
                    string allergenSetDescription = this.GetAllergenSetDescriptionOrNoDescription(row.ItemDetail);
                    if (allergenSetDescription != null)
                    {
                        return string.Join(" - ", allergenSetDescription, languageDesc);
                    }
                }
                else if (gridCellClaimSet)
                {
                    string claimSetDescription = this.GetClaimSetDescriptionOrNoDescription(row.ItemDetail);
                    if (claimSetDescription != null)
                    {
                        return string.Join(" - ", claimSetDescription, languageDesc);
                    }
                }

                // Reached when no set description could be found, or when the component is not one
                // of the three set types.
                return languageDesc;
            }

            if (gridCellNutrientSet)
            {
                return this.GetNutrientSetDescriptionOrNoDescription(row.ItemDetail);
            }

            if (gridCellAllergenSet)
            {
                return this.GetAllergenSetDescriptionOrNoDescription(row.ItemDetail);
            }

            if (gridCellClaimSet)
            {
                return this.GetClaimSetDescriptionOrNoDescription(row.ItemDetail);
            }

            return null;
        }

        /// <summary>
        /// ItemDetail holds the id as text; non-numeric text gives null, otherwise the description
        /// comes from the client's list-object cache.
        /// </summary>
        private string GetNutrientSetDescriptionOrNoDescription(string itemDetail)
        {
            if (int.TryParse(itemDetail, out var nutrientSetId))
            {
                return ApiClient.ListObjectCache.Get<ListNutrientSet>(nutrientSetId).DescriptionOrNoDescription;
            }
            return null;
        }

        private string GetAllergenSetDescriptionOrNoDescription(string itemDetail)
        {
            if (int.TryParse(itemDetail, out var allergenSetId))
            {
                return ApiClient.ListObjectCache.Get<ListAllergenSet>(allergenSetId).DescriptionOrNoDescription;
            }
            return null;
        }

        private string GetClaimSetDescriptionOrNoDescription(string itemDetail)
        {
            if (int.TryParse(itemDetail, out var claimSetId))
            {
                return ApiClient.ListObjectCache.Get<ListClaimSet>(claimSetId).DescriptionOrNoDescription;
            }
            return null;
        }

        /// <summary>
        /// Returns false when any parameter id is used more than once with unequal format settings.
        /// Example: parameter 7 with settings A and then B gives false; parameter 7 twice with A
        /// gives true.
        /// </summary>
        private bool ValidateForMultipleParameterControlsDifferentSettings()
        {
            var helper = new LabelDefinitionReferenceHelper();

            var usedItems = helper.GetUsedParameters(Entity, Entity.PrintSettings);

            var addedSettings = new Dictionary<int, LabelValueFormatSettings>();
            foreach (var usedItem in usedItems)
            {
                // The first use of each parameter id stores its settings; that first use compares
                // with itself, so only later uses can fail.
                var settings = addedSettings.GetOrAddValueForKey(usedItem.paramId, () => usedItem.formatSettings);
                if (!settings.Equals(usedItem.formatSettings))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #endregion
        /// <summary>
        /// Builds the preview settings form: product master and version pickers wired to the
        /// selection handlers, servings with the food or pet-food feature, the main language and
        /// extra languages.
        /// </summary>
        private async Task CreatePreviewSettingsFormContext()
        {
            var ctx = new NorrorelFormContext2<LabelDefinitionEditViewModel>(this);

            var (productMaster, productVersion) = await ctx.AddGenericProductSelectionFields<LabelDefinitionEditViewModel, LabelDefinition>(this, x => x.Entity.ProductMaster, this.ProductMasterSelected, this.ProductVersionSelected);

            if (this.Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
            {
                ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_Serving, x => x.Entity.PrintSettings.Servings, Norrorel.Framework.Enums.DisplayWidth.Width600, () => AllServings, ServingsSelected).WithDisplayMember(nameof(ListServing.Code));
            }

            // Product master and version are optional, because a label can be edited without
            // product data; the information dialog explains that a product is needed for data.
            productMaster.IsRequired = false;
            productMaster.ShowInformationTokenDialogCommand = FieldInformationDialogViewModel.CreateDialogCommand(Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.LabelDefinition.TranslateToken), BestmixToken.UiLabel_SelectProductToHaveData, this);
            productVersion.IsRequired = false;
            productVersion.ShowInformationTokenDialogCommand = FieldInformationDialogViewModel.CreateDialogCommand(Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.LabelDefinition.TranslateToken), BestmixToken.UiLabel_SelectProductToHaveData, this);

            var languageGridContext = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);

            ctx.AddFieldLookupedit(BestmixToken.Field_MainLanguage, x => x.Entity.PrintSettings.Language1, languageGridContext, Norrorel.Framework.Enums.DisplayWidth.Width300, onFieldUserEdited: Language1Selected);

            ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages, x => x.Entity.PrintSettings.ExtraLanguages, Norrorel.Framework.Enums.DisplayWidth.Width600, () => AllDataLanguages, ExtraLanguagesSelected).WithDisplayMember(nameof(ListDataLanguage.DescriptionOrNoDescription));
            this.PreviewSettingsFormContext = ctx;
        }

        private Task ExtraLanguagesSelected(IEnumerable list)
        {
            // Null entries are dropped before casting. A null list passes null on as the id
            // sequence; the data source is rebuilt because languages change the label text.
            var languages = list?.Cast<object>().Where(x => x != null).Cast<ListDataLanguage>();

            this.Entity.PrintSettings.SetExtraLanguageIds(languages?.Select(x => x.Id));

            return CreateLabelContext();
        }

        private Task ServingsSelected(IEnumerable list)
        {
            // Replaces the entity's serving ids with the checked ones; a null list yields an empty
            // collection. No data-source rebuild is triggered here.
            var servings = list?.Cast<object>().Where(x => x != null).Cast<ListServing>().Select(x => x.Id).ToList();
            this.Entity.PrintSettings.ServingIds.EntityIds = new NorrorelObservableCollection<int>(servings ?? new List<int>());
            return Task.CompletedTask;
        }

        private void SetPreviewSettingsToken()
        {
            // Both titles embed the product master's display value, falling back to an empty
            // string when no master is chosen.
            PreviewSettingsToken = BestmixToken.UiLabel_PreviewSettingsTitle.WithParams((Entity.ProductMaster)?.ListViewDisplayValue ?? string.Empty);
            PreviewToken = BestmixToken.UiLabel_PreviewTitle.WithParams((Entity.ProductMaster)?.ListViewDisplayValue ?? string.Empty);
        }

        private Task Language1Selected(ListDataLanguage arg)
        {
            // Clearing the main language stores 0, since Language1Id takes no null.
            this.Entity.PrintSettings.Language1Id = arg?.Id ?? default(int);
            return CreateLabelContext();
        }

        private async Task RefreshPreview()
        {
            Entity.UpdateInternalPreview.Invoke();
            await Task.FromResult(true);
        }

        /// <summary>
        /// Without a selected product (null or 0) this does nothing, leaving any earlier DataSource
        /// in place. A null backend result, when blocked or failed, sets DataSource to null.
        /// </summary>
        private async Task CreateLabelContext()
        {
            if (Entity.ProductId == null || Entity.ProductId == 0)
            {
                return;
            }

            // Mirrors OpenPushLayoutFlag, so the flag is raised only for fetches after opening has
            // finished.
            this.PushLayoutFlag = this.OpenPushLayoutFlag;
            this.Entity.DataSource = await GetLabelDataSourceFromBackend() as LabelDataSource;
            PushLayoutFlag = false;
        }

        /// <summary>
        /// Returns null before opening has finished or while another fetch runs. Otherwise it
        /// builds a LabelDataSource from the list cache, entity, settings and permissions, and
        /// loads product and deviating data from the backend into it.
        /// </summary>
        private async Task<Norrorel.Framework.Reporting.NorrorelReportDataSource> GetLabelDataSourceFromBackend()
        {
            if (_initializeDataSource == false)
            {
                return null;
            }

            if (CallInProcess)
            {
                return null;
            }

            try
            {
                CallInProcess = true;

                // The list-object cache comes from the running application, the settings and
                // permissions from the client context.
                var dataSource = new LabelDataSource(NorrorelApplication.CurrentApplication.GetListObjectCache.Invoke(), this.Entity, this.ClientContext.ApplicationSettings, this.ClientContext.Permissions);

                var productAndDeviatingDataResponse = await this.ExecuteFunction(ApiFunction.GetLabelProductDataForLabelEdit, this.Entity, null);

                var productData = productAndDeviatingDataResponse.Result.Json.FromJson<LabelProductAndDeviatingData>();

                dataSource.SetProductData(productData, isProductSpecification: this.Permissions.IsProductSpecification());

                return dataSource;
            }
            catch (NorrorelException aex) when (aex.Code == NorrorelExceptionCode.SelfReferencingLoopError)
            {
                // A label that references itself, directly or through other labels, is reported
                // with the detail from the exception; the caller gets null.
                this.DialogProvider.ShowMessageBox(
                  null,
                  NorrorelTranslateToken.MsgBox_SelfReferencingLoopForLabelsDetected.WithParams(aex.ExtraInfo),
                  NorrorelTranslateToken.MsgBox_SelfReferencingLoopDetectedTitle,
                  Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK,
                  Norrorel.Framework.Frontend.Enums.MsgBoxImage.Error,
                  false,
                  true,
                  Norrorel.Framework.Frontend.Enums.MsgBoxResult.OK);

                return null;
            }
            catch (NorrorelException aex) when (aex.Code == NorrorelExceptionCode.LabelEquationError)
            {
                // Equation errors go to the shared exception handler; other exceptions are not
                // caught here and propagate after the finally block.
                ExceptionHandler.Handle(aex);
                return null;
            }
            finally
            {
                // Always cleared, even on failure, so a failed fetch does not block later ones.
                CallInProcess = false;
            }
        }
    }
}

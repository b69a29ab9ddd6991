/*
 * Drives the wizard page that shows and saves the result of removing materials from a batch of
 * rations. When the page is activated and the shared wizard state has pending changes, it reloads
 * three things: the chosen rations, the material rows and the composition rows from the helper. It
 * then clears the pending flag. Three result grids read the same `ViewRows` list through
 * delegates. A view option sets three flags that can select between them. A ration navigation list
 * and a material navigation list each set the fixed filter of their own result grid. Finishing the
 * wizard and saving both hand the full row list to the helper's save and report success with a
 * message box.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition
{
    public class RationProcessingRemoveMaterialsViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
    {
        /// <summary>
        /// Wizard state shared with earlier pages; `OnActivated` reads its pending flag,
        /// configuration and composition rows, and resets the flag after reloading.
        /// </summary>
        private readonly SharedBatchProcessingFormulaRemoveComposition _sharedState;

        private string _viewOptionName;
        private INorrorelFormContext _optionViewContext;
        /// <summary>
        /// Starts as an empty list so the grids' `DynamicItems` delegates and `Save` have a list
        /// before the first activation loads real rows.
        /// </summary>
        private List<BatchProcessingRationRemoveCompositionRow> _viewRows = new List<BatchProcessingRationRemoveCompositionRow>();
        /// <summary>
        /// Fixed filter of the per-ration grid; it stays null until a ration is selected or
        /// preselected.
        /// </summary>
        private NorrorelFilter<BatchProcessingRationRemoveCompositionRow> _viewPerRationFilter;
        /// <summary>
        /// Fixed filter of the per-material grid; it stays null until a material is selected or
        /// preselected.
        /// </summary>
        private NorrorelFilter<BatchProcessingRationRemoveCompositionRow> _viewPerMaterialFilter;
        private IControlUserSetting _rationNavigationGridUserSetting;
        private NorrorelGridContext<BatchProcessingRemoveCompositionMaterialRow> _materialNavigationContext;
        private NorrorelGridContext<ListRation> _rationNavigationContext;
        /// <summary>
        /// The three view flags are recomputed together from `ViewOptionName`. At most one of them
        /// is true, and all three are false if the name matches none of the three known options.
        /// </summary>
        private bool _viewPerRation;
        private bool _viewPerMaterial;
        private bool _viewPerRationAndMaterial;
        private INorrorelGridContext _viewPerRationGridContext;
        private INorrorelGridContext _viewPerMaterialGridContext;
        private INorrorelGridContext _viewPerRationAndMaterialGridContext;
        /// <summary>
        /// Null until `OnActivated` copies the shared composition rows here.
        /// </summary>
        private NorrorelObservableCollection<BatchProcessingRemoveCompositionMaterialRow> _selectedMaterials;
        /// <summary>
        /// Starts empty so preselecting a ration before the first load finds no item and sets an
        /// empty filter.
        /// </summary>
        private List<ListRation> _selectedRations = new List<ListRation>();

        /// <summary>
        /// Supplies the composition rows shown in the grids and performs the final save.
        /// </summary>
        private BatchProcessingRationRemoveCompositionHelper _batchProcessingRationDeleteCompositionHelper { get; }

        public string ViewOptionName
        {
            get => _viewOptionName;
            set
            {
                // Ordinal comparison keeps this check consistent with the `==` comparisons used
                // when deriving the view flags.
                if (string.Equals(_viewOptionName, value, StringComparison.Ordinal))
                    return;

                _viewOptionName = value;
                OnPropertyChanged(nameof(ViewOptionName));
            }
        }

        public INorrorelFormContext OptionViewContext
        {
            get => _optionViewContext;
            set
            {
                if (Equals(_optionViewContext, value))
                    return;

                _optionViewContext = value;
                OnPropertyChanged(nameof(OptionViewContext));
            }
        }

        public List<BatchProcessingRationRemoveCompositionRow> ViewRows
        {
            get => _viewRows;
            set
            {
                // `List<T>` does not override `Equals`, so this is a reference check. Assigning a
                // new list always raises the change notification, while reassigning the same
                // instance does not, even if its contents changed.
                if (Equals(_viewRows, value))
                    return;

                _viewRows = value;
                OnPropertyChanged(nameof(ViewRows));
            }
        }

        public NorrorelFilter<BatchProcessingRationRemoveCompositionRow> ViewPerRationFilter
        {
            get => _viewPerRationFilter;
            set
            {
                if (Equals(_viewPerRationFilter, value))
                    return;

                _viewPerRationFilter = value;
                OnPropertyChanged(nameof(ViewPerRationFilter));
            }
        }

        public NorrorelFilter<BatchProcessingRationRemoveCompositionRow> ViewPerMaterialFilter
        {
            get => _viewPerMaterialFilter;
            set
            {
                if (Equals(_viewPerMaterialFilter, value))
                    return;

                _viewPerMaterialFilter = value;
                OnPropertyChanged(nameof(ViewPerMaterialFilter));
            }
        }

        public IControlUserSetting RationNavigationGridUserSetting
        {
            get => _rationNavigationGridUserSetting;
            set
            {
                if (Equals(_rationNavigationGridUserSetting, value))
                    return;

                _rationNavigationGridUserSetting = value;
                OnPropertyChanged(nameof(RationNavigationGridUserSetting));
            }
        }

        public NorrorelGridContext<BatchProcessingRemoveCompositionMaterialRow> MaterialNavigationContext
        {
            get => _materialNavigationContext;
            set
            {
                if (Equals(_materialNavigationContext, value))
                    return;

                _materialNavigationContext = value;
                OnPropertyChanged(nameof(MaterialNavigationContext));
            }
        }

        public NorrorelGridContext<ListRation> RationNavigationContext
        {
            get => _rationNavigationContext;
            set
            {
                if (Equals(_rationNavigationContext, value))
                    return;

                _rationNavigationContext = value;
                OnPropertyChanged(nameof(RationNavigationContext));
            }
        }

        public bool ViewPerRation
        {
            get => _viewPerRation;
            set
            {
                if (_viewPerRation == value)
                    return;

                _viewPerRation = value;
                OnPropertyChanged(nameof(ViewPerRation));
            }
        }

        public bool ViewPerMaterial
        {
            get => _viewPerMaterial;
            set
            {
                if (_viewPerMaterial == value)
                    return;

                _viewPerMaterial = value;
                OnPropertyChanged(nameof(ViewPerMaterial));
            }
        }

        public bool ViewPerRationAndMaterial
        {
            get => _viewPerRationAndMaterial;
            set
            {
                if (_viewPerRationAndMaterial == value)
                    return;

                _viewPerRationAndMaterial = value;
                OnPropertyChanged(nameof(ViewPerRationAndMaterial));
            }
        }

        /// <summary>
        /// Token used to name this page in the wizard navigation.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

        public INorrorelGridContext ViewPerRationGridContext
        {
            get => _viewPerRationGridContext;
            set
            {
                if (Equals(_viewPerRationGridContext, value))
                    return;

                _viewPerRationGridContext = value;
                OnPropertyChanged(nameof(ViewPerRationGridContext));
            }
        }
        public INorrorelGridContext ViewPerMaterialGridContext
        {
            get => _viewPerMaterialGridContext;
            set
            {
                if (Equals(_viewPerMaterialGridContext, value))
                    return;

                _viewPerMaterialGridContext = value;
                OnPropertyChanged(nameof(ViewPerMaterialGridContext));
            }
        }

        public INorrorelGridContext ViewPerRationAndMaterialGridContext
        {
            get => _viewPerRationAndMaterialGridContext;
            set
            {
                if (Equals(_viewPerRationAndMaterialGridContext, value))
                    return;

                _viewPerRationAndMaterialGridContext = value;
                OnPropertyChanged(nameof(ViewPerRationAndMaterialGridContext));
            }
        }

        public NorrorelObservableCollection<BatchProcessingRemoveCompositionMaterialRow> SelectedMaterials
        {
            get => _selectedMaterials;
            set
            {
                if (Equals(_selectedMaterials, value))
                    return;

                _selectedMaterials = value;
                OnPropertyChanged(nameof(SelectedMaterials));
            }
        }

        public List<ListRation> SelectedRations
        {
            get => _selectedRations;
            set
            {
                if (Equals(_selectedRations, value))
                    return;

                _selectedRations = value;
                OnPropertyChanged(nameof(SelectedRations));
            }
        }
        /// <summary>
        /// The user setting and helper are stored before the contexts are created. The option
        /// context sets the initial view flags. The grid contexts only capture delegates that read
        /// `ViewRows`, the selections and the filters later, so empty or null values at this point
        /// are fine.
        /// </summary>
        public RationProcessingRemoveMaterialsViewModel(SharedBatchProcessingFormulaRemoveComposition sharedState,
            NorrorelTranslateToken headerToken, BatchProcessingRationRemoveCompositionHelper batchProcessingRationDeleteCompositionHelper)
        {
            Header = headerToken;
            _sharedState = sharedState;
            // The grid user setting is looked up under a key built from the ration domain type
            // name, passed for both key parts.
            RationNavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(
                 BestmixDomainType.Ration.Name,
                 BestmixDomainType.Ration.Name));
            _batchProcessingRationDeleteCompositionHelper = batchProcessingRationDeleteCompositionHelper;
            CreateOptionViewContext();
            CreateRationNavigationGridContext();
            CreateMaterialNavigationGridContext();
            CreateViewPerRationGridContext();
            CreateViewPerMaterialGridContext();
            CreateViewPerRationAndMaterialGridContext();
        }

        private void CreateOptionViewContext()
        {
            // The page opens in the per-material view, so after construction only
            // `ViewPerMaterial` is true.
            ViewOptionName = BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name;
            ViewPerRation = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRation.Name;
            ViewPerMaterial =
                ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name;
            ViewPerRationAndMaterial = ViewOptionName ==
                                       BestmixRationBatchProcessingChangeCompositionViewOptions
                                           .ViewPerRationAndMaterial.Name;

            // A single-field form whose lookup offers every view option and calls `ViewChanged`
            // when the choice changes.
            OptionViewContext = new NorrorelFormContext<RationProcessingRemoveMaterialsViewModel>
                    {
                        LabelWidth = 100,
                    }
                    .AddFieldEnumLookup(BestmixToken.UILabel_ViewPer,
                        x => x.ViewOptionName,
                        BestmixRationBatchProcessingChangeCompositionViewOptions.GetAll(),
                        ViewChanged,
                        DisplayWidth.ExtraLarge) as INorrorelFormContext;
            // Binds the form to this instance so the lookup reads and shows the current
            // `ViewOptionName`.
            OptionViewContext.Entity = this;
        }

        /// <summary>
        /// Recomputes the three flags from the chosen name. For the per-ration and per-material
        /// views, it also resets the matching navigation list to its first item so that grid's
        /// filter fits what is shown. The combined view has no navigation list or fixed filter, so
        /// nothing more is done for it.
        /// </summary>
        private Task ViewChanged(string viewOptionName)
        {
            ViewOptionName = viewOptionName;
            ViewPerRation = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRation.Name;
            ViewPerMaterial =
                ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name;
            ViewPerRationAndMaterial = ViewOptionName ==
                                       BestmixRationBatchProcessingChangeCompositionViewOptions
                                           .ViewPerRationAndMaterial.Name;

            if (ViewPerRation)
            {
                PreSelectFirstRationInNavigation();
            }

            if (ViewPerMaterial)
            {
                PreSelectFirstMaterialInNavigation();
            }

            return Task.CompletedTask;
        }

        private void CreateRationNavigationGridContext()
        {
            // Items are read through a delegate, so replacing `SelectedRations` in `OnActivated`
            // is picked up without rebuilding the context.
            RationNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => SelectedRations);

            RationNavigationContext.SelectedItemChanged = (ration) =>
            {
                // A selected ration restricts the per-ration grid to rows whose `RationId` equals
                // the ration's Id. No selection yields a filter built without a condition.
                ViewPerRationFilter = ration is null ? new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>() : new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>(x => x.RationId, ration.Id);

                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Selects the first ration as both current and selected item, and builds the filter
        /// directly rather than depending on the selection handler. For example, rations [Id 7, Id
        /// 9] give the filter RationId == 7, while an empty list gives a filter without a
        /// condition.
        /// </summary>
        private void PreSelectFirstRationInNavigation()
        {
            var ration = SelectedRations.FirstOrDefault();
            RationNavigationContext.CurrentItem = RationNavigationContext.SelectedItem = ration;

            ViewPerRationFilter = ration is null ? new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>() : new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>(x => x.RationId, ration.Id);
        }

        /// <summary>
        /// Builds the per-ration grid, one row per composition row. It has material-oriented
        /// columns and is limited to the navigated ration by `ViewPerRationFilter`.
        /// </summary>
        private void CreateViewPerRationGridContext()
        {
            var gridContext = new NorrorelGridContext<BatchProcessingRationRemoveCompositionRow>();
            var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
            {
                AllowMoving = false
            };

            // The result column only displays the outcome per row and cannot be edited.
            gridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll())
                .WithIsEditable(false);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, (x => x.Material.Code))
                .WithDecorator<BatchProcessingRationRemoveCompositionRow>(CompositionCodeDecorator);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
                .WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

            // The hidden status column is added when either plain statuses or recipe statuses are
            // enabled.
            if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status)
                    .WithIsVisible(false);
            }

            // This must run after every field is added, because `ForEach` assigns the single
            // non-movable unnamed band only to the fields present at this point.
            gridContext.GridFields.ForEach(x => x.Band = emptyBand);
            gridContext.GridBands.Add(emptyBand);
            gridContext.AddBandSeparator = true;
            gridContext.ShowAutoFilterRow = true;
            gridContext.EnableCustomRowColoring = true;
            // Both delegates are evaluated by the grid when it reads data, so later reassignments
            // of `ViewRows` and of the filter take effect without touching the context.
            gridContext.DynamicItems = () => ViewRows;
            gridContext.DynamicFixedFilter = () => ViewPerRationFilter;

            ViewPerRationGridContext = gridContext;
        }

        /// <summary>
        /// Adds the row's `Image` as an icon on the code cell when it is set. Otherwise it returns
        /// a decoration with no icons.
        /// </summary>
        private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingRationRemoveCompositionRow> compositionRow)
        {
            var decoration = new NorrorelGridCellDecoration();
            var currentRow = compositionRow.CurrentRow;

            if (currentRow.Image is not null)
            {
                decoration.Icons.Add(new NorrorelGridIcon(currentRow.Image));
            }

            return decoration;
        }

        /// <summary>
        /// Builds the per-material grid, with ration-oriented columns taken from each row's
        /// `Ration`. It is limited to the navigated material by `ViewPerMaterialFilter`.
        /// </summary>
        private void CreateViewPerMaterialGridContext()
        {
            var gridContext = new NorrorelGridContext<BatchProcessingRationRemoveCompositionRow>();
            var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
            {
                AllowMoving = false
            };

            gridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll())
                .WithIsEditable(false);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ration.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ration.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ration.ExtendedDescriptionText)
                .WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Ration.Site.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ration.Customer.DescriptionOrNoDescription);

            // Unlike the other two grids, only the plain statuses setting adds this column, and it
            // shows the ration's status description.
            if (applicationSettings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ration.Status.DescriptionOrNoDescription)
                    .WithIsVisible(false);
            }

            gridContext.GridFields.ForEach(x => x.Band = emptyBand);
            gridContext.GridBands.Add(emptyBand);
            gridContext.AddBandSeparator = true;
            gridContext.ShowAutoFilterRow = true;
            gridContext.EnableCustomRowColoring = true;
            gridContext.DynamicItems = () => ViewRows;
            gridContext.DynamicFixedFilter = () => ViewPerMaterialFilter;

            ViewPerMaterialGridContext = gridContext;
        }

        /// <summary>
        /// Builds the single-select material list used for navigation. It has one column stretched
        /// to the full width and no grid lines, indicator, filter row, footer or row striping.
        /// </summary>
        private void CreateMaterialNavigationGridContext()
        {
            MaterialNavigationContext = new NorrorelGridContext<BatchProcessingRemoveCompositionMaterialRow>();

            MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_Materials, x => x.Material.DisplayValue)
                .WithDecorator<BatchProcessingRemoveCompositionMaterialRow>(CompositionCodeDecorator)
                .WithWidthInStars(1);
            MaterialNavigationContext.ShowGridLines = false;
            MaterialNavigationContext.ShowIndicator = false;
            MaterialNavigationContext.ShowAutoFilterRow = false;
            MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
            MaterialNavigationContext.IsMultiSelect = false;
            MaterialNavigationContext.ShowFooter = false;
            MaterialNavigationContext.ShowTotalOnFooter = false;

            // Reads `SelectedMaterials` through a delegate, so the list reflects the rows copied
            // in `OnActivated`.
            MaterialNavigationContext.DynamicItems = () => SelectedMaterials;

            // A selected material limits the per-material grid to rows matching both its
            // `MaterialId` and its `MaterialTypeName`. A row with the same id under another type
            // name is therefore left out. No selection gives a filter without a condition.
            MaterialNavigationContext.SelectedItemChanged = (material) =>
            {
                if (material is null)
                {
                    ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>();
                    return Task.CompletedTask;
                }

                var codeFilter = new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>(x => x.MaterialId, material.MaterialId);
                var materialTypeNameFilter = new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>(x => x.MaterialTypeName, material.MaterialTypeName);
                ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>(NorrorelBooleanOperator.And, codeFilter, materialTypeNameFilter);
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Repeats the selection handler's filter logic for the first material. Keep both in step
        /// when changing how materials are matched.
        /// </summary>
        private void PreSelectFirstMaterialInNavigation()
        {
            var material = SelectedMaterials.FirstOrDefault();
            MaterialNavigationContext.CurrentItem = MaterialNavigationContext.SelectedItem = material;

            if (material is null)
            {
                ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>();
            }
            else
            {
                var codeFilter = new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>(x => x.MaterialId, material.MaterialId);
                var materialTypeNameFilter = new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>(x => x.MaterialTypeName, material.MaterialTypeName);
                ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationRemoveCompositionRow>(NorrorelBooleanOperator.And, codeFilter, materialTypeNameFilter);
            }
        }

        /// <summary>
        /// Overload for material navigation rows with the same icon logic. The type argument given
        /// to `WithDecorator` decides which overload is bound.
        /// </summary>
        public NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingRemoveCompositionMaterialRow> compositionRow)
        {
            var decoration = new NorrorelGridCellDecoration();
            var currentRow = compositionRow.CurrentRow;

            if (currentRow.Image is not null)
            {
                decoration.Icons.Add(new NorrorelGridIcon(currentRow.Image));
            }

            return decoration;
        }

        /// <summary>
        /// Builds the combined grid, which adds a ration column in front of the material columns.
        /// </summary>
        private void CreateViewPerRationAndMaterialGridContext()
        {
            var gridContext = new NorrorelGridContext<BatchProcessingRationRemoveCompositionRow>();
            var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
            {
                AllowMoving = false
            };

            gridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll())
                .WithIsEditable(false);

            gridContext.AddFieldLabel(BestmixToken.Field_Ration, x => x.RationInformation);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, (x => x.Material.Code))
                .WithDecorator<BatchProcessingRationRemoveCompositionRow>(CompositionCodeDecorator);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
                .WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

            if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status)
                    .WithIsVisible(false);
            }

            gridContext.GridFields.ForEach(x => x.Band = emptyBand);
            gridContext.GridBands.Add(emptyBand);
            gridContext.AddBandSeparator = true;
            gridContext.ShowAutoFilterRow = true;
            gridContext.EnableCustomRowColoring = true;
            // No `DynamicFixedFilter` is set here, so this grid shows every row in `ViewRows`,
            // narrowed only by its auto filter row.
            gridContext.DynamicItems = () => ViewRows;

            ViewPerRationAndMaterialGridContext = gridContext;

        }
        /// <summary>
        /// The base activation runs first. Rows are reloaded only when earlier pages flagged
        /// pending changes, so coming back without changes keeps the loaded rows and their results.
        /// The active navigation list is then reset to its first item so its filter fits any
        /// reloaded data.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_sharedState.HasPendingChanges)
            {
                // The rations come from the main index of the shared configuration.
                SelectedRations = _sharedState.Configuration.GetEntities<ListRation>(ConfigurationObjectIndex.Main);
                SelectedMaterials = _sharedState.CompositionRows;

                // The rows must be loaded before the flag is cleared; otherwise a later activation
                // would skip the reload and keep stale rows.
                GetBatchProcessingRows();
                _sharedState.HasPendingChanges = false;
            }

            if (ViewPerRation)
            {
                PreSelectFirstRationInNavigation();
            }

            if (ViewPerMaterial)
            {
                PreSelectFirstMaterialInNavigation();
            }
        }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;

        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

        /// <summary>
        /// The wizard must pass through this page rather than finishing early from a previous one.
        /// </summary>
        public bool FinishFast => false;

        /// <summary>
        /// Saving is always allowed from this page.
        /// </summary>
        public bool CanSave => true;

        /// <summary>
        /// Finishing the wizard performs the same save as the save command.
        /// </summary>
        public Task<bool> OnFinish()
        {
            return Save();
        }

        /// <summary>
        /// Passes the whole `_viewRows` list to the helper, not the filtered view. The success
        /// message box is shown only when the helper returns true, and that same result is returned
        /// to the caller.
        /// </summary>
        public async Task<bool> Save()
        {
            var result = await _batchProcessingRationDeleteCompositionHelper.SaveChanges(_viewRows);

            if (result)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_BatchProcessingRations_RemoveMaterialsFinished, BestmixToken.UILabel_BatchProcessingRationsRemoveMaterials);
            }

            return result;
        }

        /// <summary>
        /// Replaces `ViewRows` with the helper's current composition rows. All three grids pick
        /// them up through their `DynamicItems` delegates.
        /// </summary>
        private void GetBatchProcessingRows()
        {
            ViewRows = _batchProcessingRationDeleteCompositionHelper.GetCompositionRows();
        }
    }
}

/*
 * Builds the overview tab of a deviation report, which merges rows from the parent report's
 * composition, consolidated composition, analysis, external sum, ratio and combination, and
 * declaration view models into one hierarchical grid. The shared configuration decides which
 * sources are merged and which constraint bands are added as columns: min/max, lower/upper limit,
 * swing and the two non-water bands. SetVisibleColumns recomputes those flags each time
 * CreateOverviewContext builds a grid, so the flags always match the columns. Build creates an
 * instance and awaits InitializeGrid. Rows are then filled by BuildOverviewRows, colored by
 * deviation and filtered through FixedFilter using parent flags set by SetParentsToShow. Analysis
 * rows are ordered by the chosen nutrient selection table, whose values are cached by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Bestmix.Domain.DomainTypes;
using DomainObjects = Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport
{
    /// <summary>
    /// Tab view model for the deviation report overview. It passes itself to
    /// NutrientSelectionTableHelper as the IHasNutrientSelectionTable, and it exposes the
    /// visibility flags that the grid columns it builds read back through lambdas.
    /// </summary>
    public class DeviationReportOverviewViewModel : DeviationReportTabViewModelBase, IHasNutrientSelectionTable
    {
        /// <summary>
        /// Holds the report configuration. SetVisibleColumns reads it again on every grid rebuild,
        /// so configuration changes take effect when the grid is next rebuilt.
        /// </summary>
        private readonly ISharedConfiguration _sharedState;
        /// <summary>
        /// Supplies the sibling tab view models whose rows are copied into the overview.
        /// BuildOverviewRows dereferences it without a null check whenever a source section is
        /// visible.
        /// </summary>
        private readonly DeviationReportViewModel _parentViewModel;
        /// <summary>
        /// Created per instance from ClientContext. It answers whether swing is enabled, which
        /// composition display type is used, and the fallback table id in ApplyNutrientSelection.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Number of decimals for every numeric column. It comes from the user's composition
        /// decimals setting and defaults to 4 when that setting is absent.
        /// </summary>
        private readonly int _compositionDecimals;

        /// <summary>
        /// Only its AnimalType is read, in ApplyNutrientSelection, to pick the animal-specific
        /// nutrient sequence.
        /// </summary>
        private DomainObjects.Formulas.Formula SourceFormula;
        private Formula TargetFormula;

        /// <summary>
        /// Label token under which this tab is shown.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken
        {
            get { return NorrorelTranslateToken.Navigation_Overview; }
        }

        /// <summary>
        /// Id of the nutrient selection table whose values sit in
        /// _nutrientSelectionValueCollection. ApplyNutrientSelection compares against it so the
        /// table is loaded again only when the id changes.
        /// </summary>
        private int? _nutrientSelectionTableId;
        private NutrientSelectionValueCollection _nutrientSelectionValueCollection;
        /// <summary>
        /// Source of the possible nutrient selection tables, the template user setting key and the
        /// mandatory flag. The constructor dereferences it, so it must not be null.
        /// </summary>
        private FormulaEditController _recipeController;
        /// <summary>
        /// User setting key from which SetInitialNutrientSelectionTable reads the table chosen last
        /// time.
        /// </summary>
        private NorrorelUserSettingKey _recipeNutrientSelectionTableUserSetting;

        /// <summary>
        /// Filter rebuilt by ApplyFilter. The grid reads it through the DynamicFixedFilter lambda,
        /// so replacing it is enough to change what the grid shows, without building a new grid
        /// context.
        /// </summary>
        private NorrorelFilter<DeviationRecipeOverviewRow> _fixedFilter;
        public NorrorelFilter<DeviationRecipeOverviewRow> FixedFilter
        {
            get { return _fixedFilter; }
            private set
            {
                if (Equals(_fixedFilter, value)) { return; }
                _fixedFilter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created once in InitializeGrid and afterwards refilled in place with ReplaceAll. The
        /// grid's DynamicItems lambda therefore keeps reading the same collection.
        /// </summary>
        private DeviationRecipeOverviewRowCollection _overviewRows;
        public DeviationRecipeOverviewRowCollection OverviewRows
        {
            get { return _overviewRows; }
            private set
            {
                if (Equals(_overviewRows, value)) { return; }
                _overviewRows = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Currently selected nutrient selection table. When it is null, ApplyNutrientSelection
        /// orders analysis rows by all sequenced nutrients instead of a table.
        /// </summary>
        private ListNutrientSelectionTable _nutrientSelectionTable;
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get { return _nutrientSelectionTable; }
            set
            {
                if (Equals(_nutrientSelectionTable, value)) return;
                _nutrientSelectionTable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Expected list of constrained nutrient sequence ids that BuildOverviewRows passes to
        /// ApplyNutrientSelection. Nothing in this class assigns it, so it changes only through
        /// this public setter.
        /// </summary>
        private List<int> _nutrientWithConstraintsSequence;
        public List<int> NutrientWithConstraintsSequence
        {
            get { return _nutrientWithConstraintsSequence; }
            set
            {
                if (Equals(_nutrientWithConstraintsSequence, value)) return;
                _nutrientWithConstraintsSequence = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Form holding the nutrient selection table picker. BuildAnalysisButtons creates it with
        /// SelectNutrientSelectionTable as the selection callback.
        /// </summary>
        private INorrorelFormContext _nutrientSelectionTableFormContext;
        public INorrorelFormContext NutrientSelectionTableFormContext
        {
            get { return _nutrientSelectionTableFormContext; }
            private set
            {
                if (Equals(_nutrientSelectionTableFormContext, value)) return;
                _nutrientSelectionTableFormContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Taken from the formula controller's template in the constructor; this class does not
        /// read it itself.
        /// </summary>
        private bool _mandatoryNST;
        public bool MandatoryNST
        {
            get { return _mandatoryNST; }
            set
            {
                if (_mandatoryNST == value) { return; }
                _mandatoryNST = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Declaration rows grouped by label definition tree row. BuildOverviewRows fills it, and
        /// each key becomes the header of the overview rows made from its collection.
        /// </summary>
        private Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, DeviationRecipeDeclarationRowCollection> _declarationRowsBylabelDefinitionTreeViewRow;
        public Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, DeviationRecipeDeclarationRowCollection> DeclarationRowsBylabelDefinitionTreeViewRow
        {
            get { return _declarationRowsBylabelDefinitionTreeViewRow; }
            set
            {
                if (Equals(_declarationRowsBylabelDefinitionTreeViewRow, value)) { return; }
                _declarationRowsBylabelDefinitionTreeViewRow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The section and band visibility flags that follow have private setters. They are written
        /// only by SetVisibleColumns, except the absolute and percentual deviation flags, which
        /// SetDeviationType writes.
        /// </summary>
        private bool _isCompositionVisible;
        public bool IsCompositionVisible
        {
            get { return _isCompositionVisible; }
            private set
            {
                if (_isCompositionVisible == value) { return; }
                _isCompositionVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isConsolidatedCompositionVisible;
        public bool IsConsolidatedCompositionVisible
        {
            get { return _isConsolidatedCompositionVisible; }
            private set
            {
                if (_isConsolidatedCompositionVisible == value) { return; }
                _isConsolidatedCompositionVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isAnalysisVisible;
        public bool IsAnalysisVisible
        {
            get { return _isAnalysisVisible; }
            private set
            {
                if (_isAnalysisVisible == value) { return; }
                _isAnalysisVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isExternalSumVisible;
        public bool IsExternalSumVisible
        {
            get { return _isExternalSumVisible; }
            private set
            {
                if (_isExternalSumVisible == value) { return; }
                _isExternalSumVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isExternalRatioVisible;
        public bool IsExternalRatioVisible
        {
            get { return _isExternalRatioVisible; }
            private set
            {
                if (_isExternalRatioVisible == value) { return; }
                _isExternalRatioVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isExternalCombinationVisible;
        public bool IsExternalCombinationVisible
        {
            get { return _isExternalCombinationVisible; }
            private set
            {
                if (_isExternalCombinationVisible == value) { return; }
                _isExternalCombinationVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isDeclarationVisible;
        public bool IsDeclarationVisible
        {
            get { return _isDeclarationVisible; }
            private set
            {
                if (_isDeclarationVisible == value) { return; }
                _isDeclarationVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Besides its own change, this raises the two min/max deviation flags derived from it, so
        /// bound columns re-evaluate without a grid rebuild.
        /// </summary>
        private bool _isMinimumMaximumVisible;
        public bool IsMinimumMaximumVisible
        {
            get { return _isMinimumMaximumVisible; }
            private set
            {
                if (_isMinimumMaximumVisible == value) { return; }
                _isMinimumMaximumVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises the two limit deviation flags derived from it.
        /// </summary>
        private bool _isLowerUpperLimitVisible;
        public bool IsLowerUpperLimitVisible
        {
            get { return _isLowerUpperLimitVisible; }
            private set
            {
                if (_isLowerUpperLimitVisible == value) { return; }
                _isLowerUpperLimitVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationLimitVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationLimitVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises the two swing deviation flags derived from it.
        /// </summary>
        private bool _isSwingMinMaxVisible;
        public bool IsSwingMinMaxVisible
        {
            get { return _isSwingMinMaxVisible; }
            private set
            {
                if (_isSwingMinMaxVisible == value) { return; }
                _isSwingMinMaxVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationSwingVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationSwingVisible));
                OnPropertyChanged();
            }
        }

        private bool _isTypeVisible;
        public bool IsTypeVisible
        {
            get { return _isTypeVisible; }
            private set
            {
                if (_isTypeVisible == value) { return; }
                _isTypeVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises the three absolute deviation flags that combine this value with a band flag.
        /// </summary>
        private bool _isAbsoluteDeviationVisible;
        public bool IsAbsoluteDeviationVisible
        {
            get { return _isAbsoluteDeviationVisible; }
            private set
            {
                if (_isAbsoluteDeviationVisible == value) { return; }
                _isAbsoluteDeviationVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsAbsoluteDeviationSwingVisible));
                OnPropertyChanged(nameof(IsAbsoluteDeviationLimitVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises the three percentual deviation flags that combine this value with a band
        /// flag.
        /// </summary>
        private bool _isPercentualDeviationVisible;
        public bool IsPercentualDeviationVisible
        {
            get { return _isPercentualDeviationVisible; }
            private set
            {
                if (_isPercentualDeviationVisible == value) { return; }
                _isPercentualDeviationVisible = value;
                OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationSwingVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationLimitVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These derived flags drive the deviation columns through WithDynamicIsVisible. For
        /// example, with the min/max band shown, absolute on and percentual off, the absolute
        /// min/max deviation column shows and the percentual one hides.
        /// </summary>
        public bool IsAbsoluteDeviationMinMaxVisible => IsMinimumMaximumVisible && IsAbsoluteDeviationVisible;
        public bool IsPercentualDeviationMinMaxVisible => IsMinimumMaximumVisible && IsPercentualDeviationVisible;

        public bool IsAbsoluteDeviationSwingVisible => IsSwingMinMaxVisible && IsAbsoluteDeviationVisible;
        public bool IsPercentualDeviationSwingVisible => IsSwingMinMaxVisible && IsPercentualDeviationVisible;

        public bool IsAbsoluteDeviationLimitVisible => IsLowerUpperLimitVisible && IsAbsoluteDeviationVisible;
        public bool IsPercentualDeviationLimitVisible => IsLowerUpperLimitVisible && IsPercentualDeviationVisible;

        /// <summary>
        /// Stores its dependencies and reads the decimals setting. A missing setting yields null
        /// and falls back to 4. It builds no grid and no rows, so callers use Build or call
        /// InitializeGrid afterwards.
        /// </summary>
        public DeviationReportOverviewViewModel(DeviationReportViewModel parentViewModel, ISharedConfiguration sharedstate, DomainObjects.Formulas.Formula sourceRecipe,
            Formula targetRecipe, FormulaEditController controller) : base()
        {
            _parentViewModel = parentViewModel;
            _sharedState = sharedstate;
            _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            _wds = new WorkingDataSet(ClientContext);
            SourceFormula = sourceRecipe;
            TargetFormula = targetRecipe;
            _recipeController = controller;
            _recipeNutrientSelectionTableUserSetting = controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
            MandatoryNST = _recipeController.GetTemplateMandatoryNST();
        }

        /// <summary>
        /// Factory that returns an instance only after InitializeGrid has finished, so the grid
        /// context, the table picker form and the initial nutrient selection table are all in
        /// place.
        /// </summary>
        public static async Task<DeviationReportOverviewViewModel> Build(DeviationReportViewModel parentViewModel, ISharedConfiguration sharedstate, DomainObjects.Formulas.Formula sourceRecipe,
            Formula targetRecipe, FormulaEditController controller)
        {
            var result = new DeviationReportOverviewViewModel(parentViewModel, sharedstate, sourceRecipe, targetRecipe, controller);
            await result.InitializeGrid();
            return result;
        }

        /// <summary>
        /// OverviewRows must exist before rows are filled, because BuildOverviewRows calls
        /// ReplaceAll on it rather than assigning a new collection. The initial table is set last,
        /// and setting it does not rebuild rows itself.
        /// </summary>
        public async Task InitializeGrid()
        {
            await base.OnInitialized();
            OverviewRows = new DeviationRecipeOverviewRowCollection();
            RebuildGrid();

            await BuildAnalysisButtons();
            await SetInitialNutrientSelectionTable();
        }
        
        /// <summary>
        /// Rebuilds the grid so that configuration changed elsewhere in the report is picked up. It
        /// then takes over the analysis tab's current table, which rebuilds rows only when the
        /// analysis section is visible.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            RebuildGrid();
            await BuildAnalysisButtons();
            if (_parentViewModel?.AnalysisControlViewModel != null)
                await SelectNutrientSelectionTable(_parentViewModel.AnalysisControlViewModel.NutrientSelectionTable);
        }

        /// <summary>
        /// Swaps in a completely new grid context. CreateOverviewContext recomputes every
        /// visibility flag first.
        /// </summary>
        protected override void RebuildGrid()
        {
            GridContext = CreateOverviewContext();
        }

        /// <summary>
        /// The only row source is BuildOverviewRows. SelectNutrientSelectionTable also calls it
        /// directly.
        /// </summary>
        protected override async Task RepopulateRowsForGrid()
        {
            await BuildOverviewRows();
        }

        /// <summary>
        /// The four external and declaration sections are shown only when validating against recipe
        /// constraints. A band shows when at least one visible section has that band's toggle on.
        /// Example: composition visible with CompositionMinMax off and analysis visible with
        /// AnalysisMinMax on gives IsMinimumMaximumVisible true. The section flags are assigned
        /// first because the band expressions read them.
        /// </summary>
        private void SetVisibleColumns()
        {
            IsCompositionVisible = _sharedState.Configuration.Settings.Composition;
            IsConsolidatedCompositionVisible = _sharedState.Configuration.Settings.ConsolidatedComposition;
            IsAnalysisVisible = _sharedState.Configuration.Settings.Analysis;
            IsExternalSumVisible = _sharedState.Configuration.Settings.ExternalSum && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            IsExternalRatioVisible = _sharedState.Configuration.Settings.ExternalRatio && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            IsExternalCombinationVisible = _sharedState.Configuration.Settings.ExternalCombination && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            IsDeclarationVisible = _sharedState.Configuration.Settings.Declaration && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;

            // A visible declaration section alone is enough to show the min/max band. So whenever
            // IsDeclarationVisible is true, this flag is also true.
            IsMinimumMaximumVisible = (IsCompositionVisible && _sharedState.Configuration.Settings.CompositionMinMax) ||
                                      (IsConsolidatedCompositionVisible && _sharedState.Configuration.Settings.ConsolidatedCompositionMinMax) ||
                                      (IsAnalysisVisible && _sharedState.Configuration.Settings.AnalysisMinMax) ||
                                      (IsExternalSumVisible && _sharedState.Configuration.Settings.ExternalSumMinMax) ||
                                      (IsExternalRatioVisible && _sharedState.Configuration.Settings.ExternalRatioMinMax) ||
                                      (IsExternalCombinationVisible && _sharedState.Configuration.Settings.ExternalCombinationMinMax) ||
                                      IsDeclarationVisible;

            // Only five sections can turn on the lower and upper limit band; external combination
            // and declaration have no term here.
            IsLowerUpperLimitVisible = (IsCompositionVisible && _sharedState.Configuration.Settings.CompositionLowerLimitUpperLimit) ||
                                       (IsConsolidatedCompositionVisible && _sharedState.Configuration.Settings.ConsolidatedCompositionLowerLimitUpperLimit) ||
                                       (IsAnalysisVisible && _sharedState.Configuration.Settings.AnalysisLowerLimitUpperLimit) ||
                                       (IsExternalSumVisible && _sharedState.Configuration.Settings.ExternalSumLowerUpper) ||
                                       (IsExternalRatioVisible && _sharedState.Configuration.Settings.ExternalRatioLowerUpper);

            // Swing needs three things: swing enabled in the working data set, validation against
            // recipe constraints, and the swing toggle of the composition, analysis or external
            // sum section. For example, if swing is disabled, the flag is false whatever the
            // section toggles say.
            IsSwingMinMaxVisible = (_wds.SwingEnabled() && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name)
                                                     && ((IsCompositionVisible && _sharedState.Configuration.Settings.CompositionSwingMinSwingMax) ||
                                                         (IsAnalysisVisible && _sharedState.Configuration.Settings.AnalysisSwingMinSwingMax) ||
                                                         (IsExternalSumVisible && _sharedState.Configuration.Settings.ExternalSumSwingMinMax));
            // A visible analysis section always shows the type column. The other sections need
            // their own type toggle.
            IsTypeVisible = (IsCompositionVisible && _sharedState.Configuration.Settings.CompositionType) ||
                            (IsConsolidatedCompositionVisible && _sharedState.Configuration.Settings.ConsolidatedCompositionType) ||
                            (IsExternalSumVisible && _sharedState.Configuration.Settings.ExternalSumConstraintType) ||
                            (IsExternalRatioVisible && _sharedState.Configuration.Settings.ExternalRatioConstraintType) ||
                            (IsAnalysisVisible);
        }

        /// <summary>
        /// Builds a fresh grid context from the current flags. The fixed and optional leading
        /// fields are added first and then all put into one unnamed band. Each optional constraint
        /// band is appended after that with its own fields, so the order of these blocks sets the
        /// column and band order.
        /// </summary>
        private NorrorelGridContext<DeviationRecipeOverviewRow> CreateOverviewContext()
        {
            SetVisibleColumns();
            
            var ctx = new NorrorelGridContext<DeviationRecipeOverviewRow>()
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            // The Source column stays fixed and shows the translated name of the tab each row came
            // from.
            ctx.AddFieldLabel(BestmixToken.Field_Source, x => x.SourceTab.TranslateToken.TokenTranslatedValue).WithIsFixed(true);

            // The layout component column is added only for declaration rows.
            if (IsDeclarationVisible)
            {
                ctx.AddFieldLabel(BestmixDomainType.LayoutComponent.TranslateToken, x => x.LayoutComponentToken.TokenTranslatedValue);
            }

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code,
                    x => x.Code)
                .WithIsFixed(false);

            ctx.AddFieldLabelRichText(NorrorelTranslateToken.Field_Description, x => x.Description, NorrorelTextStyle.Bold)
                .WithApplyRichTextStyle(NorrorelTextStyle.Bold).WithIsHighlighted<ListOfIngredientDetailRow>(x => x.FullAllergenHighlight).WithIsOneWayBinding(true);

            // Added but hidden by default, so users can still show it from the grid.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                    x => x.ExtendedDescription)
                .WithIsVisible(false);

            ctx.AddFieldLabel(BestmixToken.Field_Site,
                    x => x.Site);

            ctx.AddFieldLabel(BestmixToken.Field_Customer,
                    x => x.Customer);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version,
                    x => x.Version);

            // The unit column applies only to analysis rows.
            if (IsAnalysisVisible)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Unit,
                        x => x.NutrientUnitDescription);
            }

            // The ingredients-used count applies only to external combination rows.
            if (IsExternalCombinationVisible)
            {
                ctx.AddFieldNumeric(BestmixToken.Field_IngredientsUsed,
                        x => x.IngredientsUsed);
            }

            ctx.AddFieldNumeric(
                    BestmixToken.Field_AmountType,
                    x => x.VisualAmountOnType,
                    numberOfDecimals: _compositionDecimals);

            if (IsTypeVisible)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type,
                    x => x.TranslatedConstraintType);
            }

            // Parameter for the percentual deviation headers in every band: Percentage when the
            // working data set shows composition in percent, otherwise Batch.
            var fieldAmountType = _wds.CompositionDisplayTypeName ==
            BestmixCompositionDisplayType.InPercent.Name
            ? BestmixToken.Field_Percentage
            : BestmixToken.Field_Batch;

            // Every field added up to this point goes into this headerless, fixed band. Fields
            // added later get their band through WithBand instead.
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
            {
                AllowMoving = false
            };
            ctx.GridFields.ForEach(x => { x.Band = emptyBand; });

            ctx.GridBands.Add(emptyBand);

            // Minimum and maximum follow the band flag. The two deviation columns follow the
            // derived absolute and percentual flags, so SetDeviationType can switch them without a
            // new grid.
            if (IsMinimumMaximumVisible)
            {
                var minMaxBand = new NorrorelGridBand(BestmixToken.Field_MinimumMaximum)
                                 .WithAllowMoving(true)
                                 .WithIsDynamic(true);
                ctx.GridBands.Add(minMaxBand);

                ctx.AddFieldNumeric(NorrorelTranslateToken.Minimum,
                        x => x.Minimum,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(minMaxBand)
                        .WithDynamicIsVisible(() => IsMinimumMaximumVisible);

                ctx.AddFieldNumeric(NorrorelTranslateToken.Maximum,
                        x => x.Maximum,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(minMaxBand)
                        .WithDynamicIsVisible(() => IsMinimumMaximumVisible);

                ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation,
                        x => x.AbsoluteDeviationMinMax,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(minMaxBand)
                        .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);

                ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(new object[] { fieldAmountType }),
                        x => x.PercentualDeviationMinMax,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(minMaxBand)
                        .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);
            }

            // The band and its limit columns follow IsLowerUpperLimitVisible. Its deviation
            // columns follow the derived limit flags.
            if (IsLowerUpperLimitVisible)
            {
                var lowerUpperBand = new NorrorelGridBand(BestmixToken.UiLabel_LowerLimitUpperLimit)
                                     .WithAllowMoving(true)
                                     .WithIsDynamic(true);
                lowerUpperBand.WithDynamicIsVisible(() => IsLowerUpperLimitVisible);
                ctx.GridBands.Add(lowerUpperBand);

                ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit,
                        x => x.LowerLimit,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(lowerUpperBand)
                        .WithDynamicIsVisible(() => IsLowerUpperLimitVisible);

                ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit,
                x => x.UpperLimit,
                numberOfDecimals: _compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperBand)
                .WithDynamicIsVisible(() => IsLowerUpperLimitVisible);

                ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation,
                x => x.AbsoluteDeviationLowerUpper,
                numberOfDecimals: _compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperBand)
                .WithDynamicIsVisible(() => IsAbsoluteDeviationLimitVisible);

                ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(new object[] { fieldAmountType }),
                x => x.PercentualDeviationLowerUpper,
                numberOfDecimals: _compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperBand)
                .WithDynamicIsVisible(() => IsPercentualDeviationLimitVisible);
            }

            // Same layout for swing: swing min and max, then absolute and percentual swing
            // deviation columns bound to the derived swing flags.
            if (IsSwingMinMaxVisible)
            {
                var swingminmaxband = new NorrorelGridBand(BestmixToken.UiLabel_SwingMinSwingMax)
                                      .WithAllowMoving(true)
                                      .WithIsDynamic(true);
                swingminmaxband.WithDynamicIsVisible(() => IsSwingMinMaxVisible);
                ctx.GridBands.Add(swingminmaxband);

                ctx.AddFieldNumeric(BestmixToken.Field_SwingMin,
                        x => x.SwingMinimum,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(swingminmaxband)
                        .WithDynamicIsVisible(() => IsSwingMinMaxVisible);

                ctx.AddFieldNumeric(BestmixToken.Field_SwingMax,
                    x => x.SwingMaximum,
                    numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(true)
                    .WithAllowMoving(true)
                    .WithBand(swingminmaxband)
                    .WithDynamicIsVisible(() => IsSwingMinMaxVisible);

                ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation,
                    x => x.AbsoluteDeviationSwing,
                    numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(true)
                    .WithAllowMoving(true)
                    .WithBand(swingminmaxband)
                    .WithDynamicIsVisible(() => IsAbsoluteDeviationSwingVisible);

                ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(new object[] { fieldAmountType }),
                    x => x.PercentualDeviationSwing,
                    numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(true)
                    .WithAllowMoving(true)
                    .WithBand(swingminmaxband)
                    .WithDynamicIsVisible(() => IsPercentualDeviationSwingVisible);
            }

            // Declaration rows get two bands, rehydrated non-water and original non-water values.
            // Their deviation columns reuse the min/max derived flags, which is consistent because
            // IsMinimumMaximumVisible is always true when declarations are visible.
            if (IsDeclarationVisible)
            {
                var nonWaterCalcBand = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydrated)
                                       .WithAllowMoving(true)
                                       .WithDynamicIsVisible(() => IsDeclarationVisible);
                ctx.GridBands.Add(nonWaterCalcBand);

                ctx.AddFieldNumeric(NorrorelTranslateToken.Minimum,
                        x => x.VisualNonHydratedMinimum,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(nonWaterCalcBand);

                ctx.AddFieldNumeric(NorrorelTranslateToken.Maximum,
                        x => x.VisualNonHydratedMaximum,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(nonWaterCalcBand);

                ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation,
                        x => x.AbsoluteDeviationNonWaterHydratedMinMax,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(nonWaterCalcBand)
                        .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);

                ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(new object[] { fieldAmountType }),
                        x => x.PercentualDeviationNonWaterHydratedMinMax,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(nonWaterCalcBand)
                        .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);

                // This band has no dynamic visibility of its own; it exists only when declarations
                // were visible at build time.
                var nonWaterOriginalBand = new NorrorelGridBand(BestmixToken.Field_NonWaterValue)
                                           .WithAllowMoving(true);
                ctx.GridBands.Add(nonWaterOriginalBand);

                ctx.AddFieldNumeric(NorrorelTranslateToken.Minimum,
                        x => x.VisualNonWaterMinimum,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(nonWaterOriginalBand);

                ctx.AddFieldNumeric(NorrorelTranslateToken.Maximum,
                        x => x.VisualNonWaterMaximum,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(nonWaterOriginalBand);

                ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation,
                        x => x.AbsoluteDeviationNonWaterMinMax,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(nonWaterOriginalBand)
                        .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);

                ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(new object[] { fieldAmountType }),
                        x => x.PercentualDeviationNonWaterMinMax,
                        numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(true)
                        .WithAllowMoving(true)
                        .WithBand(nonWaterOriginalBand)
                        .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);
            }

            // Expand and collapse act on this specific context through the captured ctx. Both are
            // always enabled.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_Expand,
                    BestmixImage.ExpandAll,
                    CommandBuilder.CreateAsync(() => ExpandAll(ctx)),
                    () => true),
                new NorrorelMenuButton(
                    BestmixToken.Button_Collapse,
                    BestmixImage.CollapseAll,
                    CommandBuilder.CreateAsync(() => CollapseAll(ctx)),
                    () => true)
            };

            // These lambdas read OverviewRows and FixedFilter each time, so refilled rows and new
            // filters reach the grid without rebuilding it. The hierarchy uses the keys set in
            // BuildOverviewRows, and the layout persists under the overview grid layout setting.
            ctx.DynamicItems = () => OverviewRows;
            ctx.IsHierarchical = true;
            ctx.ShowAutoFilterRow = false;
            ctx.EnableCustomRowColoring = true;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeviationReport_Overview_GridLayout);
            ctx.DynamicFixedFilter = () => FixedFilter;
            return ctx;
        }

        /// <summary>
        /// Builds a new filter from the selected option and the current band flags. Any option
        /// other than WithConstraints and WithDeviation leaves the filter empty.
        /// </summary>
        public override void ApplyFilter(string deviationReportFilterOption)
        {
            var fixedFilter = new NorrorelFilter<DeviationRecipeOverviewRow>();
            // For each visible band this adds an Or term on IsConstraintParentShown, then And
            // terms requiring that band's values to be non-null. How the terms combine is decided
            // by NorrorelFilter. The parent flag comes from SetParentsToShow and lets ancestors of
            // constrained rows stay in the tree.
            if (deviationReportFilterOption == BestmixDeviationReportFilter.WithConstraints.Name)
            {
                // The non-water columns are included here because declaration visibility always
                // implies IsMinimumMaximumVisible.
                if (IsMinimumMaximumVisible)
                {
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsConstraintParentShown, NorrorelFilterOperator.Equals, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Minimum, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Maximum, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.VisualNonWaterMinimum, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.VisualNonWaterMaximum, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.VisualNonHydratedMinimum, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.VisualNonHydratedMaximum, NorrorelFilterOperator.IsNotNull, true);
                }
                if (IsLowerUpperLimitVisible)
                {
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsConstraintParentShown, NorrorelFilterOperator.Equals, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.UpperLimit, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LowerLimit, NorrorelFilterOperator.IsNotNull, true);
                }
                if (IsSwingMinMaxVisible)
                {
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsConstraintParentShown, NorrorelFilterOperator.Equals, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.SwingMaximum, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.SwingMinimum, NorrorelFilterOperator.IsNotNull, true);
                }
            }
            else if (deviationReportFilterOption == BestmixDeviationReportFilter.WithDeviation.Name)
            {
                if (IsMinimumMaximumVisible)
                {
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDeviationParentShown, NorrorelFilterOperator.Equals, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.AbsoluteDeviationMinMax, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.PercentualDeviationMinMax, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.AbsoluteDeviationNonWaterMinMax, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.PercentualDeviationNonWaterMinMax, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.AbsoluteDeviationNonWaterHydratedMinMax, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.PercentualDeviationNonWaterHydratedMinMax, NorrorelFilterOperator.IsNotNull, true);
                }
                if (IsLowerUpperLimitVisible)
                {
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDeviationParentShown, NorrorelFilterOperator.Equals, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.AbsoluteDeviationLowerUpper, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.PercentualDeviationLowerUpper, NorrorelFilterOperator.IsNotNull, true);
                }
                if (IsSwingMinMaxVisible)
                {
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDeviationParentShown, NorrorelFilterOperator.Equals, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.AbsoluteDeviationSwing, NorrorelFilterOperator.IsNotNull, true);
                    fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.PercentualDeviationSwing, NorrorelFilterOperator.IsNotNull, true);
                }
            }
            // Assigning raises change notification when the filter differs; the grid picks it up
            // through DynamicFixedFilter.
            FixedFilter = fixedFilter;
        }

        /// <summary>
        /// Sets the two deviation flags, then raises all six derived flags explicitly. When a value
        /// is unchanged its setter returns early without notifying, so these calls make bound
        /// columns re-evaluate anyway. It does no asynchronous work.
        /// </summary>
        public async Task SetDeviationType(bool absoluteDeviationVisible, bool percentualDeviationVisible)
        {
            IsPercentualDeviationVisible = percentualDeviationVisible;
            IsAbsoluteDeviationVisible = absoluteDeviationVisible;
            this.NotifyOfPropertyChange(nameof(IsAbsoluteDeviationMinMaxVisible));
            this.NotifyOfPropertyChange(nameof(IsPercentualDeviationMinMaxVisible));
            this.NotifyOfPropertyChange(nameof(IsAbsoluteDeviationLimitVisible));
            this.NotifyOfPropertyChange(nameof(IsPercentualDeviationLimitVisible));
            this.NotifyOfPropertyChange(nameof(IsAbsoluteDeviationSwingVisible));
            this.NotifyOfPropertyChange(nameof(IsPercentualDeviationSwingVisible));
            await Task.CompletedTask;
        }

        /// <summary>
        /// Collects rows into a local collection in a fixed order: composition, consolidated
        /// composition, analysis, external sum, ratio, combination and declaration. Each source is
        /// included only if its flag is set, and its sibling view model fills its rows first when
        /// they are still null. After coloring, the result replaces the contents of OverviewRows.
        /// </summary>
        private async Task BuildOverviewRows()
        {
            var overviewRowCollection = new DeviationRecipeOverviewRowCollection();
            if (IsCompositionVisible)
            {
                var compositionViewModel = _parentViewModel.CompositionControlViewModel;
                if (compositionViewModel.CompositionRows == null)
                    await compositionViewModel.BuildCompositionRows();
                overviewRowCollection.AddRange(compositionViewModel.CompositionRows
                    .Select(row => new DeviationRecipeOverviewRow(row)));

                // At this point the collection holds only composition rows. Each row whose
                // ParentId matches a row's NodeId gets that parent's hierarchical key. A row
                // without a matching parent keeps its key unchanged. The lookup scans the whole
                // collection for each child.
                foreach (var row in overviewRowCollection.Where(x => x.ParentId.HasValue))
                {
                    var parent = overviewRowCollection.Where(x => x.NodeId == row.ParentId).FirstOrDefault();
                    if (parent != null)
                    {
                        row.ParentHierarchicalKey = parent.HierarchicalKey;
                    }
                }
            }
            if (IsConsolidatedCompositionVisible)
            {
                // The consolidated view model fills its rows through
                // SetConsolidatedCompositionRows, not a build method.
                var compositionViewModel = _parentViewModel.ConsolidatedCompositionControlViewModel;
                if (compositionViewModel.CompositionRows == null)
                    await compositionViewModel.SetConsolidatedCompositionRows();
                overviewRowCollection.AddRange(compositionViewModel.CompositionRows
                    .Select(row => new DeviationRecipeOverviewRow(row)));
            }
            if (IsAnalysisVisible)
            {
                var analysisViewModel = _parentViewModel.AnalysisControlViewModel;
                if (analysisViewModel.AnalysisRows == null)
                    await analysisViewModel.BuildAnalysisRows();
                // Analysis rows are filtered and ordered by the selected nutrient selection table
                // before conversion.
                var sorted =
                    await ApplyNutrientSelection(analysisViewModel.AnalysisRows, NutrientWithConstraintsSequence);
                overviewRowCollection.AddRange(sorted
                    .Select(row => new DeviationRecipeOverviewRow(row))
                );
            }
            if (IsExternalSumVisible)
            {
                var externalConstraintViewModel = _parentViewModel.ExternalSumViewModel;
                // External tabs are activated to fill their rows when those rows are still null.
                // Each converted row records its source tab name for the Source column.
                if (externalConstraintViewModel.ExternalSumRows == null)
                    await externalConstraintViewModel.OnActivated();
                overviewRowCollection.AddRange(externalConstraintViewModel.ExternalSumRows
                    .Select(row => new DeviationRecipeOverviewRow(row, DeviationOverviewSourceTab.ExternalSum.Name)));
            }
            if (IsExternalRatioVisible)
            {
                var externalConstraintViewModel = _parentViewModel.ExternalRatioViewModel;
                if (externalConstraintViewModel.ExternalRatioRows == null)
                    await externalConstraintViewModel.OnActivated();
                overviewRowCollection.AddRange(externalConstraintViewModel.ExternalRatioRows
                    .Select(row => new DeviationRecipeOverviewRow(row, DeviationOverviewSourceTab.ExternalRatio.Name)));
            }
            if (IsExternalCombinationVisible)
            {
                var externalConstraintViewModel = _parentViewModel.ExternalCombinationViewModel;
                if (externalConstraintViewModel.ExternalCombinationRows == null)
                    await externalConstraintViewModel.OnActivated();
                overviewRowCollection.AddRange(externalConstraintViewModel.ExternalCombinationRows
                    .Select(row => new DeviationRecipeOverviewRow(row, DeviationOverviewSourceTab.ExternalCombination.Name)));
            }
            if (IsDeclarationVisible)
            {
                // Without a parent or declaration view model the dictionary is empty, so no
                // declaration rows are added.
                if (_parentViewModel?.DeclarationViewModel != null)
                    DeclarationRowsBylabelDefinitionTreeViewRow = await _parentViewModel.DeclarationViewModel.GetAllDeclarationRows();
                else
                    DeclarationRowsBylabelDefinitionTreeViewRow = new Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, DeviationRecipeDeclarationRowCollection>();

                foreach (var (key, declarationCollection) in DeclarationRowsBylabelDefinitionTreeViewRow)
                {
                    var header = key;
                    foreach (var declarationrow in declarationCollection)
                    {
                        // Each declaration row carries its label definition key as header.
                        var row = new DeviationRecipeOverviewRow(declarationrow, header);
                        
                        // Declaration tab uses AbsoluteDeviation, because the decleration grid was using AbsoluteDeviation 
                        // (use the percentage value at percentage is used). So leaving that intact
                        this.SetRowColors(row,
                            true, row.AbsoluteDeviationNonWaterMinMax,
                            false, 0,
                            false, 0);

                        // Second coloring pass using the rehydrated non-water deviation; like the
                        // first, it turns only the first check on.
                        this.SetRowColors(row,
                            true, row.AbsoluteDeviationNonWaterHydratedMinMax,
                            false, 0,
                            false, 0);

                        overviewRowCollection.Add(row);
                    }
                }
            }
            // Runs over every row, including declaration rows, using the visible band flags and
            // each row's absolute deviations.
            overviewRowCollection.ForEach(x =>
            {
                this.SetRowColors(x, 
                    IsMinimumMaximumVisible, x.AbsoluteDeviationMinMax,
                    IsLowerUpperLimitVisible, x.AbsoluteDeviationLowerUpper,
                    IsSwingMinMaxVisible, x.AbsoluteDeviationSwing);
            });
            // ReplaceAll keeps the same collection instance, so the setter would not notify. The
            // property is therefore announced explicitly.
            OverviewRows.ReplaceAll(overviewRowCollection);
            NotifyOfPropertyChange(nameof(OverviewRows));
            // Runs after the replacement because FindAllParents searches OverviewRows.
            SetParentsToShow();
        }

        /// <summary>
        /// For each hierarchical row, marks every ancestor as a deviation parent when the row
        /// deviates in a visible band, and as a constraint parent when it has a constraint there.
        /// This method sets the flags only to true and never clears them.
        /// </summary>
        private void SetParentsToShow()
        {
            foreach (var row in OverviewRows.Where(x => x.IsHierarchical))
            {
                var allParents = row.FindAllParents(OverviewRows);

                if (row.HasMinMaxDeviation(IsMinimumMaximumVisible) ||
                    row.HasLowerUpperLimitDeviation(IsLowerUpperLimitVisible) ||
                    row.HasSwingMinMaxDeviation(IsSwingMinMaxVisible))
                {
                    allParents.ForEach(x => x.IsDeviationParentShown = true);
                }

                if (row.HasMinMaxConstraint(IsMinimumMaximumVisible) ||
                    row.HasLowerUpperLimitConstraint(IsLowerUpperLimitVisible) ||
                    row.HasSwingMinMaxConstraint(IsSwingMinMaxVisible))
                {
                    allParents.ForEach(x => x.IsConstraintParentShown = true);
                }
            }
        }

        /// <summary>
        /// Returns, in analysis order, the sequence ids of rows with any min/max, limit or swing
        /// constraint. The list is empty when no row is constrained.
        /// </summary>
        private List<int> GetNutrientsWithConstraintsSequence(DeviationRecipeAnalysisRowCollection analysis)
        {
            return analysis
                .Where(x => x.HasMinMaxConstraint || x.HasLowerUpperLimitConstraint || x.HasSwingMinMaxConstraint)
                .Select(x => x.SequenceId)
                .ToList();
        }

        /// <summary>
        /// Rows in overview shall be ordered based on nutrient selection table
        /// IS0 we must order the <see cref="NutrientWithConstraintsSequence"/> the same way as the nutrient selection table is ordered
        /// Using the sorted list of constraint rows, and then find index of the sequence in the NST sequence.
        /// Also, it may be a detached recipe, or the NST is not the nutrient selection table of the recipe, so
        /// we must open the NST to get the correct NutrientSequence. Caching it so we don't open it all
        /// the time, unless the NST is changed.
        /// </summary>
        private async Task<DeviationRecipeAnalysisRowCollection> ApplyNutrientSelection(DeviationRecipeAnalysisRowCollection analysis, List<int> nutrientWithConstraintsSequence)
        {
            // Null or empty input is returned unchanged.
            if (analysis.IsNullOrEmpty())
                return analysis;

            var sortedSetConstraints = GetNutrientsWithConstraintsSequence(analysis);

            // Reorders unless the expected list has the same count as the current constrained ids
            // and contains no id outside them. Example: expected [5, 9] against current [9, 5]
            // returns the input unchanged; against [5, 9, 12] the counts differ and it reorders. A
            // null expected list always reorders.
            if (nutrientWithConstraintsSequence.IsNullOrEmpty() ||
                sortedSetConstraints.Count != nutrientWithConstraintsSequence.Count ||
                nutrientWithConstraintsSequence
                    .Except(sortedSetConstraints)
                    .Any())
            {
                // -1 is used only if a table is selected; in that case it is replaced by the
                // source formula's animal type id, which may be null.
                int? animalTypeId = -1;
                NutrientSelectionValueCollection nutrientSelectionValues = null;
                // Without a selected table there are no values to use; the ordering then comes
                // from all sequenced nutrients further down.
                if (NutrientSelectionTable == null)
                {
                    nutrientSelectionValues = new NutrientSelectionValueCollection();
                }
                else
                {
                    animalTypeId = SourceFormula.AnimalType?.Id;
                    // Falls back to the working data set's table id when the selected table gives
                    // no Id. If neither exists, nutrientSelectionValues stays null, the sequence
                    // stays empty and every analysis row is dropped.
                    var nstId = NutrientSelectionTable?.Id ?? _wds.NutrientSelectionTableId;
                    if (nstId != null)
                    {
                        // Loads through the domain object cache only when the id differs from the
                        // last loaded one. Example: id 7 loads, a second call with 7 reuses the
                        // cached values, and switching to 8 loads again.
                        if (nstId != _nutrientSelectionTableId)
                        {
                            _nutrientSelectionTableId = nstId;
                            var nutrientSelectionTable = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(nstId.Value, true);
                            nutrientSelectionValues = _nutrientSelectionValueCollection = nutrientSelectionTable.NutrientSelectionValues;
                        }
                        else
                        {
                            nutrientSelectionValues = _nutrientSelectionValueCollection;
                        }
                    }
                }
                // Only the local parameter is replaced here; it is handed on as the constrained
                // ids for the animal-specific sequence.
                nutrientWithConstraintsSequence = sortedSetConstraints;
                var sequence = new List<int>();
                if (NutrientSelectionTable == null)
                {
                    sequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds(true);
                }
                else
                {
                    if (nutrientSelectionValues != null)
                    {
                        sequence = nutrientSelectionValues.GetNutrientSequenceForAnimalTypeWithType(animalTypeId, nutrientWithConstraintsSequence);
                    }
                }
                // Keeps rows whose sequence id appears in the sequence and orders them by
                // position. Example: sequence [30, 10, 20] with rows 10, 20 and 40 yields 10 then
                // 20, and 40 is dropped.
                return new DeviationRecipeAnalysisRowCollection(
                    analysis
                        .Where(x => sequence.Contains(x.SequenceId))
                        .OrderBy(x => sequence.IndexOf(x.SequenceId))
                        .ToList()
                    );
            }
            return analysis;
        }

        /// <summary>
        /// Rebuilds the table picker from the controller's possible tables, wiring
        /// SelectNutrientSelectionTable as its callback.
        /// </summary>
        private async Task BuildAnalysisButtons()
        {
            var possibleNutrientSelectionTables = _recipeController.GetPossibleNutrientSelectionTables();
            NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, possibleNutrientSelectionTables, SelectNutrientSelectionTable, false, false);
        }

        /// <summary>
        /// Picks the table stored under the user setting key from the tables available to this
        /// recipe. It only sets the property; it does not rebuild rows.
        /// </summary>
        private async Task SetInitialNutrientSelectionTable()
        {
            var possibleNutrientSelectionTables = _recipeController.GetPossibleNutrientSelectionTables();
            var nutrientSelectionTables = await NutrientSelectionTableHelper.GetNutrientSelectionTables(this, possibleNutrientSelectionTables);
            NutrientSelectionTable = NutrientSelectionTableHelper.GetNutrientSelectionTableFromUserSettings(_recipeNutrientSelectionTableUserSetting, nutrientSelectionTables);
        }

        /// <summary>
        /// Does nothing unless the analysis section is visible. It forwards the choice to the
        /// analysis tab so both stay in step, clears user sorting so the table's order shows,
        /// notifies listeners, rebuilds rows and refreshes the grid. GridContext is dereferenced
        /// directly at the end, so a grid must already exist.
        /// </summary>
        private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
        {
            if (IsAnalysisVisible)
            {
                NutrientSelectionTable = nutrientSelectionTable;
                if (_parentViewModel?.AnalysisControlViewModel != null)
                    await _parentViewModel.AnalysisControlViewModel.SelectNutrientSelectionTable(nutrientSelectionTable);
                GridContext?.ClearUserSorting?.Invoke();
                OnNutrientSelectionTableChanged(NutrientSelectionTable);
                await BuildOverviewRows();
                GridContext.RefreshData();
            }
        }

        /// <summary>
        /// Raised after each accepted table selection, carrying the selected table.
        /// </summary>
        public event EventHandler<NutrientSelectionTableSelectedEventArgs> NutrientSelectionTableChanged;
        private void OnNutrientSelectionTableChanged(ListNutrientSelectionTable nutrientSelectionTable)
        {
            NutrientSelectionTableChanged?.Invoke(this, new NutrientSelectionTableSelectedEventArgs(nutrientSelectionTable));
        }
    }
}

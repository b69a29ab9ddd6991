using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Tab view model for the overview page, specialised with the overview row collection and row type.
/// Rows, GridContext, FixedFilter, Configuration, ViewModelHelper, ClientContext,
/// UserSettingsService and the two difference-visibility flags are not declared here and come from
/// the base chain. The row lambdas below rely on the row type exposing SourceOverviewValue,
/// TargetOverviewValues keyed by dimension id, TargetTotalPrices, and the parent-shown and
/// any-value flags.
/// </summary>
public class
    CompareRecipeDimensionOverviewControlViewModel : CompareRecipeTabViewModelBase<
    CompareRecipeDimensionOverviewRowCollection, CompareRecipeDimensionOverviewRow>
{
    /// <summary>
    /// Key under which the grid's layout settings are fetched or created at the end of
    /// CreateOverviewContext. It is supplied by the creator, so the saved layout follows whatever
    /// key the caller passes in.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Decimal places for composition-like numbers: ingoing weight, percentage, ratio and every
    /// declaration water column. The same count is also handed to the overview row constructors. It
    /// is read once in the constructor, so a changed user setting only applies to a new instance.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// Decimal places for the price band's source and per-dimension price columns. Like the
    /// composition decimals, it is fixed at construction time.
    /// </summary>
    private readonly int _priceDecimals;
    /// <summary>
    /// Working data set created from the client context. It supplies the composition display type
    /// that names the percentage band, the composition unit shown in the ingoing-weight header, and
    /// the swing switch that both the layout and the filter check.
    /// </summary>
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// Owning compare dialog. Its toggles gate the composition, consolidated composition, price and
    /// declaration tabs, and its FilterViewName selects the filter on each rebuild. Its sibling tab
    /// view models are the row sources in BuildOverviewRows.
    /// </summary>
    private readonly CompareRecipeDialogViewModel _parentViewModel;
    /// <summary>
    /// Identifier passed as the name of every priority field that AddPriorityColumns adds, for the
    /// source field and for each dimension field alike.
    /// </summary>
    private const string PriorityColumnNameIdentifier = "Priority";
    /// <summary>
    /// Application settings, consulted only while laying out columns to decide whether the hidden
    /// Status column is added at all.
    /// </summary>
    private ApplicationSettings _appSettings;

    /// <summary>
    /// Initializes the base with the shared compare helper, then caches settings and helpers. Both
    /// decimal settings are stored as JSON. When a key has no stored value, the null-conditional
    /// chain yields null and the defaults apply. With nothing saved, composition values get 4
    /// decimals and prices get 2; a stored composition value of 3 gives 3 decimals.
    /// </summary>
    public CompareRecipeDimensionOverviewControlViewModel(CompareRecipeDialogViewModel parentViewModel,
        CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)
            ?.FromJson<int>() ?? 4;
        _priceDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)
            ?.FromJson<int>() ?? 2;
        // Both helpers are built from the inherited ClientContext after the base constructor has
        // run.
        _wds = new WorkingDataSet(ClientContext);
        _parentViewModel = parentViewModel;
        _appSettings = new ApplicationSettings(ClientContext);
    }

    /// <summary>
    /// Header token that names this tab inside the compare dialog.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Overview;
    
    /// <summary>
    /// Every visibility property below follows one pattern: only this class can set it, and the
    /// setter returns early on an equal value. As a result, OnPropertyChanged fires only on a real
    /// change, even though SetVisibleColumns reassigns every flag on each rebuild. This flag is
    /// true only when the tab configuration enables composition and the parent dialog shows it. It
    /// gates the Site and Version label columns, shares the Customer column, and decides whether
    /// composition rows are gathered.
    /// </summary>
    public bool IsCompositionVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True only when both the configuration and the parent enable consolidated composition. It
    /// adds consolidated rows, shares the Customer and Status columns with composition, and feeds
    /// the ingoing-weight, percentage, minimum, maximum and limit band rules.
    /// </summary>
    public bool IsConsolidatedCompositionVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Driven by the configuration alone, with no parent toggle. It adds the Unit and Type label
    /// columns and the analysis rows, and feeds the value, target, constraint and swing band rules.
    /// </summary>
    public bool IsAnalysisVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Requires both the configuration and the parent toggle. The price band follows it one for
    /// one, and it decides whether price rows are gathered.
    /// </summary>
    public bool IsPriceVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// External sum, ratio and combination flags come from the configuration alone. Each one adds a
    /// source tab of external constraint rows tagged with its own source-tab name.
    /// </summary>
    public bool IsExternalSumVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Ratio rows alone feed the ingoing-weight ratio band, and only when the ratio ingoing-weight
    /// setting is also on.
    /// </summary>
    public bool IsExternalRatioVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Combination rows alone feed the ingredients-used band, which follows this flag directly.
    /// </summary>
    public bool IsExternalCombinationVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Requires both the configuration and the parent toggle. It adds the layout-component label
    /// column and the declaration rows, underlies every rehydrated and non-water band, and is the
    /// only route to priority columns.
    /// </summary>
    public bool IsDeclarationVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Ingoing-weight band flag. It is on when composition, consolidated composition or external
    /// sum is shown with that tab's ingoing-weight setting on. It also governs both filter views
    /// and the ancestor checks.
    /// </summary>
    public bool IsIngoingWeightGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Ratio ingoing-weight band flag. It is on only when external ratio is shown with its
    /// ingoing-weight setting.
    /// </summary>
    public bool IsIngoingWeightRatioGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Percentage-or-batch band flag. It is on for composition, consolidated composition or
    /// external sum when that tab's value-type setting is on; the band's header depends on the
    /// composition display type.
    /// </summary>
    public bool IsPercentBatchGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Value band flag for analysis and declaration rows. Their numbers are formatted per row
    /// through the NumberOfDecimals binding rather than a fixed count.
    /// </summary>
    public bool IsValueGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Target band flag, built the same way as the value flag from the analysis and declaration
    /// target settings.
    /// </summary>
    public bool IsTargetGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Mirrors IsExternalCombinationVisible. It is passed to the layout, the difference filter and
    /// the ancestor checks like any other band flag.
    /// </summary>
    public bool IsIngredientsUsedGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Minimum band flag. It is on when any visible constraint-bearing tab has its minimum setting
    /// on. Example: if only analysis is shown and AnalysisMinimum is true, this flag is true.
    /// </summary>
    public bool IsMinimumGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Maximum band flag, following the same pattern as the minimum flag but using the maximum
    /// settings.
    /// </summary>
    public bool IsMaximumGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Lower-limit band flag, fed by composition, consolidated composition, analysis, external sum
    /// and external ratio; declaration and combination play no part.
    /// </summary>
    public bool IsLowerLimitGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Upper-limit band flag, with the same five sources as the lower-limit flag.
    /// </summary>
    public bool IsUpperLimitGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Swing minimum band flag. Even when it is true, its columns and filter entries appear only if
    /// the working data set reports swing as enabled.
    /// </summary>
    public bool IsSwingMinGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Swing maximum band flag, subject to the same swing-enabled condition in layout and filter.
    /// </summary>
    public bool IsSwingMaxGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// Price band flag. It equals IsPriceVisible after every SetVisibleColumns call.
    /// </summary>
    public bool IsPriceGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// First of the seven declaration water flags. They are set from the declaration settings on
    /// rebuild, then cleared by BuildOverviewRows when no row uses the
    /// RehydratedWeightOverTotalRehydratedWeight quid rule. Their bands read them through a
    /// visibility callback, so clearing them after layout affects bands that already exist.
    /// </summary>
    public bool IsPercentRehydratedGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Non-water band flag. It comes from the declaration value setting and is cleared together
    /// with the rehydrated flag.
    /// </summary>
    public bool IsPercentNonWaterGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Non-water value band flag. It comes from the declaration value setting and is cleared
    /// together with the other water flags.
    /// </summary>
    public bool IsPercentNonWaterValueGridBandVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Rehydrated minimum band flag. It comes from the declaration minimum setting and is cleared
    /// with the rest of the water flags.
    /// </summary>
    public bool IsNonWaterRehydratedMinimumVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Rehydrated maximum band flag. It comes from the declaration maximum setting and is cleared
    /// with the rest of the water flags.
    /// </summary>
    public bool IsNonWaterRehydratedMaximumVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Non-water value minimum band flag, taken from the declaration minimum setting.
    /// </summary>
    public bool IsNonWaterValueMinimumVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Non-water value maximum band flag, taken from the declaration maximum setting.
    /// </summary>
    public bool IsNonWaterValueMaximumVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True when any visible tab that has constraint types also has its type setting on. It adds no
    /// band of its own. Instead, the visibility callback of every Type label column in the
    /// constraint bands reads it, so those columns follow it after layout.
    /// </summary>
    public bool IsTypeVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Priority flag, set from the declaration priority setting. It is cleared in BuildOverviewRows
    /// when no row has priorities, and every priority band reads it through its visibility
    /// callback.
    /// </summary>
    public bool IsPriorityVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Replaces the grid context, which also recomputes every visibility flag, and only then
    /// applies the filter. ApplyFilter chooses which conditions to add from those flags, so running
    /// it first would build the filter from the previous layout's flags.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateOverviewContext();
        ApplyFilter(_parentViewModel.FilterViewName);
    }

    /// <summary>
    /// Row refresh is delegated entirely to BuildOverviewRows.
    /// </summary>
    protected override async Task RepopulateRowsForGrid()
    {
       await BuildOverviewRows();
    }

    /// <summary>
    /// Runs the base initialization first, then gives Rows a fresh empty collection.
    /// BuildOverviewRows later clears and refills that same collection in place.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        Rows = new ();
    }

    /// <summary>
    /// Recomputes every visibility flag from the tab configuration and the parent's toggles. The
    /// tab flags come first because every band flag below is built from them. Example: composition
    /// enabled in the configuration but hidden by the parent makes IsCompositionVisible false. The
    /// composition clause then drops out of the ingoing-weight, minimum, limit and swing rules, and
    /// only other tabs can switch those bands on.
    /// </summary>
    private void SetVisibleColumns()
    {
        IsCompositionVisible = Configuration.Settings.Composition && _parentViewModel.IsCompositionVisible;
        IsConsolidatedCompositionVisible = Configuration.Settings.ConsolidatedComposition &&
                                           _parentViewModel.IsConsolidatedCompositionVisible;
        IsAnalysisVisible = Configuration.Settings.Analysis;
        IsPriceVisible = Configuration.Settings.Price && _parentViewModel.IsPriceVisible;
        IsExternalSumVisible = Configuration.Settings.ExternalSum;
        IsExternalRatioVisible = Configuration.Settings.ExternalRatio;
        IsExternalCombinationVisible = Configuration.Settings.ExternalCombination;
        IsDeclarationVisible = Configuration.Settings.Declaration && _parentViewModel.IsDeclarationVisible;
        // Example: if only external ratio is shown and its constraint-type setting is on, the last
        // clause alone makes IsTypeVisible true, and Type columns appear in every laid-out
        // constraint band.
        IsTypeVisible = (IsCompositionVisible && Configuration.Settings.CompositionType)
                        || (IsConsolidatedCompositionVisible && Configuration.Settings.ConsolidatedCompositionType)
                        || (IsExternalSumVisible && Configuration.Settings.ExternalSumConstraintType)
                        || (IsExternalRatioVisible && Configuration.Settings.ExternalRatioConstraintType);
        // Each band flag ORs one clause per tab that can feed it, and each clause requires both
        // the tab flag and that tab's own setting. A single matching tab is enough to show the
        // band for all rows.
        IsIngoingWeightGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionIngoingWeight)
                                         || (IsConsolidatedCompositionVisible &&
                                             Configuration.Settings.ConsolidatedCompositionIngoingWeight)
                                         || (IsExternalSumVisible && Configuration.Settings.ExternalSumIngoingWeight);
        IsPercentBatchGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionValueType)
                                        || (IsConsolidatedCompositionVisible &&
                                            Configuration.Settings.ConsolidatedCompositionValueType)
                                        || (IsExternalSumVisible &&
                                            Configuration.Settings.ExternalSumValueType);
        IsValueGridBandVisible = (IsAnalysisVisible && Configuration.Settings.AnalysisValue)
                                 || (IsDeclarationVisible &&
                                     Configuration.Settings.DeclarationValue);
        IsTargetGridBandVisible = (IsAnalysisVisible && Configuration.Settings.AnalysisTarget)
                                  || (IsDeclarationVisible &&
                                      Configuration.Settings.DeclarationTarget);
        IsIngoingWeightRatioGridBandVisible =
            IsExternalRatioVisible && Configuration.Settings.ExternalRatioIngoingWeight;
        // These two band flags depend on nothing but their tab flag.
        IsIngredientsUsedGridBandVisible = IsExternalCombinationVisible;
        IsPriceGridBandVisible = IsPriceVisible;
        IsMinimumGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionMinimum)
                                   || (IsConsolidatedCompositionVisible &&
                                       Configuration.Settings.ConsolidatedCompositionMinimum)
                                   || (IsAnalysisVisible && Configuration.Settings.AnalysisMinimum)
                                   || (IsExternalSumVisible && Configuration.Settings.ExternalSumMinimum)
                                   || (IsExternalRatioVisible &&
                                       Configuration.Settings.ExternalSumMinimum)
                                   || (IsExternalCombinationVisible &&
                                       Configuration.Settings.ExternalCombinationMinimum)
                                   || (IsDeclarationVisible && Configuration.Settings.DeclarationMinimum);
        IsMaximumGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionMaximum)
                                   || (IsConsolidatedCompositionVisible &&
                                       Configuration.Settings.ConsolidatedCompositionMaximum)
                                   || (IsAnalysisVisible && Configuration.Settings.AnalysisMaximum)
                                   || (IsExternalSumVisible && Configuration.Settings.ExternalSumMaximum)
                                   || (IsExternalRatioVisible &&
                                       Configuration.Settings.ExternalSumMaximum)
                                   || (IsExternalCombinationVisible &&
                                       Configuration.Settings.ExternalCombinationMaximum)
                                   || (IsDeclarationVisible && Configuration.Settings.DeclarationMaximum);
        IsLowerLimitGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionLower)
                                      || (IsConsolidatedCompositionVisible &&
                                          Configuration.Settings.ConsolidatedCompositionLower)
                                      || (IsAnalysisVisible && Configuration.Settings.AnalysisLower)
                                      || (IsExternalSumVisible && Configuration.Settings.ExternalSumLower)
                                      || (IsExternalRatioVisible && Configuration.Settings.ExternalRatioLower);
        IsUpperLimitGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionUpper)
                                      || (IsConsolidatedCompositionVisible &&
                                          Configuration.Settings.ConsolidatedCompositionUpper)
                                      || (IsAnalysisVisible && Configuration.Settings.AnalysisUpper)
                                      || (IsExternalSumVisible && Configuration.Settings.ExternalSumUpper)
                                      || (IsExternalRatioVisible && Configuration.Settings.ExternalRatioUpper);
        IsSwingMinGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionSwingMinimum)
                                    || (IsAnalysisVisible && Configuration.Settings.AnalysisSwingMinimum)
                                    || (IsExternalSumVisible &&
                                        Configuration.Settings.ExternalSumSwingMinimum);
        IsSwingMaxGridBandVisible = (IsCompositionVisible && Configuration.Settings.CompositionSwingMaximum)
                                    || (IsAnalysisVisible && Configuration.Settings.AnalysisSwingMaximum)
                                    || (IsExternalSumVisible &&
                                        Configuration.Settings.ExternalSumSwingMaximum);
        // The water-related declaration flags reuse the general declaration value, minimum,
        // maximum and priority settings rather than having settings of their own.
        IsPercentRehydratedGridBandVisible = IsDeclarationVisible && Configuration.Settings.DeclarationValue;
        IsPercentNonWaterGridBandVisible = IsDeclarationVisible && Configuration.Settings.DeclarationValue;
        IsPercentNonWaterValueGridBandVisible = IsDeclarationVisible && Configuration.Settings.DeclarationValue;
        IsNonWaterRehydratedMinimumVisible = IsDeclarationVisible && Configuration.Settings.DeclarationMinimum;
        IsNonWaterRehydratedMaximumVisible = IsDeclarationVisible && Configuration.Settings.DeclarationMaximum;
        IsNonWaterValueMinimumVisible = IsDeclarationVisible && Configuration.Settings.DeclarationMinimum;
        IsNonWaterValueMaximumVisible = IsDeclarationVisible && Configuration.Settings.DeclarationMaximum;
        IsPriorityVisible = IsDeclarationVisible && Configuration.Settings.DeclarationPriority;
    }

    /// <summary>
    /// Lays out the whole grid in a fixed order. It sets the visibility flags first, then adds the
    /// leading label columns, then one band per visible value kind with its source column. Next it
    /// appends, per dimension, the matching comparison columns to those same bands, and finally
    /// sets the menu, item source, filter callback and settings. Within each band this gives the
    /// source column first, then each dimension's columns in the helper's dimension order.
    /// </summary>
    private NorrorelGridContext<CompareRecipeDimensionOverviewRow> CreateOverviewContext()
    {
        SetVisibleColumns();
        // When an override display type name is set it wins over the data set's own name. The
        // result only chooses the percentage band's header.
        var sotn = _wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName;
        var ctx = new NorrorelGridContext<CompareRecipeDimensionOverviewRow>
        {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };
        // The source-tab label is the only label column marked fixed; Code is explicitly marked
        // unfixed.
        ctx.AddFieldLabel(BestmixToken.Field_SourceTab, x => x.SourceTab.TranslateToken.TokenTranslatedValue)
            .WithIsFixed(true);
        if (IsDeclarationVisible)
        {
            // The layout-component label column is added only while declaration is visible.
            ctx.AddFieldLabel(BestmixDomainType.LayoutComponent.TranslateToken, x => x.LayoutComponentToken.TokenTranslatedValue);
        }
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithIsFixed(false);
        // Description is shown as bold rich text, highlighted when the row's FullAllergenHighlight
        // is set, and bound one way.
        ctx.AddFieldLabelRichText(NorrorelTranslateToken.Field_Description, x => x.Description, NorrorelTextStyle.Bold)
            .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
            .WithIsHighlighted<CompareRecipeDimensionOverviewRow>(x => x.FullAllergenHighlight).WithIsOneWayBinding(true);
        // Extended description is always added but starts hidden.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        if (IsCompositionVisible)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        }
        if (IsCompositionVisible || IsConsolidatedCompositionVisible)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            // Status is added as a hidden column, and only when either status setting is on and
            // composition or consolidated composition is visible.
            if (_appSettings.UseStatuses || _appSettings.UseRecipeStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }
        }
        if (IsCompositionVisible)
        {
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        }
        
        if (IsAnalysisVisible)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintTypeDisplayValue);
        }
        
        // Every label field added so far goes into an unnamed band that is fixed and cannot be
        // moved. The ForEach runs before any numeric field exists, so it touches only the leading
        // labels. Fields added later are placed in their own bands through WithBand.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
            .WithAllowMoving(false)
            .WithIsFixed(true);
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        // Added first, so the label band precedes every value band in GridBands.
        ctx.GridBands.Add(emptyBand);

        // Example: if the display type name equals the OnBatchWeight name, the header uses the
        // batch token; otherwise it uses the percentage token. Either way the same percentage
        // values are bound below.
        var percentBatchBand = new NorrorelGridBand(sotn == BestmixCompositionDisplayType.OnBatchWeight.Name
            ? BestmixToken.Field_Batch
            : BestmixToken.Field_Percentage).WithAllowMoving(true).WithIsDynamic(true);
        // A missing unit system or composition unit yields an empty string, so the header
        // parameter is empty instead of the lookup failing.
        var unit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        var ingoingWeightUnitBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Unit.WithParams(unit))
            .WithAllowMoving(true).WithIsDynamic(true);
        // All value bands are created here regardless of flags, each movable and dynamic. The if
        // blocks below add a band to GridBands only when its flag is true, and the dimension loop
        // checks the same flags. As a result, no field is attached to a band that was never added.
        var ingoingWeightRatioBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Ratio).WithAllowMoving(true)
            .WithIsDynamic(true);
        var targetBand =
            new NorrorelGridBand(NorrorelTranslateToken.Target).WithAllowMoving(true).WithIsDynamic(true);
        var valueBand = new NorrorelGridBand(NorrorelTranslateToken.Value).WithAllowMoving(true).WithIsDynamic(true);
        var ingredientsUsedBand = new NorrorelGridBand(BestmixToken.Field_IngredientsUsed).WithAllowMoving(true)
            .WithIsDynamic(true);
        var minimumBand =
            new NorrorelGridBand(NorrorelTranslateToken.Minimum).WithAllowMoving(true).WithIsDynamic(true);
        var maximumBand =
            new NorrorelGridBand(NorrorelTranslateToken.Maximum).WithAllowMoving(true).WithIsDynamic(true);
        var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit).WithAllowMoving(true).WithIsDynamic(true);
        var upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit).WithAllowMoving(true).WithIsDynamic(true);
        var swingLimitBand = new NorrorelGridBand(BestmixToken.Field_SwingMin).WithAllowMoving(true).WithIsDynamic(true);
        var swingUpperBand = new NorrorelGridBand(BestmixToken.Field_SwingMax).WithAllowMoving(true).WithIsDynamic(true);
        var priceBand = new NorrorelGridBand(BestmixToken.Field_Price).WithAllowMoving(true).WithIsDynamic(true);
        // The seven declaration water bands also get a visibility callback on their flag.
        // BuildOverviewRows may clear that flag after this layout is built.
        var percentRehydratedBand = new NorrorelGridBand(BestmixToken.Field_PercentRehydrated).WithAllowMoving(true).WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsPercentRehydratedGridBandVisible);
        var percentNonWaterBand = new NorrorelGridBand(BestmixToken.Field_PercentNonWater).WithAllowMoving(true).WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsPercentNonWaterGridBandVisible);
        var nonWaterRehydratedMinimumBand = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydratedMinimum)
            .WithAllowMoving(true).WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsNonWaterRehydratedMinimumVisible);
        var nonWaterRehydratedMaximumBand = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydratedMaximum)
            .WithAllowMoving(true).WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsNonWaterRehydratedMaximumVisible);
        var percentNonWaterValueBand = new NorrorelGridBand(BestmixToken.Field_PercentNonWaterValue)
            .WithAllowMoving(true).WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsPercentNonWaterValueGridBandVisible);
        var nonWaterValueMinimumBand = new NorrorelGridBand(BestmixToken.Field_NonWaterValueMinimum)
            .WithAllowMoving(true).WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsNonWaterValueMinimumVisible);
        var nonWaterValueMaximumBand = new NorrorelGridBand(BestmixToken.Field_NonWaterValueMaximum)
            .WithAllowMoving(true).WithIsDynamic(true)
            .WithDynamicIsVisible(() => IsNonWaterValueMaximumVisible);
        
        // Source columns: each visible band gets one column headed by the helper's source
        // dimension token, neither sortable nor movable. Ingoing weight shows the absolute main
        // amount at composition decimals.
        if (IsIngoingWeightGridBandVisible)
        {
            ctx.GridBands.Add(ingoingWeightUnitBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.VisualAmountAbsoluteMain,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(ingoingWeightUnitBand);
        }

        // The percentage-or-batch source column binds the main percentage amount at composition
        // decimals.
        if (IsPercentBatchGridBandVisible)
        {
            ctx.GridBands.Add(percentBatchBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.VisualAmountPercentageMain,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(percentBatchBand);
        }

        // Value and target source columns are explicitly not editable, and they take their
        // decimals per row from the NumberOfDecimals binding instead of a fixed count.
        if (IsValueGridBandVisible)
        {
            ctx.GridBands.Add(valueBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.Value,
                    isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(valueBand);
        }

        if (IsTargetGridBandVisible)
        {
            ctx.GridBands.Add(targetBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.Target,
                    isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(targetBand);
        }
        // The ratio source column binds the absolute ratio amount at composition decimals.
        if (IsIngoingWeightRatioGridBandVisible)
        {
            ctx.GridBands.Add(ingoingWeightRatioBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.VisualAmountAbsoluteRatio,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(ingoingWeightRatioBand);
        }
        // The ingredients-used source column gets neither a fixed decimal count nor a decimals
        // binding.
        if (IsIngredientsUsedGridBandVisible)
        {
            ctx.GridBands.Add(ingredientsUsedBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.IngredientsUsed)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(ingredientsUsedBand);
        }
        // Constraint bands (minimum, maximum, lower, upper and both swing bands) start with a Type
        // label bound to the translated constraint type. It is shown only while IsTypeVisible is
        // true and sits ahead of the numeric source column.
        if (IsMinimumGridBandVisible)
        {
            ctx.GridBands.Add(minimumBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceOverviewValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(minimumBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.VisualMinimum,
                    isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(minimumBand);
        }
        if (IsMaximumGridBandVisible)
        {
            ctx.GridBands.Add(maximumBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceOverviewValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(maximumBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.VisualMaximum,
                    isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(maximumBand);
        }
        if (IsLowerLimitGridBandVisible)
        {
            ctx.GridBands.Add(lowerLimitBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceOverviewValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(lowerLimitBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.VisualLowerLimit,
                    isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(lowerLimitBand);
        }
        if (IsUpperLimitGridBandVisible)
        {
            ctx.GridBands.Add(upperLimitBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceOverviewValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(upperLimitBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.VisualUpperLimit,
                    isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(upperLimitBand);
        }
        // Swing bands are skipped entirely, band and columns alike, unless the working data set
        // reports swing as enabled. The band flags alone are not enough.
        if (_wds.SwingEnabled())
        {
            if (IsSwingMinGridBandVisible)
            {
                ctx.GridBands.Add(swingLimitBand);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceOverviewValue.TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithBand(swingLimitBand);
                ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                        x => x.SourceOverviewValue.VisualSwingMinimum,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithBand(swingLimitBand);
            }

            if (IsSwingMaxGridBandVisible)
            {
                ctx.GridBands.Add(swingUpperBand);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceOverviewValue.TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithBand(swingUpperBand);
                ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                        x => x.SourceOverviewValue.VisualSwingMaximum,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithBand(swingUpperBand);
            }
        }
        // Price comes from the row's SourceTotalPrice, outside SourceOverviewValue, and is
        // formatted at price decimals.
        if (IsPriceGridBandVisible)
        {
            ctx.GridBands.Add(priceBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceTotalPrice,
                    numberOfDecimals: _priceDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(priceBand);
        }
        // The declaration water source columns all use composition decimals and bind into
        // SourceOverviewValue.
        if (IsPercentRehydratedGridBandVisible)
        {
            ctx.GridBands.Add(percentRehydratedBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.RehydratedValue,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(percentRehydratedBand);
        }

        if (IsPercentNonWaterGridBandVisible)
        {
            ctx.GridBands.Add(percentNonWaterBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.NonWater,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(percentNonWaterBand);
        }
        if (IsNonWaterRehydratedMinimumVisible)
        {
            ctx.GridBands.Add(nonWaterRehydratedMinimumBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.RehydratedMinimum,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(nonWaterRehydratedMinimumBand);
        }
        if (IsNonWaterRehydratedMaximumVisible)
        {
            ctx.GridBands.Add(nonWaterRehydratedMaximumBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.RehydratedMaximum,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(nonWaterRehydratedMaximumBand);
        }
        if (IsPercentNonWaterValueGridBandVisible)
        {
            ctx.GridBands.Add(percentNonWaterValueBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.NonWaterValue,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(percentNonWaterValueBand);
        }
        if (IsNonWaterValueMinimumVisible)
        {
            ctx.GridBands.Add(nonWaterValueMinimumBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.NonWaterValueMinimum,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(nonWaterValueMinimumBand);
        }
        if (IsNonWaterValueMaximumVisible)
        {
            ctx.GridBands.Add(nonWaterValueMaximumBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken,
                    x => x.SourceOverviewValue.NonWaterValueMaximum,
                    numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(nonWaterValueMaximumBand);
        }

        // Per-dimension columns. Each foreach iteration has its own dimension variable, so every
        // lambda below indexes TargetOverviewValues with that iteration's Id. The lookups expect
        // an entry for every helper dimension. Header example: a dimension with code D2 and
        // description Spring gives the token D2 - Spring.
        foreach (var dimension in ViewModelHelper.Dimensions)
        {
            NorrorelTranslateToken headerToken = $"{dimension.Code} - {dimension.DescriptionText}".AsToken();
            // Each band gets three columns per dimension. The first is the target value, with the
            // compare image in its header. The second is the absolute difference, shown while
            // IsDifferenceAbsoluteVisible holds. The third is the percentage difference at a fixed
            // 2 decimals, shown while IsDifferencePercentualVisible holds.
            if (IsIngoingWeightGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountAbsoluteMain,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(ingoingWeightUnitBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountAbsoluteMainDifference,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(ingoingWeightUnitBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountAbsoluteMainDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(ingoingWeightUnitBand);
            }

            if (IsPercentBatchGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountPercentageMain,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(percentBatchBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountPercentageMainDifference,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(percentBatchBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountPercentageMainDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(percentBatchBand);
            }

            // Value and target comparison columns use the per-row decimals binding for both value
            // and absolute difference; only the percentage difference is fixed at 2.
            if (IsValueGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].Value,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(valueBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].ValueDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(valueBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].ValueDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(valueBand);
            }
            if (IsTargetGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].Target,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(targetBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].TargetDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(targetBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].TargetDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(targetBand);
            }
            // The ratio value uses composition decimals, but its absolute difference switches to
            // the per-row decimals binding.
            if (IsIngoingWeightRatioGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountAbsoluteRatio,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(ingoingWeightRatioBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountAbsoluteRatioDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(ingoingWeightRatioBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].VisualAmountAbsoluteRatioDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(ingoingWeightRatioBand);
            }
            // The ingredients-used value has no decimals setting, while its absolute difference
            // uses the per-row binding.
            if (IsIngredientsUsedGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].IngredientsUsed)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(ingredientsUsedBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].IngredientsUsedDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(ingredientsUsedBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].IngredientsUsedDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(ingredientsUsedBand);
            }
            // Constraint bands add a per-dimension Type label before the three numeric columns. It
            // is again tied to IsTypeVisible and carries the compare image.
            if (IsMinimumGridBandVisible)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetOverviewValues[dimension.Id].TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(minimumBand);
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].VisualMinimum,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(minimumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].VisualMinimumDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(minimumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].VisualMinimumDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(minimumBand);
            }
            if (IsMaximumGridBandVisible)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetOverviewValues[dimension.Id].TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(maximumBand);
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].VisualMaximum,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(maximumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].VisualMaximumDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(maximumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].VisualMaximumDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(maximumBand);
            }
            if (IsLowerLimitGridBandVisible)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetOverviewValues[dimension.Id].TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(lowerLimitBand);
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].VisualLowerLimit,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(lowerLimitBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].VisualLowerLimitDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(lowerLimitBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].VisualLowerLimitDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(lowerLimitBand);
            }
            if (IsUpperLimitGridBandVisible)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetOverviewValues[dimension.Id].TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(upperLimitBand);
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].VisualUpperLimit,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(upperLimitBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].VisualUpperLimitDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(upperLimitBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].VisualUpperLimitDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(upperLimitBand);
            }
            // Same swing gate as for the source columns, so source and per-dimension swing columns
            // always appear together.
            if (_wds.SwingEnabled())
            {
                if (IsSwingMinGridBandVisible)
                {
                    ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetOverviewValues[dimension.Id].TranslatedConstraintType)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsTypeVisible)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingLimitBand);
                    ctx.AddFieldNumeric(headerToken,
                            x => x.TargetOverviewValues[dimension.Id].VisualSwingMinimum,
                            isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingLimitBand);
                    ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                            x => x.TargetOverviewValues[dimension.Id].VisualSwingMinimumDifference,
                            isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                        .WithBand(swingLimitBand);
                    ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                            x => x.TargetOverviewValues[dimension.Id].VisualSwingMinimumDifferencePerc,
                            numberOfDecimals: 2)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                        .WithBand(swingLimitBand);
                }

                if (IsSwingMaxGridBandVisible)
                {
                    ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetOverviewValues[dimension.Id].TranslatedConstraintType)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsTypeVisible)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingUpperBand);
                    ctx.AddFieldNumeric(headerToken,
                            x => x.TargetOverviewValues[dimension.Id].VisualSwingMaximum,
                            isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingUpperBand);
                    ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                            x => x.TargetOverviewValues[dimension.Id].VisualSwingMaximumDifference,
                            isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                        .WithBand(swingUpperBand);
                    ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                            x => x.TargetOverviewValues[dimension.Id].VisualSwingMaximumDifferencePerc,
                            numberOfDecimals: 2)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                        .WithBand(swingUpperBand);
                }
            }
            // Per-dimension prices come from TargetTotalPrices rather than TargetOverviewValues.
            // The value uses price decimals, but the absolute difference uses the per-row decimals
            // binding.
            if (IsPriceGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetTotalPrices[dimension.Id].TotalPrice,
                        numberOfDecimals: _priceDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(priceBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetTotalPrices[dimension.Id].TotalPriceDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(priceBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetTotalPrices[dimension.Id].TotalPriceDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(priceBand);
            }
            
            // Per-dimension declaration water columns mirror the source ones: the value at
            // composition decimals, the absolute difference at per-row decimals, and the
            // percentage difference at 2.
            if (IsPercentRehydratedGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedValue,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(percentRehydratedBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedValueDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(percentRehydratedBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedValueDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(percentRehydratedBand);
            }

            if (IsPercentNonWaterGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].NonWater,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(percentNonWaterBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(percentNonWaterBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(percentNonWaterBand);
            }
            if (IsNonWaterRehydratedMinimumVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedMinimum,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(nonWaterRehydratedMinimumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedMinimumDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(nonWaterRehydratedMinimumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedMinimumDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(nonWaterRehydratedMinimumBand);
            }

            if (IsNonWaterRehydratedMaximumVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedMaximum,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(nonWaterRehydratedMaximumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedMaximumDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(nonWaterRehydratedMaximumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].RehydratedMaximumDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(nonWaterRehydratedMaximumBand);
            }
            if (IsPercentNonWaterValueGridBandVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterValue,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(percentNonWaterValueBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(percentNonWaterValueBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(percentNonWaterValueBand);
            }
            if (IsNonWaterValueMinimumVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterValueMinimum,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(nonWaterValueMinimumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterValueMinimumDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(nonWaterValueMinimumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterValueMinimumDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(nonWaterValueMinimumBand);
            }
            if (IsNonWaterValueMaximumVisible)
            {
                ctx.AddFieldNumeric(headerToken,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterValueMaximum,
                        numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(nonWaterValueMaximumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterValueMaximumDifference,
                        isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(nonWaterValueMaximumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                        x => x.TargetOverviewValues[dimension.Id].NonWaterValueMaximumDifferencePerc,
                        numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(nonWaterValueMaximumBand);
            }
        }

        // The context menu offers expand-all and collapse-all, both always enabled. The commands
        // are built as async commands, which is why the two handlers return tasks.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll,
                CommandBuilder.CreateAsync(() => ExpandAll(ctx), null, Key.None, ModifierKeys.None, true), () => true),
            new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll,
                CommandBuilder.CreateAsync(() => CollapseAll(ctx), null, Key.None, ModifierKeys.None, true), () => true)
        };
        // Items and the fixed filter are supplied as callbacks, so the grid reads the current Rows
        // and FixedFilter whenever it evaluates them rather than values captured now.
        ctx.DynamicItems = () => Rows;
        // Hierarchical mode is switched on and the auto-filter row is turned off. Row nesting data
        // is filled in by BuildOverviewRows.
        ctx.IsHierarchical = true;
        ctx.ShowAutoFilterRow = false;
        ctx.DynamicFixedFilter = () => FixedFilter;
        // Grid layout settings are fetched, or created on first use, under the key given to the
        // constructor.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

        return ctx;
    }

    /// <summary>
    /// Invokes the context's expand delegate synchronously and returns a completed task only to
    /// match the async command signature.
    /// </summary>
    private Task ExpandAll(NorrorelGridContext<CompareRecipeDimensionOverviewRow> context)
    {
        context.ExpandAllNodes.Invoke();
        return Task.CompletedTask;
    }

    private Task CollapseAll(NorrorelGridContext<CompareRecipeDimensionOverviewRow> context)
    {
        // Mirror of ExpandAll using the collapse delegate.
        context.CollapseAllNodes.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Collects rows tab by tab into a new collection and swaps them into Rows at the end. For each
    /// visible source tab it awaits that sibling view model's overview initialization before
    /// reading its Rows. It then casts them to the tab's row type and wraps each in an overview
    /// row. Rows are added in a fixed order: composition, consolidated composition, analysis,
    /// price, external sum, ratio, combination, declaration.
    /// </summary>
    private async Task BuildOverviewRows()
    {
        // Rows is emptied before the awaits, so it stays empty while the sibling tabs initialize.
        Rows.Clear();
        var rows = new CompareRecipeDimensionOverviewRowCollection();
        if (IsCompositionVisible)
        {
            var compositionViewModel = _parentViewModel.DimensionCompositionControlViewModel;
            await compositionViewModel.InitializeForOverview();
            // Cast throws if a sibling row is not of the expected type. The overview row
            // constructor receives composition decimals for this source.
            rows.AddRange(compositionViewModel.Rows.Cast<CompareRecipeDimensionCompositionRow>()
                .Select(row => new CompareRecipeDimensionOverviewRow(row, _compositionDecimals)));
            // Links each composition child to its parent's hierarchical key. At this point rows
            // holds only composition rows, so the lookup never reaches other tabs. When two rows
            // share a NodeId the first one wins, and a child whose parent is absent is left
            // unchanged.
            foreach (var row in rows.Where(x => x.ParentId is not null))
            {
                var parentrow = rows.Where(x => x.NodeId == row.ParentId).FirstOrDefault();
                if (parentrow is not null)
                {
                    row.ParentHierarchicalKey = parentrow.HierarchicalKey;
                }
            }
        }

        // Consolidated rows get no parent-key wiring here.
        if (IsConsolidatedCompositionVisible)
        {
            var compositionViewModel = _parentViewModel.DimensionConsolidatedCompositionControlViewModel;
            await compositionViewModel.InitializeForOverview();
            rows.AddRange(compositionViewModel.Rows.Cast<CompareRecipeDimensionConsolidatedCompositionRow>()
                .Select(row => new CompareRecipeDimensionOverviewRow(row, _compositionDecimals)));
        }

        // Analysis and price rows are wrapped without a decimals argument.
        if (IsAnalysisVisible)
        {
            var analysisViewModel = _parentViewModel.DimensionAnalysisControlViewModel;
            await analysisViewModel.InitializeForOverview();
            rows.AddRange(analysisViewModel.Rows.Cast<CompareRecipeDimensionAnalysisRow>()
                .Select(row => new CompareRecipeDimensionOverviewRow(row)));
        }

        if (IsPriceVisible)
        {
            var priceViewModel = _parentViewModel.DimensionPriceControlViewModel;
            await priceViewModel.InitializeForOverview();
            rows.AddRange(priceViewModel.Rows.Cast<CompareRecipeDimensionPriceRow>()
                .Select(row => new CompareRecipeDimensionOverviewRow(row)));
        }

        if (IsExternalSumVisible)
        {
            var externalConstraintViewModel = _parentViewModel.DimensionExternalSumControlViewModel;
            await externalConstraintViewModel.InitializeForOverview();
            // The three external tabs share one row type, so the source-tab name is passed in
            // explicitly to mark each row's origin.
            rows.AddRange(externalConstraintViewModel.Rows.Cast<CompareRecipeDimensionExternalConstraintRow>()
                .Select(row => new CompareRecipeDimensionOverviewRow(row,
                    CompareRecipeOverviewSourceTab.ExternalSum.Name,
                    _compositionDecimals)));
        }

        if (IsExternalRatioVisible)
        {
            var externalConstraintViewModel = _parentViewModel.DimensionExternalRatioControlViewModel;
            await externalConstraintViewModel.InitializeForOverview();
            rows.AddRange(externalConstraintViewModel.Rows.Cast<CompareRecipeDimensionExternalConstraintRow>()
                .Select(row => new CompareRecipeDimensionOverviewRow(row,
                    CompareRecipeOverviewSourceTab.ExternalRatio.Name,
                    _compositionDecimals)));
        }

        if (IsExternalCombinationVisible)
        {
            var externalConstraintViewModel = _parentViewModel.DimensionExternalCombinationControlViewModel;
            await externalConstraintViewModel.InitializeForOverview();
            rows.AddRange(externalConstraintViewModel.Rows.Cast<CompareRecipeDimensionExternalConstraintRow>()
                .Select(row => new CompareRecipeDimensionOverviewRow(row,
                    CompareRecipeOverviewSourceTab.ExternalCombination.Name,
                    _compositionDecimals)));
        }

        // Declaration comes last, so the two checks that follow see every row gathered from all
        // visible tabs.
        if (IsDeclarationVisible)
        {
            var declarationViewModel = _parentViewModel.DimensionDeclarationControlViewModel;
            await declarationViewModel.InitializeForOverview();
            rows.AddRange(declarationViewModel.Rows.Cast<CompareRecipeDimensionDeclarationRow>()
                .Select(row => new CompareRecipeDimensionOverviewRow(row, _compositionDecimals)));
            // The check scans every row gathered so far, not just declaration rows. If none uses
            // the RehydratedWeightOverTotalRehydratedWeight rule, all seven water flags go false.
            // Their bands were already laid out, so they are governed by their visibility
            // callbacks, and later SetParentsToShow or ApplyFilter calls skip them. The flags are
            // only lowered here; the next SetVisibleColumns call restores them.
            if (!rows.Any(x => x.QuidRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name))
            {
                IsPercentRehydratedGridBandVisible = false;
                IsPercentNonWaterGridBandVisible = false;
                IsPercentNonWaterValueGridBandVisible = false;
                IsNonWaterRehydratedMinimumVisible = false;
                IsNonWaterRehydratedMaximumVisible = false;
                IsNonWaterValueMinimumVisible = false;
                IsNonWaterValueMaximumVisible = false;
            }
            // Priority columns are built only when at least one row reports priorities. Otherwise
            // the priority flag is cleared and no priority field is added.
            if (!rows.Any(x => x.HasPriorities))
            {
                IsPriorityVisible = false;
            }
            else
            {
                 AddPriorityColumns(rows);
            }
        }

        // ReplaceAll puts the new rows into the existing collection. Ancestors are then marked
        // against the current flags, including any lowered just above, and the explicit Rows
        // notification follows.
        Rows.ReplaceAll(rows);
        SetParentsToShow();
        NotifyOfPropertyChange(nameof(Rows));
    }
    
    /// <summary>
    /// Adds priority bands to the existing grid context after the rows are known, because priority
    /// ids come from row data rather than configuration. It collects every distinct priority key
    /// from source and target values and sorts them ascending. Example: source keys 3 and 1 with
    /// target keys 1 and 5 give 1, 3, 5. Each id gets one band holding a source field and one field
    /// per dimension. Every row's priority maps are then padded so each id has an entry.
    /// </summary>
    private void AddPriorityColumns(CompareRecipeDimensionOverviewRowCollection rows)
    {
        NorrorelGridContext<CompareRecipeDimensionOverviewRow>? ctx = GridContext as NorrorelGridContext<CompareRecipeDimensionOverviewRow>;
        // Null source values, null target maps and null priority maps contribute nothing instead
        // of failing.
        var priorityColumnIds = rows.SelectMany(x => x.SourceOverviewValue?.Priorities?.Keys ?? Enumerable.Empty<int>())
            .Concat(rows.SelectMany(x => x.TargetOverviewValues?.Values ?? Enumerable.Empty<CompareRecipeDimensionOverviewValue>())
                .SelectMany(v => v?.Priorities?.Keys ?? Enumerable.Empty<int>()))
            .Distinct()
            .OrderBy(x => x)
            .ToList();
        foreach (var priorityId in priorityColumnIds)
        {
            NorrorelTranslateToken headerToken = BestmixToken.Field_PriorityWithId.WithParams(priorityId);
            // The band header is built from the already translated text of the priority token, and
            // the band's visibility follows IsPriorityVisible.
            var priorityBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(headerToken.TokenTranslatedValue))
                .WithAllowMoving(true).WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsPriorityVisible);
            ctx?.GridBands.Add(priorityBand);
            // A variable-type field binds value, data type and decimals to the same priority
            // entry, so each cell carries its own kind of value and precision.
            var sourceField = ctx?
                .AddFieldVariableType(PriorityColumnNameIdentifier,
                    ViewModelHelper.SourceHeaderToken,
                    x => x.SourceOverviewValue!.Priorities[priorityId].Value,
                    x => x.SourceOverviewValue!.Priorities[priorityId].DataType,
                    null, x => x.SourceOverviewValue!.Priorities[priorityId].NumberOfDecimals);
            sourceField!.IsSortable = false;
            sourceField.AllowMoving = false;
            sourceField.Band = priorityBand;
            // ForceGridFieldChange is called after each field is added, for the source field and
            // every dimension field alike, because these fields arrive after the layout was built.
            ctx?.ForceGridFieldChange();
            foreach (var dimension in ViewModelHelper.Dimensions)
            {
                // Same header format as the layout's dimension loop, for example D2 - Spring, with
                // the compare image added below.
                NorrorelTranslateToken targetHeaderToken = $"{dimension.Code} - {dimension.DescriptionText}".AsToken();
                var targetField = ctx?
                    .AddFieldVariableType(PriorityColumnNameIdentifier,
                        targetHeaderToken,
                        x => x.TargetOverviewValues[dimension.Id].Priorities[priorityId].Value,
                        x => x.TargetOverviewValues[dimension.Id].Priorities[priorityId].DataType,
                        null, x => x.TargetOverviewValues[dimension.Id].Priorities[priorityId].NumberOfDecimals);
                targetField!.IsSortable = false;
                targetField.AllowMoving = false;
                targetField.HeaderImage = BestmixImage.CompareReport;
                targetField.Band = priorityBand;
                ctx?.ForceGridFieldChange();
            }
        }

        // Padding step. TryAdd inserts null only for ids a map lacks and leaves existing entries
        // alone. Example: a row whose map holds only id 1 gains ids 3 and 5 with null values,
        // while id 1 keeps its value. The indexers in the field bindings then find an entry for
        // every column.
        foreach (var row in rows)
        {
            if (row.SourceOverviewValue?.Priorities is not null)
            {
                foreach (var priorityId in priorityColumnIds)
                {
                    row.SourceOverviewValue.Priorities.TryAdd(priorityId, null);
                }
            }
            
            if (row.TargetOverviewValues is not null)
            {
                foreach (var value in row.TargetOverviewValues.Values)
                {
                    if (value?.Priorities is not null)
                    {
                        foreach (var priorityId in priorityColumnIds)
                        {
                            value.Priorities.TryAdd(priorityId, null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a fresh fixed filter for the chosen view and stores it in FixedFilter, which the grid
    /// reads through its fixed-filter callback. Every condition is added with the And operator. In
    /// the values view, each visible band adds the IsValuesParentShown check, the zero-and-null
    /// source check and the band's any-target flag. In the difference view, each visible band adds
    /// IsDifferenceParentShown and its any-difference flag. Any other option name leaves the filter
    /// with no fields.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        NorrorelFilter<CompareRecipeDimensionOverviewRow> filter = new NorrorelFilter<CompareRecipeDimensionOverviewRow>();

        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            if (IsIngoingWeightGridBandVisible)
            {
                // Each band repeats the parent-shown condition, so one visible band is enough to
                // include it.
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.VisualAmountAbsoluteMain);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetAbsoluteMain,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsPercentBatchGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.VisualAmountPercentageMain);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetPercentageMain,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsValueGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.Value);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetValue,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsTargetGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.Target);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetTarget,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsMinimumGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.VisualMinimum);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetMinimum,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsMaximumGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.VisualMaximum);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetMaximum,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsLowerLimitGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.VisualLowerLimit);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetLowerLimit,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsUpperLimitGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.VisualUpperLimit);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetUpperLimit,
                    NorrorelFilterOperator.Eq, true);
            }

            // Swing entries also require the swing switch, matching the layout, which adds swing
            // columns only in that case.
            if (IsSwingMinGridBandVisible && _wds.SwingEnabled())
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.VisualSwingMinimum);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetSwingMinimum,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsSwingMaxGridBandVisible && _wds.SwingEnabled())
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.VisualSwingMaximum);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetSwingMaximum,
                    NorrorelFilterOperator.Eq, true);
            }

            // Price under the values view has only the parent check and the source zero-and-null
            // check, with no any-target flag.
            if (IsPriceGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceTotalPrice);
            }

            if (IsPercentRehydratedGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.RehydratedValue);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetRehydratedValue,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsPercentNonWaterGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.NonWater);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetNonWater,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsNonWaterRehydratedMinimumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.RehydratedMinimum);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetRehydratedMinimum,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsNonWaterRehydratedMaximumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.RehydratedMaximum);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetRehydratedMaximum,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsPercentNonWaterValueGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.NonWaterValue);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetNonWaterValue,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsNonWaterValueMinimumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.NonWaterValueMinimum);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetNonWaterValueMinimum,
                    NorrorelFilterOperator.Eq, true);
            }

            if (IsNonWaterValueMaximumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsValuesParentShown, NorrorelFilterOperator.Eq, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceOverviewValue.NonWaterValueMaximum);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyTargetNonWaterValueMaximum,
                    NorrorelFilterOperator.Eq, true);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // The difference view never calls the source zero-and-null check except for price, and
            // it covers the ratio and ingredients-used bands.
            if (IsIngoingWeightGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceAbsoluteMain,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsPercentBatchGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferencePercentageMain,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsIngoingWeightRatioGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceAbsoluteRatio,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsIngredientsUsedGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceIngredientsUsed,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsValueGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceValue,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsTargetGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceTarget,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsMinimumGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceMinimum,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsMaximumGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceMaximum,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsLowerLimitGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceLowerLimit,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsUpperLimitGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceUpperLimit,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsSwingMinGridBandVisible && _wds.SwingEnabled())
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceSwingMinimum,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsSwingMaxGridBandVisible && _wds.SwingEnabled())
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceSwingMaximum,
                    NorrorelFilterOperator.Eq, true);
            }
            // Price under the difference view uses the source zero-and-null check rather than an
            // any-difference flag.
            if (IsPriceGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                FilterOutZeroAndNullValues(filter, x => x.SourceTotalPrice);
            }
            if (IsPercentRehydratedGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceRehydratedValue,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsPercentNonWaterGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceNonWater,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsNonWaterRehydratedMinimumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceRehydratedMinimum,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsNonWaterRehydratedMaximumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceRehydratedMaximum,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsPercentNonWaterValueGridBandVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceNonWaterValue,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsNonWaterValueMinimumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceNonWaterValueMinimum,
                    NorrorelFilterOperator.Eq, true);
            }
            if (IsNonWaterValueMaximumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Eq,
                    true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasAnyDifferenceNonWaterValueMaximum,
                    NorrorelFilterOperator.Eq, true);
            }
        }
        // Replaces the previous filter in one assignment.
        FixedFilter = filter;
    }

    /// <summary>
    /// Marks the ancestors of rows that have something to show. For each hierarchical row it walks
    /// ParentId links upward among the hierarchical rows, collecting each parent until a row has no
    /// ParentId or its parent is not found. Example: row C with parent B, where B has parent A and
    /// A has none, collects B then A. If the row has values in a visible band, each collected
    /// ancestor gets IsValuesParentShown; if it has differences, each gets IsDifferenceParentShown.
    /// </summary>
    private void SetParentsToShow()
    {
        var hierarchicalRows = Rows.Where(x => x.IsHierarchical).ToList();
        foreach (var row in hierarchicalRows)
        {
            var parentList = new List<CompareRecipeDimensionOverviewRow?>();

            // The walk starts from the first hierarchical row with the same NodeId, which is this
            // row unless another row shares its id.
            var currentNode =
                hierarchicalRows.FirstOrDefault(r => r.NodeId == row.NodeId);
            while (currentNode is not null && currentNode.ParentId.HasValue)
            {
                var parent =
                    hierarchicalRows.FirstOrDefault(r => r.NodeId == currentNode.ParentId.Value);
                if (parent is null)
                {
                    break;
                }

                parentList.Add(parent);
                currentNode = parent;
            }

            // Both checks receive the current twenty band flags in a fixed order, so any change to
            // this argument list must match the row's parameter lists. Because the flags are read
            // after BuildOverviewRows may have lowered the water flags, those bands no longer
            // count.
            if (row.HasAnyValues(IsIngoingWeightGridBandVisible,
                    IsPercentBatchGridBandVisible,
                    IsValueGridBandVisible,
                    IsTargetGridBandVisible,
                    IsIngoingWeightRatioGridBandVisible,
                    IsIngredientsUsedGridBandVisible,
                    IsMinimumGridBandVisible,
                    IsMaximumGridBandVisible,
                    IsLowerLimitGridBandVisible,
                    IsUpperLimitGridBandVisible,
                    IsSwingMinGridBandVisible,
                    IsSwingMaxGridBandVisible,
                    IsPriceGridBandVisible,
                    IsPercentRehydratedGridBandVisible,
                    IsPercentNonWaterGridBandVisible,
                    IsNonWaterRehydratedMinimumVisible,
                    IsNonWaterRehydratedMaximumVisible,
                    IsPercentNonWaterValueGridBandVisible,
                    IsNonWaterValueMinimumVisible,
                    IsNonWaterValueMaximumVisible))
            {
                // Flags are only ever set to true here; each build creates new overview rows, so
                // marks from an earlier build do not carry over.
                parentList.ForEach(x => x.IsValuesParentShown = true);
            }

            if (row.HasAnyDifferences(IsIngoingWeightGridBandVisible,
                    IsPercentBatchGridBandVisible,
                    IsValueGridBandVisible,
                    IsTargetGridBandVisible,
                    IsIngoingWeightRatioGridBandVisible,
                    IsIngredientsUsedGridBandVisible,
                    IsMinimumGridBandVisible,
                    IsMaximumGridBandVisible,
                    IsLowerLimitGridBandVisible,
                    IsUpperLimitGridBandVisible,
                    IsSwingMinGridBandVisible,
                    IsSwingMaxGridBandVisible,
                    IsPriceGridBandVisible,
                    IsPercentRehydratedGridBandVisible,
                    IsPercentNonWaterGridBandVisible,
                    IsNonWaterRehydratedMinimumVisible,
                    IsNonWaterRehydratedMaximumVisible,
                    IsPercentNonWaterValueGridBandVisible,
                    IsNonWaterValueMinimumVisible,
                    IsNonWaterValueMaximumVisible))
            {
                parentList.ForEach(x => x.IsDifferenceParentShown = true);
            }
        }
    }
}

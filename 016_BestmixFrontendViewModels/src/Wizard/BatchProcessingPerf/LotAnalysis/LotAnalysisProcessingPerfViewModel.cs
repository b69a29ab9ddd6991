/*
 * Shows the lot analysis values held in the shared wizard configuration as editable grids, in one
 * of two layouts chosen from a "view per" option: per nutrient, where a nutrient navigation grid
 * filters the rows, or per lot, with one band of value columns per nutrient. On activation the
 * rows are reloaded through BatchProcessingLotAnalysisHelper when the shared state reports pending
 * changes, and they are refilled in place so that the grids' item lambdas keep reading the same
 * lists. A cell edit sends the new value to the helper and merges the returned rows into both row
 * lists by Id. Cell decorators color rows and add icons from the tolerance checks. Finishing runs
 * the ingredient equation and the tolerance check, and saving sends the ids of changed lots.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.LotAnalysis;

/// <summary>
/// Holds both row lists at once, so an edit made in either layout is merged into both and shows in
/// the other layout without a reload.
/// </summary>
public class LotAnalysisProcessingPerfViewModel
    : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Becomes true after the first activation has built the grids; until then OnActivated does not
    /// rebuild the lot grid on its own, because the first ViewChanged builds it anyway.
    /// </summary>
    private bool _isInitialized;

    private INorrorelFormContext _optionViewContext;

    public INorrorelFormContext OptionViewContext
    {
        get
        {
            return this._optionViewContext;
        }
        set
        {
            if (object.Equals(this._optionViewContext, value))
            {
                return;
            }
            this._optionViewContext = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.OptionViewContext)));
        }
    }

    private INorrorelGridContext _navigationGridContext;

    public INorrorelGridContext NavigationGridContext
    {
        get
        {
            return this._navigationGridContext;
        }
        set
        {
            if (object.Equals(this._navigationGridContext, value))
            {
                return;
            }
            this._navigationGridContext = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.NavigationGridContext)));
        }
    }

    private INorrorelGridContext _processingGridContext;

    public INorrorelGridContext ProcessingGridContext
    {
        get
        {
            return this._processingGridContext;
        }
        set
        {
            if (object.Equals(this._processingGridContext, value))
            {
                return;
            }
            this._processingGridContext = value;
            // The view binds to one of two derived slots that both read this field, so a change
            // must be announced for both as well as for the context itself.
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ProcessingGridWithNavigation)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ProcessingGridWithoutNavigation)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ProcessingGridContext)));
        }
    }

    /// <summary>
    /// Together with ProcessingGridWithoutNavigation this puts the same processing grid in one of
    /// two layouts: while HasNavigationGrid is true only this one returns it, otherwise only the
    /// other does.
    /// </summary>
    public INorrorelGridContext ProcessingGridWithNavigation
    {
        get
        {
            if (!this.HasNavigationGrid)
            {
                return null;
            }
            return this.ProcessingGridContext;
        }
    }

    public INorrorelGridContext ProcessingGridWithoutNavigation
    {
        get
        {
            if (!this.HasNavigationGrid)
            {
                return this.ProcessingGridContext;
            }
            return null;
        }
    }

    /// <summary>
    /// Built by BuildNutrientsFilter when the navigation selection changes, and read lazily through
    /// the nutrient grid's DynamicFixedFilter lambda, so replacing it needs no grid rebuild.
    /// </summary>
    private NorrorelFilter<LotAnalysisPerNutrientRow> _nutrientsFilter;

    public NorrorelFilter<LotAnalysisPerNutrientRow> NutrientsFilter
    {
        get
        {
            return this._nutrientsFilter;
        }
        set
        {
            if (object.Equals(this._nutrientsFilter, value))
            {
                return;
            }
            this._nutrientsFilter = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.NutrientsFilter)));
        }
    }

    private List<NorrorelDomainType> _optionViewDomainTypes;

    public List<NorrorelDomainType> OptionViewDomainTypes
    {
        get
        {
            return this._optionViewDomainTypes;
        }
        set
        {
            if (object.Equals(this._optionViewDomainTypes, value))
            {
                return;
            }
            this._optionViewDomainTypes = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.OptionViewDomainTypes)));
        }
    }

    /// <summary>
    /// Holds the Name of a BestmixDomainType (Lot or Nutrient) and is compared with those names to
    /// pick the grid layout; it stays null until CreateOptionViewContext sets it.
    /// </summary>
    private string _viewOptionName = null;

    public string ViewOptionName
    {
        get
        {
            return this._viewOptionName;
        }
        set
        {
            if (string.Equals(this._viewOptionName, value, StringComparison.Ordinal))
            {
                return;
            }
            this._viewOptionName = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ViewOptionName)));
        }
    }

    /// <summary>
    /// Set as a side effect of the navigation grid builders, true for the nutrient view and false
    /// for the lot view; the setter also announces both derived processing-grid properties because
    /// their result depends on it.
    /// </summary>
    public bool HasNavigationGrid
    {
        get
        {
            return this._hasNavigationGrid;
        }
        set
        {
            if (this._hasNavigationGrid == value)
            {
                return;
            }
            this._hasNavigationGrid = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ProcessingGridWithNavigation)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ProcessingGridWithoutNavigation)));
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.HasNavigationGrid)));
        }
    }

    private IControlUserSetting _processingUserSetting;

    public IControlUserSetting ProcessingUserSetting
    {
        get
        {
            return this._processingUserSetting;
        }
        set
        {
            if (object.Equals(this._processingUserSetting, value))
            {
                return;
            }
            this._processingUserSetting = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ProcessingUserSetting)));
        }
    }

    /// <summary>
    /// Created once in the constructor and then refilled in place by GetBatchProcessingRows (Clear
    /// and AddRange), so the DynamicItems lambdas of the grids keep pointing at the same instance;
    /// no PropertyChanged is raised for those refills.
    /// </summary>
    private List<LotAnalysisPerNutrientRow> _processingRowsPerNutrient = null;

    public List<LotAnalysisPerNutrientRow> ProcessingRowsPerNutrient
    {
        get
        {
            return this._processingRowsPerNutrient;
        }
        set
        {
            if (object.Equals(this._processingRowsPerNutrient, value))
            {
                return;
            }
            this._processingRowsPerNutrient = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ProcessingRowsPerNutrient)));
        }
    }

    private List<LotAnalysisPerLotRow> _processingRowsPerLot = null;

    public List<LotAnalysisPerLotRow> ProcessingRowsPerLot
    {
        get
        {
            return this._processingRowsPerLot;
        }
        set
        {
            if (object.Equals(this._processingRowsPerLot, value))
            {
                return;
            }
            this._processingRowsPerLot = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ProcessingRowsPerLot)));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    /// <summary>
    /// Configuration shared with the other wizard pages; its HasPendingChanges flag tells this page
    /// to reload its rows on the next activation.
    /// </summary>
    protected readonly ISharedConfiguration SharedState;

    private BatchProcessingLotAnalysisHelper BatchProcessingLotAnalysisHelper { get; }

    /// <summary>
    /// Starts true, and ViewChanged sets the real value each time the navigation grid is built.
    /// </summary>
    private bool _hasNavigationGrid = true;

    public LotAnalysisProcessingPerfViewModel(ISharedConfiguration sharedState)
    {
        this.SharedState = sharedState;
        // The key for the page's user setting is built from the Lot and Nutrient domain type
        // names, and both remaining arguments are null.
        this.ProcessingUserSetting = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
            .GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Lot.Name,
                BestmixDomainType.Nutrient.Name, null, null));
        // The order matters: CreateOptionViewContext takes the first entry, so Lot is the view
        // shown first.
        this.OptionViewDomainTypes =
        [
            BestmixDomainType.Lot,
            BestmixDomainType.Nutrient
        ];
        // Both lists start empty so that the grids and the in-place Clear and AddRange work before
        // any rows have been loaded.
        this.ProcessingRowsPerLot = [];
        this.ProcessingRowsPerNutrient = [];
        this.BatchProcessingLotAnalysisHelper =
            new BatchProcessingLotAnalysisHelper(base.SharedBusinessServices);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // This sets ViewOptionName, which the first ViewChanged call in OnActivated reads.
        this.CreateOptionViewContext();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Rows are refetched only when another page has flagged changes, and the flag is reset
        // after the reload so that later activations skip it.
        if (this.SharedState.HasPendingChanges)
        {
            await this.GetBatchProcessingRows();
            this.SharedState.HasPendingChanges = false;
            // The lot grid takes its nutrient columns from the first lot row when it is built, so
            // after a reload it has to be rebuilt; the nutrient grid reads its rows through a
            // lambda and needs no rebuild.
            if (this._isInitialized && this.ViewOptionName == BestmixDomainType.Lot.Name)
            {
                this.ProcessingGridContext = this.SetProcessingGridContext();
            }
        }

        // On the first activation both grids are built for the current view. If changes were
        // pending, the rows have just been loaded, so the lot columns come from fresh data.
        if (!this._isInitialized)
        {
            await this.ViewChanged(this.ViewOptionName);
            this._isInitialized = true;
        }
    }

    private async Task GetBatchProcessingRows()
    {
        (List<LotAnalysisPerNutrientRow> nutrientRows,
                List<LotAnalysisPerLotRow> lotRows) =
            await this.BatchProcessingLotAnalysisHelper.GetLotAnalysisRows(this.SharedState.Configuration);
        nutrientRows.ForEach(r => r.SetSnapshot(false));
        lotRows.ForEach(r => r.SetSnapshot(false));
        // The lists are refilled rather than replaced, which keeps the references captured by the
        // grid contexts valid.
        this.ProcessingRowsPerNutrient.Clear();
        this.ProcessingRowsPerNutrient.AddRange(nutrientRows);
        this.ProcessingRowsPerLot.Clear();
        this.ProcessingRowsPerLot.AddRange(lotRows);
    }

    /// <summary>
    /// Falls back to the OnProductAndDm name when the user setting returns null. It is read each
    /// time a grid is built, so a changed setting takes effect at the next grid rebuild.
    /// </summary>
    private string GetAnalysisValuesDisplayOption() =>
        (base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ??
         BestmixShowAnalysisValues.OnProductAndDm.Name);

    private void CreateOptionViewContext()
    {
        this.ViewOptionName = this.OptionViewDomainTypes.First().Name;
        var ctx = new NorrorelFormContext<LotAnalysisProcessingPerfViewModel>();
        // With the two types set in the constructor, neither production-property type is present,
        // so the field gets DisplayWidth.Small. Picking a value calls ViewChanged, which rebuilds
        // the grids.
        ctx.AddFieldEnumLookup<LotAnalysisProcessingPerfViewModel, NorrorelDomainType>(BestmixToken.UILabel_ViewPer,
                x => x.ViewOptionName, this.OptionViewDomainTypes, async v => await this.ViewChanged(v),
                this.OptionViewDomainTypes.Any(x =>
                    x == BestmixDomainType.RecipeProductionProperty ||
                    x == BestmixDomainType.IngredientProductionProperty)
                    ? DisplayWidth.Medium
                    : DisplayWidth.Small);
        // Binds the form to this view model, so the x => x.ViewOptionName field reads and writes
        // this instance.
        ctx.Entity = this;
        ctx.LabelWidth = 100;
        this.OptionViewContext = ctx;
    }

    private async Task ViewChanged(string viewOptionName)
    {
        await Task.CompletedTask;
        this.ViewOptionName = viewOptionName;
        // Clearing the processing grid first means that when SetNavigationGridContext flips
        // HasNavigationGrid, both derived slots read null, and the grid of the old view is not
        // moved into the other slot.
        this.NavigationGridContext = null;
        this.ProcessingGridContext = null;
        // The navigation grid is built first because building it sets HasNavigationGrid, which
        // decides the slot the new processing grid appears in.
        this.NavigationGridContext = this.SetNavigationGridContext();
        this.ProcessingGridContext = this.SetProcessingGridContext();
        // In the nutrient view the first nutrient of the Index2 list, the same list the navigation
        // grid shows, is set as current and selected; with no nutrients FirstOrDefault yields
        // null.
        if (this.NavigationGridContext is not null && this.ViewOptionName == BestmixDomainType.Nutrient.Name)
        {
            var items =
                this.SharedState.Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2);
            this.NavigationGridContext.CurrentItem = this.NavigationGridContext.SelectedItem = items.FirstOrDefault();
        }
    }

    /// <summary>
    /// Any value other than the Lot name, null included, gives the nutrient layout.
    /// </summary>
    private INorrorelGridContext SetProcessingGridContext()
    {
        if (this.ViewOptionName == BestmixDomainType.Lot.Name)
            return this.SetLotProcessingGridContext();
        return this.SetNutrientProcessingGridContext();
    }

    private INorrorelGridContext SetNutrientProcessingGridContext()
    {
        var ctx = new NorrorelGridContext<LotAnalysisPerNutrientRow>();
        // Both paths go to each column's decorator, because DecorateRowCellPerNutrient colors the
        // row from both the product and the dry-matter persisted values, whichever column it
        // decorates.
        var overlayWatchPaths = new Expression<Func<LotAnalysisPerNutrientRow, object>>[]
        {
            x => x.DisplayValueOnProduct.ActualPersistedValue,
            x => x.DisplayValueOnDryMatter.ActualPersistedValue
        };
        ctx.EnableCustomRowColoring = true;
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Lot.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Lot.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Lot.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_StorageBin, x => x.Lot.StorageBinEntity.Code);
        ctx.AddFieldLabel(BestmixToken.Field_StorageLocation, x => x.Lot.StorageLocation);
        // Each value column is added only when the analysis-values option allows that basis. The
        // edit callback passes the basis name so the helper knows which value was typed.
        if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(this.GetAnalysisValuesDisplayOption()))
        {
            // On product
            ctx.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValueOnProduct.Value, true,
                    x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    x => this.NutrientProcessingValueEdited(x, BestmixAnalysisBase.OnProduct.Name))
                .WithDecorator(
                    x => this.DecorateRowCellPerNutrient(x.CurrentRow.DisplayValueOnProduct, x.CurrentRow, false),
                    overlayWatchPaths)
                .WithDynamicIsReadonly<LotAnalysisPerNutrientRow>(x =>
                    x.IsReadOnly);
        }

        if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(this.GetAnalysisValuesDisplayOption()))
        {
            // On DM
            ctx.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValueOnDryMatter.Value, true,
                    x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    x => this.NutrientProcessingValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name))
                .WithDecorator(x => this.DecorateRowCellPerNutrient(x.CurrentRow.DisplayValueOnDryMatter, x.CurrentRow, true),
                    overlayWatchPaths)
                .WithDynamicIsReadonly<LotAnalysisPerNutrientRow>(x =>
                    x.IsReadOnly);
        }

        // Items and filter are supplied as lambdas, so the grid reads the current list and the
        // current filter rather than copies taken at build time.
        ctx.DynamicItems = () => this.ProcessingRowsPerNutrient;
        ctx.DynamicFixedFilter = () => this.NutrientsFilter;
        ctx.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
            .BatchProcessingLotAnalysisPerNutrientGrid);
        return ctx;
    }

    /// <summary>
    /// Casts the edited row, sends the new value for that nutrient and lot to the helper, and
    /// overwrites the matching rows of both lists in place with the rows the helper returns. The
    /// per-lot view then shows the change without a reload, together with any other values the
    /// helper recalculated.
    /// </summary>
    private async Task NutrientProcessingValueEdited(RowCellValue rowCell, string analysisBaseName)
    {
        var lotRow = (LotAnalysisPerNutrientRow)rowCell.CurrentRow;
        var newValue = (double?)rowCell.CellValue;
        var arg = new SetBatchProcessingLotAnalysisValueArg(analysisBaseName, newValue, lotRow.NutrientId, lotRow.LotId);
        (var nutrientRows, var lotRows) =
            await this.BatchProcessingLotAnalysisHelper.SetNutrientValueForLot(arg, this.SharedState.Configuration);
        // ToDictionary throws if two rows share an Id, so Ids must be unique within each list.
        var nutrientById = this.ProcessingRowsPerNutrient.ToDictionary(r => r.Id);
        var lotById = this.ProcessingRowsPerLot.ToDictionary(r => r.Id);

        foreach (var t in nutrientRows)
        {
            nutrientById.GetValueForKey(t.Id).OverwriteFrom(t);
        }

        foreach (var t in lotRows)
        {
            lotById.GetValueForKey(t.Id).OverwriteFrom(t);
        }

        lotRow.NotifyOfPropertyChange(nameof(this.NutrientProcessingValueEdited));
    }

    /// <summary>
    /// Yellow marks an overlaid value. The row colors are then reset and worked out again: red when
    /// either the dry-matter or the product persisted value is outside the error tolerance,
    /// otherwise orange, plus a yellow-warning background that replaces the overlay yellow, when
    /// either is outside the warning tolerance.
    /// </summary>
    private NorrorelGridCellDecoration DecorateRowCellPerNutrient(AnalysisDisplayValue dv,
        LotAnalysisPerNutrientRow row, bool isOnDM)
    {
        var result = new NorrorelGridCellDecoration();
        if (dv.OverlayMode.HasFlag(AnalysisOverlayMode.Overlay))
        {
            result.BackgroundColor = BestmixColor.GridCellColorYellow;
        }

        result.Icons.Clear();

        row.RowColor = null;
        row.AlternateRowColor = null;
        // Without a tolerance the row keeps no color and the cell gets no icon, only the possible
        // overlay background.
        if (row.Tolerance is null) return result;

        if (row.Tolerance.IsOutsideErrorToleranceDM(row.DisplayValueOnDryMatter.ActualPersistedValue)
            || row.Tolerance.IsOutsideErrorToleranceProduct(row.DisplayValueOnProduct.ActualPersistedValue))
        {
            row.RowColor = BestmixColor.GridCellColorDarkRed;
            row.AlternateRowColor = BestmixColor.GridCellColorLightRed;
        }
        else if (row.Tolerance.IsOutsideWarningToleranceDM(row.DisplayValueOnDryMatter.ActualPersistedValue)
                 || row.Tolerance.IsOutsideWarningToleranceProduct(row.DisplayValueOnProduct.ActualPersistedValue))
        {
            result.BackgroundColor = BestmixColor.GridCellColorYellowWarning;
            row.RowColor = BestmixColor.GridCellColorDarkOrange;
            row.AlternateRowColor = BestmixColor.GridCellColorLightOrange;
        }

        // Icons depend only on this column's basis. For example, if the dry-matter value is
        // outside the warning tolerance but the product value is not, the row turns orange in both
        // columns, while only the dry-matter cell shows the warning icon.
        if (isOnDM)
        {
            this.SetIconsForResult(result,
                row.Tolerance.IsOutsideWarningToleranceDM(dv.ActualPersistedValue),
                row.Tolerance.IsOutsideErrorToleranceDM(dv.ActualPersistedValue));
        }
        else
        {
            this.SetIconsForResult(result,
                row.Tolerance.IsOutsideWarningToleranceProduct(dv.ActualPersistedValue),
                row.Tolerance.IsOutsideErrorToleranceProduct(dv.ActualPersistedValue));
        }

        return result;
    }

    /// <summary>
    /// Builds the per-lot layout: the five fixed label columns go into one untitled band, followed
    /// by one band per nutrient.
    /// </summary>
    private INorrorelGridContext SetLotProcessingGridContext()
    {
        var ctx = new NorrorelGridContext<LotAnalysisPerLotRow>();
        ctx.EnableCustomRowColoring = true;
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Lot.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Lot.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Lot.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_StorageBin, x => x.Lot.StorageBinEntity.Code);
        ctx.AddFieldLabel(BestmixToken.Field_StorageLocation, x => x.Lot.StorageLocation);
        var lotsBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken);
        // This runs before the nutrient columns are added, so only the five label fields are put
        // into this band.
        ctx.GridFields.ForEach(x => x.Band = lotsBand);
        ctx.GridBands.Add(lotsBand);
        // The nutrient columns follow the DisplayValues of the first row, and every row is then
        // read at the same index, so all rows need the same nutrients in the same order. With no
        // rows only the label columns exist, which is why OnActivated rebuilds this grid after a
        // reload.
        if (this.ProcessingRowsPerLot.Any())
        {
            this.AddNutrientColumns(ctx, this.ProcessingRowsPerLot.First());
        }

        ctx.DynamicItems = () => this.ProcessingRowsPerLot;
        ctx.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
            .BatchProcessingLotAnalysisPerLotGrid);
        return ctx;
    }

    private void AddNutrientColumns(NorrorelGridContext<LotAnalysisPerLotRow> ctx,
        LotAnalysisPerLotRow perLotRow)
    {
        for (var i = 0; i < perLotRow.DisplayValues.Count; i++)
        {
            const string MiddleDot = " - ";
            string[] bits =
            [
                perLotRow.DisplayValues[i].Nutrient.Code,
                perLotRow.DisplayValues[i].Nutrient.DescriptionOrNoDescription,
                perLotRow.DisplayValues[i].NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription
            ];
            // The band title joins the nutrient code, the nutrient description and the weight-base
            // unit description with " - ".
            var bandText = string.Join(MiddleDot, bits);
            var nutrientBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(bandText));
            ctx.GridBands.Add(nutrientBand);
            // Each lambda must capture its own copy of the index: a for-loop variable is shared by
            // all iterations, so capturing i would leave every column reading index Count, which
            // is out of range.
            var i1 = i;
            Expression<Func<LotAnalysisPerLotRow, object>>[] overlayWatchPaths =
            [
                x => x.DisplayValues[i1].DisplayValueOnProduct.ActualPersistedValue,
                x => x.DisplayValues[i1].DisplayValueOnDryMatter
                    .ActualPersistedValue
            ];
            if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(this.GetAnalysisValuesDisplayOption()))
            {
                //on Product
                ctx.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValues[i1].DisplayValueOnProduct.Value,
                        true,
                        x => x.DisplayValues[i1].NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                        x => this.LotProcessingValueEdited(x, BestmixAnalysisBase.OnProduct.Name, i1))
                    .WithDynamicIsReadonly<LotAnalysisPerLotRow>(x => x.DisplayValues[i1].IsReadOnly)
                    .WithBand(nutrientBand)
                    .WithDecorator(x => this.DecorateRowCellPerLot(x.CurrentRow.DisplayValues[i1].DisplayValueOnProduct,
                        x.CurrentRow,
                        x.CurrentRow.DisplayValues[i1], false), overlayWatchPaths);
            }

            if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(this.GetAnalysisValuesDisplayOption()))
            {
                //on DM
                ctx.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter,
                        x => x.DisplayValues[i1].DisplayValueOnDryMatter.Value, true,
                        x => x.DisplayValues[i1].NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                        x => this.LotProcessingValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, i1))
                    .WithDynamicIsReadonly<LotAnalysisPerLotRow>(x => x.DisplayValues[i1].IsReadOnly)
                    .WithBand(nutrientBand)
                    .WithDecorator(x => this.DecorateRowCellPerLot(x.CurrentRow.DisplayValues[i1].DisplayValueOnDryMatter,
                        x.CurrentRow, x.CurrentRow.DisplayValues[i1], true), overlayWatchPaths);
            }
        }
    }

    /// <summary>
    /// Works like NutrientProcessingValueEdited, except that the nutrient id comes from the edited
    /// column's index into the row's DisplayValues.
    /// </summary>
    private async Task LotProcessingValueEdited(RowCellValue rowCell, string analysisBaseName, int index)
    {
        var lotRow = (LotAnalysisPerLotRow)rowCell.CurrentRow;
        var newValue = (double?)rowCell.CellValue;
        var nutrientId = lotRow.DisplayValues[index].NutrientId;
        var arg = new SetBatchProcessingLotAnalysisValueArg(analysisBaseName, newValue, nutrientId, lotRow.LotId);
        (var nutrientRows, var lotRows) =
            await this.BatchProcessingLotAnalysisHelper.SetNutrientValueForLot(arg, this.SharedState.Configuration);
        var nutrientById = this.ProcessingRowsPerNutrient.ToDictionary(r => r.Id);
        var lotById = this.ProcessingRowsPerLot.ToDictionary(r => r.Id);

        foreach (var t in nutrientRows)
        {
            nutrientById.GetValueForKey(t.Id).OverwriteFrom(t);
        }

        foreach (var t in lotRows)
        {
            lotById.GetValueForKey(t.Id).OverwriteFrom(t);
        }

        lotRow.NotifyOfPropertyChange(nameof(this.LotProcessingValueEdited));
    }

    /// <summary>
    /// The row color covers every nutrient in the lot row. The first pass sets orange if any
    /// nutrient is outside a warning tolerance, and the second pass sets red if any is outside an
    /// error tolerance, overriding orange. The yellow-warning background goes on every decorated
    /// cell of a row with any warning, while the icons depend only on this cell.
    /// </summary>
    private NorrorelGridCellDecoration DecorateRowCellPerLot(AnalysisDisplayValue dv, LotAnalysisPerLotRow wholeRow,
        NutrientAnalysisDisplayValue cell, bool isOnDM)
    {
        var result = new NorrorelGridCellDecoration();
        if (dv.OverlayMode.HasFlag(AnalysisOverlayMode.Overlay))
        {
            result.BackgroundColor = BestmixColor.GridCellColorYellow;
        }

        result.Icons.Clear();
        wholeRow.RowColor = null;
        wholeRow.AlternateRowColor = null;

        foreach (var c in wholeRow.DisplayValues)
        {
            if (c.Tolerance is null) continue;
            if (c.Tolerance.IsOutsideWarningToleranceDM(c.DisplayValueOnDryMatter.ActualPersistedValue)
                || c.Tolerance.IsOutsideWarningToleranceProduct(c.DisplayValueOnProduct.ActualPersistedValue))
            {
                result.BackgroundColor = BestmixColor.GridCellColorYellowWarning;
                wholeRow.RowColor = BestmixColor.GridCellColorDarkOrange;
                wholeRow.AlternateRowColor = BestmixColor.GridCellColorLightOrange;
            }
        }

        // Example: nutrient A is outside its dry-matter warning tolerance and nutrient B outside
        // its product error tolerance. The first pass sets orange, this pass turns the row red,
        // A's dry-matter cell gets the warning icon and B's product cell the cancel icon.
        foreach (var c in wholeRow.DisplayValues)
        {
            if (c.Tolerance is null) continue;
            if (c.Tolerance.IsOutsideErrorToleranceDM(c.DisplayValueOnDryMatter.ActualPersistedValue) ||
                c.Tolerance.IsOutsideErrorToleranceProduct(c.DisplayValueOnProduct.ActualPersistedValue))
            {
                wholeRow.RowColor = BestmixColor.GridCellColorDarkRed;
                wholeRow.AlternateRowColor = BestmixColor.GridCellColorLightRed;
            }
        }

        if (cell.Tolerance is not null)
        {
            if (isOnDM)
            {
                this.SetIconsForResult(result, cell.Tolerance.IsOutsideWarningToleranceDM(dv.ActualPersistedValue),
                    cell.Tolerance.IsOutsideErrorToleranceDM(dv.ActualPersistedValue));
            }
            else
            {
                this.SetIconsForResult(result,
                    cell.Tolerance.IsOutsideWarningToleranceProduct(dv.ActualPersistedValue),
                    cell.Tolerance.IsOutsideErrorToleranceProduct(dv.ActualPersistedValue));
            }
        }

        return result;
    }

    /// <summary>
    /// At most one icon is added: the error icon when error is true, regardless of warning, and the
    /// warning icon only when there is no error.
    /// </summary>
    private void SetIconsForResult(NorrorelGridCellDecoration result, bool warning, bool error)
    {
        if (error)
        {
            result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.UiLabel_ToleranceRangeError));
        }
        else
        {
            if (warning)
            {
                result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Warning, BestmixToken.UiLabel_ToleranceRangeWarning));
            }
        }
    }

    private INorrorelGridContext SetNavigationGridContext()
    {
        if (this.ViewOptionName == BestmixDomainType.Lot.Name)
        {
            return this.SetLotNavigationGridContext();
        }

        return this.SetNutrientNavigationGridContext();
    }

    private INorrorelGridContext SetLotNavigationGridContext()
    {
        // The lot view has no navigation grid, so the processing grid moves to the slot without
        // navigation.
        this.HasNavigationGrid = false;
        return null;
    }

    private INorrorelGridContext SetNutrientNavigationGridContext()
    {
        this.HasNavigationGrid = true;
        // The nutrient list is fetched once when the grid is built, and the items lambda returns
        // that same list.
        var items = this.SharedState.Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2);
        var ctx = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => items);
        // Each change of selection replaces NutrientsFilter, which the nutrient grid reads through
        // its filter lambda.
        ctx.SelectedItemChanged = this.BuildNutrientsFilter;
        return ctx;
    }

    private Task BuildNutrientsFilter(ListNutrient chosenNutrient)
    {
        // Keeps only the rows whose NutrientId equals the chosen nutrient's Id; chosenNutrient is
        // dereferenced, so a null selection throws.
        this.NutrientsFilter = new NorrorelFilter<LotAnalysisPerNutrientRow>(x => x.NutrientId, new[] { chosenNutrient.Id });
        return Task.CompletedTask;
    }

    #region IWizardFinisher

    /// <summary>
    /// Runs the configured ingredient equation and records its failure reason in Errors without
    /// stopping. The nutrient tolerance check then decides the result: Error adds a message and
    /// returns false, Warning asks a Yes/No question, and any other level returns true. So a failed
    /// equation can still end in true while its error stays in Errors.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        base.Errors.Clear();
        var equationResponse = await this.BatchProcessingLotAnalysisHelper.ExecuteIngredientEquationForLots(this.SharedState.Configuration.Settings.IngredientEquationId);
        if (!equationResponse.Success)
        {
            base.Errors.Add((NorrorelTranslateToken)equationResponse.ReasonFailure);
        }

        var toleranceResponse = this.BatchProcessingLotAnalysisHelper.ApplyNutrientToleranceForLots();
        if (toleranceResponse.Result.EnumName == BestmixToleranceLevel.Error.Name)
        {
            base.Errors.Add(BestmixToken.MsgBox_YouNeedCorrectOutsideLotValues);
            return false;
        }

        if (toleranceResponse.Result.EnumName == BestmixToleranceLevel.Warning.Name)
        {
            // GetValueOrDefault treats a null dialog result the same as No, so the finish is
            // cancelled.
            if (!this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LotValuesOutsideWarningTolerances_Save,
                    BestmixToken.MsgBox_ToleranceWarning, MsgBoxButton.YesNo, MsgBoxImage.Warning, false, false,
                    MsgBoxResult.Yes).GetValueOrDefault())
            {
                return false;
            }
        }

        return true;
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;

    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

    public bool FinishFast => false;

    #endregion

    #region ICanSave

    public bool CanSave => true;

    /// <summary>
    /// Sends only the ids of lot rows that report HasChanges. The wait cursor and the busy
    /// indicator are disposed when the using blocks end, also when SaveLots throws, and a save that
    /// completes always returns true.
    /// </summary>
    public async Task<bool> Save()
    {
        using (this.WaitCursor.CreateWaitCursor(false))
        using (var busyIndicator = new BusyIndicator(this))
        {
            var changedLotIds = this.ProcessingRowsPerLot.Where(r => r.HasChanges)
                .Select(r => r.LotId)
                .ToList();
            await this.BatchProcessingLotAnalysisHelper.SaveLots(changedLotIds);
        }

        return true;
    }

    #endregion
}

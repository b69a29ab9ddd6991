/*
 * Runs a batch-processing page for rows that pair a unit system with a parameter, browsed either
 * by unit system or by parameter according to ViewOptionName. A navigation grid lists unit systems
 * or parameters from the configuration, and selecting one replaces UnitSystemFilter or
 * ParameterFilter. The matching processing grid reads that filter through its DynamicFixedFilter,
 * so it shows only the related rows from BaseProcessingRows. That grid shows the other side's
 * code, description and folder, plus editable unit and decimals columns, with decimals clamped to
 * 0..8. Grid contexts are built once per view option and cached in fields; a refresh rebuilds the
 * processing grids.
 */
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class UnitSystemParameterProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingUnitSystemParameterRow>
{
    /// <summary>
    /// These overrides name the API functions for calculating and executing this kind of batch
    /// processing; no function is given for setting a value.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingUnitSystemParameterRows;

    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingUnitSystemParameter;

    protected override NorrorelApiFunction SetBatchProcessingValue => null;

    /// <summary>
    /// Replaced whenever a unit system is selected in the navigation grid, and read through a
    /// lambda by the unit-system processing grid.
    /// </summary>
    private NorrorelFilter<BatchProcessingUnitSystemParameterRow> unitSystemFilter;

    public NorrorelFilter<BatchProcessingUnitSystemParameterRow> UnitSystemFilter
    {
        get => unitSystemFilter;
        set
        {
            if (Equals(unitSystemFilter, value)) return;
            unitSystemFilter = value;
            OnPropertyChanged(nameof(UnitSystemFilter));
        }
    }

    /// <summary>
    /// Replaced whenever a parameter is selected in the navigation grid, and read through a lambda
    /// by the parameter processing grid.
    /// </summary>
    private NorrorelFilter<BatchProcessingUnitSystemParameterRow> parameterFilter;

    public NorrorelFilter<BatchProcessingUnitSystemParameterRow> ParameterFilter
    {
        get => parameterFilter;
        set
        {
            if (Equals(parameterFilter, value)) return;
            parameterFilter = value;
            OnPropertyChanged(nameof(ParameterFilter));
        }
    }

    /// <summary>
    /// Loaded from the Main configuration object; null means it is reloaded on the next
    /// SetNavigationGridContext call.
    /// </summary>
    private List<ListUnitSystem> unitSystems;

    public List<ListUnitSystem> UnitSystems
    {
        get => unitSystems;
        set
        {
            if (Equals(unitSystems, value)) return;
            unitSystems = value;
            OnPropertyChanged(nameof(UnitSystems));
        }
    }

    /// <summary>
    /// Loaded from Index2 only when the parameter view is first shown, or again after a refresh.
    /// </summary>
    private List<ListParameter> parameters;

    public List<ListParameter> Parameters
    {
        get => parameters;
        set
        {
            if (Equals(parameters, value)) return;
            parameters = value;
            OnPropertyChanged(nameof(Parameters));
        }
    }

    /// <summary>
    /// Each grid is cached so that switching view options reuses it. A refresh resets only the
    /// processing contexts; the navigation contexts read their lists through lambdas, so lists
    /// reloaded after a refresh still show.
    /// </summary>
    private NorrorelGridContext<ListUnitSystem> _unitSystemNavigationContext;
    private INorrorelGridContext _unitSystemProcessingGridContext;
    private NorrorelGridContext<ListParameter> _parameterNavigationContext;
    private INorrorelGridContext _parameterProcessingGridContext;

    public UnitSystemParameterProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey)
        : base(sharedState)
    {
        ProcessingUserSettingKey = processingUserSettingKey;

        var list = new List<NorrorelDomainType>
        {
            BestmixDomainType.UnitSystem,
            BestmixDomainType.Parameter
        };

        // Only the names of these two domain types are accepted as ViewOptionName below; any other
        // name throws.
        OptionViewDomainTypes = list;
    }

    protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        if (refreshData)
        {
            // Unit systems are reloaded right below, but parameters are reloaded only when the
            // parameter view is built.
            UnitSystems = null;
            Parameters = null;
        }

        if (UnitSystems is null)
        {
            UnitSystems = Configuration.GetEntities<ListUnitSystem>(ConfigurationObjectIndex.Main);
        }

        if (ViewOptionName == BestmixDomainType.UnitSystem.Name)
        {
            return CreateUnitSystemNavigationGridContext();
        }

        if (ViewOptionName == BestmixDomainType.Parameter.Name)
        {
            return CreateParameterNavigationContext();
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    private INorrorelGridContext CreateUnitSystemNavigationGridContext()
    {
        if (_unitSystemNavigationContext is null)
        {
            _unitSystemNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => UnitSystems);
            // For example, selecting a unit system with Id 5 sets a filter that limits the
            // processing grid to rows whose UnitSystemId is 5. Awaiting CompletedTask only gives
            // the async delegate something to await.
            _unitSystemNavigationContext.SelectedItemChanged = async unitSystem =>
            {
                UnitSystemFilter = new NorrorelFilter<BatchProcessingUnitSystemParameterRow>(x => x.UnitSystemId, unitSystem.Id);
                await Task.CompletedTask;
            };
        }

        return _unitSystemNavigationContext;
    }

    private INorrorelGridContext CreateParameterNavigationContext()
    {
        // Loading here rather than in SetNavigationGridContext limits the Index2 lookup to the
        // parameter view.
        Parameters ??= Configuration.GetEntities<ListParameter>(ConfigurationObjectIndex.Index2);
        if (_parameterNavigationContext is null)
        {
            _parameterNavigationContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => Parameters);
            _parameterNavigationContext.SelectedItemChanged = async parameter =>
            {
                ParameterFilter = new NorrorelFilter<BatchProcessingUnitSystemParameterRow>(x => x.ParameterId, parameter.Id);
                await Task.CompletedTask;
            };
        }

        return _parameterNavigationContext;
    }

    protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
    {
        if (refreshData)
        {
            // Clearing both contexts makes them rebuild on demand, which also fetches the unit
            // list again.
            _unitSystemProcessingGridContext = null;
            _parameterProcessingGridContext = null;
        }

        if (ViewOptionName == BestmixDomainType.UnitSystem.Name)
        {
            // ??= builds each view's processing grid only on its first use after construction or a
            // refresh.
            _unitSystemProcessingGridContext ??= await CreateProcessingGridContext(ViewOptionName);
            return _unitSystemProcessingGridContext;
        }

        if (ViewOptionName == BestmixDomainType.Parameter.Name)
        {
            _parameterProcessingGridContext ??= await CreateProcessingGridContext(ViewOptionName);
            return _parameterProcessingGridContext;
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    private async Task<INorrorelGridContext> CreateProcessingGridContext(string viewOptionName)
    {
        var gridContext = new NorrorelGridContext<BatchProcessingUnitSystemParameterRow>();
        // The columns describe the side not chosen in navigation: parameters in unit-system view,
        // unit systems in parameter view. Extended descriptions start hidden.
        if (viewOptionName == BestmixDomainType.UnitSystem.Name)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_ParameterCode, x => x.Parameter.Code);
            gridContext.AddFieldLabel(BestmixToken.Field_ParameterDescription, x => x.Parameter.DescriptionText);
            gridContext.AddFieldLabel(BestmixToken.Field_ParameterExtendedDescription, x => x.Parameter.ExtendedDescriptionText)
                       .WithIsVisible(false);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Parameter.Folder.DisplayValue);
        }
        else if (viewOptionName == BestmixDomainType.Parameter.Name)
        {
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.UnitSystem.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.UnitSystem.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.UnitSystem.ExtendedDescriptionText)
                       .WithIsVisible(false);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.UnitSystem.Folder.DisplayValue);
        }

        // The lookup gets an Equal filter on DomainSubTypeName, paired with each row's current
        // Unit.DomainSubTypeName. The chosen unit is passed to UnitChanged.
        var units = await ApiClient.GetListObjects<ListUnit>(null, false);
        var unitFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal);
        gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Unit, x => x.Unit, units, unitFilter,
                                             x => x.Unit.DomainSubTypeName, UnitChanged);

        // Edited values pass through AdjustWithinBounds before they are stored: typing 12 stores
        // 8, -1 stores 0, and clearing the cell stores 0.
        gridContext.AddFieldNumericInt(BestmixToken.Field_Decimals, x => x.Decimals, isEditable: true,
                                       onGridCellUserEdited: x =>
                                       {
                                           ((BatchProcessingUnitSystemParameterRow)x.CurrentRow).Decimals = AdjustWithinBounds((int?)x.CellValue);
                                           return Task.CompletedTask;
                                       });
        gridContext.AddFieldNumericInt(BestmixToken.Field_DecimalsOnReport, x => x.ReportDecimals, isEditable: true,
                                       onGridCellUserEdited: x =>
                                       {
                                           ((BatchProcessingUnitSystemParameterRow)x.CurrentRow).ReportDecimals = AdjustWithinBounds((int?)x.CellValue);
                                           return Task.CompletedTask;
                                       });

        // Both the items and the fixed filter are read through lambdas, so replaced rows or a
        // newly selected filter take effect without rebuilding the grid. Any view name other than
        // UnitSystem falls to ParameterFilter here.
        gridContext.DynamicItems = () => BaseProcessingRows;
        if (viewOptionName == BestmixDomainType.UnitSystem.Name)
        {
            gridContext.DynamicFixedFilter = () => UnitSystemFilter;
        }
        else
        {
            gridContext.DynamicFixedFilter = () => ParameterFilter;
        }

        return gridContext;
    }

    /// <summary>
    /// A null input counts as 0; the result always lies within 0..8.
    /// </summary>
    private int AdjustWithinBounds(int? input)
    {
        return Math.Clamp(input ?? 0, 0, 8);
    }

    /// <summary>
    /// Only the row's UnitId is assigned from the chosen unit.
    /// </summary>
    private async Task UnitChanged(BatchProcessingUnitSystemParameterRow row, ListUnit unit)
    {
        row.UnitId = unit.Id;
        await Task.FromResult(true);
    }
}

/*
 * Shows the parameter values of a production order side by side across its snapshots in a grid.
 * The grid has five descriptive columns plus one value column for each snapshot context the
 * controller returns. It reads its rows through delegates over ParameterValueRows, so refilling
 * that collection through the controller is what changes the displayed data. The tab base class
 * decides when RebuildGrid and PopulateRowsForGrid run.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using System.ComponentModel;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Dtos.Procision;
using System.Threading.Tasks;
using Norrorel.Framework.UserSettings;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using System.Linq;
using System.Linq.Expressions;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison;

public sealed class ProductionOrderSnapshotComparisonParametersControlViewModel : 
    ProductionOrderSnapshotComparisonTabViewModelBase
{
    private readonly NorrorelEnums.NorrorelUserSettingKey _gridUserSettingKey;
    private ProductionOrderSnapshotComparisonParameterValueRowCollection _parameterValueRows;
    /// <summary>
    /// Every snapshot value column gets this same inner field name; the columns differ only in
    /// caption and snapshot index.
    /// </summary>
    private readonly string _innerFieldName = "ProductionOrderSnapshotComparisonParameterValue";

    public ProductionOrderSnapshotComparisonParametersControlViewModel(
        ProductionOrderSnapshotComparisonController snapshotController,
        NorrorelEnums.NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController)
    {
        _gridUserSettingKey = gridUserSettingKey;
    }

    public override NorrorelEnums.NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

    public ProductionOrderSnapshotComparisonParameterValueRowCollection ParameterValueRows
    {
        get => _parameterValueRows;
        private set
        {
            // Assigning the same instance raises no change notification.
            if (Equals(_parameterValueRows, value))
            {
                return;
            }

            _parameterValueRows = value;
            OnPropertyChanged(nameof(ParameterValueRows));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The grid's item delegates read ParameterValueRows each time they run, so they pick up
        // the collection assigned on the next line instead of capturing its current null value.
        RebuildGrid();
        ParameterValueRows = new ProductionOrderSnapshotComparisonParameterValueRowCollection();
    }

    protected override void RebuildGrid()
    {
        GridContext = CreateGridContext();
    }

    private NorrorelGridContext<ProductionOrderSnapshotComparisonParameterValueRow> CreateGridContext()
    {
        NorrorelGridContext<ProductionOrderSnapshotComparisonParameterValueRow> gridContext = new()
        {
            ShowAutoFilterRow = false,
            IsHierarchical = false,
            CustomSortHandler = new BestmixFixedItemsSortHandler()
        };

        gridContext.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelEnums.NorrorelTranslateToken.Field_Type, x => x.Type);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        // Runs before the snapshot columns are added, so only the five descriptive columns become
        // fixed.
        gridContext.GridFields.ForEach(x => x.IsFixed = true);

        IReadOnlyList<ProductionOrderSnapshotContext> snapshotContexts = SnapshotController.GetSnapshotContexts();

        for (int i = 0; i < snapshotContexts.Count; i++)
        {
            ProductionOrderSnapshotContext snapShot = snapshotContexts[i];
            _ = snapShot.SnapshotTime;
            string snapshotDescription = snapShot.Description;
            // A for loop variable is shared by all closures made in the loop, so each column needs
            // its own copy of the index. Without it, with three snapshots every column would read
            // index 3 and run past the end of SnapshotValues.
            int tempCounter = i;

            // Column i shows SnapshotValues[i] of each row, so a row's SnapshotValues must be in
            // the same order as the snapshot contexts. The decorator passes the index, the current
            // HighLight, the row colors and the difference flag to the controller for styling.
            gridContext.AddFieldVariableType(_innerFieldName, NorrorelEnums.NorrorelTranslateToken.FromText(snapshotDescription), x => x.SnapshotValues[tempCounter].ParameterVisualValue, x => x.DataType, x => x.ListValues, x => x.SnapshotValues[tempCounter].NumberOfDecimals )
                .WithDecorator<ProductionOrderSnapshotComparisonParameterValueRow>(_ => SnapshotController.SnapshotDecorator(tempCounter, HighLight, _.CurrentRow.CustomColors, _.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithIsDynamic(true)
                .WithAlignment(NorrorelGridFieldAlignment.Right);
        }

        // Filtered again on every call, so the top-row list follows the current contents of
        // ParameterValueRows.
        gridContext.DynamicTopItems = () => ParameterValueRows.Where(x => x.IsTopRow).ToList();
        gridContext.DynamicItems = () => ParameterValueRows;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        return gridContext;
    }

    protected override async Task PopulateRowsForGrid()
    {
        // Leaves row filling to the controller, passing the current collection and the value
        // option last set through OnValueOptionChanged.
        await SnapshotController.PopulateParameterValueRows(ParameterValueRows, ValueOptionName);
    }
}

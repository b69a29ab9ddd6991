/*
 * Shows a formula's internal material constraints in grids, with one column per constraint over a
 * shared set of rows, and sends the user's edits to shared functions.
 * CreateInternalConstraintsContext builds the fixed columns and then calls
 * SetInternalConstraintColumn once for each existing constraint of the requested type. Every
 * shared function call returns JSON rows that SetInternalConstraintRows loads into
 * InternalMaterialConstraintRows, along with per-row dictionaries keyed by domain key. The column
 * accessors and decorators read those dictionaries, so the rows must be loaded before any column
 * cell is read. After an edit, the recalculated constraint values are copied into the cells of
 * other rows without reloading the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Newtonsoft.Json;
using ApplicationSettings = Bestmix.Domain.Helpers.ApplicationSettings;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Generic over the formula type, so Entity and every ExecuteSharedFunction call keep the concrete
/// formula type.
/// </summary>
public sealed class FormulaInternalConstraintsViewModelHelper<TFormula> where TFormula : Formula
{
    //member
    public TFormula Entity { get; set; }
    public ViewModelBase ViewModel { get; set; }
    /// <summary>
    /// Supplies the unit system; its composition unit description labels the weight columns and is
    /// copied onto every loaded row.
    /// </summary>
    public WorkingDataSet WorkingDataSet { get; set; }

    //static properties
    public static IUserSettingsService UserSettingsService { get { return ViewModelBase.ApplicationServices.UserSettingsService; } }
    /// <summary>
    /// Decimal count that GetNrOfDecimals gives to rows whose token is Field_AbsoluteRef.
    /// </summary>
    public const int OnRefNrOfDecimals = 4;

    //private flags
    private readonly bool _canEditConstraints;
    /// <summary>
    /// When false, SetInternalConstraintRows marks the VisualLowerLimit and VisualUpperLimit rows
    /// read-only by permissions.
    /// </summary>
    private readonly bool _hasFunctionManageLowerAndUpperLimits;
    /// <summary>
    /// When false, SetInternalConstraintRows drops the cost rows (VisualCostFrom, VisualCostTill,
    /// VisualCostUnit) from every loaded result.
    /// </summary>
    private readonly bool _hasFunctionShowPrices;
    private readonly FormulaEditController _controller;
    /// <summary>
    /// When false, the VisualRootMinimum and VisualRootMaximum rows are made read-only by
    /// permissions.
    /// </summary>
    private readonly bool _hasFunctionColumnRootMinMax;
    /// <summary>
    /// Not readonly, because SetSolverModelOptimizationType replaces it; the decorator reads the
    /// current value each time it builds a cell decoration.
    /// </summary>
    private OptimizationType _solverModelOptimizationType;

    /// <summary>
    /// Rows behind every grid made by this helper; SetInternalConstraintRows creates the collection
    /// once and afterwards clears and refills that same instance.
    /// </summary>
    public InternalMaterialConstraintRowCollection InternalMaterialConstraintRows { get; set; }

    public FormulaInternalConstraintsViewModelHelper(
        TFormula entity,
        ViewModelBase vmb,
        bool canEditConstraints,
        FormulaEditController controller,
        bool hasFunctionManageLowerAndUpperLimits,
        bool hasFunctionShowPrices,
        bool hasFunctionColumnRootMinMax,
        OptimizationType solverModelOptimizationType)
    {
        Entity = entity;
        ViewModel = vmb;
        // Each helper builds its own WorkingDataSet from the view model's client context.
        WorkingDataSet = new WorkingDataSet(ViewModel.ClientContext);

        _canEditConstraints = canEditConstraints;
        _hasFunctionManageLowerAndUpperLimits = hasFunctionManageLowerAndUpperLimits;
        _hasFunctionShowPrices = hasFunctionShowPrices;
        _controller = controller;
        _hasFunctionColumnRootMinMax = hasFunctionColumnRootMinMax;
        _solverModelOptimizationType = solverModelOptimizationType;
    }

    /// <summary>
    /// True only when the override name equals OnBatchWeight, so a null override counts as not on
    /// batch weight; relative columns then use the Batch tokens instead of the Percentage tokens.
    /// </summary>
    public bool IsToBatchWeight()
    {
        return Entity.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
    }

    /// <summary>
    /// Builds a grid for one constraint type. It adds the fixed material and amount columns, then
    /// one numbered column for each constraint of that type, and limits the rows to material rows
    /// of that type that also pass the caller's filter.
    /// </summary>
    public NorrorelGridContext<InternalMaterialConstraintRow> CreateInternalConstraintsContext(BestmixInternalMaterialConstraintType extraConstraintType, NorrorelTranslateToken headerToken, NorrorelTranslateToken removeToken, NorrorelUserSettingKey gridSettingKey, NorrorelFilter<InternalMaterialConstraintRow> additionalRowFilter, int compositionDecimals, FormulaOpenedFrom formulaOpenedFrom, bool IsConsolidated)
    {
        // DM and reference columns appear unless the formula was opened from product creation or a
        // product; this local value, not the _hasFunctionShowPrices field, decides these columns.
        var hasFunctionShowPrices = !formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product);

        var ctx = new NorrorelGridContext<InternalMaterialConstraintRow>
        {
            ShowAutoFilterRow = false,
            CustomSortHandler = new BestmixFixedItemsSortHandler()
        };

        ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);

        // The site and recipe version columns are only added for MainSum and MainRatio grids.
        if (extraConstraintType.Name == BestmixInternalMaterialConstraintType.MainSum.Name ||
            extraConstraintType.Name == BestmixInternalMaterialConstraintType.MainRatio.Name)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.RecipeVersion, false).WithIsOneWayBinding();
        }

        if (ViewModelBase.ApplicationServices != null)
        {
            var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
            // A non-consolidated formula shows the hidden status column when either recipe
            // statuses or statuses are in use; a consolidated formula shows it only when
            // UseStatuses is set.
            if ((!IsConsolidated && (applicationSettings.UseRecipeStatuses || applicationSettings.UseStatuses)) || (IsConsolidated && applicationSettings.UseStatuses))
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }
        }

        if (Entity.FormulateAsConcentrate)
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate, false).WithIsSortable(false);
        }

        // Recipes and products label the weight as ingoing weight, and other formulas use plain
        // weight; the unit description fills the token parameter and is empty when no unit system
        // or composition unit is present.
        var unitToken = Entity is Recipe || Entity is Product ? BestmixToken.Field_IngoingWeight_Unit : BestmixToken.Field_Weight_Unit;
        var weightUnit = WorkingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        ctx.AddFieldNumeric(unitToken.WithParams(weightUnit), x => x.VisualAmountAbsolute, numberOfDecimals: compositionDecimals);

        if (hasFunctionShowPrices)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(weightUnit), x => x.VisualAmountAbsoluteDM, numberOfDecimals: compositionDecimals);
            var value = Entity.ReferenceNutrientAnalysisValue;
            var nutrientDecimals = Entity.HasAbsoluteComposition ? value?.NutrientDisplayFormatter?.AbsoluteNumberOfDecimals : value?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
            ctx.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.VisualAmountAbsoluteRef, numberOfDecimals: nutrientDecimals)
                .IsHiddenColumn = Entity.HasInvalidReferenceNutrientAndValue;
        }

        var hasBatchComposition = IsToBatchWeight();
        ctx.AddFieldNumeric(hasBatchComposition ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.VisualAmountPercentage, numberOfDecimals: compositionDecimals);
        if (hasFunctionShowPrices)
        {
            ctx.AddFieldNumeric(hasBatchComposition ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM, x => x.VisualAmountPercentageDM, numberOfDecimals: compositionDecimals);
            ctx.AddFieldNumeric(hasBatchComposition ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef, x => x.VisualAmountPercentageRef, numberOfDecimals: compositionDecimals)
                .IsHiddenColumn = Entity.HasInvalidReferenceNutrientAndValue;
        }

        // The concentrate amount column is only added to sum grids of formulas that are formulated
        // as a concentrate.
        if (Entity.FormulateAsConcentrate && BestmixInternalMaterialConstraintType.IsSum(extraConstraintType))
        {
            ctx.AddFieldNumeric(hasBatchComposition ? BestmixToken.Field_BatchConcentrate : BestmixToken.Field_AmountConcentrate, x => x.VisualAmountPercentageConcentrate, numberOfDecimals: compositionDecimals);
        }

        // Marks every column added so far as fixed; the constraint columns added below are not
        // marked.
        ctx.GridFields.ForEach(x => x.IsFixed = true);

        // Only constraints of the requested type take a number. For example, three MainSum
        // constraints mixed among other types get headers 1, 2 and 3 in list order.
        int headerDigit = 1;
        if (!Entity.InternalMaterialConstraints.IsNullOrEmpty())
        {
            foreach (var internalMaterialConstraint in Entity.InternalMaterialConstraints)
            {
                if (internalMaterialConstraint.ExtraConstraintType == extraConstraintType)
                {
                    SetInternalConstraintColumn(extraConstraintType, headerToken.WithParams(headerDigit++), ctx, internalMaterialConstraint, removeToken);
                }
            }
        }

        // A delegate rather than the collection itself, so the grid reads whatever the property
        // holds at that moment, including a collection first created later in
        // SetInternalConstraintRows.
        ctx.DynamicItems = () => InternalMaterialConstraintRows;

        // The rows are combined with AND: the caller's filter, material rows only, and the
        // matching constraint type name. Rows of other types in the shared collection are
        // therefore left out of this grid.
        ctx.FixedFilter = new NorrorelFilter<InternalMaterialConstraintRow>(NorrorelBooleanOperator.And,
            additionalRowFilter,
            new NorrorelFilter<InternalMaterialConstraintRow>(x => x.IsMaterial, NorrorelFilterOperator.Equals, true),
            new NorrorelFilter<InternalMaterialConstraintRow>(x => x.ExtraConstraintTypeName, NorrorelFilterOperator.Equals, extraConstraintType.Name));
        ctx.EnableCustomRowColoring = true;
        // Column settings are stored under gridSettingKey and created on first use.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(gridSettingKey);
        ctx.ShowFooter = false;
        return ctx;
    }

    /// <summary>
    /// Adds one column keyed by the constraint's DomainKey. For each row, the cell's value, data
    /// type and list values come from that row's VisualValuesDic entry under the key, and its
    /// decimals come from the row itself. Every displayed row must therefore hold an entry for the
    /// key, or the lookup throws.
    /// </summary>
    public void SetInternalConstraintColumn<T>(BestmixInternalMaterialConstraintType extraConstraintType, NorrorelTranslateToken headerToken,
        NorrorelGridContext<T> ctx, InternalMaterialConstraint internalMaterialConstraint, 
        NorrorelTranslateToken removeToken) where T : IInternalMaterialConstraintRow
    {
        // The key is copied into a local so the lambdas below look cells up by key on every read
        // instead of holding on to row values.
        string domainKey = internalMaterialConstraint.DomainKey;

        // The decorator runs once for each cell, and the expression list names the constraint
        // properties it reads. Dynamic user settings are keyed by the constraint Id, so per-column
        // settings stay with the constraint.
        var field = ctx.AddFieldVariableType(domainKey, headerToken,
                x => x.VisualValuesDic[domainKey].VisualValue,
                x => x.VisualValuesDic[domainKey].DataType,
                x => x.VisualValuesDic[domainKey].ListValues,
                        x => x.NumberOfDecimals,
                isEditable: _canEditConstraints,
                onGridCellUserEdited: arg => OnInternalConstraintValueEdited(arg, internalMaterialConstraint))
            .WithDecorator<IInternalMaterialConstraintRow>(x => InternalMaterialRestrictionsDecorator(x, domainKey),
                new Expression<Func<IInternalMaterialConstraintRow, object>>[]
                {
                    x => x.InternalMaterialConstraintsDic[domainKey].VisualMinimum,
                    x => x.InternalMaterialConstraintsDic[domainKey].VisualMaximum,
                    x => x.InternalMaterialConstraintsDic[domainKey].VisualLowerLimit,
                    x => x.InternalMaterialConstraintsDic[domainKey].VisualUpperLimit,
                    x => x.InternalMaterialConstraintsDic[domainKey].VisualRootMinimum,
                    x => x.InternalMaterialConstraintsDic[domainKey].VisualRootMaximum,
                    x => x.InternalMaterialConstraintsDic[domainKey].NumberUsed,
                    x => x.InternalMaterialConstraintsDic[domainKey].VisualAmountOnType
                })
            .WithSimpleLookUp(true)
            .WithAllowNullInputBindingPath("CanSetNull")
            .WithHasDynamicUserSetting(new[] { internalMaterialConstraint.Id.ToString() });

        // The remove button exists only for editable grids; its second delegate ties the button to
        // the user holding Read data permission on the entity.
        if (_canEditConstraints)
        {
            // Add function for removing the ingredient constraint
            var removeMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(removeToken, NorrorelImage.IgnoreValue, ViewModel.CommandBuilder.CreateAsync(async () =>
                    {
                        // The field itself is passed so the removal can find its constraint
                        // through the field's header token name.
                        await InternalConstraintRemove(extraConstraintType, ctx, field);
                    }), () => ViewModel.Permissions.HasDataPermission(Entity, Norrorel.Framework.Enums.EntityPermission.Read)),
            };

            field.HeaderButtons = removeMenuItems;
        }

        // Constraint columns cannot be sorted, and each cell's read-only state follows its row's
        // IsReadOnly.
        field.IsSortable = false;
        field.WithDynamicIsReadonly<T>(x => x.IsReadOnly);
    }

    /// <summary>
    /// The shared function adds the constraint and returns fresh rows. The rows are loaded first,
    /// because the new column reads their dictionaries. The last constraint in the entity's list is
    /// then taken as the new one.
    /// </summary>
    public async Task AddMaterialConstraint<T>(BestmixInternalMaterialConstraintType extraConstraintType, NorrorelTranslateToken headerToken,
        NorrorelGridContext<T> ctx, NorrorelTranslateToken removeToken, int? nutrientId = null) where T : IInternalMaterialConstraintRow
    {
        var outp = await ViewModel.ExecuteSharedFunction<TFormula>(
            SharedFunction.FormulaInternalMaterialConstraintAddNew,
            Entity,
            new FunctionArgument()
                .WithEnum(extraConstraintType)
                .WithString(_controller.TranslatedEnumHelper.Token)
                .WithInt(nutrientId));
        SetInternalConstraintRows(outp);

        var internalMaterialConstraint = Entity.InternalMaterialConstraints.Last();

        // Without a nutrient id, the header number is the count of constraints whose
        // DomainSubTypeName matches the type; for example, adding a third sum constraint gives
        // header 3. With a nutrient id, the caller's token is used unchanged.
        if (nutrientId == null)
        {
            var num = Entity.InternalMaterialConstraints.Count(x => x.DomainSubTypeName == extraConstraintType.Name);
            headerToken = headerToken.WithParams(num);
        }

        SetInternalConstraintColumn(extraConstraintType, headerToken, ctx, internalMaterialConstraint, removeToken);
        
        // The controller is notified only after the column has been added.
        _controller.OnMaterialConstraintEdited(Entity, SingleFormulaChanges.None);
    }

    /// <summary>
    /// Asks for confirmation first; closing the box gives null, which GetValueOrDefault treats as
    /// No, and then nothing is removed and the controller is not notified.
    /// </summary>
    private async Task InternalConstraintRemove<T>(BestmixInternalMaterialConstraintType extraConstraintType, NorrorelGridContext<T> ctx, NorrorelGridField field) where T : IInternalMaterialConstraintRow
    {
        if (field != null && ViewModel.DialogProvider.ShowMessageBox(ViewModel, 
                BestmixToken.MsgBox_RemoveSelectedInternalIngredientConstraint.WithParams(field.Token), 
                BestmixToken.MsgBox_RemoveSelectedInternalIngredientConstraintTitle.WithParams(field.Token), 
                Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo, 
                Norrorel.Framework.Frontend.Enums.MsgBoxImage.Question).GetValueOrDefault())
        {
            // The constraint is found through the field's header token name, and its Id is passed
            // to the shared function as the domain key.
            var internalMaterialConstraint = GetInternalMaterialConstraint(field);
            var outp = await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaInternalMaterialConstraintRemove,
                Entity,
                new FunctionArgument()
                .WithEnum(extraConstraintType)
                .WithDomainKey(internalMaterialConstraint.Id.ToString())
                .WithString(_controller.TranslatedEnumHelper.Token));
            SetInternalConstraintRows(outp);

            // Rows are reloaded before the column is dropped, so the remaining columns only read
            // rows that match the constraints left on the server.
            ctx.GridFields.Remove(field);

            // NorrorelGridField.Token.TokenTranslatedValue does NOT raise NotifyPropertyChanged so it is needed to set again
            if (extraConstraintType.Name != BestmixInternalMaterialConstraintType.MainNutrientContribution.Name)
            {
                // The remaining variable-type columns are renumbered from 1; for example, removing
                // column 2 of 3 relabels the old column 3 as 2. Nutrient contribution headers keep
                // their labels.
                int headerDigit = 0;
                foreach (var gridField in ctx.GridFields.Where(x => x.FieldType == NorrorelGridFieldType.VariableType))
                {
                    gridField.Token.TokenTranslatedValue = gridField.Token.WithParams(++headerDigit).TokenTranslatedValue;
                }
            }

            _controller.OnMaterialConstraintEdited(Entity, SingleFormulaChanges.None);
        }
    }

    /// <summary>
    /// Warning, can find nothing. 
    /// </summary>
    private InternalMaterialConstraint GetInternalMaterialConstraint(NorrorelGridField field)
    {
        if (field == null || Entity == null)
        {
            return null;
        }
        // Treats the field's HeaderTokenName as the constraint's domain key and looks it up in the
        // entity's constraint list.
        var headerDomainKey = field.HeaderTokenName;
        return Entity.InternalMaterialConstraints.GetByDomainKey(headerDomainKey);
    }

    /// <summary>
    /// Builds a cell's restriction marks from the column's constraint, which is looked up in the
    /// row's shared constraint dictionary. Minimum, maximum, lower and upper limits, root limits
    /// and the current optimization type are passed; all other positional arguments of
    /// RestrictionsDecoratorArg are left null or false.
    /// </summary>
    private NorrorelGridCellDecoration InternalMaterialRestrictionsDecorator(RowCellValue x, string domainKey)
    {
        var row = (IInternalMaterialConstraintRow)x.CurrentRow;
        InternalMaterialConstraint rxs = row.InternalMaterialConstraintsDic[domainKey];

        var min = rxs?.VisualMinimum;
        var max = rxs?.VisualMaximum;
        var lowerLimit = rxs?.VisualLowerLimit;
        var upperLimit = rxs?.VisualUpperLimit;
        var rootMin = rxs?.VisualRootMinimum;
        var rootMax = rxs?.VisualRootMaximum;
        // MainComb constraints show NumberUsed as the amount, while every other type shows
        // VisualAmountOnType.
        var amountOnType = rxs.ExtraConstraintType.Name == BestmixInternalMaterialConstraintType.MainComb.Name ? rxs?.NumberUsed is { } numberUsed ? numberUsed: null : rxs?.VisualAmountOnType;

        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
            row.FieldName, min, max, lowerLimit, upperLimit, amountOnType, row, null, null, null, null, null, null, null, false, null, null, null, null, false, null, false, null, false, true, null, null, rootMin, rootMax, _solverModelOptimizationType, null, null, null, false));
    }

    /// <summary>
    /// Later decorations use the new type; decorations already built are not rebuilt here.
    /// </summary>
    public void SetSolverModelOptimizationType(OptimizationType solverModelOptimizationType)
	{
        _solverModelOptimizationType = solverModelOptimizationType;
	}

    /// <summary>
    /// Loads rows from a shared function response. A failed response leaves the current rows
    /// untouched. A successful one is deserialized, adjusted for permissions and price visibility,
    /// and then replaces the current rows.
    /// </summary>
    public void SetInternalConstraintRows(FunctionResponse response)
    {
        if (response.Success)
        {
            var result = response.Result.Json.FromJson<InternalMaterialConstraintRowCollection>();

            result.ForEach(x => 
            { 
                // Each row is given the top-level formula before any filtering happens.
                x.TopLevelFormula = Entity;

                if (!_hasFunctionManageLowerAndUpperLimits)
                {
                    if(x.FieldName == "VisualLowerLimit" || x.FieldName == "VisualUpperLimit")
                    {
                        x.IsReadOnlyByPermissions = true;
                    }
                }

                if (!_hasFunctionColumnRootMinMax)
                {
                    if (x.FieldName == "VisualRootMinimum" || x.FieldName == "VisualRootMaximum")
                    {
                        x.IsReadOnlyByPermissions = true;
                    }
                }
            });

            // Cost rows are removed before the empty check, so a result that held only cost rows
            // counts as empty.
            if (!_hasFunctionShowPrices)
            {
                result.RemoveAll(x => x.FieldName == "VisualCostFrom" || x.FieldName == "VisualCostTill" || x.FieldName == "VisualCostUnit");
            }

            // An empty result leaves the existing rows as they were instead of clearing them.
            if (result.FirstOrDefault() != null)
            {
                // The first load creates the collection; later loads clear and refill the same
                // instance, so anything already holding it sees the new rows.
                if (this.InternalMaterialConstraintRows == null)
                {
                    this.InternalMaterialConstraintRows = new InternalMaterialConstraintRowCollection();
                }
                else
                {
                    this.InternalMaterialConstraintRows.Clear();
                }

                var compositionWeightUnitDescription = WorkingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription;
                result.ForEach(x =>
                {
                    x.CompositionWeightUnitDescription = compositionWeightUnitDescription;
                });

                this.InternalMaterialConstraintRows.AddRange(result);

                // One dictionary of the entity's constraints, keyed by domain key, is shared by
                // all rows. ToDictionary throws if two constraints have the same domain key.
                var constraintsDic = Entity.InternalMaterialConstraints.ToDictionary(x => x.DomainKey);
                foreach (var row in result)
                {
                    //to make access a lot faster
                    row.InternalMaterialConstraintsDic = constraintsDic;
                    // Each row's visual values are indexed by the domain key of their constraint;
                    // a duplicate key in one row throws.
                    row.VisualValuesDic = row.VisualValues.ToDictionary(x => x.DomainKey);
                }

                // Decimals are set last, after every row has its dictionaries.
                this.InternalMaterialConstraintRows.ForEach(GetNrOfDecimals);
            }
        }
    }

    /// <summary>
    /// MainComb rows get 0 decimals. Other rows use the price decimals for the cost unit token,
    /// OnRefNrOfDecimals (4) for the absolute reference token, and the controller's composition
    /// decimals for everything else. The type check compares against the member name MainComb.
    /// </summary>
    private void GetNrOfDecimals(InternalMaterialConstraintRow row)
    {
        row.NumberOfDecimals = row.ExtraConstraintTypeName == nameof(BestmixInternalMaterialConstraintType.MainComb) ? 0 : row.TokenName switch
        {
            nameof(BestmixToken.Field_CostUnit) => _controller.PriceValuesDecimals,
            nameof(BestmixToken.Field_AbsoluteRef) => OnRefNrOfDecimals,
            _ => _controller.CompositionDecimals,
        };
    }

    /// <summary>
    /// Sends a cell edit to the handler for its case. On material rows, MainComb constraints go to
    /// the combination handler and all other types go to the factor handler. Non-material rows go
    /// to the value handler. The controller is notified afterwards in every case, even when the row
    /// is not a constraint row.
    /// </summary>
    private async Task OnInternalConstraintValueEdited(RowCellValue arg, InternalMaterialConstraint internalMaterialConstraint)
    {
        if (arg.CurrentRow is IInternalMaterialConstraintRow row)
        {
            if (row.IsMaterial)
            {
                if (internalMaterialConstraint.ExtraConstraintType.Name == BestmixInternalMaterialConstraintType.MainComb.Name)
                {
                    await InternalMainConstraintCombChanged(arg, internalMaterialConstraint);
                }
                else
                {
                    if (BestmixInternalMaterialConstraintType.IsSum(internalMaterialConstraint.ExtraConstraintTypeName) || BestmixInternalMaterialConstraintType.IsNutrientContribution(internalMaterialConstraint.ExtraConstraintTypeName))
                    {
                        // A value that is not a boxed double, including a cleared cell, becomes
                        // null here.
                        var cellValue = arg.CellValue as double?;

                        // For sum and nutrient contribution constraints, the limit named by the
                        // row's FieldName is copied onto the local constraint object before the
                        // factor is sent. Any other field name leaves the constraint unchanged.
                        switch (row.FieldName)
                        {
                            case nameof(InternalMaterialConstraint.VisualMinimum):
                                internalMaterialConstraint.VisualMinimum = cellValue;
                                break;
                            case nameof(InternalMaterialConstraint.VisualMaximum):
                                internalMaterialConstraint.VisualMaximum = cellValue;
                                break;
                            case nameof(InternalMaterialConstraint.VisualLowerLimit):
                                internalMaterialConstraint.VisualLowerLimit = cellValue;
                                break;
                            case nameof(InternalMaterialConstraint.VisualUpperLimit):
                                internalMaterialConstraint.VisualUpperLimit = cellValue;
                                break;
                            case nameof(InternalMaterialConstraint.VisualRootMinimum):
                                internalMaterialConstraint.VisualRootMinimum = cellValue;
                                break;
                            case nameof(InternalMaterialConstraint.VisualRootMaximum):
                                internalMaterialConstraint.VisualRootMaximum = cellValue;
                                break;
                            default:
                                break;
                        }

                    }

                    await InternalMaterialConstraintFactorChanged(arg, internalMaterialConstraint);
                }
            }
            else
            {
                await OnInternalMaterialConstraintValueEdited(arg, internalMaterialConstraint);
            }
        }

        _controller.OnMaterialConstraintEdited(Entity, SingleFormulaChanges.None);
    }

    /// <summary>
    /// Handles edits on non-material rows, where the row's FieldName says which constraint property
    /// was edited. A type change sends the chosen type, any other field sends a number, and then
    /// the calculated cells of the other rows are refreshed.
    /// </summary>
    private async Task OnInternalMaterialConstraintValueEdited(RowCellValue arg, InternalMaterialConstraint internalMaterialConstraint)
    {
        if (arg.CurrentRow is InternalMaterialConstraintRow row)
        {
            var domainKey = internalMaterialConstraint.DomainKey;

            switch (row.FieldName)
            {
                case nameof(InternalMaterialConstraint.ConstraintTypeName):
                    // The list value's Value string is resolved to an extra constraint type by
                    // name.
                    var extraConstraintListValue = (ExtraConstraintListValue)arg.CellValue;
                    await ViewModel.ExecuteSharedFunction<TFormula>(
                        SharedFunction.FormulaSetInternalConstraintType,
                        Entity,
                        new FunctionArgument()
                            .WithEnum(BestmixFormulaExtraMaterialConstraintType.GetByName(extraConstraintListValue.Value as string))
                            .WithDomainKey(domainKey));
                    break;
                default:
                    // Doubles pass through and ints are widened; any other value, including null,
                    // is sent as null.
                    double? cellValue = null;
                    if (arg.CellValue is double cellValueDouble)
                    {
                        cellValue = cellValueDouble;
                    }
                    else if (arg.CellValue is int cellValueInt)
                    {
                        cellValue = cellValueInt;
                    }
                    await ViewModel.ExecuteSharedFunction<TFormula>(
                        SharedFunction.FormulaSetInternalConstraintValue,
                        Entity,
                        new FunctionArgument()
                            .WithString(row.FieldName)
                            .WithDouble(cellValue)
                            .WithDomainKey(domainKey));
                    break;
            }

            UpdateCalculatedValues(internalMaterialConstraint.ExtraConstraintType, domainKey);
        }
    }

    /// <summary>
    /// Sends the edited factor along with the constraint Id, type name, material id, material type
    /// and concentrate flag. Only sum and nutrient contribution constraints have their calculated
    /// cells refreshed afterwards.
    /// </summary>
    private async Task InternalMaterialConstraintFactorChanged(RowCellValue arg, InternalMaterialConstraint internalMaterialConstraint)
    {
        if (arg.CurrentRow is InternalMaterialConstraintRow row)
        {
            var cellValue = (double?)arg.CellValue;

            await ViewModel.ExecuteSharedFunction<TFormula>(
                SharedFunction.FormulaSetInternalMaterialConstraintFactor,
                Entity,
                new FormulaSetInternalMaterialConstraintFactorArg(
                    internalMaterialConstraint.Id,
                    internalMaterialConstraint.ExtraConstraintType.Name,
                    row.MaterialId,
                    row.MaterialTypeName,
                    row.IsConcentrate,
                    cellValue));

            if (BestmixInternalMaterialConstraintType.IsSum(internalMaterialConstraint.ExtraConstraintTypeName) ||
                BestmixInternalMaterialConstraintType.IsNutrientContribution(internalMaterialConstraint.ExtraConstraintTypeName))
            {
                UpdateCalculatedValues(internalMaterialConstraint.ExtraConstraintType, internalMaterialConstraint.DomainKey);
            }
        }
    }

    /// <summary>
    /// Reads the constraint again from the entity after the shared function has updated it. For
    /// every row of the same type, it writes the matching calculated amount into that row's cell
    /// for this constraint, choosing the amount by the row's TokenName. Rows with any other token
    /// are left unchanged.
    /// </summary>
    private void UpdateCalculatedValues(BestmixInternalMaterialConstraintType extraConstraintType, string domainKey)
    {
        var internalMaterialConstraint = Entity.InternalMaterialConstraints.GetByDomainKey(domainKey);

        // Update other values in grid based on recalculated internal constraint 
        foreach (var otherInternalMaterialConstraintRow in InternalMaterialConstraintRows
                     .Where(x => x.ExtraConstraintTypeName == extraConstraintType.Name))
        {
            // Each row of this type must hold a cell for the constraint's domain key; a missing
            // entry throws.
            var valueToChange = otherInternalMaterialConstraintRow.VisualValuesDic[internalMaterialConstraint.DomainKey];
            var tokenName = otherInternalMaterialConstraintRow.TokenName;

            // Absolute
            if (tokenName == BestmixToken.Field_Weight_Unit.Name || tokenName == BestmixToken.Field_IngoingWeight_Unit.Name)
            {
                valueToChange.VisualValue = internalMaterialConstraint.VisualAmountAbsolute;
            }
            else if (tokenName == BestmixToken.Field_UnitDM.Name)
            {
                valueToChange.VisualValue = internalMaterialConstraint.VisualAmountAbsoluteDM;
            }
            else if (tokenName == BestmixToken.Field_AbsoluteRef.Name)
            {
                valueToChange.VisualValue = internalMaterialConstraint.VisualAmountAbsoluteRef;
            }
            // Relative
            else if (tokenName == BestmixToken.Field_Percentage.Name || tokenName == BestmixToken.Field_Batch.Name || tokenName == BestmixToken.Field_Contribution.Name)
            {
                valueToChange.VisualValue = internalMaterialConstraint.VisualAmountPercentage;
            }
            else if (tokenName == BestmixToken.Field_PercentageDM.Name || tokenName == BestmixToken.Field_BatchDM.Name)
            {
                valueToChange.VisualValue = internalMaterialConstraint.VisualAmountPercentageDM;
            }
            else if (tokenName == BestmixToken.Field_PercentageRef.Name || tokenName == BestmixToken.Field_BatchRef.Name)
            {
                valueToChange.VisualValue = internalMaterialConstraint.VisualAmountPercentageRef;
            }
            else if (tokenName == BestmixToken.Field_AmountConcentrate.Name || tokenName == BestmixToken.Field_BatchConcentrate.Name)
            {
                valueToChange.VisualValue = internalMaterialConstraint.VisualAmountPercentageConcentrate;
            }
            else if (tokenName == BestmixToken.Field_AmountType.Name)
            {
                valueToChange.VisualValue = internalMaterialConstraint.VisualAmountOnType;
            }
            else if (tokenName == BestmixToken.Field_CostUnit.Name)
            {
                // Cost rows show a value only in the edited constraint's column; the cost rows'
                // other constraint columns are cleared.
                UpdateCurrentAndClearSensitivityForOtherConstraints(domainKey, otherInternalMaterialConstraintRow, internalMaterialConstraint.VisualCostUnit);
            }
            else if (tokenName == BestmixToken.Field_From.Name)
            {
                UpdateCurrentAndClearSensitivityForOtherConstraints(domainKey, otherInternalMaterialConstraintRow, internalMaterialConstraint.VisualCostFrom);
            }
            else if (tokenName == BestmixToken.Field_Till.Name)
            {
                UpdateCurrentAndClearSensitivityForOtherConstraints(domainKey, otherInternalMaterialConstraintRow, internalMaterialConstraint.VisualCostTill);
            }
        }
    }

    /// <summary>
    /// Sets the row's cell for domainKey to the value and every other cell in the row to null. For
    /// example, with keys A, B and C and an edit on B, A and C become null and B shows the value.
    /// </summary>
    private void UpdateCurrentAndClearSensitivityForOtherConstraints(string domainKey, InternalMaterialConstraintRow row, double? sensitivityValue)
    {
        foreach (var dkey in row.VisualValuesDic.Keys)
        {
            var value = row.VisualValuesDic[dkey];
            value.VisualValue = dkey == domainKey ? sensitivityValue : null;
        }
    }

    private async Task InternalMainConstraintCombChanged(RowCellValue arg, InternalMaterialConstraint internalMaterialConstraint)
    {
        if (arg.CurrentRow is InternalMaterialConstraintRow row)
        {
            // A cleared checkbox (null) is sent as false.
            var cellValue = (bool?)arg.CellValue ?? false;

            await ViewModel.ExecuteSharedFunction<TFormula>(
                 SharedFunction.FormulaSetInternalMaterialConstraintComb,
                 Entity,
                 new FormulaSetInternalMaterialConstraintCombArg(
                    internalMaterialConstraint.Id,
                     internalMaterialConstraint.ExtraConstraintType.Name,
                     row.MaterialId,
                     row.MaterialTypeName,
                     row.IsConcentrate,
                     cellValue));

            UpdateCalculatedMainCombValues(internalMaterialConstraint.DomainKey);
        }
    }

    /// <summary>
    /// Updates the count of materials used for this constraint. First requires a row whose token is
    /// Field_MaterialsUsed and throws when there is none.
    /// </summary>
    private void UpdateCalculatedMainCombValues(string domainKey)
    {
        var internalMaterialConstraint = Entity.InternalMaterialConstraints.GetByDomainKey(domainKey);

        var valueToChange = InternalMaterialConstraintRows.First(x => x.TokenName == NorrorelTranslateToken.Field_MaterialsUsed.Name).VisualValuesDic[internalMaterialConstraint.DomainKey];
        valueToChange.VisualValue = internalMaterialConstraint.NumberUsed;
    }
}

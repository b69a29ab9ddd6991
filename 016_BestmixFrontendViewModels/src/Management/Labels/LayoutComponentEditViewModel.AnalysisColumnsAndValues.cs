/*
 * Builds the analysis column-order grid and the analysis value settings form for the layout
 * component editor, and handles their change callbacks. Every callback writes straight into
 * LayoutSettingsAnalysis, the analysis part of the edited entity. PopulateColumnOrdersAnalysis
 * fills ColumnOrders, which the grid uses as its item list, and then passes the grid context
 * stored in AnalysisColumnOrderGridContext to ApplyNewColumnOrderSequencers. Dynamic lambdas on
 * the form read AnalysisVolumeUnitIsVisible and FilteredUnits each time they are evaluated, so the
 * handlers raise property change notices or replace FilteredUnits to update the form.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>,
                                    IHasTabIndexValidation,
                                    IHasVersionLinkedToProduct,
                                    IHasIncludedProductionOrders
{
    #region AnalysisColumnOrder

    private NorrorelGridContext<LayoutComponentColumnOrder> BuildAnalysisColumnOrderGridContext()
    {
        var context = new NorrorelGridContext<LayoutComponentColumnOrder>();

        // Each column turns off sorting and moving, so row order changes only by drag and drop and
        // the column layout stays fixed.
        context.AddFieldLabel(BestmixToken.Field_Field, x => x.FieldName).WithIsSortable(false).WithAllowMoving(false);
        context.AddFieldCheckBox(NorrorelTranslateToken.Field_Show, x => x.Show, true, null, true, AnalysisColumnOrderShowCheckBoxChanged).WithIsSortable(false).WithAllowMoving(false);
        context.AddFieldEnumLookup(BestmixToken.Field_Alignment, x => x.AlignmentEnum, NorrorelAlignment.GetGridFieldAlignments()).WithIsSortable(false).WithAllowMoving(false);
        context.AddFieldNumericInt(BestmixToken.Field_WidthInPixels, x => x.Width, true).WithIsSortable(false).WithAllowMoving(false);

        // The grid control moves the dragged row itself and updates its position right away, and
        // the handlers below react around that move.
        context.DragDropMode = NorrorelGridDragDropMode.DragDropReorder;
        context.DragDropRelocationHandledByGridControl = true;
        context.ImmediateUpdateRowPosition = true;
        // The lambda reads the AnalysisColumnOrderGridContext property when a drag starts, not the
        // local context, so it works on whatever context that property holds at that time.
        context.ItemsStartDrag = () => ColumnOrderStartDrag(AnalysisColumnOrderGridContext); 
        context.ItemsDropping = ColumnOrderDropping;
        context.ItemsAfterDropped = ColumnOrderAfterDropped;
        context.Items = ColumnOrders;
        context.ShowAutoFilterRow = false;
        context.ShowFooter = false;
        context.EnableColumnMenu = false;
        context.AllowColumnFiltering = false;
        // The grid's layout is kept per user under this setting key.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LayoutComponent_Edit_AnalysisColumnOrderGrid);

        return context;
    }

    private void PopulateColumnOrdersAnalysis()
    {
        var orders = new List<LayoutComponentColumnOrder>();

        // Field names are set from translated tokens on each call, so the Field column shows the
        // labels in the current language.
        LayoutSettingsAnalysis.DescriptionColumnOrder.FieldName = NorrorelTranslateToken.Field_Description.TokenTranslatedValue;
        LayoutSettingsAnalysis.ValueColumnOrder.FieldName = NorrorelTranslateToken.Field_Value.TokenTranslatedValue;
        LayoutSettingsAnalysis.GuaranteedMinimumColumnOrder.FieldName = BestmixToken.Field_GuaranteedMinimum.TokenTranslatedValue;
        LayoutSettingsAnalysis.GuaranteedMaximumColumnOrder.FieldName = BestmixToken.Field_GuaranteedMaximum.TokenTranslatedValue;
        LayoutSettingsAnalysis.EndProductValueColumnOrder.FieldName = BestmixToken.Field_EndProductValue.TokenTranslatedValue;
        LayoutSettingsAnalysis.MinimumColumnOrder.FieldName = BestmixToken.Field_Minimum.TokenTranslatedValue;
        LayoutSettingsAnalysis.MaximumColumnOrder.FieldName = BestmixToken.Field_Maximum.TokenTranslatedValue;
        LayoutSettingsAnalysis.TargetColumnOrder.FieldName = BestmixToken.Field_Target.TokenTranslatedValue;
        LayoutSettingsAnalysis.UnitColumnOrder.FieldName = BestmixToken.Field_Unit.TokenTranslatedValue;

        orders.Add(LayoutSettingsAnalysis.DescriptionColumnOrder);

        // Guaranteed analysis in two columns replaces the single Value row with a minimum row and
        // a maximum row: eight rows in that case against seven otherwise.
        if (LayoutSettingsAnalysis.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
        {
            orders.Add(LayoutSettingsAnalysis.GuaranteedMinimumColumnOrder);
            orders.Add(LayoutSettingsAnalysis.GuaranteedMaximumColumnOrder);
        }
        else
        {
            orders.Add(LayoutSettingsAnalysis.ValueColumnOrder);
        }

        orders.Add(LayoutSettingsAnalysis.EndProductValueColumnOrder);
        orders.Add(LayoutSettingsAnalysis.MinimumColumnOrder);
        orders.Add(LayoutSettingsAnalysis.MaximumColumnOrder);
        orders.Add(LayoutSettingsAnalysis.TargetColumnOrder);
        orders.Add(LayoutSettingsAnalysis.UnitColumnOrder);

        ColumnOrders.Clear();
        // Sorting by each column's stored Sequence makes the shown order follow the saved
        // settings, not the order in which rows were added above.
        ColumnOrders.AddRange(orders.OrderBy(x => x.Sequence));

        ApplyNewColumnOrderSequencers(AnalysisColumnOrderGridContext);
    }

    private void AnalysisColumnOrderShowCheckBoxChanged(bool show)
    {
        // This chained assignment gives one Show value to every listed column regardless of which
        // row's checkbox was ticked. The guaranteed minimum and maximum columns join in while
        // they are listed, that is when guaranteed analysis prints in two columns.
        LayoutSettingsAnalysis.DescriptionColumnOrder.Show = 
        LayoutSettingsAnalysis.ValueColumnOrder.Show = 
        LayoutSettingsAnalysis.UnitColumnOrder.Show = 
        LayoutSettingsAnalysis.MinimumColumnOrder.Show = 
        LayoutSettingsAnalysis.MaximumColumnOrder.Show = 
        LayoutSettingsAnalysis.TargetColumnOrder.Show = 
        LayoutSettingsAnalysis.EndProductValueColumnOrder.Show = show;
        if (LayoutSettingsAnalysis.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
        {
            LayoutSettingsAnalysis.GuaranteedMinimumColumnOrder.Show =
            LayoutSettingsAnalysis.GuaranteedMaximumColumnOrder.Show = show;
        }
    }

    #endregion AnalysisColumnOrder

    private INorrorelFormContext BuildAnalysisValueSettingsFormContext()
    {
        var context = new NorrorelFormContext<LayoutComponent>();

        // The value lookup is read-only while AnalysisVolumeUnitIsVisible is true.
        // OnCalculateVolumeBaseChanged forces this value when volume base is switched on.
        context.AddFieldEnumLookup(NorrorelTranslateToken.Field_Value, x => x.LayoutSettingsAnalysis.Amounts, NorrorelEnum.GetAll<LayoutComponentAmounts>(), AmountSelected, DisplayWidth.Fixed300)
            .WithDynamicIsReadOnly(() => AnalysisVolumeUnitIsVisible);

        // Weight units come from a lambda over FilteredUnits, so the list the lookup offers
        // changes when SetFilteredUnits replaces that list. Both the button and the lookup route a
        // pick to AnalysisLayoutUnitSelected.
        var weightUnitsContext = GridContextBuilder.CreateLookupEditContext<ListUnit>(() => FilteredUnits).WithSelectFromListButton(AnalysisLayoutUnitSelected);
        // This chained assignment sets all three hide flags to true.
        weightUnitsContext.HideLookupEditValueWhenNoPermission = weightUnitsContext.HideSystemEntities = weightUnitsContext.HideEntitiesBlockedBySecurity = true;
        context.AddFieldLookupedit(BestmixToken.Field_AnalysisWeightUnit, x => x.LayoutSettingsAnalysis.Unit, weightUnitsContext, DisplayWidth.Fixed300, AnalysisLayoutUnitSelected)
            .WithIndentation(25)
            .WithIsRequired(true);

        context.AddFieldCheckBox(BestmixToken.Field_CalculateNutrientValuesOnVolumeBase, x => x.LayoutSettingsAnalysis.CalculateOnVolumeBase, OnCalculateVolumeBaseChanged);
        // Volume units are filtered once, when the form is built, and the lookup keeps that list.
        var filteredVolumeUnits = _availableUnits.Where(x => x.UnitType == BestmixUnitType.VolumeUnit).ToList();
        var volumeUnitsContext = GridContextBuilder.CreateLookupEditContext<ListUnit>(() => filteredVolumeUnits).WithSelectFromListButton(AnalysisLayoutAnalysisVolumeUnitSelected);
        volumeUnitsContext.HideLookupEditValueWhenNoPermission = volumeUnitsContext.HideSystemEntities = volumeUnitsContext.HideEntitiesBlockedBySecurity = true;
        // The volume unit field is shown and required only while AnalysisVolumeUnitIsVisible is
        // true.
        context.AddFieldLookupedit(BestmixToken.Field_AnalysisVolumeUnit, x => x.LayoutSettingsAnalysis.AnalysisVolumeUnit, volumeUnitsContext, DisplayWidth.Fixed300, AnalysisLayoutAnalysisVolumeUnitSelected)
            .WithDynamicIsVisible(() => AnalysisVolumeUnitIsVisible)
            .WithIndentation(25)
            .WithDynamicIsRequired(() => AnalysisVolumeUnitIsVisible);

        context.AddFieldCheckBox(BestmixToken.Field_SpaceBetweenValueAndUnit, x => x.LayoutSettingsAnalysis.SpaceBetweenValueAndUnit);
        context.AddFieldCheckBox(BestmixToken.Field_ShowNutrientsWithValueZero, x => x.LayoutSettingsAnalysis.ShowNutrientsWithValueZero);
        context.AddFieldCheckBox(BestmixToken.Field_ShowNutrientsWithEmptyValues, x => x.LayoutSettingsAnalysis.ShowNutrientsWithEmptyValues);
        // The replacement text for empty values is limited to 60 characters.
        context.AddFieldText(BestmixToken.Field_ReplaceEmptyValuesWith, x => x.LayoutSettingsAnalysis.ReplaceEmptyValuesWith, DisplayWidth.Fixed300)
            .WithMaxLength(60);

        // The form reads Entity through a lambda, so it binds to whatever entity is current and
        // not the one present at build time.
        context.DynamicEntity = () => Entity;

        return context;
    }

    /// <summary>
    /// The flag is stored first because the branch below reads it back. Switching it on sets
    /// Amounts to the Value option and sets the volume unit to the unit system's analysis volume
    /// unit. Switching it off clears that unit to null.
    /// </summary>
    private Task OnCalculateVolumeBaseChanged(bool arg)
    {
        LayoutSettingsAnalysis.CalculateOnVolumeBase = arg;

        if (LayoutSettingsAnalysis.CalculateOnVolumeBase)
        {
            LayoutSettingsAnalysis.Amounts = LayoutComponentAmounts.Value.Name;

            // A working data set is built from the client context only to read the unit system's
            // default analysis volume unit.
            var ds = new WorkingDataSet(ClientContext);

            LayoutSettingsAnalysis.AnalysisVolumeUnitId = ds.UnitSystem.AnalysisVolumeUnitId;
        }
        else
        {
            LayoutSettingsAnalysis.AnalysisVolumeUnitId = null;
        }

        // These notices refresh the Amounts lookup and re-evaluate the read-only, visible and
        // required lambdas that depend on AnalysisVolumeUnitIsVisible.
        NotifyOfPropertyChange("Amounts");
        NotifyOfPropertyChange(nameof(AnalysisVolumeUnitIsVisible));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Clearing the lookup passes null, which is stored as unit id 0.
    /// </summary>
    private Task AnalysisLayoutUnitSelected(ListUnit arg)
    {
        LayoutSettingsAnalysis.UnitId = arg?.Id ?? 0;
        return Task.CompletedTask;
    }
    /// <summary>
    /// As with the weight unit, clearing the selection stores 0 here, while switching volume base
    /// off stores null.
    /// </summary>
    private Task AnalysisLayoutAnalysisVolumeUnitSelected(ListUnit arg)
    {
        LayoutSettingsAnalysis.AnalysisVolumeUnitId = arg?.Id ?? 0;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clearing the nutrient stores null, not 0.
    /// </summary>
    private Task AnalysisLayoutNutrientSelected(ListNutrient arg)
    {
        LayoutSettingsAnalysis.NutrientId = arg?.Id;
        return Task.CompletedTask;
    }

    private Task AmountSelected(string amounts)
    {
        LayoutSettingsAnalysis.Amounts = amounts;
        return Task.CompletedTask;
    }

    /// <summary>
    /// IsNutrientFieldVisible is read after the new base is stored. If it is false, the nutrient is
    /// cleared. The unit list is then filtered again, and the unit is reset to the application's
    /// base weight unit, or 0 if none is set, so a unit chosen under the previous base does not
    /// carry over.
    /// </summary>
    private Task SetNutrientBase(string nutrientBase)
    {
        LayoutSettingsAnalysis.NutrientBase = nutrientBase;

        if (!IsNutrientFieldVisible)
        {
            LayoutSettingsAnalysis.NutrientId = null;
        }

        SetFilteredUnits();

        LayoutSettingsAnalysis.UnitId = _appSettings.BaseUnitWeightId ?? 0;

        // This notice re-evaluates the form parts that depend on the nutrient field's visibility.
        NotifyOfPropertyChange<bool>(() => IsNutrientFieldVisible);

        return Task.CompletedTask;
    }

    private void SetFilteredUnits()
    {
        // With the OnProduct base, weight units and other units are offered. With any other base,
        // only weight units are offered, so a unit with the other-unit type drops out of the
        // lookup.
        FilteredUnits = LayoutSettingsAnalysis.NutrientBase == LayoutComponentNutrientBase.OnProduct.Name
            ? _availableUnits.Where(x => x.UnitType == BestmixUnitType.WeightUnit || x.UnitType == BestmixUnitType.OtherUnit).ToList()
            : _availableUnits.Where(x => x.UnitType == BestmixUnitType.WeightUnit).ToList();
    }
}

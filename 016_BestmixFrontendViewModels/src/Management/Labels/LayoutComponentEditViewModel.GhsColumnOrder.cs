/*
 * Builds the editing grid for the nine GHS column-order rows of a layout component's GHS settings,
 * and the form field for the GHS layout type. PopulateColumnOrdersGhs gives each row a translated
 * field name and adds the rows to ColumnOrders in Sequence order; ColumnOrders is the same
 * collection the grid context displays. Rows are reordered by vertical drag and drop, and header
 * texts are chosen from a library list dialog or cleared. Ticking Show on any row sets Show on all
 * nine rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using BestmixToken = Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
{
    private NorrorelGridContext<LayoutComponentColumnOrder> BuildGhsColumnOrderGridContext()
    {
        // Each column is made unsortable and unmovable, so the grid's only ordering is the row
        // order the user sets by dragging.
        var gridContext = new NorrorelGridContext<LayoutComponentColumnOrder>();
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.FieldName).WithIsSortable(false).WithAllowMoving(false);
        gridContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Show, x => x.Show, true, null, true, GhsColumnOrderShowCheckBoxChanged)
            .WithIsSortable(false).WithAllowMoving(false);
        gridContext.AddFieldEnumLookup(BestmixToken.Field_Alignment, x => x.AlignmentEnum, NorrorelAlignment.GetGridFieldAlignments()).WithIsSortable(false).WithAllowMoving(false);
        gridContext.AddFieldNumericInt(BestmixToken.Field_WidthInPixels, x => x.Width).WithIsSortable(false).WithAllowMoving(false);
        // The cast assumes every row is a GhsLayoutComponentColumnOrder; any other row type would
        // throw here. The cell is one-way bound and becomes read-only per row through
        // IsMultiSelectReadOnly.
        gridContext.AddFieldMultiSelect(BestmixToken.Field_Header, x => ((GhsLayoutComponentColumnOrder)x).Library.DescriptionOrNoDescription,
            CommandBuilder.CreateAsync(SelectTexts), CommandBuilder.CreateAsync(ClearTexts), false)
            .WithIsOneWayBinding(true).WithIsSortable(false).WithAllowMoving(false).
            WithDynamicIsReadonly<GhsLayoutComponentColumnOrder>(x => x.IsMultiSelectReadOnly);

        // Rows move only up or down. The grid relocates them itself and updates row positions
        // immediately, and the three handlers below take part in each drag.
        gridContext.DragDropMode = NorrorelGridDragDropMode.AllowUpOrDown;
        gridContext.DragDropRelocationHandledByGridControl = true;
        gridContext.ImmediateUpdateRowPosition = true;
        // The lambda reads GhsColumnOrderGridContext when a drag starts, not when this context is
        // built.
        gridContext.ItemsStartDrag = () => ColumnOrderStartDrag(GhsColumnOrderGridContext);
        gridContext.ItemsDropping = ColumnOrderDropping;
        gridContext.ItemsAfterDropped = ColumnOrderAfterDropped;
        // The grid shares the ColumnOrders collection, so rows added by PopulateColumnOrdersGhs
        // appear in it.
        gridContext.Items = ColumnOrders;
        gridContext.ShowAutoFilterRow = false;
        gridContext.ShowFooter = false;
        gridContext.EnableColumnMenu = false;
        gridContext.AllowColumnFiltering = false;
        gridContext.ShowEditorButtonsAlways = true;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LayoutComponent_Edit_GHSColumnOrderGrid);
        return gridContext;
    }

    /// <summary>
    /// Only GHS column-order rows open the dialog; any other row object is ignored.
    /// </summary>
    private async Task SelectTexts(object row)
    {
        if (row is GhsLayoutComponentColumnOrder columnOrder)
        {
            var filter = new NorrorelFilter<ListLibrary>();
            // Lists only libraries the user may read (compared against the string "True") that
            // have the ReportLabelMultiLingual subtype.
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true.ToString());
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.EqualTo, "ReportLabelMultiLingual");

            // The dialog is single-select, and the row's current TextId is preselected when it has
            // one.
            var dlg = new SelectFromListDialogViewModel<ListLibrary>(
                false,
                filter,
                null,
                null,
                preselectedIds: columnOrder.TextId.HasValue ? new List<int>(){columnOrder.TextId.Value} : null);

            // The dialog is queued on the current thread's dispatcher. The row's text changes only
            // if the dialog returns true.
            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                if (await DialogProvider.ShowDialog(dlg, this))
                {
                    // If nothing is selected, SelectedItem is null and TextId is set to null.
                    // Confirming with no selection therefore clears the header just as ClearTexts
                    // does.
                    SetText(columnOrder, dlg.SelectedItem?.Id);
                }
            });
        }
    }

    /// <summary>
    /// Runs synchronously but returns a completed Task to match the async command signature that
    /// CommandBuilder.CreateAsync expects.
    /// </summary>
    private Task ClearTexts(object row)
    {
        if (row is GhsLayoutComponentColumnOrder columnOrder)
        {
            SetText(columnOrder, null);
        }
        return Task.CompletedTask;
    }

    private void SetText(GhsLayoutComponentColumnOrder columnOrder, int? textId)
    {
        columnOrder.TextId = textId;
    }

    /// <summary>
    /// Whichever row's checkbox changed, all nine GHS columns get the same Show value. For example,
    /// unticking Percent hides CAS number, signal word and every other column too.
    /// </summary>
    private void GhsColumnOrderShowCheckBoxChanged(bool show)
    {
        // Chained assignment: show is assigned to SignalWordColumnOrder.Show first, and that value
        // then passes leftward to each of the other eight.
        LayoutSettingsGhs.CasNumberColumnOrder.Show = LayoutSettingsGhs.GhsDescriptionColumnOrder.Show =
        LayoutSettingsGhs.EgNumberColumnOrder.Show = LayoutSettingsGhs.EuIdNumberColumnOrder.Show =
        LayoutSettingsGhs.HStateColumnOrder.Show = LayoutSettingsGhs.PStateColumnOrder.Show =
        LayoutSettingsGhs.EuhStateColumnOrder.Show = LayoutSettingsGhs.PercentColumnOrder.Show = LayoutSettingsGhs.SignalWordColumnOrder.Show = show;
    }

    private void PopulateColumnOrdersGhs()
    {
        var ghsColumnOrders = new List<LayoutComponentColumnOrder>();
        // Field names are set from translation tokens before the rows are added, so the label
        // column shows text in the current language.
        LayoutSettingsGhs.CasNumberColumnOrder.FieldName = BestmixToken.Field_CasNumber.TokenTranslatedValue;
        LayoutSettingsGhs.GhsDescriptionColumnOrder.FieldName = BestmixToken.Field_GhsDescription.TokenTranslatedValue;
        LayoutSettingsGhs.EgNumberColumnOrder.FieldName = BestmixToken.Field_EGNumber.TokenTranslatedValue;
        LayoutSettingsGhs.EuIdNumberColumnOrder.FieldName = BestmixToken.Field_EUIDnumber.TokenTranslatedValue;
        LayoutSettingsGhs.HStateColumnOrder.FieldName = BestmixToken.Field_HStatement.TokenTranslatedValue;
        LayoutSettingsGhs.PStateColumnOrder.FieldName = BestmixToken.Field_PStatement.TokenTranslatedValue;
        LayoutSettingsGhs.EuhStateColumnOrder.FieldName = BestmixToken.Field_EUHStatement.TokenTranslatedValue;
        LayoutSettingsGhs.PercentColumnOrder.FieldName = BestmixToken.Field_Percentage.TokenTranslatedValue;
        LayoutSettingsGhs.SignalWordColumnOrder.FieldName = BestmixToken.Field_SignalWord.TokenTranslatedValue;

        ghsColumnOrders.Add(LayoutSettingsGhs.CasNumberColumnOrder);
        ghsColumnOrders.Add(LayoutSettingsGhs.GhsDescriptionColumnOrder);
        ghsColumnOrders.Add(LayoutSettingsGhs.EgNumberColumnOrder);
        ghsColumnOrders.Add(LayoutSettingsGhs.EuIdNumberColumnOrder);
        ghsColumnOrders.Add(LayoutSettingsGhs.HStateColumnOrder);
        ghsColumnOrders.Add(LayoutSettingsGhs.PStateColumnOrder);
        ghsColumnOrders.Add(LayoutSettingsGhs.EuhStateColumnOrder);
        ghsColumnOrders.Add(LayoutSettingsGhs.PercentColumnOrder);
        ghsColumnOrders.Add(LayoutSettingsGhs.SignalWordColumnOrder);
        // The nine rows are appended to ColumnOrders in ascending Sequence order. OrderBy keeps
        // the listing order above for equal Sequence values.
        ghsColumnOrders.OrderBy(x => x.Sequence).ForEach(x => ColumnOrders.Add(x));
        // Receives the grid context after the rows are in ColumnOrders. This relies on
        // GhsColumnOrderGridContext already holding the context.
        ApplyNewColumnOrderSequencers(GhsColumnOrderGridContext);
    }

    private INorrorelFormContext BuildGhsTypeFormContext()
    {
        var ghsTypeFormContext = new NorrorelFormContext<LayoutComponent>();
        // The type can be chosen only while the entity is new; SetGshTypeName handles the choice.
        // Saved entities show the type's display value as read-only text instead.
        if (Entity.IsNew)
        {
            ghsTypeFormContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.LayoutSettingsGhs.GhsLayoutComponentTypeName,
                    BestmixGhsLayoutComponentType.GetAll(), SetGshTypeName, displayWidth: DisplayWidth.WideB);
        }
        else
        {
            ghsTypeFormContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.LayoutSettingsGhs.GhsLayoutComponentType.DisplayValue,
                displayWidth: DisplayWidth.WideB).WithIsOneWayBinding(true).WithIsReadOnly(true);
        }

        // A lambda is used so the form reads whatever Entity holds at that moment.
        ghsTypeFormContext.DynamicEntity = () => Entity;
        return ghsTypeFormContext;
    }
}

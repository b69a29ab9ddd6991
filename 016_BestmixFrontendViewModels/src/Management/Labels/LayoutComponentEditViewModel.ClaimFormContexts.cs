/*
 * Builds the claim part of the layout component edit screen: two form contexts and a column-order
 * grid, all bound to the claim settings, plus the handlers those controls call back into. The
 * chosen format drives the layout of the screen. SetClaimFormat stores the format and raises
 * change notifications for the format flags, and the WithDynamicIsVisible lambdas read those
 * flags. The yes/no/unknown print checkboxes store their flag and notify a matching "required"
 * property, which the value settings form reads to decide which value texts must be filled in. The
 * grid shows the claim's three column order objects sorted by Sequence and lets the user reorder
 * them by dragging rows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    /// <summary>
    /// View model for the edit cwindow of the layout component
    /// </summary>
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>,
        IHasTabIndexValidation,
      IHasVersionLinkedToProduct,
        IHasIncludedProductionOrders
    {
        #region Claim

        /// <summary>
        /// Fields are grouped by format: continuous-format fields are visible through
        /// IsClaimContinuousFormat and column-format fields through IsClaimColumnsFormat. The
        /// format lookup is the only field here that uses SetClaimFormat as its change handler, so
        /// it is what makes the other fields appear or disappear.
        /// </summary>
        private INorrorelFormContext BuildClaimParametersFormContext()
        {
            // These two values are the lower and upper bound of the number-of-columns spin editor,
            // so it accepts 1 to 10 columns.
            const int FldLngMinLength = 1;
            const int FldLngMaxLength = 10;
            const int RowIndent = 25;
            // The checkboxes nested under the column-format "print claim when" label are indented
            // twice as far as a normal row, 50 against 25.
            const int ColumnIndent = 2 * RowIndent;

            var formContext = new NorrorelFormContext<LayoutComponent>();

            // Layout format
            formContext.AddFieldEnumLookup<LayoutComponent, LayoutComponentFormat>(BestmixToken.Field_Format,
                x => x.LayoutSettingsClaim.Format, NorrorelEnum.GetAll<LayoutComponentFormat>(), SetClaimFormat, DisplayWidth.UltraWide);

            // Claim parameters
            formContext.AddFieldMultiLanguage(BestmixToken.Field_StartText, x => x.LayoutSettingsClaim.StartText, DisplayWidth.UltraWide)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            formContext.AddFieldText(BestmixToken.Field_Delimiter, x => x.LayoutSettingsClaim.Delimiter, DisplayWidth.UltraWide)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_EndDelimiter, x => x.LayoutSettingsClaim.EndDelimiter, DisplayWidth.UltraWide)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            formContext.AddFieldText(BestmixToken.Field_EndCharacter, x => x.LayoutSettingsClaim.EndCharacter, DisplayWidth.UltraWide)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            // No change handler is passed here, so the field order is written only through the
            // field binding, which WithIsOneWayBinding(false) marks as not one-way.
            formContext.AddFieldEnumLookup<LayoutComponent, LayoutComponentFieldOrder>(BestmixToken.Field_FieldOrder,
                 x => x.LayoutSettingsClaim.FieldOrder, NorrorelEnum.GetAll<LayoutComponentFieldOrder>(), null, DisplayWidth.UltraWide)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimContinuousFormat).WithIsOneWayBinding(false);
            // Claim parameters - Column format
            formContext.AddFieldNumericSpin(BestmixToken.Field_NumberOfColumns, x => x.LayoutSettingsClaim.NumberOfColumns, DisplayWidth.UltraWide, FldLngMinLength, FldLngMaxLength)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimColumnsFormat);
            formContext.AddFieldCheckBox(BestmixToken.Field_SeparateLanguageColumns, x => x.LayoutSettingsClaim.SeparateLanguageColumns).WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimColumnsFormat);
            // The status checkboxes follow the format through dynamic visibility, so the three
            // shared bindings show in exactly one spot: nested under the column settings here,
            // or under the claim detail further down.
            formContext.AddFieldLabel(BestmixToken.Field_PrintClaimWhen).WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimColumnsFormat);
            formContext.AddFieldCheckBox(NorrorelTranslateToken.Yes, x => x.LayoutSettingsClaim.PrintClaimWhenYes, OnPrintYesClaimStatusChanged).WithIndentation(ColumnIndent).WithDynamicIsVisible(() => IsClaimColumnsFormat);
            formContext.AddFieldCheckBox(NorrorelTranslateToken.No, x => x.LayoutSettingsClaim.PrintClaimWhenNo, OnPrintNoClaimStatusChanged).WithIndentation(ColumnIndent).WithDynamicIsVisible(() => IsClaimColumnsFormat);
            formContext.AddFieldCheckBox(BestmixToken.Field_Unknown, x => x.LayoutSettingsClaim.PrintClaimWhenUnknown, OnPrintUnknownClaimStatusChanged).WithIndentation(ColumnIndent).WithDynamicIsVisible(() => IsClaimColumnsFormat);
            // Claim detail
            formContext.AddFieldEnumLookup<LayoutComponent, LayoutComponentClaimDescription>(BestmixToken.Field_ClaimDescription,
                       x => x.LayoutSettingsClaim.ClaimDescription, NorrorelEnum.GetAll<LayoutComponentClaimDescription>(), null, DisplayWidth.UltraWide).WithIsOneWayBinding(false);
            // The claim description above is visible in both formats, but this print-claims choice
            // only shows for the continuous format.
            formContext.AddFieldEnumLookup<LayoutComponent, LayoutComponentPrintClaims>(BestmixToken.Field_PrintClaims,
                       x => x.LayoutSettingsClaim.PrintClaimsName, NorrorelEnum.GetAll<LayoutComponentPrintClaims>(), null, DisplayWidth.UltraWide).WithIsOneWayBinding(false).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            // This is the other half of the split at the column block. Exactly one of the two
            // blocks is visible at a time, so the yes/no/unknown checkboxes never show twice.
            formContext.AddFieldLabel(BestmixToken.Field_PrintClaimWhen).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            formContext.AddFieldCheckBox(NorrorelTranslateToken.Yes, x => x.LayoutSettingsClaim.PrintClaimWhenYes, OnPrintYesClaimStatusChanged).WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            formContext.AddFieldCheckBox(NorrorelTranslateToken.No, x => x.LayoutSettingsClaim.PrintClaimWhenNo, OnPrintNoClaimStatusChanged).WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            formContext.AddFieldCheckBox(BestmixToken.Field_Unknown, x => x.LayoutSettingsClaim.PrintClaimWhenUnknown, OnPrintUnknownClaimStatusChanged).WithIndentation(RowIndent).WithDynamicIsVisible(() => IsClaimContinuousFormat);
            // The lambda reads Entity each time it is called, so the form follows the entity the
            // view model holds at that moment, not the one present when the form was built.
            formContext.DynamicEntity = () => Entity;

            return formContext;
        }

        /// <summary>
        /// Besides storing the flag, this notifies IsYesStatusRequired so the "value for yes" field
        /// in the value settings form can recheck whether it is required. Nothing is awaited, so a
        /// completed task is returned.
        /// </summary>
        private Task OnPrintYesClaimStatusChanged(bool arg)
        {
            LayoutSettingsClaim.PrintClaimWhenYes = arg;
            NotifyOfPropertyChange(() => IsYesStatusRequired);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same pattern as the yes handler, but it notifies IsNoStatusRequired so the "value for
        /// no" field can recheck its required state.
        /// </summary>
        private Task OnPrintNoClaimStatusChanged(bool arg)
        {
            LayoutSettingsClaim.PrintClaimWhenNo = arg;
            NotifyOfPropertyChange(() => IsNoStatusRequired);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same pattern again, driving the required state of the "value for unknown" field through
        /// IsClaimUnknownStatusRequired.
        /// </summary>
        private Task OnPrintUnknownClaimStatusChanged(bool arg)
        {
            LayoutSettingsClaim.PrintClaimWhenUnknown = arg;
            NotifyOfPropertyChange(() => IsClaimUnknownStatusRequired);
            return Task.CompletedTask;
        }

        /// <summary>
        /// All three flags that depend on the format are notified after the format is stored.
        /// Without these notifications the continuous and column blocks and the column order grid
        /// would keep the visibility they had under the old format.
        /// </summary>
        private Task SetClaimFormat(string format)
        {
            LayoutSettingsClaim.Format = format;
            NotifyOfPropertyChange(() => IsClaimContinuousFormat);
            NotifyOfPropertyChange(() => IsClaimColumnsFormat);
            NotifyOfPropertyChange(() => IsClaimColumnOrderGridVisible);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sorting and column moving are turned off on every grid column, so the only way to change
        /// the row order is to drag rows.
        /// </summary>
        private NorrorelGridContext<LayoutComponentColumnOrder> BuildClaimColumnOrderGridContext()
        {
            var gridContext = new NorrorelGridContext<LayoutComponentColumnOrder>();
            gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.FieldName)
               .WithIsSortable(false).WithAllowMoving(false);
            gridContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Show, x => x.Show, true, null, true, ClaimColumnOrderShowCheckBoxChanged)
                .WithIsSortable(false).WithAllowMoving(false);
            gridContext.AddFieldEnumLookup(BestmixToken.Field_Alignment, x => x.AlignmentEnum, NorrorelAlignment.GetGridFieldAlignments())
                .WithIsSortable(false).WithAllowMoving(false);
            gridContext.AddFieldNumericInt(BestmixToken.Field_WidthInPixels, x => x.Width)
                .WithIsSortable(false).WithAllowMoving(false);
            // The grid control moves the dragged row itself and updates its position at once. The
            // start, dropping and after-dropped callbacks are the shared column order handlers.
            gridContext.DragDropMode = NorrorelGridDragDropMode.RowDrag;
            gridContext.DragDropRelocationHandledByGridControl = true;
            gridContext.ImmediateUpdateRowPosition = true;
            // The lambda reads the ClaimColumnOrderGridContext property when a drag starts, rather
            // than capturing the local gridContext.
            gridContext.ItemsStartDrag = () => ColumnOrderStartDrag(ClaimColumnOrderGridContext);
            gridContext.ItemsDropping = ColumnOrderDropping;
            gridContext.ItemsAfterDropped = ColumnOrderAfterDropped;
            // The grid is bound to the ColumnOrders collection itself. PopulateColumnOrdersClaim
            // clears and refills that same collection, so the grid keeps its reference to it.
            gridContext.Items = ColumnOrders;
            gridContext.ShowAutoFilterRow = false;
            gridContext.ShowFooter = false;
            gridContext.EnableColumnMenu = false;
            gridContext.AllowColumnFiltering = false;
            // Layout settings for this grid are stored under their own user setting key, separate
            // from other grids.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LayoutComponent_Edit_ClaimColumnOrderGrid);
            return gridContext;
        }

        /// <summary>
        /// The display names are set from translated tokens on every call, so they match the
        /// current language rather than any stored text. The three rows are then sorted by
        /// Sequence. For example, Description 3, Value 1 and Declaration 2 become the order Value,
        /// Declaration, Description. The shared collection is then refilled in that order before
        /// the grid context is passed to ApplyNewColumnOrderSequencers.
        /// </summary>
        private void PopulateColumnOrdersClaim()
        {
            var columnOrders = new List<LayoutComponentColumnOrder>();
            LayoutSettingsClaim.DescriptionColumnOrder.FieldName = NorrorelTranslateToken.Field_Description.TokenTranslatedValue;
            LayoutSettingsClaim.ValueColumnOrder.FieldName = BestmixToken.Field_CalculatedValue.TokenTranslatedValue;
            LayoutSettingsClaim.DeclarationValueColumnOrder.FieldName = BestmixToken.Field_DeclarationValue.TokenTranslatedValue;
            columnOrders.Add(LayoutSettingsClaim.DescriptionColumnOrder);
            columnOrders.Add(LayoutSettingsClaim.ValueColumnOrder);
            columnOrders.Add(LayoutSettingsClaim.DeclarationValueColumnOrder);
            ColumnOrders.Clear();
            ColumnOrders.AddRange(columnOrders.OrderBy(x => x.Sequence));
            ApplyNewColumnOrderSequencers(ClaimColumnOrderGridContext);
        }

        /// <summary>
        /// The chained assignment gives all three columns the same Show value. Unticking Show on
        /// any one row therefore sets Show to false on every row.
        /// </summary>
        private void ClaimColumnOrderShowCheckBoxChanged(bool show)
        {
            LayoutSettingsClaim.DescriptionColumnOrder.Show =
                LayoutSettingsClaim.ValueColumnOrder.Show =
            LayoutSettingsClaim.DeclarationValueColumnOrder.Show = show;
        }

        /// <summary>
        /// The three value texts are visible only while PrintClaimStatus is set. Each one is
        /// required only while the matching print-when flag makes its Is...Required property true,
        /// and the print-when handlers above notify those properties.
        /// </summary>
        private INorrorelFormContext BuildClaimValueSettingsFormContext()
        {
            const int RowIndent = 25;

            var formContext = new NorrorelFormContext<LayoutComponent>();

            formContext.AddFieldCheckBox(BestmixToken.Field_PrintClaimStatus, x => x.LayoutSettingsClaim.PrintClaimStatus, OnPrintClaimStatusChanged);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_ValueForYes, x => x.LayoutSettingsClaim.ValueForYes, DisplayWidth.UltraWide)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => PrintClaimStatus).WithDynamicIsRequired(() => IsYesStatusRequired);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_ValueForNo, x => x.LayoutSettingsClaim.ValueForNo, DisplayWidth.UltraWide)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => PrintClaimStatus).WithDynamicIsRequired(() => IsNoStatusRequired);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_ValueForUnknown, x => x.LayoutSettingsClaim.ValueForUnknown, DisplayWidth.UltraWide)
                .WithIndentation(RowIndent).WithDynamicIsVisible(() => PrintClaimStatus).WithDynamicIsRequired(() => IsClaimUnknownStatusRequired);
            formContext.DynamicEntity = () => Entity;

            return formContext;
        }

        /// <summary>
        /// Notifying PrintClaimStatus lets the three value fields, whose visibility depends on it,
        /// show or hide straight after the checkbox changes.
        /// </summary>
        private Task OnPrintClaimStatusChanged(bool printClaimStatus)
        {
            LayoutSettingsClaim.PrintClaimStatus = printClaimStatus;
            NotifyOfPropertyChange(() => PrintClaimStatus);
            return Task.CompletedTask;
        }
        #endregion
    }
}

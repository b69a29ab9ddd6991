/*
 * Builds the allergen part of the label layout component editor: two forms and a column-order
 * grid, all bound to LayoutSettingsAllergens on the edited Entity. The parameters form holds one
 * set of fields for the continuous format and another for the columns format. Their visibility
 * predicates are re-read when SetAllergensFormat raises property-change notifications. The four
 * print-when checkbox handlers write their status flag and notify the matching IsXStatusRequired
 * property, which the value-settings form reads to decide which status texts are required.
 * PopulateColumnOrdersAllergens loads three column-order entries, sorted by Sequence, into
 * ColumnOrders, which the grid shows and reorders by drag and drop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class LayoutComponentEditViewModel
{
   /// <summary>
   /// Adds the fields in display order. Each field reads and writes through the
   /// LayoutSettingsAllergens path of the entity returned by DynamicEntity. Fields for both formats
   /// are added, and only their visibility changes with the format.
   /// </summary>
   private INorrorelFormContext BuildAllergensParametersFormContext() {
      var   columns           = 1;
      const int printColumns  = 10;
      // There are two indents. Fields under a heading use 25, and the columns-format checkboxes
      // use 50 because they sit one level below their own indented label.
      const int indentation   = 25;
      const int indentationPrintWhen = 50;

      NorrorelFormContext<LayoutComponent> contextFormAllergens = new();

      // Format is the only lookup here with a change handler. SetAllergensFormat stores the choice
      // and raises the notifications that the IsAllergensContinuousFormat and
      // IsAllergensColumnsFormat predicates below depend on.
      contextFormAllergens.AddFieldEnumLookup(BestmixToken.Field_Format, x => x.LayoutSettingsAllergens.Format,
                  NorrorelEnum.GetAll<LayoutComponentFormat>(), SetAllergensFormat, DisplayWidth.Auto);

      contextFormAllergens.AddFieldMultiLanguage(BestmixToken.Field_StartText, x => x.LayoutSettingsAllergens.StartText)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      contextFormAllergens.AddFieldText(BestmixToken.Field_Delimiter, x => x.LayoutSettingsAllergens.Delimiter)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      contextFormAllergens.AddFieldMultiLanguage(BestmixToken.Field_EndDelimiter, x => x.LayoutSettingsAllergens.EndDelimiter)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      contextFormAllergens.AddFieldText(BestmixToken.Field_EndCharacter, x => x.LayoutSettingsAllergens.EndCharacter)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      // No change handler is passed, so WithIsOneWayBinding(false) makes the binding two-way and
      // the binding itself writes the selection back to the entity. The other handler-less lookups
      // below follow the same pattern.
      contextFormAllergens.AddFieldEnumLookup(BestmixToken.Field_FieldOrder, x => x.LayoutSettingsAllergens.FieldOrder,
                   NorrorelEnum.GetAll<LayoutComponentFieldOrder>(), null, DisplayWidth.Auto)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => IsAllergensContinuousFormat)
               .WithIsOneWayBinding(false);

      contextFormAllergens.AddFieldNumericSpin(BestmixToken.Field_NumberOfColumns, x => x.LayoutSettingsAllergens.NumberOfColumns, DisplayWidth.Medium, columns, printColumns, 1, true)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => IsAllergensColumnsFormat);

      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_SeparateLanguageColumns, x => x.LayoutSettingsAllergens.SeparateLanguageColumns)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => IsAllergensColumnsFormat);

      // These checkboxes follow the format through WithDynamicIsVisible like the fields above,
      // because SetAllergensFormat only raises notifications and does not rebuild the form. The
      // same applies to the continuous-format block below.
      contextFormAllergens.AddFieldLabel(BestmixToken.Field_PrintAllergenWhen)
            .WithIndentation(indentation)
            .WithDynamicIsVisible(() => IsAllergensColumnsFormat);

      // Each status checkbox is given a handler, so toggling it also raises the required-state
      // notification that the value-settings form uses.
      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_Present,
               x => x.LayoutSettingsAllergens.PrintAllergenWhenPresent, OnPrintPresentStatusChanged)
            .WithIndentation(indentationPrintWhen)
            .WithDynamicIsVisible(() => IsAllergensColumnsFormat);

      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_CrossContaminationLabels,
               x => x.LayoutSettingsAllergens.PrintAllergenWhenCrossContamination, OnPrintCrossContaminationStatusChanged)
            .WithIndentation(indentationPrintWhen)
            .WithDynamicIsVisible(() => IsAllergensColumnsFormat);

      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_Absent,
               x => x.LayoutSettingsAllergens.PrintAllergenWhenAbsent, OnPrintAbsentStatusChanged)
            .WithIndentation(indentationPrintWhen)
            .WithDynamicIsVisible(() => IsAllergensColumnsFormat);

      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_Unknown,
               x => x.LayoutSettingsAllergens.PrintAllergenWhenUnknown, OnPrintUnknownStatusChanged)
            .WithIndentation(indentationPrintWhen)
            .WithDynamicIsVisible(() => IsAllergensColumnsFormat);

      // This field has no visibility predicate, so it shows for both formats.
      contextFormAllergens.AddFieldEnumLookup(BestmixToken.Field_AllergenDescription, x => x.LayoutSettingsAllergens.AllergenDescription,
               NorrorelEnum.GetAll<LayoutComponentAllergenDescription>(), null, DisplayWidth.Auto)
            .WithIsOneWayBinding(false);

      contextFormAllergens.AddFieldEnumLookup(BestmixToken.Field_PrintAllergens, x => x.LayoutSettingsAllergens.PrintAllergensName,
               NorrorelEnum.GetAll<LayoutComponentPrintAllergens>(), null, DisplayWidth.Auto)
            .WithIsOneWayBinding(false)
            .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      // This is the continuous-format counterpart of the columns block. The same four status
      // properties and handlers are used, so only one of the two blocks is visible at a time.
      // Here the label has no indentation and the checkboxes use the smaller indent.
      contextFormAllergens.AddFieldLabel(BestmixToken.Field_PrintAllergenWhen)
            .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_Present,
            x => x.LayoutSettingsAllergens.PrintAllergenWhenPresent, OnPrintPresentStatusChanged)
         .WithIndentation(indentation)
         .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_CrossContaminationLabels,
            x => x.LayoutSettingsAllergens.PrintAllergenWhenCrossContamination, OnPrintCrossContaminationStatusChanged)
         .WithIndentation(indentation)
         .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_Absent,
            x => x.LayoutSettingsAllergens.PrintAllergenWhenAbsent, OnPrintAbsentStatusChanged)
         .WithIndentation(indentation)
         .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      contextFormAllergens.AddFieldCheckBox(BestmixToken.Field_Unknown,
            x => x.LayoutSettingsAllergens.PrintAllergenWhenUnknown, OnPrintUnknownStatusChanged)
         .WithIndentation(indentation)
         .WithDynamicIsVisible(() => IsAllergensContinuousFormat);

      // DynamicEntity is a delegate rather than a fixed value, so the bindings resolve against
      // whatever Entity is current when they are evaluated.
      contextFormAllergens.DynamicEntity = () => Entity;

      return contextFormAllergens;
   }

   /// <summary>
   /// The flag is set before the notification, so the WithDynamicIsRequired predicate on the
   /// ValueForPresent field is re-read against the new value. The work is synchronous, so a
   /// completed task is returned.
   /// </summary>
   private Task OnPrintPresentStatusChanged(bool arg) {
      LayoutSettingsAllergens.PrintAllergenWhenPresent = arg;
      NotifyOfPropertyChange(() => IsPresentStatusRequired);
      return Task.CompletedTask;
   }

   /// <summary>
   /// Same pattern as the present-status handler, driving the required state of the
   /// ValueForCrossContamination field.
   /// </summary>
   private Task OnPrintCrossContaminationStatusChanged(bool arg) {
      LayoutSettingsAllergens.PrintAllergenWhenCrossContamination = arg;
      NotifyOfPropertyChange(() => IsCrossContaminationStatusRequired);
      return Task.CompletedTask;
   }

   /// <summary>
   /// Same pattern, driving the required state of the ValueForAbsent field.
   /// </summary>
   private Task OnPrintAbsentStatusChanged(bool arg) {
      LayoutSettingsAllergens.PrintAllergenWhenAbsent = arg;
      NotifyOfPropertyChange(() => IsAbsentStatusRequired);
      return Task.CompletedTask;
   }

   /// <summary>
   /// Same pattern, driving the required state of the ValueForUnknown field.
   /// </summary>
   private Task OnPrintUnknownStatusChanged(bool arg) {
      LayoutSettingsAllergens.PrintAllergenWhenUnknown = arg;
      NotifyOfPropertyChange(() => IsUnknownStatusRequired);
      return Task.CompletedTask;
   }

   /// <summary>
   /// The format is stored before any notification, so every predicate re-reads the new value.
   /// IsAllergensColumnOrderGridVisible is notified too, so the column-order grid's visibility is
   /// re-evaluated along with the two field blocks.
   /// </summary>
   private Task SetAllergensFormat(string format) {
      LayoutSettingsAllergens.Format = format;
      NotifyOfPropertyChange(() => IsAllergensContinuousFormat);
      NotifyOfPropertyChange(() => IsAllergensColumnsFormat);
      NotifyOfPropertyChange(() => IsAllergensColumnOrderGridVisible);
      return Task.CompletedTask;
   }

   /// <summary>
   /// Every column is unsortable and cannot be moved, so row order changes only by dragging rows.
   /// The grid control relocates the dragged row itself and updates row positions immediately.
   /// </summary>
   private NorrorelGridContext<LayoutComponentColumnOrder> BuildAllergensColumnOrderGridContext() {
      NorrorelGridContext<LayoutComponentColumnOrder> grid = new();
      grid.AddFieldLabel(BestmixToken.Field_Field, x => x.FieldName)
               .WithIsSortable(false)
               .WithAllowMoving(false);

      // Show is editable. A change on any row goes to AllergensColumnOrderShowCheckBoxChanged,
      // which applies it to all three rows.
      grid.AddFieldCheckBox(NorrorelTranslateToken.Field_Show, x => x.Show, true, null, true,
               AllergensColumnOrderShowCheckBoxChanged)
               .WithIsSortable(false)
               .WithAllowMoving(false);

      grid.AddFieldEnumLookup(BestmixToken.Field_Alignment, x => x.AlignmentEnum, NorrorelAlignment.GetGridFieldAlignments())
               .WithIsSortable(false)
               .WithAllowMoving(false);

      grid.AddFieldNumericInt(BestmixToken.Field_WidthInPixels, x => x.Width, isEditable: true)
               .WithIsSortable(false)
               .WithAllowMoving(false);

      grid.DragDropMode = NorrorelGridDragDropMode.DragAndDropRow | NorrorelGridDragDropMode.AllowMoveToTop | NorrorelGridDragDropMode.AllowMoveToBottom;
      grid.DragDropRelocationHandledByGridControl = true;
      grid.ImmediateUpdateRowPosition = true;

      // Start-drag passes the grid context held in AllergensColumnOrderGridContext. The drop
      // callbacks pass their arguments through unchanged.
      grid.ItemsStartDrag = () => ColumnOrderStartDrag(AllergensColumnOrderGridContext);
      grid.ItemsDropping = (objects, order, targetMode, arg4, arg5) => ColumnOrderDropping(objects, order, targetMode, arg4, arg5);
      grid.ItemsAfterDropped = (objects, order, targetMode, arg4) => ColumnOrderAfterDropped(objects, order, targetMode, arg4);
      // Items is set to the ColumnOrders collection itself. PopulateColumnOrdersAllergens refills
      // that collection in place, so the grid keeps seeing the same instance.
      grid.Items = ColumnOrders;

      grid.ShowAutoFilterRow = false;
      grid.ShowFooter = false;
      grid.EnableColumnMenu = false;
      grid.AllowColumnFiltering = false;
      // The grid's user settings are kept under a dedicated key and are created on first use.
      grid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LayoutComponent_Edit_AllergensColumnOrderGrid);

      return grid;
   }

   /// <summary>
   /// Rebuilds the grid rows from the three column-order entries in LayoutSettingsAllergens.
   /// FieldName is overwritten on every call with the current translated token text, so the labels
   /// follow the UI language rather than any stored name.
   /// </summary>
   private void PopulateColumnOrdersAllergens() {
      List<LayoutComponentColumnOrder> columnOrders = [];

      LayoutSettingsAllergens.DescriptionColumnOrder.FieldName   = NorrorelTranslateToken.Field_Description.TokenTranslatedValue;
      LayoutSettingsAllergens.ValueColumnOrder.FieldName         = BestmixToken.Field_CalculatedValue.TokenTranslatedValue;
      LayoutSettingsAllergens.DeclarationValueColumnOrder.FieldName = BestmixToken.Field_DeclarationValue.TokenTranslatedValue;

      columnOrders.Add(LayoutSettingsAllergens.DescriptionColumnOrder);
      columnOrders.Add(LayoutSettingsAllergens.ValueColumnOrder);
      columnOrders.Add(LayoutSettingsAllergens.DeclarationValueColumnOrder);

      ColumnOrders.Clear();
      // Sorting by Sequence restores the saved order. For example, sequences Description 2, Value
      // 0 and Declaration 1 give the rows Value, Declaration, Description. OrderBy is stable, so
      // equal sequences keep the order Description, Value, Declaration.
      ColumnOrders.AddRange(columnOrders.OrderBy(x => x.Sequence));

      // This runs after ColumnOrders is refilled, so it works on the sorted rows.
      ApplyNewColumnOrderSequencers(AllergensColumnOrderGridContext);
   }

   /// <summary>
   /// A single assignment chain sets Show on all three entries, so the columns are always shown or
   /// hidden together.
   /// </summary>
   private void AllergensColumnOrderShowCheckBoxChanged(bool show) {
      LayoutSettingsAllergens.DescriptionColumnOrder.Show     = LayoutSettingsAllergens.ValueColumnOrder.Show = LayoutSettingsAllergens.DeclarationValueColumnOrder.Show = show;
   }

   /// <summary>
   /// The PrintAllergenStatus checkbox controls whether the four status texts are visible. The
   /// required state of each text comes from the matching print-when checkbox on the parameters
   /// form. For example, ValueForAbsent is required only while IsAbsentStatusRequired is true.
   /// </summary>
   private INorrorelFormContext BuildAllergensValueSettingsFormContext() {
      const int indentation = 25;
      NorrorelFormContext<LayoutComponent> contextFormAllergensValueSettings = new();

      contextFormAllergensValueSettings.AddFieldCheckBox(BestmixToken.Field_PrintAllergenStatus, x => x.LayoutSettingsAllergens.PrintAllergenStatus, OnAddFieldCheckBoxChanged);

      contextFormAllergensValueSettings.AddFieldMultiLanguage(BestmixToken.Field_ValueForPresent, x => x.LayoutSettingsAllergens.ValueForPresent)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => PrintAllergenStatus)
               .WithDynamicIsRequired(() => IsPresentStatusRequired);

      contextFormAllergensValueSettings.AddFieldMultiLanguage(BestmixToken.Field_ValueForCrossContamination, x => x.LayoutSettingsAllergens.ValueForCrossContamination)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => PrintAllergenStatus)
               .WithDynamicIsRequired(() => IsCrossContaminationStatusRequired);

      contextFormAllergensValueSettings.AddFieldMultiLanguage(BestmixToken.Field_ValueForAbsent, x => x.LayoutSettingsAllergens.ValueForAbsent)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => PrintAllergenStatus)
               .WithDynamicIsRequired(() => IsAbsentStatusRequired);

      contextFormAllergensValueSettings.AddFieldMultiLanguage(BestmixToken.Field_ValueForUnknown, x => x.LayoutSettingsAllergens.ValueForUnknown)
               .WithIndentation(indentation)
               .WithDynamicIsVisible(() => PrintAllergenStatus)
               .WithDynamicIsRequired(() => IsUnknownStatusRequired);

      contextFormAllergensValueSettings.DynamicEntity = () => Entity;

      return contextFormAllergensValueSettings;
   }

   /// <summary>
   /// Stores the flag, then notifies PrintAllergenStatus, which the four value fields use as their
   /// visibility predicate.
   /// </summary>
   private Task OnAddFieldCheckBoxChanged(bool printAllergenStatus) {
      LayoutSettingsAllergens.PrintAllergenStatus = printAllergenStatus;
      NotifyOfPropertyChange(() => PrintAllergenStatus);
      return Task.CompletedTask;
   }
}

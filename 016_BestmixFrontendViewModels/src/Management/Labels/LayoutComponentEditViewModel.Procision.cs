/*
 * Builds the packaging page of the layout component editor from three pieces: a parameters form,
 * an editable column order grid and a preview settings form. In the parameters form, the delimiter
 * fields and the column fields show or hide depending on IsPackagingContinuousFormat and
 * IsPackagingColumnsFormat. When the user picks another format, SetPackagingFormat stores it and
 * raises change notifications for those properties. The column order grid shows the shared
 * ColumnOrders list, which PopulateColumnOrdersPackaging refills from the three fixed packaging
 * column orders. Drag-drop and the Show checkbox write back into those same column order objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using UserSettingKey = Bestmix.Domain.NorrorelEnums.UserSettingKey;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel
    {
        #region Packaging

        /// <summary>
        /// Builds the editable parameters form for the packaging label page.
        /// </summary>
        /// <returns>The parameters form context.</returns>
        private INorrorelFormContext BuildPackagingParametersFormContext()
        {
            // The number-of-columns spin field below is limited to the range 1 to 10.
            const int minColumns = 1;
            const int maxColumns = 10;
            // Each field in the form is indented 25, and each Ascending checkbox is indented 50,
            // so the checkbox sits visually under the sorting level it belongs to.
            const int labelElementIndentation = 25;
            const int controlIndentation = 50;
            var formContext = new NorrorelFormContext<LayoutComponent>();

            // The format lookup routes its selection change to SetPackagingFormat, which is what
            // makes the format-dependent fields below appear or disappear.
            formContext
                .AddFieldEnumLookup<LayoutComponent, LayoutComponentFormat>(
                    label: BestmixToken.Field_Format,
                    enumNameProperty: x => x.LayoutSettingsPackaging.Format,
                    enumList: NorrorelEnum.GetAll<LayoutComponentFormat>(),
                    selectedItemChanged: SetPackagingFormat, displayWidth: DisplayWidth.Auto);

            // This field and the next four (delimiter, end delimiter, end character, field order)
            // are only visible while IsPackagingContinuousFormat is true. The condition is given
            // as a lambda so it is evaluated when visibility is re-checked, not once at build
            // time.
            formContext
                .AddFieldMultiLanguage(
                    token: BestmixToken.Field_StartText,
                    valueBinding: x => x.LayoutSettingsPackaging.StartText)
                .WithIndentation(labelElementIndentation)
                .WithDynamicIsVisible(() => IsPackagingContinuousFormat);

            formContext
                .AddFieldText(
                    token: BestmixToken.Field_Delimiter,
                    valueBinding: x => x.LayoutSettingsPackaging.Delimiter)
                .WithIndentation(labelElementIndentation)
                .WithDynamicIsVisible(() => IsPackagingContinuousFormat);

            formContext
                .AddFieldMultiLanguage(
                    token: BestmixToken.Field_EndDelimiter,
                    valueBinding: x => x.LayoutSettingsPackaging.EndDelimiter)
                .WithIndentation(labelElementIndentation)
                .WithDynamicIsVisible(() => IsPackagingContinuousFormat);

            formContext
                .AddFieldText(
                    token: BestmixToken.Field_EndCharacter,
                    valueBinding: x => x.LayoutSettingsPackaging.EndCharacter)
                .WithIndentation(labelElementIndentation)
                .WithDynamicIsVisible(() => IsPackagingContinuousFormat);

            // Turning one-way binding off lets the chosen field order be written back to
            // LayoutSettingsPackaging.FieldOrder as well as read from it.
            formContext
                .AddFieldEnumLookup<LayoutComponent, LayoutComponentPackagingFieldOrder>(
                    label: BestmixToken.Field_FieldOrder,
                    enumNameProperty: x => x.LayoutSettingsPackaging.FieldOrder,
                    enumList: NorrorelEnum.GetAll<LayoutComponentPackagingFieldOrder>(), selectedItemChanged: null, displayWidth: DisplayWidth.Auto)
                .WithIndentation(labelElementIndentation)
                .WithDynamicIsVisible(() => IsPackagingContinuousFormat)
                .WithIsOneWayBinding(false);

            // This spin field is shown only in the columns format and accepts values from
            // minColumns to maxColumns in steps of 1.
            formContext
                .AddFieldNumericSpin(
                    token: BestmixToken.Field_NumberOfColumns,
                    valueBinding: x => x.LayoutSettingsPackaging.NumberOfColumns,
                    displayWidth: DisplayWidth.W150,
                    minValue: minColumns,
                    maxValue: maxColumns,
                    spinIncrement: 1,
                    isInteger: false)
                .WithIndentation(labelElementIndentation)
                .WithDynamicIsVisible(() => IsPackagingColumnsFormat);

            formContext
                .AddFieldCheckBox(
                    token: BestmixToken.Field_SeparateLanguageColumns,
                    valueBinding: x => x.LayoutSettingsPackaging.SeparateLanguageColumns)
                .WithIndentation(labelElementIndentation)
                .WithDynamicIsVisible(() => IsPackagingColumnsFormat);

            // This heading starts the sorting section. The two sorting levels after it have no
            // dynamic visibility, so they show in every format.
            formContext
                .AddFieldLabel(BestmixToken.Field_SortingOptions);

            // This is the primary sort key; its Ascending checkbox directly follows it. Both level
            // lookups use the same enum list, so nothing here stops Level1 and Level2 from holding
            // the same value.
            formContext
                .AddFieldEnumLookup<LayoutComponent, LayoutComponentSortingOrderPackaging>(
                    label: BestmixToken.Field_Level1,
                    enumNameProperty: x => x.LayoutSettingsPackaging.Level1,
                    enumList: NorrorelEnum.GetAll<LayoutComponentSortingOrderPackaging>(), selectedItemChanged: null, displayWidth: DisplayWidth.Auto)
                .WithIndentation(labelElementIndentation)
                .WithIsOneWayBinding(false);

            formContext
                .AddFieldCheckBox(
                    token: BestmixToken.Field_Ascending,
                    valueBinding: x => x.LayoutSettingsPackaging.Level1Ascending)
                .WithIndentation(controlIndentation);

            formContext
                .AddFieldEnumLookup<LayoutComponent, LayoutComponentSortingOrderPackaging>(
                    label: BestmixToken.Field_Level2,
                    enumNameProperty: x => x.LayoutSettingsPackaging.Level2,
                    enumList: NorrorelEnum.GetAll<LayoutComponentSortingOrderPackaging>(), selectedItemChanged: null, displayWidth: DisplayWidth.Auto)
                .WithIndentation(labelElementIndentation)
                .WithIsOneWayBinding(false);

            formContext
                .AddFieldCheckBox(
                    token: BestmixToken.Field_Ascending,
                    valueBinding: x => x.LayoutSettingsPackaging.Level2Ascending)
                .WithIndentation(controlIndentation);

            // DynamicEntity is a lambda, so the form reads whatever Entity the view model holds
            // when it needs it, not the entity present when the form was built.
            formContext.DynamicEntity = () => Entity;

            return formContext;
        }

        /// <summary>Handles packaging format changes.</summary>
        /// <param name="format">The selected format name.</param>
        /// <returns>A completed task.</returns>
        private Task SetPackagingFormat(string format)
        {
            // The format is stored before the notifications below, so the visibility properties
            // already see the new value when they are re-read.
            LayoutSettingsPackaging.Format = format;

            // These three properties depend on the format. Raising them makes the
            // continuous-format fields, the column fields and the column order grid re-evaluate
            // their visibility. The method does synchronous work only and returns a completed task
            // to fit the Task-returning callback.
            NotifyOfPropertyChange(() => IsPackagingContinuousFormat);
            NotifyOfPropertyChange(() => IsPackagingColumnsFormat);
            NotifyOfPropertyChange(() => IsPackagingColumnOrderGridVisible);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the editable grid context for the packaging page.
        /// </summary>
        /// <returns>The grid context.</returns>
        private NorrorelGridContext<LayoutComponentColumnOrder> BuildPackagingColumnOrderGridContext()
        {
            // Every column in this grid is made non-sortable and non-movable, so the row order the
            // user sees is only the order set by drag-drop.
            var gridContext = new NorrorelGridContext<LayoutComponentColumnOrder>();

            gridContext
                .AddFieldLabel(BestmixToken.Field_Field, x => x.FieldName)
                    .WithIsSortable(false)
                    .WithAllowMoving(false);

            // The Show checkbox calls PackagingColumnOrderShowCheckBoxChanged, which applies the
            // value to all three column orders at once.
            gridContext
                .AddFieldCheckBox(
                    NorrorelTranslateToken.Field_Show,
                    x => x.Show,
                    true,
                    null,
                    true,
                    PackagingColumnOrderShowCheckBoxChanged)
                    .WithIsSortable(false)
                    .WithAllowMoving(false);

            // Alignment choices are limited to the set returned by
            // NorrorelAlignment.GetGridFieldAlignments.
            gridContext
                .AddFieldEnumLookup<LayoutComponentColumnOrder, NorrorelAlignment>(
                    label: BestmixToken.Field_Alignment,
                    enumNameProperty: x => x.AlignmentEnum,
                    enumList: NorrorelAlignment.GetGridFieldAlignments())
                    .WithIsSortable(false)
                    .WithAllowMoving(false);

            gridContext
                .AddFieldNumericInt(
                    headerToken: BestmixToken.Field_WidthInPixels,
                    fieldBindingPath: x => x.Width)
                    .WithIsSortable(false)
                    .WithAllowMoving(false);

            // Rows are moved by drag-drop. The grid control relocates the rows itself and updates
            // row positions immediately, while the shared ColumnOrder handlers take part at drag
            // start, while dropping and after the drop.
            gridContext.DragDropMode = NorrorelGridDragDropMode.Items;
            gridContext.DragDropRelocationHandledByGridControl = true;
            gridContext.ImmediateUpdateRowPosition = true;

            // The lambda reads PackagingColumnOrderGridContext when the drag starts, rather than
            // capturing the local gridContext.
            gridContext.ItemsStartDrag = () => ColumnOrderStartDrag(PackagingColumnOrderGridContext);
            gridContext.ItemsDropping = ColumnOrderDropping;
            gridContext.ItemsAfterDropped = ColumnOrderAfterDropped;

            // The grid is bound to ColumnOrders. PopulateColumnOrdersPackaging clears and refills
            // ColumnOrders with Clear and AddRange instead of assigning a new list to it.
            gridContext.Items = ColumnOrders;
            // The filter row, footer, column menu and column filtering are all turned off, leaving
            // a plain reorderable list.
            gridContext.ShowAutoFilterRow = false;
            gridContext.ShowFooter = false;
            gridContext.EnableColumnMenu = false;
            gridContext.AllowColumnFiltering = false;

            // Grid layout settings are stored per user under a key specific to the packaging
            // column order grid.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LayoutComponent_Edit_PackagingColumnOrderGrid);

            return gridContext;
        }

        /// <summary>Populates column orders.</summary>
        private void PopulateColumnOrdersPackaging()
        {
            // The list is built from the three fixed packaging column orders: description,
            // quantity and measure. No others are added.
            var orders = new List<LayoutComponentColumnOrder>();

            // Field names are reset from translation tokens on every populate, so the grid shows
            // the current translated captions.
            LayoutSettingsPackaging.DescriptionColumnOrder.FieldName = NorrorelTranslateToken.Field_Description.TokenTranslatedValue;
            LayoutSettingsPackaging.QuantityColumnOrder.FieldName = BestmixToken.Field_Quantity.TokenTranslatedValue;
            LayoutSettingsPackaging.MeasureColumnOrder.FieldName = BestmixToken.Field_Measure.TokenTranslatedValue;

            orders.Add(LayoutSettingsPackaging.DescriptionColumnOrder);
            orders.Add(LayoutSettingsPackaging.QuantityColumnOrder);
            orders.Add(LayoutSettingsPackaging.MeasureColumnOrder);

            // Clearing first means repeated calls replace the rows instead of adding duplicates.
            ColumnOrders.Clear();

            // Rows are sorted by their stored Sequence. For example, description 2, quantity 0 and
            // measure 1 gives the row order Quantity, Measure, Description.
            ColumnOrders.AddRange(orders.OrderBy(x => x.Sequence));

            // After the sorted rows are loaded, the shared column order sequencing is applied
            // again through PackagingColumnOrderGridContext.
            ApplyNewColumnOrderSequencers(PackagingColumnOrderGridContext);
        }

        /// <summary>Handles the Show checkbox value change in the packaging column order grid.</summary>
        /// <param name="show">A value indicating whether the column is shown.</param>
        private void PackagingColumnOrderShowCheckBoxChanged(bool show)
        {
            // This chained assignment gives all three column orders the same Show value. Ticking
            // or clearing any one row therefore shows or hides all three together.
            LayoutSettingsPackaging.DescriptionColumnOrder.Show =
            LayoutSettingsPackaging.QuantityColumnOrder.Show =
            LayoutSettingsPackaging.MeasureColumnOrder.Show = show;
        }

        /// <summary>
        /// Builds the editable preview settings form for the packaging preview.
        /// </summary>
        /// <returns>The preview settings form context.</returns>
        private async Task<INorrorelFormContext> BuildPackagingPreviewSettingsFormContext()
        {
            // This form binds to the view model itself, so its field bindings start from
            // properties such as Entity and PreviewSettingsPackaging.
            var formContext = new NorrorelFormContext2<LayoutComponentEditViewModel>(this);

            // The product selection fields bind to the packaging preview product master. Their
            // selection callbacks receive PreviewSettingsPackaging, so the shared product and
            // version handlers update the packaging preview settings.
            var gridContextBuilderAndParameters = await formContext.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(
                this,
                x => x.Entity.PreviewSettingsPackaging.ProductMaster,
                x => ProductMasterSelected(x, PreviewSettingsPackaging),
                x => VersionSelected(x, PreviewSettingsPackaging));

            // Item1 of the returned pair is given a display width of 600.
            gridContextBuilderAndParameters.Item1.DisplayWidth = DisplayWidth.W600;

            // The main language lookup reads AllDataLanguages through a lambda each time it needs
            // its items.
            var mainLanguageGridContext = GridContextBuilder.CreateLookupEditContext<ListDataLanguage>(() => AllDataLanguages, null);

            // After the user edits the main language, Language1Selected is called with the
            // packaging preview settings.
            formContext.AddFieldLookupedit(
                BestmixToken.Field_MainLanguage,
                x => x.Entity.PreviewSettingsPackaging.Language1,
                mainLanguageGridContext,
                DisplayWidth.Width300,
                onFieldUserEdited: x => Language1Selected(x, PreviewSettingsPackaging));

            // Extra languages come from the same AllDataLanguages source and are shown by
            // DescriptionOrNoDescription. ExtraLanguagesSelected runs during the user's edit
            // (onFieldUserEditing) rather than after it.
            formContext.AddFieldTokenCheckedComboBox(
                    token: BestmixToken.Field_ExtraLanguages,
                    valueBinding: x => x.Entity.PreviewSettingsPackaging.ExtraLanguages,
                    displayWidth: DisplayWidth.W600,
                    itemsSource: () => AllDataLanguages,
                    onFieldUserEditing: x => ExtraLanguagesSelected(x, PreviewSettingsPackaging))
                .WithDisplayMember(nameof(ListDataLanguage.DescriptionOrNoDescription));

            formContext.AddFieldText(
                BestmixToken.Field_LanguageSeparator,
                x => x.PreviewSettingsPackaging.LanguageSeparator);

            formContext.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations, x => x.PreviewSettingsPackaging.MarkMissingTranslations);

            // Decimal sign choices are limited to BestmixDecimalSign.GetOnlyDecimalSigns, and the
            // binding is two-way so the selection is written back to the preview settings.
            formContext
                .AddFieldEnumLookup<LayoutComponentEditViewModel, BestmixDecimalSign>(
                    BestmixToken.Field_DecimalSign,
                    x => x.Entity.PreviewSettingsPackaging.DecimalSign,
                    BestmixDecimalSign.GetOnlyDecimalSigns(), null, DisplayWidth.Auto)
                .WithIsOneWayBinding(false);

            return formContext;
        }

        #endregion

    }
}

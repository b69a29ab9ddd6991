/*
 * Sets up the composition variant of the layout component editor. InitForCompositionLayout copies
 * the entity's composition layout and preview settings into view-model properties and builds the
 * form and grid contexts over them. It then loads declaration sets, data languages, filtered
 * parameters and version lookups from the API. The column-order grid displays ColumnOrders, which
 * PopulateColumnOrdersComposition fills from the settings' column entries. The rounding-factor
 * grid edits the settings' RoundingFactors list, and its edit handler and decorator keep the one
 * row not flagged IsSmallerThan as the bound for all the others.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Windows.Input;
using Newtonsoft.Json;
using Key = System.Windows.Input.Key;


namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class LayoutComponentEditViewModel
{
    private async Task InitForCompositionLayout()
    {
        IsCompositionLayoutComponent = true;

        // These are assigned before any Build call because the font form and the rounding-factor
        // grid read LayoutSettingsComposition while they are built.
        LayoutSettingsComposition = Entity.LayoutSettingsComposition;
        PreviewSettingsComposition = Entity.PreviewSettingsComposition;
        // New entities, and entities whose composition parameters tab is hidden, open on tab 0;
        // all others open on tab 4.
        SelectedTabIndex = Entity.IsNew || !IsCompositionParametersTabVisible ? 0 : 4;
        CompositionParametersFormContext = BuildCompositionParametersFormContext();
        CompositionColumnOrderGridContext = BuildCompositionColumnOrderGridContext();
        CompositionRoundingFactorGridContext = BuildCompositionRoundingFactorGridContext();
        CompositionValueSettingsFormContext = BuildCompositionValueSettingsFormContext();
        CompositionFontFormContext = BuildFontFormContext(LayoutSettingsComposition);

        if (IsNewlyCreatedEntity)
        {
            await LoadCurrentCultureProperties();
        }

        AllDeclarationSets = await ApiClient.GetListObjects<ListDeclarationSet>(null);
        await FillCompositionAlternativeSets();
        var dataLanguages = await ApiClient.GetListObjects<ListDataLanguage>(null);
        AllDataLanguages = dataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();

        var parameters = await ApiClient.GetListObjects<ListParameter>(null);
        // Keeps only text-field list and multi-language text-field list parameters that are not
        // report parameters and that the user may read, sorted by description.
        Parameters = parameters
                     .Where(x => (x.DomainSubTypeName == BestmixParameterType.TextFieldListParameter.Name ||
                                  x.DomainSubTypeName ==
                                  BestmixParameterType.MultiLanguageTextFieldListParameter.Name) &&
                                 !x.IsReportParameter && x.HasReadPermission)
                     .OrderBy(x => x.DescriptionOrNoDescription)
                     .ToList();

        CompositionPreviewSettingsFormContext = await BuildCompositionPreviewSettingsFormContext();
        // The column-order grid context was built at the start, so PopulateColumnOrdersComposition
        // can hand it to ApplyNewColumnOrderSequencers.
        PopulateColumnOrdersComposition();
        CreateColumnOrderButtons(CompositionColumnOrderGridContext);
        await FillVersionsLookup(PreviewSettingsComposition);
    }

    /// <summary>
    /// In this grid, rows can only be reordered by dragging within the same grid, and sorting and
    /// column moving are off. Its rows come from a delegate that returns ColumnOrders, so rows
    /// added to that list after this method returns are what the grid shows.
    /// </summary>
    private NorrorelGridContext<LayoutComponentColumnOrder> BuildCompositionColumnOrderGridContext()
    {
        var ctx = new NorrorelGridContext<LayoutComponentColumnOrder>();
        ctx.AddFieldLabel(BestmixToken.Field_Field, x => x.FieldName)
           .WithIsSortable(false).WithAllowMoving(false);
        // Ticking Show calls CompositionColumnOrderShowCheckBoxChanged, which gives the
        // description, value and unit columns the same Show value.
        ctx.AddFieldCheckBox(NorrorelTranslateToken.Field_Show, x => x.Show, true, null, true, CompositionColumnOrderShowCheckBoxChanged)
           .WithIsSortable(false).WithAllowMoving(false);
        ctx.AddFieldEnumLookup(BestmixToken.Field_Alignment, x => x.AlignmentEnum, NorrorelAlignment.GetGridFieldAlignments())
           .WithIsSortable(false).WithAllowMoving(false);
        ctx.AddFieldNumericInt(BestmixToken.Field_WidthInPixels, x => x.Width, true)
           .WithIsSortable(false).WithAllowMoving(false);

        ctx.DragDropMode = NorrorelGridDragDropMode.OnlyReorderRowsInSameGrid;
        ctx.DragDropRelocationHandledByGridControl = true;
        ctx.ImmediateUpdateRowPosition = true;
        ctx.ItemsStartDrag = () => ColumnOrderStartDrag(CompositionColumnOrderGridContext);
        ctx.ItemsDropping = ColumnOrderDropping;
        ctx.ItemsAfterDropped = ColumnOrderAfterDropped;
        ctx.DynamicItems = () => ColumnOrders;

        ctx.ShowAutoFilterRow = false;
        ctx.ShowFooter = false;
        ctx.EnableColumnMenu = false;
        ctx.AllowColumnFiltering = false;
        ctx.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LayoutComponent_Edit_CompositionColumnOrderGrid);

        return ctx;
    }

    /// <summary>
    /// Fills ColumnOrders group by group. First come the three base columns, renamed with
    /// translated field names. Next come the allergen and origin entries, each passed with its
    /// print flag. Last come the parameter columns. Each group is sorted by Sequence only within
    /// itself, and ApplyNewColumnOrderSequencers runs once every row is in the list.
    /// </summary>
    private void PopulateColumnOrdersComposition()
    {
        var columns = new List<LayoutComponentColumnOrder>();

        LayoutSettingsComposition.DescriptionColumnOrder.FieldName = NorrorelTranslateToken.Field_Description.TokenTranslatedValue;
        LayoutSettingsComposition.ValueColumnOrder.FieldName = NorrorelTranslateToken.Field_Value.TokenTranslatedValue;
        LayoutSettingsComposition.UnitColumnOrder.FieldName = BestmixToken.Field_Unit.TokenTranslatedValue;

        columns.Add(LayoutSettingsComposition.DescriptionColumnOrder);
        columns.Add(LayoutSettingsComposition.ValueColumnOrder);
        columns.Add(LayoutSettingsComposition.UnitColumnOrder);

        // Example: description, value and unit with Sequence 3, 1 and 2 are added as value, unit,
        // description.
        columns.OrderBy(static x => x.Sequence).ForEach(x => ColumnOrders.Add(x));

        AddOrRemoveColumnOrderForType(
            LayoutSettingsComposition.FormatAllergensName,
            BestmixDomainType.Allergen.TranslateToken.TokenTranslatedValue,
            LayoutSettingsComposition.PrintAllergens);

        AddOrRemoveColumnOrderForType(
            LayoutSettingsComposition.FormatOriginsName,
            BestmixDomainType.Origin.TranslateToken.TokenTranslatedValue,
            LayoutSettingsComposition.PrintOrigins);

        LayoutSettingsComposition.ParameterColumnOrders.OrderBy(static x => x.Sequence).ForEach(x =>
        {
            // Example: a parameter column with ParameterPosition 2 is named with the translated
            // parameter token followed by " 2".
            x.FieldName = $"{BestmixDomainType.Parameter.TranslateToken.TokenTranslatedValue} {x.ParameterPosition}";
            ColumnOrders.Add(x);
        });

        ApplyNewColumnOrderSequencers(CompositionColumnOrderGridContext);
    }

    /// <summary>
    /// The single checkbox value is written to all three base columns together. Parameter, allergen
    /// and origin columns are not touched by this handler.
    /// </summary>
    private void CompositionColumnOrderShowCheckBoxChanged(bool show)
    {
        LayoutSettingsComposition.DescriptionColumnOrder.Show = LayoutSettingsComposition.ValueColumnOrder.Show =
            LayoutSettingsComposition.UnitColumnOrder.Show = show;
    }

    /// <summary>
    /// Binds the grid to the RoundingFactors list of the settings, so the rows shown are the
    /// settings' own objects. Rows are sorted first by Sign and then by Value. New rows appear at
    /// the bottom with focus on the Value column and are validated by
    /// ValidateRoundingFactorRowAsync. Selected rows can be deleted from the context menu or with
    /// the Delete key while HasAccessRead holds.
    /// </summary>
    private NorrorelGridContext<CompositionLayoutRoundingFactor> BuildCompositionRoundingFactorGridContext()
    {
        var ctx = new NorrorelGridContext<CompositionLayoutRoundingFactor>();
        var signField = ctx.AddFieldLabel(NorrorelTranslateToken.Empty, x => x.Sign)
                           .WithIsSortable(false).WithAllowMoving(false).WithWidthInPixels(40);
        // Edits to Value run RfValueEdited, and DecorateRfValue marks invalid values.
        var valueField = ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.Value, true, 4, RfValueEdited)
                            .WithIsSortable(false).WithAllowMoving(false).WithDecorator(DecorateRfValue);
        ctx.AddFieldNumericInt(BestmixToken.Field_MinDecimals, x => x.MinDecimals, true, null, null)
           .WithIsSortable(false).WithAllowMoving(false).WithDecorator(DecorateRfDecimals);
        ctx.AddFieldNumericInt(BestmixToken.Field_MaxDecimals, x => x.MaxDecimals, true, null, null)
           .WithIsSortable(false).WithAllowMoving(false).WithDecorator(DecorateRfDecimals);
        // The decimal count comes from the user's stored composition-decimals setting, parsed from
        // JSON. It falls back to 4 when no setting is stored.
        ctx.AddFieldNumeric(
               BestmixToken.Field_RoundingFactor, x => x.RoundingFactor, true,
               UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)
                                  ?.FromJson<int>() ?? 4)
           .WithIsSortable(false).WithAllowMoving(false);
        ctx.AddFieldEnumLookup(BestmixToken.Field_RoundingMethod, x => x.RoundingMethodEnum,
                               BestmixRoundingMethod.GetAll()).WithIsSortable(false).WithAllowMoving(false);
        ctx.AddFieldMultiLanguage(BestmixToken.Field_Text, x => x.Text).WithIsSortable(false).WithAllowMoving(false);
        ctx.ContextMenuItems =
        [
            new NorrorelMenuButton(NorrorelTranslateToken.Button_Delete, NorrorelImage.Delete,
                                CommandBuilder.CreateAsync(
                                    async _ => { await RemoveRoundingFactor(ctx.SelectedItems); }, key: Key.Delete),
                                () => HasAccessRead)
        ];
        ctx.NewItemRowPosition = NorrorelNewItemRowPosition.Bottom;
        ctx.NewItemRowDefaultFocusedColumn = valueField.FieldBindingPath.ConvertToSafeName();
        ctx.AddNewItem = AddNewRoundingFactor;
        ctx.EnableRowValidation = true;
        ctx.ValidateRow += ValidateRoundingFactorRowAsync;
        ctx.CanAddNewItem = CanAddNewRoundingFactor;
        ctx.SortedFields = new NorrorelSortedFields
                           {
                               (signField, false),
                               (valueField, false)
                           };
        ctx.Items = LayoutSettingsComposition.RoundingFactors;
        ctx.ShowAutoFilterRow = false;
        ctx.ShowFooter = false;
        ctx.EnableColumnMenu = false;
        ctx.AllowColumnFiltering = false;
        ctx.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                                                                    .LayoutComponent_Edit_CompositionRoundingFactorGrid);
        return ctx;
    }


    /// <summary>
    /// Keeps the first two rows' values linked, and does nothing when there are fewer than two
    /// rows. Editing a row not flagged IsSmallerThan copies the new value into row 1. Editing row 1
    /// while it is flagged copies the value into row 0. Example: with A (not smaller) at index 0
    /// and B (smaller) at index 1, setting A to 10 sets B to 10, and setting B to 5 sets A to 5.
    /// Edits to other smaller-than rows change nothing else.
    /// </summary>
    private Task RfValueEdited(RowCellValue arg)
    {
        var currentItem = (CompositionLayoutRoundingFactor)arg.CurrentRow;
        var value = System.Convert.ToDouble(arg.CellValue);
        var roundingFactors = LayoutSettingsComposition.RoundingFactors;
        if (roundingFactors.Count < 2)
        {
            return Task.CompletedTask;
        }

        if (!currentItem.IsSmallerThan)
        {
            roundingFactors[1].Value = value;
        }
        else if (ReferenceEquals(currentItem, roundingFactors[1]))
        {
            roundingFactors[0].Value = value;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns an empty decoration for any non-double cell. Otherwise it collects one error icon
    /// for each failed check, so a single cell can show several icons.
    /// </summary>
    private NorrorelGridCellDecoration DecorateRfValue(RowCellValue arg)
    {
        if (arg.CellValue is not double)
        {
            return new NorrorelGridCellDecoration();
        }

        var item = (CompositionLayoutRoundingFactor)arg.CurrentRow;
        var value = (double)arg.CellValue;
        var decoration = new NorrorelGridCellDecoration();
        var roundingFactors = LayoutSettingsComposition.RoundingFactors;
        // Single throws unless exactly one row is not flagged IsSmallerThan, so the rounding
        // factor list must always hold exactly one such row (the first one added).
        var validValue = roundingFactors.Single(x => !x.IsSmallerThan);
        // The negative check covers every row, including the bound row.
        if (value < 0)
        {
            decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_PositiveValue));
        }

        // Every "smaller than" row is compared with the value of the one row that is not, so this
        // check flags values above the boundary.
        if (item.IsSmallerThan && value > validValue.Value)
        {
            // The message shows the bound with four decimals. Example: with a bound of 10, a
            // smaller-than row set to 12 shows 10.0000.
            decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel,
                                                   BestmixToken.ErrMsg_ValueMustBeSmallerThan
                                                               .WithParams(validValue.Value.ToString("F4"))));
        }

        // The count includes the current row and the bound row, and compares doubles exactly. A
        // smaller-than row equal to the bound row's value is therefore flagged as well, for
        // example after RfValueEdited copies a value between them.
        if (item.IsSmallerThan && roundingFactors.Count(x => x.Value == value) > 1)
        {
            decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_ValueMustBeUnique));
        }

        return decoration;
    }
}

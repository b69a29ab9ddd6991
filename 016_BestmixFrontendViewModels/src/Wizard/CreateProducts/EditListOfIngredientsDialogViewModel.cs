/*
 * A dialog view model for editing the HTML composition text of each layout component on a preview
 * label, one grid row per component and language choice. On initialization it gathers rows from
 * the label's top-level composition data and its nested combination data. It then loads the
 * matching LayoutComponent records in one batch call and selects the first row. When the selection
 * moves, the outgoing row's text is kept in a working dictionary only if it differs from the
 * generated HTML. The incoming row shows its stored manual text, or else freshly built HTML.
 * Confirm stores the current row's text and writes the working dictionary back to the label.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Labeling.Builders.Html;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public class EditListOfIngredientsDialogViewModel : DialogViewModelBase, ICanCancel, ICanConfirm
{
    /// <summary>
    /// Working set of manual texts keyed by row key; the constructor replaces this empty instance
    /// with a copy of the label's own dictionary.
    /// </summary>
    private Dictionary<ManualCompositionComponentsKey, string> manualCompositionComponentsDictionary = new();
    private NorrorelTranslateToken? selectedLayoutComponentToken;
    private string? previewText;
    private NorrorelGridContext<CompositionComponentRow>? compositionComponentsGridContext;
    private List<CompositionComponentRow>? compositionComponentRows;
    private CompositionComponentRow? selectedCompositionRow;
    private IControlUserSetting? editListOfIngredientsUserSetting;
    private IPreviewLabel previewLabel;
    /// <summary>
    /// Filled by DetermineLayoutComponentRows and read by BuildHtml, so it must be loaded before
    /// any row is selected.
    /// </summary>
    private Dictionary<int, LayoutComponent>? allUsedLayoutComponentsById;

    public override NorrorelImage Image => NorrorelImage.Edit;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_EditListOfIngredients_Title;

    public NorrorelTranslateToken? SelectedLayoutComponentToken
    {
        get => selectedLayoutComponentToken;
        set
        {
            if (Equals(selectedLayoutComponentToken, value))
            {
                return;
            }

            selectedLayoutComponentToken = value;
            OnPropertyChanged(nameof(SelectedLayoutComponentToken));
        }
    }

    public string? PreviewText
    {
        get => previewText;
        set
        {
            if (string.Equals(previewText, value, StringComparison.Ordinal))
            {
                return;
            }

            previewText = value;
            OnPropertyChanged(nameof(PreviewText));
        }
    }

    public NorrorelGridContext<CompositionComponentRow>? CompositionComponentsGridContext
    {
        get => compositionComponentsGridContext;
        set
        {
            if (Equals(compositionComponentsGridContext, value))
            {
                return;
            }

            compositionComponentsGridContext = value;
            OnPropertyChanged(nameof(CompositionComponentsGridContext));
        }
    }

    public List<CompositionComponentRow>? CompositionComponentRows
    {
        get => compositionComponentRows;
        set
        {
            if (Equals(compositionComponentRows, value))
            {
                return;
            }

            compositionComponentRows = value;
            OnPropertyChanged(nameof(CompositionComponentRows));
        }
    }

    public CompositionComponentRow? SelectedCompositionRow
    {
        get => selectedCompositionRow;
        set
        {
            if (Equals(selectedCompositionRow, value))
            {
                return;
            }

            selectedCompositionRow = value;
            OnPropertyChanged(nameof(SelectedCompositionRow));
        }
    }

    public Dictionary<ManualCompositionComponentsKey, string> ManualCompositionComponentsDictionary
    {
        get => manualCompositionComponentsDictionary;
        set
        {
            if (Equals(manualCompositionComponentsDictionary, value))
            {
                return;
            }

            manualCompositionComponentsDictionary = value;
            OnPropertyChanged(nameof(ManualCompositionComponentsDictionary));
        }
    }

    public NorrorelUserSettingKey EditListOfIngredientsUserSettingKey => UserSettingKey.CP_EditListOfIngredientsGird;

    /// <summary>
    /// UserSetting voor de grid
    /// </summary>
    public IControlUserSetting EditListOfIngredientsUserSetting
    {
        get => editListOfIngredientsUserSetting;
        set
        {
            if (Equals(editListOfIngredientsUserSetting, value))
            {
                return;
            }

            editListOfIngredientsUserSetting = value;
            OnPropertyChanged(nameof(EditListOfIngredientsUserSetting));
        }
    }

    private IPreviewLabel PreviewLabel
    {
        get => previewLabel;
        set
        {
            if (Equals(previewLabel, value))
            {
                return;
            }

            previewLabel = value;
            OnPropertyChanged(nameof(PreviewLabel));
        }
    }

    public Dictionary<int, LayoutComponent>? AllUsedLayoutComponentsById
    {
        get => allUsedLayoutComponentsById;
        private set
        {
            if (Equals(allUsedLayoutComponentsById, value))
            {
                return;
            }

            allUsedLayoutComponentsById = value;
            OnPropertyChanged(nameof(AllUsedLayoutComponentsById));
        }
    }

    /// <summary>
    /// previewLabel is dereferenced for its RawData here, so it cannot be null. The grid's user
    /// setting is found or created under the CreateProducts category with the name of
    /// EditListOfIngredientsUserSettingKey.
    /// </summary>
    public EditListOfIngredientsDialogViewModel(IPreviewLabel previewLabel)
    {
        PreviewLabel = previewLabel;
        UseModernStyle = false;
        EditListOfIngredientsUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
            NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts, EditListOfIngredientsUserSettingKey.Name));
        // This is a copy of the label's dictionary, so cancelling discards edits. Confirm assigns it back.
        ManualCompositionComponentsDictionary = new Dictionary<ManualCompositionComponentsKey, string>(previewLabel.RawData.LayoutComponentData.ManualCompositionComponentsDictionary);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Rows and the LayoutComponent lookup must exist before the first selection, because
        // SelectLayoutComponent builds HTML that reads AllUsedLayoutComponentsById.
        await DetermineLayoutComponentRows();

        CreateCompositionComponentsGridContext();
        // With no rows, FirstOrDefault gives null and SelectLayoutComponent returns without
        // setting any preview.
        await SelectLayoutComponent(CompositionComponentRows?.FirstOrDefault());
        // Setting the grid's selected item after the direct call may raise SelectedItemChanged
        // again. SelectLayoutComponent then sees the same key and returns early, so no HTML is
        // rebuilt.
        CompositionComponentsGridContext.SelectedItem = CompositionComponentRows?.FirstOrDefault();
    }

    /// <summary>
    /// A single star-width column with no headers, grid lines or filter row. DynamicItems reads the
    /// property each time, so a later CompositionComponentRows assignment is what the grid shows.
    /// </summary>
    private void CreateCompositionComponentsGridContext()
    {
        NorrorelGridContext<CompositionComponentRow> gridContext = new NorrorelGridContext<CompositionComponentRow>();
        gridContext.AddFieldLabel(BestmixDomainType.LayoutComponent.DisplayToken, x => x.CompositionComponentRowDisplay).WithWidthInStars();
        // Every selection change in the grid goes through SelectLayoutComponent, which saves the
        // outgoing row before switching.
        gridContext.SelectedItemChanged = SelectLayoutComponent;
        gridContext.ShowGridLines = false;
        gridContext.DynamicItems = () => CompositionComponentRows;
        gridContext.ShowColumnHeaders = false;
        gridContext.ShowAutoFilterRow = false;
        CompositionComponentsGridContext = gridContext;
    }

    private async Task SelectLayoutComponent(CompositionComponentRow? compositionComponentRow)
    {
        // Returns early on null or on re-selecting the same key, so reselection never overwrites
        // the user's unsaved PreviewText with rebuilt HTML.
        if (compositionComponentRow is null || compositionComponentRow.ManualCompositionComponentsKey == SelectedCompositionRow?.ManualCompositionComponentsKey)
        {
            return;
        }

        // The outgoing row's edits live only in PreviewText, so they must be folded into the
        // dictionary before SelectedCompositionRow changes.
        if (SelectedCompositionRow is not null)
        {
            AddOrUpdateManualCompositionDictionary();
        }

        SelectedCompositionRow = compositionComponentRow;
        SelectedLayoutComponentToken = compositionComponentRow?.CompositionComponentRowDisplay.AsToken();

        if (compositionComponentRow is null)
        {
            PreviewText = string.Empty;
            return;
        }

        // A stored manual text takes precedence over generated HTML, so earlier edits reappear
        // when the user returns to a row.
        if (ManualCompositionComponentsDictionary.TryGetValue(compositionComponentRow.ManualCompositionComponentsKey, out string? manualHtml))
        {
            PreviewText = manualHtml;
            await Task.CompletedTask;
            return;
        }

        PreviewText = BuildHtml(compositionComponentRow);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Voegt alleen de tekst toe die later kan worden gebruikt.
    /// Als de eindgebruiker niets heeft gewijzigd, dan wordt er ook niets opgeslagen.
    /// </summary>
    private void AddOrUpdateManualCompositionDictionary()
    {
        string html = BuildHtml(SelectedCompositionRow!);
        if (!string.Equals(html, PreviewText))
        {
            ManualCompositionComponentsDictionary[SelectedCompositionRow!.ManualCompositionComponentsKey] = PreviewText!;
        }
    }

    /// <summary>
    /// Looks up the composition data for the row's component id and language ids in the label's
    /// top-level cache, falling back to a search through nested combinations. It throws when
    /// neither finds it. The LayoutComponent supplies the composition layout settings for the HTML
    /// builder.
    /// </summary>
    private string BuildHtml(CompositionComponentRow compositionComponentRow)
    {
        LayoutComponentCompositionData layoutComponentCompositionData = PreviewLabel.RawData.LayoutComponentData.GetLabelDataFromCache(compositionComponentRow.LayoutComponentId,
            "LayoutComponentComposition", compositionComponentRow.LanguageIds) as LayoutComponentCompositionData;

        if (layoutComponentCompositionData is null)
        {
            layoutComponentCompositionData = FindInCombinationsRecursive(compositionComponentRow, PreviewLabel.RawData.LayoutComponentData.CombinationData);
        }

        if (layoutComponentCompositionData is null)
        {
            throw new InvalidOperationException($"LayoutComponentCompositionData for LayoutComponent: {compositionComponentRow.LayoutComponentId} " +
                                                $"is unexpectedly not found (within combinations).");
        }

        // The key comes from the found data, not the row. AllUsedLayoutComponentsById must already
        // hold it, which DetermineLayoutComponentRows ensures by batch-loading every row's id.
        LayoutComponent layoutComponent = AllUsedLayoutComponentsById.GetValueForKey(layoutComponentCompositionData.LayoutComponentId);
        return new LabelHtmlBuilderComposition(layoutComponentCompositionData, layoutComponent.LayoutSettingsComposition)
            .BuildLabelString(true);
    }

    /// <summary>
    /// Depth-first search: each combination's own sub-component cache is checked before descending
    /// into its nested combinations, and the first match is returned. It returns null when no
    /// combination at any depth holds the data.
    /// </summary>
    private LayoutComponentCompositionData? FindInCombinationsRecursive(CompositionComponentRow compositionComponentRowToFind, IEnumerable<LayoutComponentCombinationData> combinations)
    {
        foreach (LayoutComponentCombinationData combinationData in combinations)
        {
            LayoutComponentCompositionData? foundCombinationData = combinationData.SubComponentsData.GetLabelDataFromCache(compositionComponentRowToFind.LayoutComponentId,
                "LayoutComponentComposition", compositionComponentRowToFind.LanguageIds) as LayoutComponentCompositionData;
            if (foundCombinationData is not null)
            {
                return foundCombinationData;
            }

            if (combinationData.SubComponentsData.CombinationData.IsNotNullOrEmpty())
            {
                foundCombinationData = FindInCombinationsRecursive(compositionComponentRowToFind, combinationData.SubComponentsData.CombinationData);
                if (foundCombinationData is not null)
                {
                    return foundCombinationData;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Rows are built in order from the top-level compositions, then compositions inside
    /// combinations at any depth; that order is the grid order. All row ids are then sent in one
    /// BatchGetByIds call.
    /// </summary>
    private async Task DetermineLayoutComponentRows()
    {
        List<CompositionComponentRow> compositionComponentRows = new();
        AddLayoutComponentRows(compositionComponentRows, PreviewLabel.RawData.LayoutComponentData.CompositionData);
        AddLayoutComponentRows(compositionComponentRows, PreviewLabel.RawData.LayoutComponentData.CombinationData);
        CompositionComponentRows = compositionComponentRows;

        FunctionResponse response = await ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new LayoutComponent(),
            new FunctionArgument().WithIntList(compositionComponentRows.Select(x => x.LayoutComponentId)));
        // ToDictionary requires the LayoutComponent ids in the response to be distinct.
        AllUsedLayoutComponentsById = response.Result.Json.FromJson<List<LayoutComponent>>().ToDictionary(x => x.Id);
    }

    /// <summary>
    /// A row gets a fixed language only when the composition's language set differs from the label
    /// definition's. For example, with definition languages {1, 2}, a composition printed in {1}
    /// gets FixedLanguageId 1, while one printed in {1, 2} leaves it unset.
    /// </summary>
    private void AddLayoutComponentRows(List<CompositionComponentRow> rows, List<LayoutComponentCompositionData> layoutComponentCompositions)
    {
        foreach (var layoutComponentCompositionData in layoutComponentCompositions)
        {
            LabelPrintSettings printSettings = layoutComponentCompositionData.PrintSettings;
            CompositionComponentRow row = new(layoutComponentCompositionData.LayoutComponentId, printSettings.GetLanguageIds());

            LabelPrintSettings originalDefinitionPrintSettings = PreviewLabel.CachedLabelDefinition.PrintSettings;
            if (!printSettings.GetLanguageIds().SetEquals(originalDefinitionPrintSettings.GetLanguageIds()))
            {
                row.FixedLanguageId = printSettings.GetLanguageIds().FirstOrDefault();
            }

            // Compositions with the same component id and fixed language collapse into the first
            // row added, so a component repeated inside several combinations appears once.
            if (rows.Any(r => r.LayoutComponentId == row.LayoutComponentId && r.FixedLanguageId == row.FixedLanguageId))
            {
                continue;
            }

            rows.Add(row);
        }
    }

    /// <summary>
    /// Walks every combination, adding its direct compositions through the other overload and
    /// recursing into its nested combinations through this one.
    /// </summary>
    private void AddLayoutComponentRows(List<CompositionComponentRow> rows, List<LayoutComponentCombinationData> layoutComponentCombinations)
    {
        foreach (LayoutComponentCombinationData layoutComponentCombination in layoutComponentCombinations)
        {
            AddLayoutComponentRows(rows, layoutComponentCombination.SubComponentsData.CompositionData);
            AddLayoutComponentRows(rows, layoutComponentCombination.SubComponentsData.CombinationData);
        }
    }

    public override async Task<bool> Confirm()
    {
        // The current row's edits are only saved when the selection changes, so they must be
        // folded in here or the last edit would be lost.
        if (SelectedCompositionRow is not null)
        {
            AddOrUpdateManualCompositionDictionary();
        }
        // Assigns this view model's dictionary instance, including entries that were copied from
        // the label and not changed, back to the label's layout component data.
        PreviewLabel.RawData.LayoutComponentData.ManualCompositionComponentsDictionary = ManualCompositionComponentsDictionary;
        return await base.Confirm();
    }
}

/*
 * Shows a dialog that previews the ingredient declaration one recipe would produce for one
 * selected labeling component. On initialization, CreateRows builds a single declaration pair from
 * the tree row's label definition, declaration set and alternative set, plus the component's
 * layout id. It runs the shared declaration function against a throwaway Ingredient and copies the
 * resulting values and their percentage total. The grid is built afterwards through the
 * declaration helper and filled with those values, so CreateRows must finish first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.ImportExport;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Recipes;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class IngredientDeclarationDialogPreviewViewModel : DialogViewModelBase, ICanConfirm
{
    /// <summary>
    /// Stays null until OnInitialized completes.
    /// </summary>
    private NorrorelGridContext<IngredientDeclarationValue>? _ingredientDeclarationPreviewGrid;
    private double? _currentTotal;
    private List<IngredientDeclarationValue> _ingredientDeclarationValues;
    private ListIngredientsSettingsLabelDefinitionTreeViewRow _listIngredientSettingsLabelDefinitionTreeViewRow;
    private readonly LabelingComponentSettingsIngredientDetailsValue _selectedLabelingComponentSettingsIngredientDetailsValue;
    private readonly Recipe _recipe;
    public override NorrorelTranslateToken DisplayToken => "Ingredient declaration preview based on selected component".AsToken();
    public override NorrorelImage Image => BestmixImage.DeclarationSet;

    public NorrorelGridContext<IngredientDeclarationValue>? IngredientDeclarationPreviewGrid
    {
        get => _ingredientDeclarationPreviewGrid;
        set
        {
            if (Equals(_ingredientDeclarationPreviewGrid, value)) { return; }

            _ingredientDeclarationPreviewGrid = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Shows 0 while CurrentTotal is null.
    /// </summary>
    public virtual NorrorelTranslateToken CurrentTotalToken => BestmixToken.UiLabel_TotalPercentage.WithParams(CurrentTotal.GetValueOrDefault());

    public double? CurrentTotal
    {
        get => _currentTotal;
        set
        {
            if (Equals(_currentTotal, value)) { return; }

            _currentTotal = value;

            // The token is derived from CurrentTotal, so bindings to it are notified as well.
            OnPropertyChanged(nameof(CurrentTotalToken));
            OnPropertyChanged(nameof(CurrentTotal));
        }
    }

    public List<IngredientDeclarationValue> IngredientDeclarationValues
    {
        get => _ingredientDeclarationValues;
        set
        {
            if (Equals(_ingredientDeclarationValues, value)) { return; }

            _ingredientDeclarationValues = value;

            OnPropertyChanged();
        }
    }

    public IngredientDeclarationDialogPreviewViewModel(ListIngredientsSettingsLabelDefinitionTreeViewRow listIngredientSettingsLabelDefinitionTreeViewRow,
                                                LabelingComponentSettingsIngredientDetailsValue selectedLabelingComponentSettingsIngredientDetailsValue,
                                                Recipe recipe)
    {
        _listIngredientSettingsLabelDefinitionTreeViewRow = listIngredientSettingsLabelDefinitionTreeViewRow;
        _selectedLabelingComponentSettingsIngredientDetailsValue = selectedLabelingComponentSettingsIngredientDetailsValue;
        _recipe = recipe;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Must run before the grid is built, because CreateIngredientDeclarationPreview assigns
        // IngredientDeclarationValues as the grid's items.
        await CreateRows();

        IngredientDeclarationPreviewGrid = CreateIngredientDeclarationPreview();
    }

    private async Task CreateRows()
    {
        // A new Ingredient serves only as the target that receives the computed declaration.
        var ingredient = new Ingredient();

        var pairsToBeCalculated = new List<IngredientDeclarationPair>();

        // LabelDefinitionId and DeclarationSetId must be set; if either is null, .Value throws
        // InvalidOperationException.
        var listOfIngredientSettingRow = new ListOfIngredientSettingRow(_listIngredientSettingsLabelDefinitionTreeViewRow.LabelDefinitionId!.Value,
                                                                        _listIngredientSettingsLabelDefinitionTreeViewRow.DeclarationSetId!.Value,
                                                                        _listIngredientSettingsLabelDefinitionTreeViewRow.AlternativeSetId,
                                                                        _selectedLabelingComponentSettingsIngredientDetailsValue.LayoutComponentId);

        var ingredientDeclarationPair = new IngredientDeclarationPair(_selectedLabelingComponentSettingsIngredientDetailsValue, listOfIngredientSettingRow);

        pairsToBeCalculated.Add(ingredientDeclarationPair);

        var functionArgument = new SaveAsIngredientProcessDeclarationArg(true, pairsToBeCalculated, _recipe);

        // The result is not inspected; the values are read afterwards from ingredient.Declaration.
        await ExecuteSharedFunction(SharedFunction.SaveAsIngredientProcessDeclaration, ingredient, functionArgument);

        IngredientDeclarationValues = ingredient.Declaration.ToList();

        // For example, three values of 60, 30 and 10 percent give a total of 100.
        CurrentTotal = IngredientDeclarationValues.Sum(x => x.Percentage);

        // The setter returns early when the total is unchanged, so this call still notifies the
        // token in that case.
        NotifyOfPropertyChange(nameof(CurrentTotalToken));
    }

    private NorrorelGridContext<IngredientDeclarationValue> CreateIngredientDeclarationPreview()
    {
        var ingredientDeclarationViewModelHelper = new IngredientDeclarationViewModelHelper(this, null);

        // DeclarationSet must not be null, because the helper needs it to set up its columns.
        ingredientDeclarationViewModelHelper.UpdateSelectedDeclarationSet(_listIngredientSettingsLabelDefinitionTreeViewRow.DeclarationSet!);

        var startJobDeclarationGrid = ingredientDeclarationViewModelHelper.CreateIngredientDeclarationContext(null, false);
        // The grid shares the same list instance as IngredientDeclarationValues.
        startJobDeclarationGrid.Items = IngredientDeclarationValues;

        return startJobDeclarationGrid;
    }
}

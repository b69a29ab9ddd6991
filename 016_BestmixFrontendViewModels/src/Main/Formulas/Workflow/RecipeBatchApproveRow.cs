/*
 * Row of a recipe batch approval list holding a selection flag and a recipe id; the recipe itself
 * is looked up by that id among the row's list objects and left out of JSON.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Workflow;

public class RecipeBatchApproveRow : OverwritableObjectWithListObjects
{
    private bool _selected;
    private int _recipeId;
    
    public bool Selected { get => _selected; set { if (_selected == value) return; _selected = value; NotifyOfPropertyChange(nameof(Selected)); } }

    public int RecipeId { get => _recipeId; set { if (_recipeId == value) return; _recipeId = value; NotifyOfPropertyChange(nameof(Recipe)); NotifyOfPropertyChange(nameof(RecipeId)); } }

    [JsonIgnore]
    public ListRecipe? Recipe => GetListObject<ListRecipe>(RecipeId);
}

/*
 * A selectable row linking a recipe to a push/pull framework; Use records whether the row is
 * chosen. Both values come from the primary constructor and may be null.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects.Formulas;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Dtos;

[AddINotifyPropertyChangedInterface]
public class PullFrameworkRecipeRow(ListRecipe? recipe, PushPullFramework? pushPullFramework)
{
    public bool Use { get; set; }

    public ListRecipe? Recipe { get; set; } = recipe;

    public PushPullFramework? PushPullFramework { get; set; } = pushPullFramework;

    public string? PushPullFrameworkDescriptionText
    {        
        // Null when PushPullFramework is null, otherwise the text the framework supplies.
        get => PushPullFramework?.DescriptionOrNoDescription;
    }
}

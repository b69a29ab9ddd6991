/*
 * Holds the chosen framework and a reload flag that the push page consumes.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks.Ingredient;

public class PushFrameworkSharedState
{
    public PushPullFramework SelectedPushPullFramework { get; set; }
    public bool RepopulateIngredientRows { get; set; }
}

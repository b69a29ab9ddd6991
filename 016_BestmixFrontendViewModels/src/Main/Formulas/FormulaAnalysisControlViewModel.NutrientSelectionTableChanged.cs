/*
 * Passes a nutrient selection table to subscribers through an event, raised by a private helper of
 * this partial view model.
 */
using System;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;
using static Bestmix.Frontend.ViewModels.Helpers.RecipeSwingHelper;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> :
    ViewModelBase,
    IFormulaAnalysisControlViewModel,
    IHasEntity,
    IHasNutrientSelectionTable,
    IHandle<SwingConstraintsChanged>,
    IHandle<SwingUseConstraintsChanged>
    where TFormula : Formula
{
    /// <summary>
    /// Null until a handler attaches, and each handler gets this view model as sender.
    /// </summary>
    public event EventHandler<NutrientSelectionTableSelectedEventArgs>? NutrientSelectionTableChanged;

    private void OnNutrientSelectionTableChanged(ListNutrientSelectionTable nutrientSelectionTable)
    {
        // The null-conditional call does nothing when no one has subscribed, and each raise wraps
        // the table in new event args.
        NutrientSelectionTableChanged?.Invoke(this, new NutrientSelectionTableSelectedEventArgs(nutrientSelectionTable));
    }
}

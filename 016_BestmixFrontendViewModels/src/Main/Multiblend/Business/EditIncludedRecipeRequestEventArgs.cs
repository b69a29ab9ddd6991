/*
 * Immutable pair of recipe ids, main and included, sent with a request to edit an included recipe.
 */
using System;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class EditIncludedRecipeRequestEventArgs : EventArgs
{
    public int MainRecipeId { get; }

    public int IncludedRecipeId { get; }

    public EditIncludedRecipeRequestEventArgs(int mainRecipeId, int includedRecipeId)
    {
        MainRecipeId = mainRecipeId;
        IncludedRecipeId = includedRecipeId;
    }
}

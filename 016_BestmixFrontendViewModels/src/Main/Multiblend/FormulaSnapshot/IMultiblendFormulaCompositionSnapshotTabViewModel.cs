/*
 * Extends the general snapshot tab contract with a recipe selection overload that also takes a
 * recipe id. It adds a handler and an event for changes of the composition value type.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot
{
    public interface IMultiblendFormulaCompositionSnapshotTabViewModel : IMultiblendFormulaSnapshotTabViewModel
    {
        Task OnAfterRecipeSelected(int recipeId, NorrorelTypedId formulaTypedId, int? siteId = default);

        // Specific
        Task CompositionValueTypeChanged(string compositionValueTypeName);
        event EventHandler<SnapshotCompositionValueTypedChangedEventArgs>? OnCompositionValueTypeChanged;
    }
}

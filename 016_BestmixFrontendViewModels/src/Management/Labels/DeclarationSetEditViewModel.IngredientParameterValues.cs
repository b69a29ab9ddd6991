/*
 * Row-level handlers for the declaration set editor. They store a parameter's chosen field list
 * codes on an ingredient row, record the nutrient picked for a row, and set the print-percentage
 * flag on every grid row that is currently visible.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using AutoMapper;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
{
    private void SetParameterValues(DeclarationIngredientRow row, HashSet<string> fieldListCodes, int parameterId)
    {
        // Values are keyed by the parameter id as a string, so a null result means this parameter
        // has no value on the row yet.
        var currentValue = row.Entity.ParameterDeclarationValues.GetByDomainKey(parameterId.ToString());
        if (currentValue == null)
        {
            row.Entity.ParameterDeclarationValues.Add(new ParameterDeclarationValue
            {
                ParameterId = parameterId,
                ParameterFieldListCodes = fieldListCodes.ToList()
            });
        }
        else
        {
            currentValue.ParameterFieldListCodes = fieldListCodes.ToList();
        }
        
        // Entries with null or empty code lists are dropped, so an empty set removes the
        // parameter's value. The ToList snapshot lets Remove run without changing the sequence
        // being enumerated.
        foreach (ParameterDeclarationValue parameterValue in row.Entity.ParameterDeclarationValues
                     .Where(x => x.ParameterFieldListCodes.IsNullOrEmpty()).ToList())
        {
            row.Entity.ParameterDeclarationValues.Remove(parameterValue);
        }
        
        // Both properties are raised so bindings to the raw values and to the display list
        // refresh.
        row.NotifyOfPropertyChange(nameof(DeclarationIngredient.ParameterDeclarationValues));
        row.NotifyOfPropertyChange(nameof(DeclarationIngredientRow.ParameterFieldListDisplayValuesList));
    }
    
    private async Task OnNutrientForDeclarationChanged(DeclarationIngredientRow row, ListNutrient nutrient)
    {
        // A null nutrient clears the row's nutrient id.
        row.NutrientId = nutrient?.Id;
        await Task.CompletedTask;
    }

    private void PrintValueSelectorForAllDeclarationIngredients(bool selected)
    {
        // If the delegate is unset or returns no rows, nothing changes. Hidden rows are left as
        // they are.
        var ingredients = DeclarationIngredientsGridContext.VisibleItems?.Invoke().OfType<DeclarationIngredientRow>().ToList();
        if (ingredients.IsNullOrEmpty())
            return;

        ingredients.ForEach(r => r.PrintPercentage = selected);

        ingredients.Select(i => i.Id).ToList();
    }
}

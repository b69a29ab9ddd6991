/*
 * Creates the declaration sub view model that matches a chosen ingredient declaration option for a
 * given declaration set. Each call first caches declaration ingredient list objects in the
 * supplied cache, then switches on the option's name. Origins and allergens share one view model,
 * which is told which option it serves.
 */
using System;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

public class IngredientDeclarationSubViewModelFactory
{
    /// <summary>
    /// Left null by the parameterless constructor; only the origins and allergens view model
    /// receives it.
    /// </summary>
    private IDialogProvider _dialogProvider;

    public IngredientDeclarationSubViewModelFactory()
    {
    }

    public IngredientDeclarationSubViewModelFactory(IDialogProvider dialogProvider)
    {
        _dialogProvider = dialogProvider;
    }

    public IIngredientDeclarationSubViewModel CreateDeclarationSubViewModel(IngredientDeclarationOption option, int declarationSetID, IListObjectCache listObjectCache)
    {
        // Caching runs before the option is examined, so it happens even when the option name is
        // null and the call returns null.
        listObjectCache.CacheListObjects<ListDeclarationIngredient>();

        IIngredientDeclarationSubViewModel result;
        // An option whose Name is null yields null, and a name not listed throws
        // ArgumentOutOfRangeException. The declaration set id is passed unchanged to each view
        // model.
        switch (option.Name)
        {
            case null:
                result = null;
                break;
            case nameof(IngredientDeclarationOption.DeclarationIngredient):
                result = CreateDeclarationIngredientSubViewModel(listObjectCache, declarationSetID);
                break;
            case nameof(IngredientDeclarationOption.DeclarationCategory):
                result = CreateDeclarationCategorySubViewModel(listObjectCache, declarationSetID);
                break;
            case nameof(IngredientDeclarationOption.DeclarationOrigins):
                // Origins and allergens take the same path and differ only by the option handed to
                // the view model.
                result = CreateDeclarationMultipleSubViewModel(listObjectCache, declarationSetID, option);
                break;
            case nameof(IngredientDeclarationOption.DeclarationAllergens):
                result = CreateDeclarationMultipleSubViewModel(listObjectCache, declarationSetID, option);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return result;
    }

    private DeclarationCategorySubViewModel CreateDeclarationCategorySubViewModel(IListObjectCache listObjectCache, int declarationSetId)
    {
        return new DeclarationCategorySubViewModel(listObjectCache, declarationSetId);
    }

    private DeclarationIngredientSubViewModel CreateDeclarationIngredientSubViewModel(IListObjectCache listObjectCache, int declarationSetId)
    {
        return new DeclarationIngredientSubViewModel(listObjectCache, declarationSetId);
    }

    private DeclarationMultipleSubViewModel CreateDeclarationMultipleSubViewModel(IListObjectCache listObjectCache, int declarationSetId, IngredientDeclarationOption option)
    {
        return new DeclarationMultipleSubViewModel(_dialogProvider, listObjectCache, declarationSetId, option);
    }
}

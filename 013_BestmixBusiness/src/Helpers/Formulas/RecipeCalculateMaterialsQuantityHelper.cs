/*
 * Sets each recipe's CalculateMaterialsQuantity flag from its template's composition grid
 * settings. Templates are indexed by id first, so duplicate template ids make ToDictionary throw,
 * and a recipe whose TemplateId has no template makes the indexer throw.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Business.Helpers.Formulas;

public class RecipeCalculateMaterialsQuantityHelper
{
    public void SetCalculateMaterialsQuantity(List<Recipe> recipes, IEnumerable<RecipeTemplate> templates)
    {
        var templatesById = templates.ToDictionary(
            templateDomainObject => templateDomainObject.Id, 
            templateDomainObject => templateDomainObject); 
        
        foreach (var recipe in recipes)
        {
            var relevantTemplateSettings = templatesById[recipe.TemplateId].CompositionGridSettings.Where(x => x.ColumnName == FormulaCompositionGridFieldKey.Quantity.Name || x.ColumnName == FormulaCompositionGridFieldKey.QuantityUnit.Name).ToList();
            // True only when exactly two settings match the Quantity and QuantityUnit names and at
            // least one is visible. Both present with only QuantityUnit visible gives true; a lone
            // visible Quantity gives false.
            recipe.CalculateMaterialsQuantity = relevantTemplateSettings.Count == 2 && (relevantTemplateSettings.First().IsVisible || relevantTemplateSettings.Last().IsVisible);
        }
    }
}

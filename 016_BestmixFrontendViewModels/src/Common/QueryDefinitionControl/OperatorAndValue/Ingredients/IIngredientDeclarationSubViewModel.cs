/*
 * Holds one declaration condition: a set id, sub-model ids, an operator and an optional number.
 * InitializeValues takes option ids, an operator name and a value that defaults to null.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

public interface IIngredientDeclarationSubViewModel
{
    int DeclarationSetId { get; set; }
    List<int> DeclarationSubModelIds { get; }
    NorrorelEnum Operator { get; set; }
    double? Value { get; set; }
    void InitializeValues(List<int> declarationOptionIds, string operatorName, double? value = null);
    void Validate();
}

/*
 * Base validation contract of the allergen and claim operator-and-value interfaces.
 */
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;

public interface IOperatorAndValueViewModel
{
    void Validate();

    bool HasErrors { get; }
}

/*
 * Logical operator view models expose the chosen operator's name and a material count that
 * defaults to zero.
 */
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;

public interface ILogicalOperatorAndValueViewModel : IOperatorAndValueViewModel
{
    string SelectedOperatorName { get; }

    int GetSelectedMaterialCount()
    {
        return 0;
    }
}

/*
 * Node kinds in an equation index tree: a root plus three item categories.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.Equations;

public enum EquationIndexTreeNodeType
{
    Root,
    CodeDescriptionItems,
    SelectFromListItems,
    FolderItems
}

/*
 * Declares the parameter part of a formula project edit view. It is generic over a domain object
 * project type and exposes an input/result parameters view model for that same type.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public interface IFormulaProjectParameterViewModel<TFormulaProject> : Norrorel.Framework.Frontend.Interfaces.ViewModels.IEditViewModelPart
        where TFormulaProject : Norrorel.Framework.DomainObjects.DomainObject
    {
        Bestmix.Frontend.ViewModels.Common.InputResultParametersViewModel<TFormulaProject> InputResultParametersViewModel { get; }
    }
}

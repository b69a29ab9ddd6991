/*
 * Lets a tab run its own asynchronous validation and flag errors.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IHasCustomTabValidation
{
    Task<bool> Validate();
    bool HasTabValidationErrors { get; set; }
}

/*
 * Lists field names to validate and exposes a settable tab error flag.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IHasFieldsForValidation
{
    List<string> GetFieldsForValidation();
    bool HasTabValidationErrors { get; set; }
}

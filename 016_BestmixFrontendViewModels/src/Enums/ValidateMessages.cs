/*
 * Whether validation messages show always or only when there are errors.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum ValidateMessages
{
    Always,
    WhenErrors
}

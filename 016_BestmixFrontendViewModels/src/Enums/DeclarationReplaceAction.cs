/*
 * Answer to a declaration replace prompt: all occurrences, this one, or no.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum DeclarationReplaceAction
{
    ForAllOccurrences,
    ForThisOccurrence,
    No
}

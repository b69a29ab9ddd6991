/*
 * Formula comparison phases: InitializedForClient is 0 and FullyInitialized is 1.
 */
namespace Bestmix.Domain.Enums;

public enum CompareFormulaPhase
{
    InitializedForClient,
    FullyInitialized
}

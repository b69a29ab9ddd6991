namespace Bestmix.Domain.Dtos.Solver;

/// <summary>
/// Kind of a message recorded while a solver model is built.
/// </summary>
public enum InformationMessage
{
    Warning
}

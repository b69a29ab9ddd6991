namespace Bestmix.Domain.Scripting.RationProjectEquation;

/// <summary>
/// The deconstruction the ration-project Ration wrapper names in its script class attribute. Only the attribute
/// names it; nothing reads a member of it.
/// </summary>
public sealed class RationProjectRationDeconstruction
{
}

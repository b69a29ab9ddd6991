/*
 * Adds nothing to WithConstraint; only its type tells it apart.
 */
using Bestmix.Optimization.Solvers;

namespace Bestmix.Domain.Dtos.Solver;

public class ExternalMaterialWithConstraint : WithConstraint
{
}

namespace Bestmix.Optimization.Solvers.proxy;

/// <summary>
/// Constraint type
/// </summary>
internal class SolverConstraint_proxy : SolverConstraint
{
	/// <summary>
	/// True if part of a non-linear constraint sequence
	/// </summary>
	public bool NonLinear { get; internal set; }

	/// <summary>
	/// For NonLinear 'max' this is the global index of the constraint storing the minimum dummy argument
	/// </summary>
	public int Row2 { get; internal set; }

	/// <summary>
	/// Dummy arguments used in a non-linear constraint - such as 'max'
	/// </summary>
	public string[] Line { get; internal set; } = new string[3];

	/// <summary>
	/// Scale factor for this constraint
	/// </summary>
	public double ScaleFactor { get; internal set; } = 0;

	/// <summary>
	/// Scale factor(2) for this constraint
	/// </summary>
	public double ScaleFactor2 { get; internal set; } = 0;
}

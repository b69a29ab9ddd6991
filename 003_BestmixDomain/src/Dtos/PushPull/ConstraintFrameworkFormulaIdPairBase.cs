/*
 * Base class pairing a typed constraint id with two framework formula infos, one for limits and
 * one for min-max. Populate fills both by passing the matching command ids through a lookup
 * function that the caller supplies.
 */
using System;

namespace Bestmix.Domain.Dtos.PushPull;

public abstract class ConstraintFrameworkFormulaIdPairBase<TTypedId>
{
    public TTypedId ConstraintTypedId { get; set; }

    public FrameworkFormulaInfo LimitsFrameworkFormulaInfo { get; set; }

    public FrameworkFormulaInfo MinMaxFrameworkFormulaInfo { get; set; }

    protected ConstraintFrameworkFormulaIdPairBase()
	{
	}

	protected ConstraintFrameworkFormulaIdPairBase(TTypedId constraintTypedId, FrameworkFormulaInfo limitsFrameworkFormulaInfo, FrameworkFormulaInfo minMaxFrameworkFormulaInfo)
	{
		ConstraintTypedId = constraintTypedId;
		LimitsFrameworkFormulaInfo = limitsFrameworkFormulaInfo;
		MinMaxFrameworkFormulaInfo = minMaxFrameworkFormulaInfo;
	}

	/// <summary>
	/// Null ids are passed to lookup unchanged, and MinMaxGuaranteedCommandId is not read here; an
	/// override can use it.
	/// </summary>
	public virtual void Populate(CommandIds cmd, Func<int?, FrameworkFormulaInfo> lookup)
	{
		LimitsFrameworkFormulaInfo = lookup(cmd.LimitsCommandId);
		MinMaxFrameworkFormulaInfo = lookup(cmd.MinMaxCommandId);
	}
}

/*
 * Links a nutrient constraint to framework formula info for limits, for min/max and for a third
 * min/max guaranteed entry that the material variant lacks. The base class receives the first two.
 */
using System;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Nutrients;

namespace Bestmix.Domain.Dtos.PushPull;

public class NutrientConstraintFrameworkFormulaIdPair : ConstraintFrameworkFormulaIdPairBase<NutrientTypedId>
{
    public NutrientConstraintFrameworkFormulaIdPair()
    {
        
    }

    public NutrientConstraintFrameworkFormulaIdPair(NutrientTypedId constraintTypedId, FrameworkFormulaInfo limitsFrameworkFormulaInfo, FrameworkFormulaInfo minMaxFrameworkFormulaInfo,
        FrameworkFormulaInfo minMaxGuaranteedFrameworkFormulaInfo) : base(constraintTypedId, limitsFrameworkFormulaInfo, minMaxFrameworkFormulaInfo)
    {
        MinMaxGuaranteedFrameworkFormulaInfo = minMaxGuaranteedFrameworkFormulaInfo;
    }

    public FrameworkFormulaInfo MinMaxGuaranteedFrameworkFormulaInfo { get; set; }
    public override void Populate(CommandIds cmd, Func<int?, FrameworkFormulaInfo> lookup)
    {
        base.Populate(cmd, lookup);
        // Runs after the base populate. The lookup receives the guaranteed command Id, which may
        // be null, and its result replaces the guaranteed info.
        MinMaxGuaranteedFrameworkFormulaInfo = lookup(cmd.MinMaxGuaranteedCommandId);

    }
}

/*
 * Fills a material constraint's displayed step value, production minimum and capacity, each passed
 * through the supplied convert function. Material info overrides come first; the constraint's own
 * production-parameter values fill whatever stays null. Paired flags record whether each value
 * came from material info or from production parameters. Enzymes on inclusion rate end up with all
 * three cleared.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.Helpers.Formulas;
public class FormulaMaterialConstraintOverridesHelper
{
    /// <summary>
    /// Applies material info, then clears productionparams where no material info overwrite.
    /// Caller is responsible for clearing productionparams where formula not found
    /// </summary>
    public void ApplyToMaterialConstraint(MaterialConstraint materialConstraint, MaterialInfo? materialInfo, Func<double?, double?> convert)
    {
        // Order matters: the second step only fills visual values still null, so running it first
        // would let production parameters block the overrides.
        ApplyMaterialInfoOverrides(materialConstraint, materialInfo, convert);
        ApplyProductionParamsWhereNoOverride(materialConstraint, convert);
    }

    public void ApplyMaterialInfoOverrides(MaterialConstraint materialConstraint, MaterialInfo? materialInfo, Func<double?, double?> convert)
    {
        // A null constraint or converter throws; a null materialInfo returns without touching the
        // constraint, leaving the fill to the next step.
        if (materialConstraint == null || convert == null)
        {
            throw new Exception("Could not ApplyMaterialInfoOverrides");
        }
        if (materialInfo == null)
        {
            return;
        }
        // Each visual value is overwritten with convert of the info value even when that is null.
        // The "from production parameters" flag is set whenever the info lacks a value, before
        // checking a production value exists. The next step resets it when convert(null) leaves
        // the visual value null.
        materialConstraint.VisualStepValue = convert(materialInfo.StepValue);
        materialConstraint.StepValueFromMaterialInfo = materialInfo.StepValue.HasValue;
        materialConstraint.StepValueFromProductionParameters = !materialInfo.StepValue.HasValue;
        materialConstraint.VisualProductionMinimum = convert(materialInfo.ProductionMinimum);
        materialConstraint.ProductionMinimumFromMaterialInfo = materialInfo.ProductionMinimum.HasValue;
        materialConstraint.ProductionMinimumFromProductionParameters = !materialInfo.ProductionMinimum.HasValue;
        materialConstraint.VisualCapacity = convert(materialInfo.Capacity);
        materialConstraint.CapacityFromMaterialInfo = materialInfo.Capacity.HasValue;
        materialConstraint.CapacityFromProductionParameters = !materialInfo.Capacity.HasValue;
    }

    public void ApplyProductionParamsWhereNoOverride(MaterialConstraint materialConstraint, Func<double?, double?> convert)
    {
        if (materialConstraint == null || convert == null)
        {
            throw new Exception("Could not ApplyProductionParamsWhereNoOverride");
        }
        // For enzymes on inclusion rate all three visual values are cleared, including any just
        // set from material info; the source flags are left as they were.
        if (materialConstraint.IsEnzymeOnInclusionRate)
        {
            materialConstraint.VisualCapacity = materialConstraint.VisualProductionMinimum = materialConstraint.VisualStepValue = null; // no capacity and no prodMin for enzymes on IR, remove settings from ProdParams for example
        }
        else
        {
            // Each block fills only a value still empty after the overrides. Its
            // production-parameter flag is true only when that parameter actually has a value, so
            // a missing parameter leaves both flags false.
            if (materialConstraint.VisualStepValue == null)
            {
                materialConstraint.VisualStepValue = convert(materialConstraint.StepValue);
                materialConstraint.StepValueFromMaterialInfo = false;
                materialConstraint.StepValueFromProductionParameters = materialConstraint.StepValue != null;
            }
            if (materialConstraint.VisualProductionMinimum == null)
            {
                materialConstraint.VisualProductionMinimum = convert(materialConstraint.ProductionMinimum);
                materialConstraint.ProductionMinimumFromMaterialInfo = false;
                materialConstraint.ProductionMinimumFromProductionParameters = materialConstraint.ProductionMinimum != null;
            }
            if (materialConstraint.VisualCapacity == null)
            {
                materialConstraint.VisualCapacity = convert(materialConstraint.Capacity);
                materialConstraint.CapacityFromMaterialInfo = false;
                materialConstraint.CapacityFromProductionParameters = materialConstraint.Capacity != null;
            }
        }
    }
}

/*
 * Adds or removes one material as a numerator of an internal material constraint, using arg.Value
 * as the add flag. An add also strips that material from the other constraints with the same
 * subtype, site and mapped dimension. After any change, NumberUsed is recounted for every MainComb
 * constraint in the entity. The response maps Id to NumberUsed for the bin-allocation constraints
 * of the requested site and dimension.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetGlobalInternalMaterialConstraintValue))]
public class RecipeMultiblendSetGlobalInternalMaterialConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg setInternalConstraintArg = args.Json.FromJson<RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg>(null);
        Ensure.That(setInternalConstraintArg != null, $"SharedFunction {"RecipeMultiblendSetGlobalInternalMaterialConstraintValue"} requires RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg");
        RecipeMultiblendDimensionHelper recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(base.Entity);
        int? mappedDimensionId = recipeMultiblendDimensionHelper.GetMappedDimensionId(setInternalConstraintArg.DimensionId);
        bool updateOccurred = false;
        FormulaProjectInternalMaterialConstraint formulaProjectInternalMaterialConstraint = base.Entity.InternalMaterialConstraints.Find(setInternalConstraintArg.Id, setInternalConstraintArg.DomainSubTypeName, setInternalConstraintArg.SiteId, mappedDimensionId);
        if (formulaProjectInternalMaterialConstraint != null)
        {
            updateOccurred = SetConstraint(setInternalConstraintArg, formulaProjectInternalMaterialConstraint);
        }
        // updateOccurred is true only when the constraint was found, so the target here is never
        // null.
        if (updateOccurred && setInternalConstraintArg.Value)
        {
            // Other constraints are matched by a different Id with the same subtype, site and
            // mapped dimension; the material is removed from each one holding it.
            foreach (FormulaProjectInternalMaterialConstraint otherConstraint in from x in base.Entity.InternalMaterialConstraints
                                                                                 where x.Id != formulaProjectInternalMaterialConstraint.Id && x.DomainSubTypeName == setInternalConstraintArg.DomainSubTypeName && x.SiteId == setInternalConstraintArg.SiteId && x.DimensionId == mappedDimensionId
                                                                                 select x)
            {
                RemoveConstraint(setInternalConstraintArg, otherConstraint);
            }
        }
        // The unit converters are built only when something changed, since only the recount needs
        // them.
        if (updateOccurred)
        {
            bool isMultiDimension = base.Entity.IsMultiDimension;
            bool applyStock = setInternalConstraintArg.ApplyStock;
            Bestmix.Business.Helpers.UnitConverter.UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(base.BusinessServices);
            Bestmix.Business.Helpers.UnitConverter.UnitConverterComposition unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(base.BusinessServices);
            // The recount covers all MainComb constraints of the entity, not just the ones at this
            // site and dimension.
            CalculateInternalConstraintCombValues(base.Entity, unitConverter, unitCompositionConverter, applyStock, isMultiDimension);
        }
        // The counts are returned even when nothing changed. ToDictionary throws if two
        // bin-allocation constraints here share an Id.
        return FunctionResponse.Ok((from x in base.Entity.InternalMaterialConstraints
                                    where x.IsBinAllocation && x.SiteId == setInternalConstraintArg.SiteId && x.DimensionId == mappedDimensionId
                                    select x).ToDictionary((FormulaProjectInternalMaterialConstraint x) => x.Id, (FormulaProjectInternalMaterialConstraint x) => x.NumberUsed));
    }
    /// <summary>
    /// Adding creates the numerator entry if missing and sets its Factor to 1.0, so an existing
    /// factor such as 0.5 is reset to 1.0. Removing deletes the entry if present. The result is
    /// false only when removing a material that is not a numerator.
    /// </summary>
    private static bool SetConstraint(RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg setInternalConstraintArg, FormulaProjectInternalMaterialConstraint internalMaterialConstraint)
    {
        bool updateOccurred = false;
        ExtraConstraintValue extraConstraintValue = internalMaterialConstraint.Constraints.NumeratorConstraints.Find(setInternalConstraintArg.MaterialTypedId.Id, setInternalConstraintArg.MaterialTypedId.DomainTypeName);
        if (extraConstraintValue == null && setInternalConstraintArg.Value)
        {
            extraConstraintValue = new ExtraConstraintValue(setInternalConstraintArg.MaterialTypedId.DomainTypeName, setInternalConstraintArg.MaterialTypedId.Id);
            internalMaterialConstraint.Constraints.NumeratorConstraints.Add(extraConstraintValue);
        }
        if (extraConstraintValue != null)
        {
            if (setInternalConstraintArg.Value)
            {
                extraConstraintValue.Factor = 1.0;
            }
            else
            {
                internalMaterialConstraint.Constraints.NumeratorConstraints.Remove(extraConstraintValue);
            }
            updateOccurred = true;
        }
        return updateOccurred;
    }
    /// <summary>
    /// Does nothing when the constraint has no numerator for the material.
    /// </summary>
    private static void RemoveConstraint(RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg setInternalConstraintArg, FormulaProjectInternalMaterialConstraint internalMaterialConstraintToRemove)
    {
        ExtraConstraintValue extraConstraintValue = internalMaterialConstraintToRemove.Constraints.NumeratorConstraints.Find(setInternalConstraintArg.MaterialTypedId.Id, setInternalConstraintArg.MaterialTypedId.DomainTypeName);
        if (extraConstraintValue != null)
        {
            internalMaterialConstraintToRemove.Constraints.NumeratorConstraints.Remove(extraConstraintValue);
        }
    }
    /// <summary>
    /// For each MainComb constraint, counts the numerators that have a nonzero Factor and whose
    /// material's visual consumption reaches the threshold, within a small tolerance. The
    /// consumption comes from MaterialConstraints when stock is applied or the entity is
    /// multi-dimension, and from MaterialMarketConstraints otherwise.
    /// </summary>
    private static void CalculateInternalConstraintCombValues(RecipeMultiblend entity, Bestmix.Business.Helpers.UnitConverter.UnitConverter unitConverter, Bestmix.Business.Helpers.UnitConverter.UnitConverterComposition unitConverterComposition, bool applyStock, bool isMultiDimension)
    {
        ProductionOrderCompositionHelper compositionHelper = new ProductionOrderCompositionHelper(unitConverter, unitConverterComposition);
        // The threshold is a base proportion of 1e-5 expressed as a visual percentage, so it
        // follows the current unit settings.
        double? minProportionToConsider = compositionHelper.ConvertToVisualPercentage(1E-05);
        foreach (FormulaProjectInternalMaterialConstraint combConstraint in entity.InternalMaterialConstraints.Where((FormulaProjectInternalMaterialConstraint x) => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb))
        {
            int numberUsed = 0;
            foreach (ExtraConstraintValue numeratorConstraint in combConstraint.Constraints.NumeratorConstraints)
            {
                // A numerator with factor 0 is never counted, whatever its consumption.
                if (numeratorConstraint.Factor == 0.0)
                {
                    continue;
                }
                double? valueForStock = null;
                // The non-short-circuit | evaluates both flags but gives the same result as ||.
                if (applyStock | isMultiDimension)
                {
                    // The lookup uses the comb constraint's site and dimension; a material without
                    // a matching constraint yields null and is not counted.
                    valueForStock = (combConstraint.ExtraConstraintTypeName != "MainComb") ? null : entity.MaterialConstraints.Find(numeratorConstraint.MaterialTypedId, combConstraint.SiteId, combConstraint.DimensionId)?.VisualConsumption;
                }
                else
                {
                    valueForStock = (combConstraint.ExtraConstraintTypeName != "MainComb") ? null : entity.MaterialMarketConstraints.Find(numeratorConstraint.MaterialTypedId, combConstraint.SiteId, combConstraint.DimensionId)?.VisualConsumption;
                }
                double tolerance = -1E-08;
                // A null consumption or threshold makes the difference null, and a lifted
                // comparison with null is false. Example: with threshold 0.001, a consumption of
                // 0.00099999999 gives -1e-11, which is above -1e-8, so it counts.
                double? difference = valueForStock - minProportionToConsider;
                if (difference > tolerance)
                {
                    numberUsed++;
                }
            }
            combConstraint.NumberUsed = numberUsed;
        }
    }
}

/*
 * Builds solver rows for an entity's material restrictions inside the optimizer's sub-model.
 * Internal material nutrient constraints and material distribution restrictions pick their columns
 * through a filter delegate, usually one of the filter helpers at the end. They then pass the
 * bounds and resolver delegates to AddConstraintToModel. Combination restrictions instead link one
 * binary per material to that material's columns with a big-M pair of rows, and then bound the sum
 * of those binaries. Binaries are cached in the sub-model's Binaries dictionary, so a later
 * combination row for the same entity and material reuses them.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    #region Constraints MaterialNutrientContribution
    /// <summary>
    /// Numbers each internal constraint of the given subtype and adds one row for each constraint
    /// that has a restriction. Its numerator is the columns of the constraint's numerator
    /// materials, and its denominator is all passed columns, both weighted by the constraint's
    /// nutrient. The relax type is kept only when sub-optimal reporting includes constraints and
    /// the constraint has non-empty detail info. Otherwise the row gets RelaxType.None.
    /// </summary>
    private void CreateInternalMaterialNutrientContributionConstraints(
        SolverSubModel subModel,
        List<SolverColumn> solverColumns,
        ICanOptimize mainEntity,
        ICanOptimize entity,
        int? mappedDimensionId,
        Func<IEnumerable<SolverColumn>, ICanOptimize, HashSet<NorrorelTypedId>, List<SolverColumn>> filterSolverColumns,
        BestmixInternalMaterialConstraintType internalConstraintType,
        string prefix,
        SubOptimal subOptimal,
        RelaxType relaxType,
        Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
    {
        // Bepalen van order waarde van elk restraint
        // nodig voor DevExpress Grid in UC.BoundMixMaterialConstraintNutrientDistribution
        var order = 0;
        foreach (var constraint in entity.InternalMaterialConstraints.Where(x => x.DomainSubTypeName == internalConstraintType.Name))
        {
            // The counter starts at 1 on each call and is raised before the restriction check, so
            // constraints without a restriction still take a number. With three matching
            // constraints where only the second has a restriction, they get 1, 2 and 3.
            constraint.Order = ++order;

            if (constraint.HasRestrictionDefined)
            {
                // Duplicate numerator materials collapse into one set entry.
                var materialTypedIds = constraint.Constraints.NumeratorConstraints.Select(x => x.MaterialTypedId).ToHashSet();
                // Entity id, subtype, constraint type name and constraint id together keep rows of
                // different constraints on the same entity apart.
                var name = $"{prefix}RC{entity.Id}Internal{internalConstraintType.Name}{constraint.ConstraintTypeName}{constraint.Id}";
                var columns = filterSolverColumns(solverColumns, entity, materialTypedIds);

                var relaxTypeForConstraint = relaxType;
                if (relaxType != RelaxType.None)
                {
                    // The detail info is computed here for this check and is passed again as a
                    // delegate below.
                    if (!subOptimal.Contains(SubOptimal.Constraint) || constraint.GetConstraintDetailInfo() == "")
                    {
                        relaxTypeForConstraint = RelaxType.None;
                    }
                }

                // Root optimization uses the root bounds. The arguments follow the layout of the
                // CreateMaterialsRestriction call further down: the filtered columns with
                // ResolveInternalMaterialConstraintWithNutrientFactor form the numerator, and all
                // solverColumns with ResolveNutrientValueFactor form the denominator, both keyed
                // by the nutrient id.
                AddConstraintToModel<InternalMaterialWithConstraint>(subModel, mainEntity, mappedDimensionId, name, false,
                    _isRootOptimization ? constraint.RootMinimum : constraint.Minimum, _isRootOptimization ? constraint.RootMaximum : constraint.Maximum, 1, 1, true, relaxTypeForConstraint,
                    dontRelaxByFormulaTypedId, constraint.GetConstraintDetailInfo, entity, constraint.DomainKey, constraint.NutrientId.ToString(), columns,
                    ResolveInternalMaterialConstraintWithNutrientFactor, constraint.NutrientId.ToString(), solverColumns,
                    ResolveNutrientValueFactor, true, constraint, null, null, false, false, null);
            }
        }
    }
    #endregion

    #region Constraints MaterialCombinationRestriction
    /// <summary>
    /// Bounds how many of the listed materials the entity uses. Each material with columns gets a
    /// binary that must be 1 when the material is used and can be 1 only when it is. The sum of
    /// these binaries is then bounded by minimum and maximum.
    /// </summary>
    public void CreateCombConstraint(
        SolverModel model,
        SolverSubModel subModel,
        int? mappedDimensionId,
        List<SolverColumn> allSolverColumnsForEntity,
        List<SolverColumn> solverColumns,
        Func<IEnumerable<SolverColumn>, ICanOptimize, (int id, string domainName, bool include), List<SolverColumn>> filterSolverColumns,
        ICanOptimize mainEntity, ICanOptimize entity,
        List<(int id, string domainName, bool include)> combinationMaterials, bool separateBasisComplement, int? minimum, int? maximum, string prefix, string materialName, string name,
        bool ignoreWhenAllMaterialsFixed, RelaxType relaxType, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId, Func<string> getConstraintDetailInfo, string domainKeyConstraint)
    {
        // Comparisons with a null bound are false, so nothing is built unless minimum is above 0
        // or maximum is below the number of listed materials. With three materials, bounds null
        // and 3 add nothing, while bounds null and 2 go ahead.
        if (minimum > 0 || maximum < combinationMaterials.Count)
        {
            var solverColumnsForMaterials = new Dictionary<(int id, string domainName, bool include), List<SolverColumn>>();

            if (ignoreWhenAllMaterialsFixed)
            {
                // Indien alle materials die behandeld worden in de constraint geheel gefixeerd zijn hoeft deze niet meegenomen te worden
                ignoreWhenAllMaterialsFixed = solverColumns.Any(x => IsFixed(mainEntity, x.EntityTypedId));
            }

            foreach (var combinationMaterial in combinationMaterials)
            {
                var filteredSolverColumns = filterSolverColumns(solverColumns, entity, combinationMaterial);

                if (filteredSolverColumns.Any())
                {
                    // Materials without columns stay out of the dictionary and get no binary. A
                    // material listed twice with columns makes Dictionary.Add throw.
                    solverColumnsForMaterials.Add(combinationMaterial, filteredSolverColumns);

                    if (ignoreWhenAllMaterialsFixed)
                    {
                        // Indien alle materials die behandeld worden in de constraint geheel gefixeerd zijn hoeft deze niet meegenomen te worden
                        if (filteredSolverColumns.Where(column => ResolveOneFactor(column, entity, null, null, null) != 0).Where(x => !IsFixed(mainEntity, x.EntityTypedId)).Any())
                        {
                            ignoreWhenAllMaterialsFixed = false;
                        }
                    }
                }
            }

            // als dit niet opgegaan is de constraint maken
            if (ignoreWhenAllMaterialsFixed == false)
            {
                // Gathers the binary of every material with columns and becomes the counted
                // expression of the final row.
                SolverTerm linearTerm = null;
                // Cleared once the maximum-zero branch runs, which drops the count row.
                var noMaterialsWithOnlyZeroColumns = true;

                foreach (var combinationMaterial in combinationMaterials)
                {
                    var columns = solverColumnsForMaterials.GetValueForKey(combinationMaterial);

                    if (columns != null)
                    {
                        // Big-M is determined per material from that material's own columns.
                        var bigM = DetermineBigM(model, mainEntity, entity, columns);

                        var domainType = combinationMaterial.domainName == BestmixDomainType.Ingredient.Name ? "Ing" :
                                    combinationMaterial.domainName == BestmixDomainType.Lot.Name ? "Lot" : "RC";

                        // For example, material name "Mat" with ingredient 12 gives "MatIng12";
                        // with separateBasisComplement, the BasisConcentrate text of the include
                        // flag follows after an underscore.
                        var suffix = $"{materialName}{domainType}{combinationMaterial.id}";
                        if (separateBasisComplement)
                        {
                            suffix = $"{suffix}_{BasisConcentrate(combinationMaterial.include)}";
                        }
                        // A maximum of 0 with a minimum that is null or not above it allows no
                        // material, so each material's columns are bounded to 0 directly without a
                        // binary. A minimum of 1 with a maximum of 0 takes the binary path
                        // instead.
                        if (!(minimum > maximum) && maximum == 0)
                        {
                            var term = CreateLinearTerm(subModel, entity, null, null, columns, 1, null, ResolveOneFactor);
                            AddConstraint(subModel, $"{prefix}RC{entity.Id}x_{suffix}_Rej", term <= 0, false, true);
                            noMaterialsWithOnlyZeroColumns = false;
                            continue;
                        }
                        else
                        {
                            // The cache key leaves out the prefix while the variable name carries
                            // it, so a binary made under another prefix for the same entity and
                            // suffix is reused.
                            var binaryName = $"{entity.Id}_{suffix}";

                            var binary = subModel.Binaries.GetValueForKey(binaryName);
                            if (binary == null)
                            {
                                binary = AddVariable(subModel, $"{prefix}b_{entity.Id}_{suffix}", 0, 1, isInteger: true);

                                // Hieronder de formule: term <= dimension->value * binary
                                // Wordt herleid naar --> term - dimension->value * binary <= 0
                                var term = CreateLinearTerm(subModel, entity, null, null, columns, 1, null, ResolveOneFactor);
                                // With binary 0, the material's weighted columns must total 0;
                                // with binary 1, they may reach bigM, for example 1000.
                                AddConstraint(subModel, $"{prefix}RC{entity.Id}x_{suffix}_Rej", term - bigM * binary <= 0, false, true);

                                NarrowToleranceOnBinaryVariable(subModel: subModel, bin: binary, bigM: bigM);
                                // The term becomes the material total minus 0.00001 times the
                                // entity total over all non-slack columns, both weighted by
                                // ResolveOneFactor.
                                term -= CreateLinearTerm(subModel, entity, null, null, allSolverColumnsForEntity.Where(x => !x.IsSlack), 0.00001, null, ResolveOneFactor);
                                // This reads binary ≤ 1 + term. With an entity total of 100 and a
                                // material total of 0, the bound is 0.999, which forces the binary
                                // to 0; a material total of 10 gives 10.999.
                                AddConstraint(subModel, $"{prefix}RC{entity.Id}x_{suffix}_Use", term - binary >= -1, false, true);

                                // Registered only after both rows exist, so reusing the binary
                                // never adds them twice.
                                subModel.Binaries.Add(binaryName, binary);
                            }

                            // Each material with columns adds its binary once per call, whether
                            // cached or new.
                            SolverTerm.Add(ref linearTerm, binary);
                        }
                    }
                }

                if (noMaterialsWithOnlyZeroColumns)
                {
                    // If no material had columns, linearTerm is still null here.
                    AddConstraintToModel<WithConstraint>(subModel, mainEntity, entity, mappedDimensionId, $"{prefix}{name}", minimum, maximum, minimum, maximum, relaxType, dontRelaxByFormulaTypedId, getConstraintDetailInfo, domainKeyConstraint, linearTerm, null, null, false);
                }
            }
        }
    }
    #endregion

    #region Constraints MaterialDistributionRestriction
    /// <summary>
    /// Filters the numerator columns, and the denominator columns when denominator materials are
    /// given, then calls the overload below. The fixed-material skip reaches only the numerator,
    /// because the denominator flag is passed as false.
    /// </summary>
    private ConstraintResponse CreateMaterialsRestriction<T, U>(SolverSubModel subModel, List<SolverColumn> allSolverColumnsForEntity, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId,
        Func<IEnumerable<SolverColumn>, ICanOptimize, HashSet<NorrorelTypedId>, List<SolverColumn>> filterSolverColumns,
        bool relative, RelaxType relaxType, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId, bool hasAbsoluteComposition, U restriction, double? swingMinimum, double? swingMaximum,
        string constraintName, bool isSwingOnlyConstraint,
        HashSet<NorrorelTypedId> numeratorMaterials, Func<SolverColumn, ICanOptimize, string, string, object, double> resolveRestrictionFactorNumerator, Func<SolverColumn, ICanOptimize, string, string, object, double> resolveRestrictionWithNutrientFactorNumerator,
        HashSet<NorrorelTypedId> denominatorMaterials = null, Func<SolverColumn, ICanOptimize, string, string, object, double> resolveRestrictionFactorDenominator = null, Func<SolverColumn, ICanOptimize, string, string, object, double> resolveRestrictionWithNutrientFactorDenominator = null,
        bool ignoreWhenAllMaterialsFixed = false)
        where T : WithConstraint, new()
        where U : IHasRestriction, IHasGetConstraintDetailInfo
    {
        return CreateMaterialsRestriction<T, U>(subModel, allSolverColumnsForEntity, mainEntity, entity, mappedDimensionId, relative,
            relaxType, dontRelaxByFormulaTypedId, hasAbsoluteComposition, restriction, swingMinimum, swingMaximum, constraintName, isSwingOnlyConstraint,
            filterSolverColumns(solverColumns, entity, numeratorMaterials), resolveRestrictionFactorNumerator, resolveRestrictionWithNutrientFactorNumerator,
            denominatorMaterials == null ? null : filterSolverColumns(solverColumns, entity, denominatorMaterials),
            resolveRestrictionFactorDenominator, resolveRestrictionWithNutrientFactorDenominator, ignoreWhenAllMaterialsFixed, false);
    }

    /// <summary>
    /// Builds one restriction row on ready column lists. The numerator columns, weighted by their
    /// factor, must lie between the restriction's actual minimum and maximum; swing values take
    /// their place when given. An absolute restriction bounds that sum as an amount; any other
    /// restriction is a share of the denominator columns, or of all non-slack columns of the
    /// entity when no denominator is given. A limit on dry matter or on the reference nutrient
    /// weighs every column by that nutrient.
    /// </summary>
    private ConstraintResponse CreateMaterialsRestriction<T, U>(SolverSubModel subModel, List<SolverColumn> allSolverColumnsForEntity, ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId,
        bool relative, RelaxType relaxType, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId, bool hasAbsoluteComposition, U restriction, double? swingMinimum, double? swingMaximum,
        string constraintName, bool isSwingOnlyConstraint,
        List<SolverColumn> numeratorColumns, Func<SolverColumn, ICanOptimize, string, string, object, double> resolveRestrictionFactorNumerator, Func<SolverColumn, ICanOptimize, string, string, object, double> resolveRestrictionWithNutrientFactorNumerator,
        List<SolverColumn> denominatorColumns, Func<SolverColumn, ICanOptimize, string, string, object, double> resolveRestrictionFactorDenominator, Func<SolverColumn, ICanOptimize, string, string, object, double> resolveRestrictionWithNutrientFactorDenominator,
        bool ignoreWhenAllNumeratorMaterialsFixed, bool ignoreWhenAllDenominatorMaterialsFixed)
        where T : WithConstraint, new()
        where U : IHasRestriction, IHasGetConstraintDetailInfo
    {
        // A swing value wins over the actual limit. For a swing-only constraint without that swing
        // value, the bound stays null.
        var minimum = swingMinimum ?? (isSwingOnlyConstraint ? null : _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(restriction));
        var maximum = swingMaximum ?? (isSwingOnlyConstraint ? null : _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(restriction));
        if (minimum == null && maximum == null)
        {
            // With neither bound, no row is added and the caller gets null.
            return null;
        }

        // Dry matter is checked first, so a restriction flagged for both dry matter and the
        // reference nutrient is weighed by dry matter.
        var basisNutrientId = restriction.IsAbsoluteDM || restriction.IsAmountDMMain ? _nutrientDryMatterId
            : restriction.IsAbsoluteRef || restriction.IsAmountRefMain ? entity.ReferenceNutrientId : null;
        var domainKeyNutrient = basisNutrientId?.ToString();
        // The nutrient-weighted resolver is used only when one was supplied; otherwise the plain
        // resolver applies even with a basis nutrient.
        var resolveNumerator = basisNutrientId != null && resolveRestrictionWithNutrientFactorNumerator != null ? resolveRestrictionWithNutrientFactorNumerator : resolveRestrictionFactorNumerator;
        // IsAmountDMMain and IsAmountRefMain only choose the basis nutrient; such rows stay
        // shares.
        var isAmount = restriction.IsAbsolute || restriction.IsAbsoluteDM || restriction.IsAbsoluteRef;

        List<SolverColumn> columnsDenominator = null;
        Func<SolverColumn, ICanOptimize, string, string, object, double> resolveDenominator = null;
        if (!isAmount)
        {
            columnsDenominator = denominatorColumns ?? allSolverColumnsForEntity.Where(x => !x.IsSlack).ToList();
            // Without denominator columns, all non-slack columns are weighed by nutrient value
            // when there is a basis nutrient, and by ResolveInvEvaporationFactorLowerLevels
            // otherwise. With denominator columns, the supplied nutrient resolver wins when there
            // is a basis nutrient, then the supplied plain resolver, then
            // ResolveInvEvaporationFactorLowerLevels.
            resolveDenominator = denominatorColumns == null
                ? (basisNutrientId != null ? ResolveNutrientValueFactor : ResolveInvEvaporationFactorLowerLevels)
                : (basisNutrientId != null && resolveRestrictionWithNutrientFactorDenominator != null ? resolveRestrictionWithNutrientFactorDenominator : resolveRestrictionFactorDenominator ?? ResolveInvEvaporationFactorLowerLevels);
        }

        // For amounts, the denominator columns and resolver stay null.
        return AddConstraintToModel<T>(subModel, mainEntity, mappedDimensionId, constraintName, false, minimum, maximum, 1, 1, true, relaxType,
            dontRelaxByFormulaTypedId, restriction.GetConstraintDetailInfo, entity, restriction.DomainKey, domainKeyNutrient, numeratorColumns, resolveNumerator,
            domainKeyNutrient, columnsDenominator, resolveDenominator, false, restriction, null, null, ignoreWhenAllNumeratorMaterialsFixed, ignoreWhenAllDenominatorMaterialsFixed);
    }
    #endregion

    #region Methods
    // wordt niet direct gebruikt inde Optimizer
    // wordt gebruikt in CreateMaterialsRestriction<T, U>()
    private List<SolverColumn> FilterSolverColumnsOnGroup(IEnumerable<SolverColumn> solverColumns, ICanOptimize entity, HashSet<NorrorelTypedId> materials)
    {
        // Fits the two-argument filter to the delegate shape; the entity plays no part.
        return FilterSolverColumnsOnGroup(solverColumns, materials);
    }

    // wordt niet direct gebruikt inde Optimizer
    // wordt gebruikt in CreateMaterialsRestriction<T, U>()
    private List<SolverColumn> FilterSolverColumnsOnGroupOnMain(IEnumerable<SolverColumn> solverColumns, ICanOptimize entity, HashSet<NorrorelTypedId> materials)
    {
        // Splits the materials by IsInclude. Non-include materials are matched among the columns
        // of the entity itself, or of its concentrate include when it is formulated as a
        // concentrate. Include materials select the columns whose entity tree passes through them
        // directly below the entity.
        var columns = new List<SolverColumn>();

        // beperking van main materiaal
        var entityTypedId = entity.GetTypedId();
        var filteredMaterials = materials.Where(x => !x.IsInclude()).ToHashSet();
        if (filteredMaterials.Any())
        {
            // Null when the entity is not formulated as a concentrate or has no concentrate
            // include.
            var entityTypedIdConcentrate = entity.FormulateAsConcentrate ? entity.Includes.FirstOrDefault(x => x.IsConcentrate)?.GetTypedId() : null;
            columns.AddRange(FilterSolverColumnsOnGroup(solverColumns.Where(x => x.EntityTypedId == entityTypedId || x.EntityTypedId == entityTypedIdConcentrate), entity, filteredMaterials));
        }

        // beperking van materialen gebruikted in het main materiaal
        filteredMaterials = materials.Where(x => x.IsInclude()).ToHashSet();
        if (filteredMaterials.Any())
        {
            columns.AddRange(solverColumns.Where(x => filteredMaterials.Contains(x.EntityIdTree.SkipWhile(y => y.Item2 != entityTypedId).Skip(1).FirstOrDefault()?.Item2)));
        }

        return columns;
    }

    private List<SolverColumn> FilterSolverColumnsOnGroup(IEnumerable<SolverColumn> solverColumns, HashSet<NorrorelTypedId> materials)
    {
        // Keeps non-slack columns whose material group is in the set; an empty set gives an empty
        // list.
        return solverColumns.Where(x => !x.IsSlack && materials.Contains(x.MaterialTypedIdGroup)).ToList();
    }

    private List<SolverColumn> FilterSolverColumnsOnGroup(IEnumerable<SolverColumn> solverColumns, ICanOptimize entity, (int id, string domainName, bool include) material)
    {
        // Matches the group id and domain name; the include flag then picks the columns
        // IsConcentrate marks for this entity (true) or the others (false).
        return solverColumns.Where(x => !x.IsSlack && x.MaterialTypedIdGroup.Id == material.id && x.MaterialTypedIdGroup.DomainTypeName == material.domainName && IsConcentrate(entity, x) == material.include).ToList();
    }

    private List<SolverColumn> FilterSolverColumnsOnGroupConcentrateIndependent(IEnumerable<SolverColumn> solverColumns, ICanOptimize entity, (int id, string domainName, bool include) material)
    {
        // material.include is compared with itself, which is always true, so concentrate status
        // does not narrow the match.
        return solverColumns.Where(x => !x.IsSlack && x.MaterialTypedIdGroup.Id == material.id && x.MaterialTypedIdGroup.DomainTypeName == material.domainName && material.include == material.include).ToList();
    }
    #endregion
}

/*
 * Builds one summary row per material for a formula, either from a composition tree built fresh
 * from the formula or from the composition already stored on it, and turns the summed amounts into
 * percentages. The fresh path builds the tree, groups its leaves by material and concentrate flag,
 * adds each leaf's values into one row, and attaches a consolidated material constraint that is
 * reused or newly created. The stored path converts each stored weight through a unit converter.
 * Both public async entry points then mark rows named by the formula's internal or external
 * constraints, keeping only rows that are ConsolidatedCompositionRow instances.
 */
#nullable enable
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;

/// <summary>
/// Rows are created with new T and filled through the IFormulaConsolidatedCompositionRow members,
/// so T needs a parameterless constructor; the reference and previous-solution totals are filled
/// only when T also implements IConsolidatedCompositionRow.
/// </summary>
public class ConsolidatedCompositionRowHelper<T> where T : IFormulaConsolidatedCompositionRow, new()
{
    /// <summary>
    /// Supplies the permission checks, the domain object cache and the unit converter factory used
    /// below.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// Built in the constructor from the same services and used for the display factor and the
    /// factor-100 weight adjustment.
    /// </summary>
    private readonly FormulaHelper _formulaHelper;

    public ConsolidatedCompositionRowHelper(IBestmixSharedBusinessServices businessServices)
    {
        this._businessServices = businessServices;
        this._formulaHelper = new FormulaHelper(this._businessServices);
    }

    /// <summary>
    /// Always consolidates: only ingredient leaves become rows, and the formula's consolidated
    /// constraints that match no row are removed from it.
    /// </summary>
    public List<T> ConsolidateComposition(Formula formula)
    {
        return this.ConsolidateComposition(formula, true);
    }

    private List<T> ConsolidateComposition(Formula formula, bool consolidate)
    {
        // Keyed by DomainKey, so a duplicate key makes ToDictionary throw.
        // CreateConsolidatedCompositionRow removes each entry it reuses, so after the query the
        // dictionary holds only constraints that matched no row.
        Dictionary<string, ConsolidatedMaterialConstraint> consolidatedMaterialConstraintsDic = formula.ConsolidatedMaterialConstraints.ToDictionary((ConsolidatedMaterialConstraint x) => x.DomainKey);
        // Keyed by typed id; two included sub formulas with the same id make ToDictionary throw.
        Dictionary<NorrorelTypedId, Formula> subFormulas = formula.IncludedSubFormulas.ToDictionary((Formula x) => x.GetTypedId());
        // Forcing the tree calculation is tied to the consolidate flag, so the non-consolidating
        // path does not force it.
        bool forceCalculation = consolidate;
        // Read once here and passed to the tree builder, so the permission is checked once for the
        // whole build.
        bool ignoreBlockedRecipe = this._businessServices.Context.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
        ConsolidatedCompositionCalculationData data = new ConsolidatedCompositionCalculationData
        {
            SubFormulas = subFormulas,
            ProductSourcesForIngredientsToSplit = new Dictionary<int, List<IngredientProductSourceValue>>()
        };
        var node = CompositionTreeHelper.BuildTree(formula, data, forceCalculation, ignoreBlockedRecipe);
        // With consolidate only ingredient leaves are kept; without it every leaf type is kept.
        // Grouping on the pair means one material can yield two rows, one inside and one outside a
        // concentrate.
        List<T> consolidatedCompositionRowCollection = node
            .GetLeafNodes()
            .Where(x => !consolidate || x.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
            .GroupBy(x => (x.MaterialTypedId, x.IsPartOfConcentrate))
            .Select((nodes) =>
            {
                (NorrorelTypedId materialTypedId, bool isPartOfConcentrate) = nodes.Key;
                // The row counts as an enzyme if any constraint for this material, in the main
                // formula or in any included sub formula, is flagged as one.
                bool isEnzyme = formula.MaterialConstraints.Concat(formula.IncludedSubFormulas.SelectMany(x => x.MaterialConstraints)).Where(x => x.MaterialTypedId == materialTypedId).Any(x => x.IsEnzyme);
                // The consolidate argument is left at its default of true, so a constraint is
                // looked up or created here in both modes.
                T formulaConsolidatedCompositionRow = CreateConsolidatedCompositionRow(consolidatedMaterialConstraintsDic, isPartOfConcentrate, materialTypedId.DomainTypeName, materialTypedId.Id, isEnzyme);
                foreach (CompositionTreeNode compositionValue in nodes)
                {
                    // Each leaf's amounts are added into the same row, and its concentrate share
                    // is the product along its path up to the root.
                    Merge(compositionValue.CompositionValue, formulaConsolidatedCompositionRow, CalculateVisualAmountPercentageConcentrate(compositionValue));
                }
                return formulaConsolidatedCompositionRow;
            })
            .ToList();
        if (consolidate)
        {
            // Removes only the leftovers. Example: the dictionary holds keys A and B, and rows
            // exist for A and C; A is reused and taken out, C gets a new constraint, and only B is
            // removed from the formula.
            formula.ConsolidatedMaterialConstraints.RemoveRange(consolidatedMaterialConstraintsDic.Values);
        }
        // Must run after every merge, because the percentages divide each row's summed amount by
        // the total over all rows.
        this.CalculatePercentages(formula, consolidatedCompositionRowCollection);
        return consolidatedCompositionRowCollection;
    }

    private List<T> HistoricalConsolidateComposition(Formula formula, UnitConverterComposition unitConverterComposition)
    {
        // Only read here: the historical row builder neither removes nor adds dictionary entries.
        Dictionary<string, ConsolidatedMaterialConstraint> consolidatedMaterialConstraintsDic = formula.ConsolidatedMaterialConstraints.ToDictionary((ConsolidatedMaterialConstraint x) => x.DomainKey);
        List<T> consolidatedCompositionRowCollection = new List<T>();
        // Returns an empty list when nothing is stored, or when the stored composition has blocked
        // sub recipes and the user lacks the permission to ignore them.
        if (formula.ConsolidatedComposition == null || formula.ConsolidatedComposition.Values == null || (formula.ConsolidatedComposition.ContainsBlockedSubRecipes && !this._businessServices.Context.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe)))
        {
            return consolidatedCompositionRowCollection;
        }

        foreach (var consCompValue in formula.ConsolidatedComposition.Values)
        {
            T formulaConsolidatedCompositionRow = CreateHistoricalConsolidatedCompositionRow(consCompValue, consolidatedMaterialConstraintsDic);
            // The stored ingoing weight goes through the factor-100 adjustment first and is then
            // converted from the base unit into the display unit system.
            formulaConsolidatedCompositionRow.VisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(this._formulaHelper.ApplyFactor100(formula, formula, consCompValue.IngoingWeight));
            // The stored percentage is kept only if the absolute total below is zero; otherwise
            // CalculatePercentages overwrites it.
            formulaConsolidatedCompositionRow.VisualAmountPercentage = consCompValue.Percentage;
            consolidatedCompositionRowCollection.Add(formulaConsolidatedCompositionRow);
        }
        this.CalculatePercentages(formula, consolidatedCompositionRowCollection);

        return consolidatedCompositionRowCollection;
    }


    /// <summary>
    /// Recursive. A leaf directly under the root uses its own concentrate percentage; a deeper node
    /// multiplies its AmountAbsolute by the value worked out for its parent. Example: a parent
    /// under the root with 40 and a child with AmountAbsolute 0.25 give 10. A null anywhere on the
    /// path makes the result null.
    /// </summary>
    private double? CalculateVisualAmountPercentageConcentrate(CompositionTreeNode node)
    {
        if (node.Parent.IsRootNode)
        {
            return node.CompositionValue.VisualAmountPercentageConcentrate;
        }
        double? nodeVapPercent = node.CompositionValue.AmountAbsolute;
        double? parentVapPercentConc = CalculateVisualAmountPercentageConcentrate(node.Parent);

        return nodeVapPercent * parentVapPercentConc;
    }

    /// <summary>
    /// The domain key joins id, type name and concentrate flag. An existing constraint under that
    /// key is reused and removed from the dictionary, so it is claimed by one row at most;
    /// otherwise a new AmountMain constraint is created. When consolidate is false, the row gets no
    /// constraint.
    /// </summary>
    private static T CreateConsolidatedCompositionRow(Dictionary<string, ConsolidatedMaterialConstraint> consolidatedMaterialConstraintsDic, bool isConsolidatedConcentrate, string materialTypeName, int materialId, bool isEnzyme, bool consolidate = true)
    {
        string consolidatedMaterialConstraintDomainKey = CompositionValue.CreateDomainKey(materialId, materialTypeName, isConsolidatedConcentrate);
        ConsolidatedMaterialConstraint? consolidatedMaterialConstraint = null;
        if (consolidate)
        {
            if (consolidatedMaterialConstraintsDic.TryGetValue(consolidatedMaterialConstraintDomainKey, out consolidatedMaterialConstraint))
            {
                consolidatedMaterialConstraintsDic.Remove(consolidatedMaterialConstraintDomainKey);
            }
            else
            {
                consolidatedMaterialConstraint = new ConsolidatedMaterialConstraint(materialTypeName, materialId, isConsolidatedConcentrate)
                {
                    ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name
                };
            }
        }

        return new T
        {
            MaterialTypeName = materialTypeName,
            MaterialId = materialId,
            IsConcentrate = isConsolidatedConcentrate,
            IsEnzyme = isEnzyme,
            ConsolidatedMaterialConstraint = consolidatedMaterialConstraint
        };
    }

    /// <summary>
    /// Historical rows are always non-concentrate ingredients. A matching constraint is reused
    /// without removing it; otherwise a new AmountMain constraint is made. IsEnzyme keeps its
    /// default here.
    /// </summary>
    private static T CreateHistoricalConsolidatedCompositionRow(ConsolidatedCompositionValue consCompValue, Dictionary<string, ConsolidatedMaterialConstraint> consolidatedMaterialConstraintsDic)
    {
        string consolidatedMaterialConstraintDomainKey = CompositionValue.CreateDomainKey(consCompValue.IngredientId, BestmixDomainType.Ingredient.Name, false);
        if (!consolidatedMaterialConstraintsDic.TryGetValue(consolidatedMaterialConstraintDomainKey, out var consolidatedMaterialConstraint))
        {
            consolidatedMaterialConstraint = new ConsolidatedMaterialConstraint(BestmixDomainType.Ingredient.Name, consCompValue.IngredientId, false)
            {
                ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name
            };
        }

        return new T
        {
            MaterialTypeName = BestmixDomainType.Ingredient.Name,
            MaterialId = consCompValue.IngredientId,
            IsConcentrate = false,
            ConsolidatedMaterialConstraint = consolidatedMaterialConstraint
        };
    }

    /// <summary>
    /// Each nullable source value is added into the row, counting a null row value as zero. A null
    /// source leaves the row untouched, so a row field stays null when every leaf's value is null.
    /// The first non-blank overlay description wins.
    /// </summary>
    private static void Merge(CompositionValue compositionValue, T formulaConsolidatedCompositionRow, double? visualAmountPercentageConcentrate)
    {
        if (!string.IsNullOrWhiteSpace(compositionValue.IngredientOverlayDescription)
            && string.IsNullOrWhiteSpace(formulaConsolidatedCompositionRow.IngredientOverlayDescription))
        {
            formulaConsolidatedCompositionRow.IngredientOverlayDescription = compositionValue.IngredientOverlayDescription;
        }
        if (compositionValue.VisualAmountAbsoluteMain != null)
        {
            formulaConsolidatedCompositionRow.VisualAmountAbsolute = formulaConsolidatedCompositionRow.VisualAmountAbsolute.GetValueOrDefault() + compositionValue.VisualAmountAbsoluteMain.Value;
        }
        if (compositionValue.VisualAmountAbsoluteDMMain != null)
        {
            formulaConsolidatedCompositionRow.VisualAmountAbsoluteDM = formulaConsolidatedCompositionRow.VisualAmountAbsoluteDM.GetValueOrDefault() + compositionValue.VisualAmountAbsoluteDMMain.Value;
        }
        if (compositionValue.VisualAmountAbsoluteRefMain != null)
        {
            formulaConsolidatedCompositionRow.VisualAmountAbsoluteRef = formulaConsolidatedCompositionRow.VisualAmountAbsoluteRef.GetValueOrDefault() + compositionValue.VisualAmountAbsoluteRefMain.Value;
        }
        // Only concentrate rows take the path-product share passed in by the caller, not a value
        // read from the composition value.
        if (formulaConsolidatedCompositionRow.IsConcentrate && visualAmountPercentageConcentrate != null)
        {
            formulaConsolidatedCompositionRow.VisualAmountPercentageConcentrate = formulaConsolidatedCompositionRow.VisualAmountPercentageConcentrate.GetValueOrDefault() + visualAmountPercentageConcentrate.Value;
        }
        if (compositionValue.MaterialConsumption != null)
        {
            formulaConsolidatedCompositionRow.MaterialConsumption = formulaConsolidatedCompositionRow.MaterialConsumption.GetValueOrDefault() + compositionValue.MaterialConsumption.Value;
        }

        // The reference and previous-solution totals exist only on rows that implement
        // IConsolidatedCompositionRow; other row types skip them.
        if (formulaConsolidatedCompositionRow is IConsolidatedCompositionRow reference)
        {
            if (compositionValue.ReferenceVisualAmountAbsoluteMain != null)
            {
                reference.ReferenceVisualAmountAbsolute = reference.ReferenceVisualAmountAbsolute.GetValueOrDefault() + compositionValue.ReferenceVisualAmountAbsoluteMain.Value;
            }
            if (compositionValue.ReferenceVisualAmountAbsoluteDMMain != null)
            {
                reference.ReferenceVisualAmountAbsoluteDM = reference.ReferenceVisualAmountAbsoluteDM.GetValueOrDefault() + compositionValue.ReferenceVisualAmountAbsoluteDMMain.Value;
            }
            if (compositionValue.ReferenceVisualAmountAbsoluteRefMain != null)
            {
                reference.ReferenceVisualAmountAbsoluteRef = reference.ReferenceVisualAmountAbsoluteRef.GetValueOrDefault() + compositionValue.ReferenceVisualAmountAbsoluteRefMain.Value;
            }
            if (compositionValue.ReferenceVisualAmountPercentageMain != null)
            {
                reference.ReferenceVisualAmountPercentage = reference.ReferenceVisualAmountPercentage.GetValueOrDefault() + compositionValue.ReferenceVisualAmountPercentageMain.Value;
            }
            if (compositionValue.ReferenceVisualAmountPercentageDMMain != null)
            {
                reference.ReferenceVisualAmountPercentageDM = reference.ReferenceVisualAmountPercentageDM.GetValueOrDefault() + compositionValue.ReferenceVisualAmountPercentageDMMain.Value;
            }
            if (compositionValue.ReferenceVisualAmountPercentageRefMain != null)
            {
                reference.ReferenceVisualAmountPercentageRef = reference.ReferenceVisualAmountPercentageRef.GetValueOrDefault() + compositionValue.ReferenceVisualAmountPercentageRefMain.Value;
            }
            if (compositionValue.ReferenceVisualPercentConcentrate != null)
            {
                reference.ReferenceVisualPercentageConcentrate = reference.ReferenceVisualPercentageConcentrate.GetValueOrDefault() + compositionValue.ReferenceVisualPercentConcentrate.Value;
            }
            if (compositionValue.PreviousSolutionVisualAmountAbsoluteMain != null)
            {
                reference.PreviousSolutionVisualAmountAbsolute = reference.PreviousSolutionVisualAmountAbsolute.GetValueOrDefault() + compositionValue.PreviousSolutionVisualAmountAbsoluteMain.Value;
            }
            if (compositionValue.PreviousSolutionVisualAmountAbsoluteDMMain != null)
            {
                reference.PreviousSolutionVisualAmountAbsoluteDM = reference.PreviousSolutionVisualAmountAbsoluteDM.GetValueOrDefault() + compositionValue.PreviousSolutionVisualAmountAbsoluteDMMain.Value;
            }
            if (compositionValue.PreviousSolutionVisualAmountAbsoluteRefMain != null)
            {
                reference.PreviousSolutionVisualAmountAbsoluteRef = reference.PreviousSolutionVisualAmountAbsoluteRef.GetValueOrDefault() + compositionValue.PreviousSolutionVisualAmountAbsoluteRefMain.Value;
            }
            if (compositionValue.PreviousSolutionVisualAmountPercentageMain != null)
            {
                reference.PreviousSolutionVisualAmountPercentage = reference.PreviousSolutionVisualAmountPercentage.GetValueOrDefault() + compositionValue.PreviousSolutionVisualAmountPercentageMain.Value;
            }
            if (compositionValue.PreviousSolutionVisualAmountPercentageDMMain != null)
            {
                reference.PreviousSolutionVisualAmountPercentageDM = reference.PreviousSolutionVisualAmountPercentageDM.GetValueOrDefault() + compositionValue.PreviousSolutionVisualAmountPercentageDMMain.Value;
            }
            if (compositionValue.PreviousSolutionVisualAmountPercentageRefMain != null)
            {
                reference.PreviousSolutionVisualAmountPercentageRef = reference.PreviousSolutionVisualAmountPercentageRef.GetValueOrDefault() + compositionValue.PreviousSolutionVisualAmountPercentageRefMain.Value;
            }
        }
    }

    /// <summary>
    /// Each total is a Sum over nullable values, which skips nulls and gives 0 for no values. A
    /// zero total leaves that percentage column as it was. Example: amounts 30 and 10 with factor
    /// 100 give 75 and 25; a row with a null amount gets a null percentage.
    /// </summary>
    private void CalculatePercentages(Formula mainFormula, List<T> consolidatedCompositionRowCollection)
    {
        double factor = this._formulaHelper.ApplyCompositionDisplayFactor(mainFormula, mainFormula);
        double? totalVisualAmountAbsolute = consolidatedCompositionRowCollection.Sum(x => x.VisualAmountAbsolute);
        if (totalVisualAmountAbsolute != 0)
        {
            consolidatedCompositionRowCollection.ForEach(x => x.VisualAmountPercentage = x.VisualAmountAbsolute / totalVisualAmountAbsolute * factor);
        }

        double? totalVisualAmountAbsoluteDM = consolidatedCompositionRowCollection.Sum(x => x.VisualAmountAbsoluteDM);
        if (totalVisualAmountAbsoluteDM != 0)
        {
            consolidatedCompositionRowCollection.ForEach(x => x.VisualAmountPercentageDM = x.VisualAmountAbsoluteDM / totalVisualAmountAbsoluteDM * factor);
        }

        double? totalVisualAmountAbsoluteRef = consolidatedCompositionRowCollection.Sum(x => x.VisualAmountAbsoluteRef);
        if (totalVisualAmountAbsoluteRef != 0)
        {
            consolidatedCompositionRowCollection.ForEach(x => x.VisualAmountPercentageRef = x.VisualAmountAbsoluteRef / totalVisualAmountAbsoluteRef * factor);
        }

        // Concentrate shares are normalised only among concentrate rows, so they add up to the
        // factor on their own, apart from the main percentages.
        double? totalVisualAmountConcentrate = consolidatedCompositionRowCollection.Where(x => x.IsConcentrate).Sum(x => x.VisualAmountPercentageConcentrate);

        if (totalVisualAmountConcentrate != 0)
        {
            consolidatedCompositionRowCollection.Where(x => x.IsConcentrate).ForEach(x => x.VisualAmountPercentageConcentrate = x.VisualAmountPercentageConcentrate / totalVisualAmountConcentrate * factor);
        }
    }

    /// <summary>
    /// OfType drops any row whose T is not ConsolidatedCompositionRow. The internal marking must
    /// run first because it assigns the flag, while the external marking ORs onto it.
    /// </summary>
    public async Task<List<ConsolidatedCompositionRow>> ConsolidateCompositionWithHasExtraConstraints(Formula formula, bool consolidate = true)
    {
        List<ConsolidatedCompositionRow> consolidatedComposition = this.ConsolidateComposition(formula, consolidate).OfType<ConsolidatedCompositionRow>().ToList();
        this.ConsolidateCompositionWithHasInternalConstraints(formula, consolidatedComposition);
        await this.ConsolidateCompositionWithHasExternalConstraints(formula, consolidatedComposition);
        return consolidatedComposition;
    }

    /// <summary>
    /// The unit converter is built before the rows, because each stored weight is converted while
    /// its row is created.
    /// </summary>
    public async Task<List<ConsolidatedCompositionRow>> ConsolidateHistoricalCompositionWithHasExtraConstraints(Formula formula, bool consolidate = true)
    {
        UnitConverterComposition unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(this._businessServices);
        List<ConsolidatedCompositionRow> consolidatedComposition = this.HistoricalConsolidateComposition(formula, unitConverterComposition).OfType<ConsolidatedCompositionRow>().ToList();
        this.ConsolidateCompositionWithHasInternalConstraints(formula, consolidatedComposition);
        await this.ConsolidateCompositionWithHasExternalConstraints(formula, consolidatedComposition);
        return consolidatedComposition;
    }

    private void ConsolidateCompositionWithHasInternalConstraints(Formula formula, List<ConsolidatedCompositionRow> consolidatedComposition)
    {
        // Only internal constraints that have a constraint defined count, and only their numerator
        // terms are collected, matched by DomainKey.
        IEnumerable<string> numeratorConstraints = formula.InternalMaterialConstraints.Where(x => x.HasConstraintDefined).SelectMany(x => x.Constraints.NumeratorConstraints, (x, y) => y.DomainKey);
        HashSet<string> domainKeys = new HashSet<string>(numeratorConstraints);
        // Assigns rather than ORs, which resets any earlier flag, so this must run before the
        // external check.
        consolidatedComposition.ForEach(x => x.HasExtraConstraint = domainKeys.Contains(x.DomainKey));
    }

    private async Task ConsolidateCompositionWithHasExternalConstraints(Formula formula, List<ConsolidatedCompositionRow> consolidatedComposition)
    {
        // Only the ids of external constraints with a constraint defined are taken from the
        // formula; their terms come from the cached objects below.
        IEnumerable<int> externalConstraints = formula.ExternalMaterialConstraints.Where(x => x.HasConstraintDefined).Select(x => x.Id);
        HashSet<int> domainKeys = new HashSet<int>(externalConstraints);
        var all = await this._businessServices.DomainObjectCache.Cache<ExternalConstraint>(true);
        // Both numerator and denominator terms count here, matched by id, unlike the internal
        // check, which uses numerator terms only.
        IEnumerable<int> extraConstraintsForExternalConstraints = all.Where(x => domainKeys.Contains(x.Id))
            .SelectMany(x => x.Constraints.NumeratorConstraints.Union(x.Constraints.DenominatorConstraints), (x, y) => y.Id);
        HashSet<int> ingredientIds = new HashSet<int>(extraConstraintsForExternalConstraints);
        // Compares term ids with the row's MaterialId and ORs the result, keeping flags set by the
        // internal check.
        consolidatedComposition.ForEach(x => x.HasExtraConstraint |= ingredientIds.Contains(x.MaterialId));
        await Task.FromResult(true);
    }
}

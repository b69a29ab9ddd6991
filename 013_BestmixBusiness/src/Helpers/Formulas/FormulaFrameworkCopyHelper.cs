/*
 * Strips framework-derived data from every constraint collection of a formula, or of a formula
 * dimension, by clearing the command ids and the overwritten flags on each constraint. The two
 * overloads cover the same kinds of collection: material, external material, consolidated material
 * and nutrient constraints, plus the basis and concentrate nutrient constraints when the object is
 * a ration. Each collection goes to ClearBlobFields with the same four property selectors and
 * false as the bool default. ClearBlobFields resolves the selectors into properties once, then
 * writes null, or the given bool default, into those properties on every element.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Blobs;
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers.Formulas
{
    public static class FormulaFrameworkCopyHelper
    {
        /// <summary>
        /// Works on the formula's own FormulaXxx collections and changes their elements in place;
        /// the collections themselves are kept.
        /// </summary>
        public static void ClearFrameworkValuesFromCollections(Formula formula)
        {
            var materialConstraintCollection = formula.FormulaMaterialConstraints;

            // Command ids become null; the two overwritten flags become false if they are plain
            // bool properties, otherwise null.
            ClearBlobFields<MaterialConstraint>(materialConstraintCollection,
                new List<System.Linq.Expressions.Expression<Func<MaterialConstraint, object>>>
                {
                    x => x.MinMaxCommandId,
                    x => x.LimitsCommandId,
                    x => x.IsMinMaxFrameworkValueOverwritten,
                    x => x.IsLimitsFrameworkValueOverwritten
                }, false);

            var externalMaterialConstraintCollection = formula.FormulaExternalMaterialConstraints;

            ClearBlobFields<ExternalMaterialConstraint>(externalMaterialConstraintCollection,
                new List<System.Linq.Expressions.Expression<Func<ExternalMaterialConstraint, object>>>
                {
                    x => x.MinMaxCommandId,
                    x => x.LimitsCommandId,
                    x => x.IsMinMaxFrameworkValueOverwritten,
                    x => x.IsLimitsFrameworkValueOverwritten
                }, false);

            // Consolidated material constraints get the same four properties cleared as the other
            // material collections.
            var consolidatedMaterialConstraintCollection = formula.FormulaConsolidatedMaterialConstraints;

            ClearBlobFields<ConsolidatedMaterialConstraint>(consolidatedMaterialConstraintCollection,
                new List<System.Linq.Expressions.Expression<Func<ConsolidatedMaterialConstraint, object>>>
                {
                    x => x.MinMaxCommandId,
                    x => x.LimitsCommandId,
                    x => x.IsMinMaxFrameworkValueOverwritten,
                    x => x.IsLimitsFrameworkValueOverwritten
                }, false);

            var nutrientConstraintCollection = formula.FormulaNutrientConstraints;

            ClearBlobFields<NutrientConstraint>(nutrientConstraintCollection,
                new List<System.Linq.Expressions.Expression<Func<NutrientConstraint, object>>>
                {
                    x => x.MinMaxCommandId,
                    x => x.LimitsCommandId,
                    x => x.IsMinMaxFrameworkValueOverwritten,
                    x => x.IsLimitsFrameworkValueOverwritten
                }, false);

            // The `as` cast yields null for a formula that is not a Ration, so such formulas skip
            // the two ration-only collections.
            var ration = formula as Ration;
            if (ration != null)
            {
                var basisNutrientConstraintCollection = ration.FormulaBasisNutrientConstraints;

                ClearBlobFields<NutrientConstraint>(basisNutrientConstraintCollection,
                    new List<System.Linq.Expressions.Expression<Func<NutrientConstraint, object>>>
                    {
                        x => x.MinMaxCommandId,
                        x => x.LimitsCommandId,
                        x => x.IsMinMaxFrameworkValueOverwritten,
                        x => x.IsLimitsFrameworkValueOverwritten
                    }, false);

                var concentrateNutrientConstraintCollection = ration.FormulaConcentrateNutrientConstraints;

                ClearBlobFields<NutrientConstraint>(concentrateNutrientConstraintCollection,
                    new List<System.Linq.Expressions.Expression<Func<NutrientConstraint, object>>>
                    {
                        x => x.MinMaxCommandId,
                        x => x.LimitsCommandId,
                        x => x.IsMinMaxFrameworkValueOverwritten,
                        x => x.IsLimitsFrameworkValueOverwritten
                    }, false);
            }
        }

        /// <summary>
        /// Same clearing as the Formula overload, but it reads the dimension's collections, whose
        /// names lack the Formula prefix.
        /// </summary>
        public static void ClearFrameworkValuesFromCollections(FormulaDimension formulaDimension)
        {
            var materialConstraintCollection = formulaDimension.MaterialConstraints;

            ClearBlobFields<MaterialConstraint>(materialConstraintCollection,
                new List<System.Linq.Expressions.Expression<Func<MaterialConstraint, object>>>
                {
                    x => x.MinMaxCommandId,
                    x => x.LimitsCommandId,
                    x => x.IsMinMaxFrameworkValueOverwritten,
                    x => x.IsLimitsFrameworkValueOverwritten
                }, false);

            var externalMaterialConstraintCollection = formulaDimension.ExternalMaterialConstraints;

            ClearBlobFields<ExternalMaterialConstraint>(externalMaterialConstraintCollection,
                new List<System.Linq.Expressions.Expression<Func<ExternalMaterialConstraint, object>>>
                {
                    x => x.MinMaxCommandId,
                    x => x.LimitsCommandId,
                    x => x.IsMinMaxFrameworkValueOverwritten,
                    x => x.IsLimitsFrameworkValueOverwritten
                }, false);

            var consolidatedMaterialConstraintCollection = formulaDimension.ConsolidatedMaterialConstraints;

            ClearBlobFields<ConsolidatedMaterialConstraint>(consolidatedMaterialConstraintCollection,
                new List<System.Linq.Expressions.Expression<Func<ConsolidatedMaterialConstraint, object>>>
                {
                    x => x.MinMaxCommandId,
                    x => x.LimitsCommandId,
                    x => x.IsMinMaxFrameworkValueOverwritten,
                    x => x.IsLimitsFrameworkValueOverwritten
                }, false);

            var nutrientConstraintCollection = formulaDimension.NutrientConstraints;

            ClearBlobFields<NutrientConstraint>(nutrientConstraintCollection,
                new List<System.Linq.Expressions.Expression<Func<NutrientConstraint, object>>>
                {
                    x => x.MinMaxCommandId,
                    x => x.LimitsCommandId,
                    x => x.IsMinMaxFrameworkValueOverwritten,
                    x => x.IsLimitsFrameworkValueOverwritten
                }, false);

            // Only a RationDimension carries basis and concentrate nutrient constraints, so for
            // any other dimension the cast gives null and those collections are left alone.
            var ration = formulaDimension as RationDimension;
            if (ration != null)
            {
                var basisNutrientConstraintCollection = ration.BasisNutrientConstraints;

                ClearBlobFields<NutrientConstraint>(basisNutrientConstraintCollection,
                    new List<System.Linq.Expressions.Expression<Func<NutrientConstraint, object>>>
                    {
                        x => x.MinMaxCommandId,
                        x => x.LimitsCommandId,
                        x => x.IsMinMaxFrameworkValueOverwritten,
                        x => x.IsLimitsFrameworkValueOverwritten
                    }, false);

                var concentrateNutrientConstraintCollection = ration.ConcentrateNutrientConstraints;

                ClearBlobFields<NutrientConstraint>(concentrateNutrientConstraintCollection,
                    new List<System.Linq.Expressions.Expression<Func<NutrientConstraint, object>>>
                    {
                        x => x.MinMaxCommandId,
                        x => x.LimitsCommandId,
                        x => x.IsMinMaxFrameworkValueOverwritten,
                        x => x.IsLimitsFrameworkValueOverwritten
                    }, false);
            }
        }

        /// <summary>
        /// Each selector must point at a property that can be set, because the value is written
        /// back through reflection. An empty collection or an empty selector list changes nothing.
        /// </summary>
        public static void ClearBlobFields<T>(IEnumerable<T> collection,
            List<System.Linq.Expressions.Expression<Func<T, object>>> targetValuePropertyPath, bool? defaultBoolValue = null) where T : BlobValue
        {
            // Selectors are resolved into property metadata once, before the loops, so the lookup
            // is not repeated for each element.
            var pi = targetValuePropertyPath.Select(item => item.PropertyInfo()).ToList();
            foreach (var el in collection)
            {
                foreach (var pro in pi)
                {
                    // The check is for exactly bool, so a bool? property does not match and goes
                    // to the null branch. Example: with defaultBoolValue false, a bool flag is set
                    // to false, while a bool? flag would be set to null.
                    if (pro.PropertyType == typeof(bool))
                    {
                        // The boxed bool? is written as is, so passing false stores false and
                        // passing true stores true.
                        pro.SetValue(el, defaultBoolValue);
                    }
                    else
                    {
                        // Every property that is not bool, such as the command ids, is set to
                        // null.
                        pro.SetValue(el, null);
                    }
                }
            }
        }
    }
}

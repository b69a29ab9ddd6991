/*
 * Writes one edited visual value of a formula's consolidated material constraint and derives its
 * stored counterpart. The switch on the field name only builds a deferred setter. The constraint
 * is looked up or created afterwards, and the setter runs only then, so the closures see the
 * constraint through the captured variable. Each stored value is the visual value divided by a
 * factor that MaterialConstraintFactor and ApplyFactor100 give for the constraint's type. Min/max
 * and limit edits can instead restore both bounds of their pair from a supplied framework
 * constraint, and they record whether the framework value is overwritten. The call ends by
 * invalidating the optimization, also for "Use".
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetConsolidatedMaterialValue")]
    public class FormulaSetConsolidatedMaterialValue : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var funcArgs = args.Json.FromJson<FormulaSetConsolidatedMaterialValueArg>();
            var ingredientId = funcArgs.IngredientId;
            var isConcentrate = funcArgs.IsConcentrate;
            var fieldName = funcArgs.FieldName;
            var value = funcArgs.NewValue;
            var frameworkConsolidatedMaterialConstraint = funcArgs.FrameworkConsolidatedMaterialConstraint;
            var isFrameworkValueOverwritten = funcArgs.IsFrameworkValueOverwritten;
            var formulaHelper = new FormulaHelper(BusinessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
            // Null until after the switch; the setter lambdas capture this variable rather than
            // its value, so they use whatever constraint is assigned before they run.
            ConsolidatedMaterialConstraint consolidatedMaterialConstraint = null;
            Action setConsolidatedMaterialConstraint = null;
            // The converter and the reference conversion are awaited once here because the factor
            // lambda below is synchronous and may run several times in one call.
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            var convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(Entity);
            // Gives the divisor between visual and stored values for a constraint's type; if
            // ApplyFactor100 yields null the factor falls back to 1.0, so the visual value is
            // stored unchanged.
            Func<ConsolidatedMaterialConstraint, double> consolidatedMaterialConstraintFactor = x =>
            {
                var factor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(Entity, Entity, x.ConstraintType, convertReferenceValueFromBase, unitConverterComposition);
                factor = formulaHelper.ApplyFactor100(Entity, Entity, factor, BestmixFormulaConsolidatedMaterialConstraintTypeExt.IsAbsOrDmConstraint(x.ConstraintType)) ?? 1.0d;
                return factor;
            };

            switch (fieldName)
            {
                case "VisualMinimum":
                    setConsolidatedMaterialConstraint = () =>
                    {
                        // When a framework constraint is supplied, the typed value is ignored and
                        // both minimum and maximum are restored from it.
                        if (frameworkConsolidatedMaterialConstraint != null)
                        {
                            SetRestoreValues(frameworkConsolidatedMaterialConstraint, consolidatedMaterialConstraint, FormulaPushPullRestoreMode.Min_Max);
                        }
                        else
                        {
                            consolidatedMaterialConstraint.VisualMinimum = value;
                            // Stored = visual / factor; e.g. a value of 12 with factor 100 stores
                            // 0.12.
                            consolidatedMaterialConstraint.Minimum = value / consolidatedMaterialConstraintFactor(consolidatedMaterialConstraint);
                        }

                        // The flag for the min/max pair is written on both paths, whether the
                        // values were restored or typed.
                        SetFrameworkValueFlag(consolidatedMaterialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Min_Max);
                    };
                    break;
                case "VisualMaximum":
                    setConsolidatedMaterialConstraint = () =>
                    {
                        if (frameworkConsolidatedMaterialConstraint != null)
                        {
                            SetRestoreValues(frameworkConsolidatedMaterialConstraint, consolidatedMaterialConstraint, FormulaPushPullRestoreMode.Min_Max);
                        }
                        else
                        {
                            consolidatedMaterialConstraint.VisualMaximum = value;
                            consolidatedMaterialConstraint.Maximum = value / consolidatedMaterialConstraintFactor(consolidatedMaterialConstraint);
                        }

                        SetFrameworkValueFlag(consolidatedMaterialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Min_Max);
                    };
                    break;
                case "VisualLowerLimit":
                    setConsolidatedMaterialConstraint = () =>
                    {
                        if (frameworkConsolidatedMaterialConstraint != null)
                        {
                            // Limit edits restore and flag the lower/upper pair independently of
                            // the min/max pair.
                            SetRestoreValues(frameworkConsolidatedMaterialConstraint, consolidatedMaterialConstraint, FormulaPushPullRestoreMode.Upper_Lower);
                        }
                        else
                        {
                            consolidatedMaterialConstraint.VisualLowerLimit = value;
                            consolidatedMaterialConstraint.LowerLimit = value / consolidatedMaterialConstraintFactor(consolidatedMaterialConstraint);
                        }

                        SetFrameworkValueFlag(consolidatedMaterialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Upper_Lower);
                    };
                    break;
                case "VisualUpperLimit":
                    setConsolidatedMaterialConstraint = () =>
                    {
                        if (frameworkConsolidatedMaterialConstraint != null)
                        {
                            SetRestoreValues(frameworkConsolidatedMaterialConstraint, consolidatedMaterialConstraint, FormulaPushPullRestoreMode.Upper_Lower);
                        }
                        else
                        {
                            consolidatedMaterialConstraint.VisualUpperLimit = value;
                            consolidatedMaterialConstraint.UpperLimit = value / consolidatedMaterialConstraintFactor(consolidatedMaterialConstraint);
                        }

                        SetFrameworkValueFlag(consolidatedMaterialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Upper_Lower);
                    };
                    break;
                // Root bounds have no framework restore and no overwritten flag, and are always
                // set from the typed value.
                case "VisualRootMinimum":
                    setConsolidatedMaterialConstraint = () =>
                    {
                        consolidatedMaterialConstraint.VisualRootMinimum = value;
                        consolidatedMaterialConstraint.RootMinimum = value / consolidatedMaterialConstraintFactor(consolidatedMaterialConstraint);
                    };
                    break;
                case "VisualRootMaximum":
                    setConsolidatedMaterialConstraint = () =>
                    {
                        consolidatedMaterialConstraint.VisualRootMaximum = value;
                        consolidatedMaterialConstraint.RootMaximum = value / consolidatedMaterialConstraintFactor(consolidatedMaterialConstraint);
                    };
                    break;
                // Only used to invalidate the formula when necessary if checkbox 'Use' has been toggled manualy
                case "Use":
                    break;
                default:
                    // Any other field name fails this requirement.
                    RequireCondition(false, "Unsupported fieldName");
                    break;
            }

            if (setConsolidatedMaterialConstraint != null)
            {
                // Lookup is by ingredient and concentrate flag. A missing constraint is created as
                // AmountMain and added before the setter runs, so its factor comes from the
                // AmountMain type.
                consolidatedMaterialConstraint = Entity.ConsolidatedMaterialConstraints.Find(ingredientId, isConcentrate);
                if (consolidatedMaterialConstraint == null)
                {
                    consolidatedMaterialConstraint = new ConsolidatedMaterialConstraint(BestmixDomainType.Ingredient.Name, ingredientId, isConcentrate)
                    {
                        ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name
                    };
                    Entity.ConsolidatedMaterialConstraints.Add(consolidatedMaterialConstraint);
                }

                // Runs the deferred setter now that the captured constraint variable is assigned.
                setConsolidatedMaterialConstraint();
            }

            formulaHelper.SetOptimizationInvalid(Entity);
            return FunctionResponse.Ok();

            // Copies stored values from the framework constraint and rebuilds the visual ones by
            // multiplying with the target's factor; e.g. a framework minimum of 0.12 with factor
            // 100 shows 12. Only the pair that the mode selects is touched.
            void SetRestoreValues(ConsolidatedMaterialConstraint frameworkConstraint, ConsolidatedMaterialConstraint targetConstraint, FormulaPushPullRestoreMode restoreMode)
            {
                if (restoreMode == FormulaPushPullRestoreMode.Min_Max)
                {
                    targetConstraint.VisualMinimum = frameworkConstraint.Minimum * consolidatedMaterialConstraintFactor(targetConstraint);
                    targetConstraint.Minimum = frameworkConstraint.Minimum;
                    targetConstraint.VisualMaximum = frameworkConstraint.Maximum * consolidatedMaterialConstraintFactor(targetConstraint);
                    targetConstraint.Maximum = frameworkConstraint.Maximum;
                }
                else if (restoreMode == FormulaPushPullRestoreMode.Upper_Lower)
                {
                    targetConstraint.VisualLowerLimit = frameworkConstraint.LowerLimit * consolidatedMaterialConstraintFactor(targetConstraint);
                    targetConstraint.LowerLimit = frameworkConstraint.LowerLimit;
                    targetConstraint.VisualUpperLimit = frameworkConstraint.UpperLimit * consolidatedMaterialConstraintFactor(targetConstraint);
                    targetConstraint.UpperLimit = frameworkConstraint.UpperLimit;
                }
            }
        }

        /// <summary>
        /// Records for one bound pair whether the framework value is overwritten; any mode other
        /// than those two pairs reaches the throwing default branch.
        /// </summary>
        private static void SetFrameworkValueFlag(ConsolidatedMaterialConstraint consolidatedMaterialConstraint, bool isFrameworkValueOverwritten, FormulaPushPullRestoreMode restoreMode)
        {
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.Upper_Lower:
                    consolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.Min_Max:
                    consolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }
        }
    }
}

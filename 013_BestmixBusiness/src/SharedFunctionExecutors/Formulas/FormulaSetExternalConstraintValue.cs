/*
 * Applies one edited bound of an external material constraint on a formula, then marks the
 * formula's optimization as invalid. Execute reads the argument and picks the constraint by id.
 * Comb constraints take integer values directly, or copy the framework minimum and maximum
 * unchanged. Other constraints keep the entered visual value and store a base value, which is the
 * visual value divided by a factor derived from the formula's units and reference. When a
 * framework constraint is supplied, its base values are copied and the visual values are
 * recomputed by multiplying with that factor. Min/max and limit edits also record whether the
 * framework value was overwritten.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Extensions;
    using Bestmix.Business.Calculation;
    using Bestmix.Business.Helpers;
    using Bestmix.Business.Helpers.Formulas;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.Enums;
    using Bestmix.Domain.FunctionArguments.Formulas;
    using Bestmix.Optimization.Solvers;

    [ExecutesSharedFunction("FormulaSetExternalConstraintValue", false)]
    public class FormulaSetExternalConstraintValue : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            FormulaSetExternalConstraintValueArg arg = args.Json.FromJson<FormulaSetExternalConstraintValueArg>();

            var id = arg.Id;
            var fieldName = arg.FieldName;
            var value = arg.DoubleConstraint;
            var integerValue = arg.IntegerConstraint;
            var frameworkExternalMaterialConstraint = arg.FrameworkExternalMaterialConstraint; 
		    var isFrameworkValueOverwritten = arg.IsFrameworkValueOverwritten;

            this.RequireCondition(id > 0, "Constraint id must be provided!");
            this.RequireCondition(fieldName != null, "FieldName must be provided!");

            FormulaHelper formulaHelper = new FormulaHelper(this.BusinessServices);

             // Comb constraints take a separate path that uses the integer value and applies no
             // unit factor. Every other constraint type goes through the factor-based branch
             // below.
             if (arg.ConstraintTypeName == BestmixExternalMaterialConstraintType.Comb.Name)
            {
                // First throws when no constraint in the formula has this id, so an unknown id
                // ends the call before anything is changed.
                var comb = this.Entity.ExternalMaterialConstraints.First(x => x.Id == id);

                switch (fieldName)
				{
					case "VisualMinimum":
						// A supplied framework constraint takes precedence over the typed value.
						// Both Minimum and Maximum are copied, even though only the minimum was
						// edited.
						if (frameworkExternalMaterialConstraint != null)
						{
							SetMinMaxFrameworkValues(frameworkExternalMaterialConstraint, comb );
						}
                        else
                        {
                            comb.Minimum = integerValue;
                        }
						// The flag is written whichever source supplied the value, so a plain edit
						// also sets it to whatever the argument carries.
						comb.IsMinMaxFrameworkValueOverwritten = isFrameworkValueOverwritten;

						break;
					case "VisualMaximum":
						if (frameworkExternalMaterialConstraint != null)
						{
							SetMinMaxFrameworkValues(frameworkExternalMaterialConstraint, comb );
						}
                        else
                        {
                            comb.Maximum = integerValue;
                        }   


						comb.IsMinMaxFrameworkValueOverwritten = isFrameworkValueOverwritten;
						break;
					// Root bounds have no framework counterpart and leave the overwritten flag
					// untouched.
					case "VisualRootMinimum":
						
                            comb.RootMinimum = integerValue;

						break;
					case "VisualRootMaximum":
						
                            comb.RootMaximum = integerValue;

						break;
                    // Unknown field names change nothing on a comb constraint, but the
                    // optimization is still marked invalid below.
                    default:
					    break;
				}

              
            }
            else
            {
                var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(this.BusinessServices, formulaHelper);

                ExternalMaterialConstraint externalMaterialConstraint = null;
                // Each case only builds a closure. The closure captures the variable
                // externalMaterialConstraint, which is still null here and is assigned just before
                // the closure runs.
                Action setExternalMaterialConstraint = null;

                var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(this.BusinessServices);

                Func<double?, double?> convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(this.Entity);
                // Factor linking stored and visual values: visual = base × factor and base =
                // visual ÷ factor. For Sum constraints it is replaced by the result of
                // ApplyFactor100, or by 1 when that returns null.
                Func<ExternalMaterialConstraint, double> externalMaterialConstraintFactor = x =>
                {
                    double factor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(this.Entity, this.Entity, x.ExtraConstraintTypeName, x.ConstraintType, convertReferenceValueFromBase, unitConverterComposition);
                    if (x.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
                    {
                        factor = formulaHelper.ApplyFactor100(this.Entity, this.Entity, factor, BestmixFormulaExtraMaterialConstraintTypeExt.IsAbsOrDmConstraint(x.ConstraintType)) ?? 1;
                    }
                    return factor;
                };
                switch (fieldName)
                {
                    case "VisualMinimum":
						setExternalMaterialConstraint = () =>
						{
							if (frameworkExternalMaterialConstraint != null)
							{
								// Copies both minimum and maximum from the framework constraint
								// and recomputes their visual values, whichever of the two was
								// edited.
								PushPullRestoreMode(frameworkExternalMaterialConstraint, externalMaterialConstraint, FormulaPushPullRestoreMode.MinMax, externalMaterialConstraintFactor);
							}
							else
							{
								externalMaterialConstraint.VisualMinimum = value;
								// Example: an entered 50 with a factor of 100 stores Minimum 0.5,
								// while VisualMinimum keeps 50.
								externalMaterialConstraint.Minimum = value / externalMaterialConstraintFactor(externalMaterialConstraint);
							}

							// Records, for the min/max pair, whether the user's value replaces the
							// framework value. This runs for both the framework path and the typed
							// path.
							SetExternalMaterialConstraintFrameworkValues(externalMaterialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.MinMax);
						};
                        break;
                    case "VisualMaximum":
                        setExternalMaterialConstraint = () =>
                        {
							if (frameworkExternalMaterialConstraint != null)
							{
                                PushPullRestoreMode(frameworkExternalMaterialConstraint, externalMaterialConstraint, FormulaPushPullRestoreMode.MinMax, externalMaterialConstraintFactor);
							}
							else
							{
								externalMaterialConstraint.VisualMaximum = value;
								externalMaterialConstraint.Maximum = value / externalMaterialConstraintFactor(externalMaterialConstraint);
							}

							SetExternalMaterialConstraintFrameworkValues(externalMaterialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.MinMax);
						};
                        break;
                    case "VisualLowerLimit":
                        setExternalMaterialConstraint = () =>
                        {
							if (frameworkExternalMaterialConstraint != null)
							{
								// The limit cases mirror min/max but restore and flag the
								// LowerLimit/UpperLimit pair instead.
								PushPullRestoreMode(frameworkExternalMaterialConstraint, externalMaterialConstraint, FormulaPushPullRestoreMode.Limit, externalMaterialConstraintFactor);
							}
							else
							{
								externalMaterialConstraint.VisualLowerLimit = value;
								externalMaterialConstraint.LowerLimit = value / externalMaterialConstraintFactor(externalMaterialConstraint);
							}

							SetExternalMaterialConstraintFrameworkValues(externalMaterialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Limit);
						};
						break;
                    case "VisualUpperLimit":
                        setExternalMaterialConstraint = () =>
                        {
							if (frameworkExternalMaterialConstraint != null)
							{
								PushPullRestoreMode(frameworkExternalMaterialConstraint, externalMaterialConstraint, FormulaPushPullRestoreMode.Limit, externalMaterialConstraintFactor);
							}
							else
							{
								externalMaterialConstraint.VisualUpperLimit = value;
								externalMaterialConstraint.UpperLimit = value / externalMaterialConstraintFactor(externalMaterialConstraint);
							}

							SetExternalMaterialConstraintFrameworkValues(externalMaterialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Limit);
						};
						break;
                    // Root bounds are converted with the same factor but have no framework path
                    // and no overwritten flag.
                    case "VisualRootMinimum":
                        setExternalMaterialConstraint = () =>
                        {
                            externalMaterialConstraint.VisualRootMinimum = value;
                            externalMaterialConstraint.RootMinimum = value / externalMaterialConstraintFactor(externalMaterialConstraint);
                        };
                        break;
                    case "VisualRootMaximum":
                        setExternalMaterialConstraint = () =>
                        {
                            externalMaterialConstraint.VisualRootMaximum = value;
                            externalMaterialConstraint.RootMaximum = value / externalMaterialConstraintFactor(externalMaterialConstraint);
                        };
                        break;
                    default:
                        // No setter is assigned in this case, so the null check below skips both
                        // the lookup and the call.
                        RequireCondition(false, "Unsupported fieldName");
                        break;
                }

                if (setExternalMaterialConstraint != null)
                {
                    // The lookup must come before the call, because the setter reads
                    // externalMaterialConstraint only when it runs. First throws if the id is not
                    // in the formula.
                    externalMaterialConstraint = this.Entity.ExternalMaterialConstraints.First(x => x.Id == id);
                    setExternalMaterialConstraint();
                }
            }

            // Reached after every edit, including an unknown field name on a comb constraint, so
            // the stored optimization result is always invalidated.
            formulaHelper.SetOptimizationInvalid(this.Entity);

            return FunctionResponse.Ok();
        }


        /// <summary>
        /// Copies the framework's minimum and maximum into both the stored and the visual fields
        /// with no factor, so on a comb constraint the visual and base values end up equal.
        /// </summary>
        private static void SetMinMaxFrameworkValues(ExternalMaterialConstraint frameworkExternalMaterialConstraint, ExternalMaterialConstraint externalMaterialConstraint)
		{
			externalMaterialConstraint.Minimum = frameworkExternalMaterialConstraint.Minimum;
			externalMaterialConstraint.VisualMinimum = frameworkExternalMaterialConstraint.Minimum;
			externalMaterialConstraint.Maximum = frameworkExternalMaterialConstraint.Maximum;
			externalMaterialConstraint.VisualMaximum = frameworkExternalMaterialConstraint.Maximum;
		}
        /// <summary>
        /// Sets the overwritten flag belonging to the edited pair. Any mode other than Limit or
        /// MinMax throws ArgumentOutOfRangeException.
        /// </summary>
        private static void SetExternalMaterialConstraintFrameworkValues(ExternalMaterialConstraint externalMaterialConstraint, bool isFrameworkValueOverwritten, FormulaPushPullRestoreMode restoreMode)
        {
            switch(restoreMode)
            {
                case FormulaPushPullRestoreMode.Limit:
                    externalMaterialConstraint.IsLimitsFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.MinMax:
                    externalMaterialConstraint.IsMinMaxFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }
        }

        /// <summary>
        /// Restores one bound pair from the framework constraint. Base values are copied as they
        /// are, and visual values are base times factor. For example, a framework Minimum of 0.5
        /// with factor 100 gives VisualMinimum 50. The factor is evaluated once per bound, and
        /// other modes change nothing.
        /// </summary>
        private void PushPullRestoreMode(ExternalMaterialConstraint frameworkExternalMaterialConstraint, ExternalMaterialConstraint externalMaterialConstraint, FormulaPushPullRestoreMode restoreMode, Func<ExternalMaterialConstraint, double> externalMaterialConstraintFactor)
        {
             if(restoreMode == FormulaPushPullRestoreMode.MinMax)
            {
                externalMaterialConstraint.VisualMinimum = frameworkExternalMaterialConstraint.Minimum * externalMaterialConstraintFactor(externalMaterialConstraint);
                externalMaterialConstraint.Minimum = frameworkExternalMaterialConstraint.Minimum;

                externalMaterialConstraint.VisualMaximum = frameworkExternalMaterialConstraint.Maximum * externalMaterialConstraintFactor(externalMaterialConstraint);
                externalMaterialConstraint.Maximum = frameworkExternalMaterialConstraint.Maximum;
            }
            else if(restoreMode == FormulaPushPullRestoreMode.Limit)
            {
                externalMaterialConstraint.VisualLowerLimit = frameworkExternalMaterialConstraint.LowerLimit * externalMaterialConstraintFactor(externalMaterialConstraint);
                externalMaterialConstraint.LowerLimit = frameworkExternalMaterialConstraint.LowerLimit;

                externalMaterialConstraint.VisualUpperLimit = frameworkExternalMaterialConstraint.UpperLimit * externalMaterialConstraintFactor(externalMaterialConstraint);
                externalMaterialConstraint.UpperLimit = frameworkExternalMaterialConstraint.UpperLimit;
            }
        }
    }
}

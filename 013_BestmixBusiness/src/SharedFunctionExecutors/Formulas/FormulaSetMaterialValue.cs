/*
 * Applies a user edit of one field to one or more materials of a formula (the Entity) and to the
 * related sub-formulas that hold the same material, then refreshes the formula. Execute
 * deserializes the request, decides from the field name whether composition amounts or material
 * constraints are edited, and calls SetMaterialValue once per material value. SetMaterialValue
 * turns the field name and value into the form the helper classes expect. Amount edits go straight
 * to FormulaCalculateCompositionAmountsHelper, while constraint and production edits become
 * deferred actions that write their values once the target objects have been found or created. The
 * _skipExceptions field, set at the start of Execute, tells those actions whether a disallowed
 * edit throws or is silently skipped.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Registered as a shared function executor for Formula entities. The whole request is a
    /// FormulaSetMaterialValueArg JSON payload that carries one field name and a list of
    /// per-material values.
    /// </summary>
    [ExecutesSharedFunction("FormulaSetMaterialValue", false)]
    public class FormulaSetMaterialValue : BestmixSharedFunctionExecutor<Formula>
    {
        /// <summary>
        /// Copied from the request on each Execute call and read later inside the
        /// constraint-setting lambdas. When true, a disallowed edit (an enzyme on inclusion rate,
        /// or a missing limit permission) is skipped for that formula instead of aborting the whole
        /// call with an exception.
        /// </summary>
        private bool _skipExceptions;

        /// <summary>
        /// Applies the per-material values one by one and recalculates the composition between
        /// amount edits, so each edit starts from the amounts left by the previous one. The
        /// returned result tells the caller whether the evaluation equation should run next.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // One FormulaHelper is shared by all materials and by the amount helper built below.
            var formulaHelper = new FormulaHelper(BusinessServices);

            var arg = args.Json.FromJson<FormulaSetMaterialValueArg>();
            _skipExceptions = arg.SkipExceptions;

            // Passed to SetVisualAmountAbsoluteMain. It stays true unless a multi-material edit of
            // a main amount field switches it off below.
            var correctWeight = true;

            if (arg.ValueArgs.Count > 1)
            {
                //Correcting the weight of all materials at once is not supported when Correct100Percent-argument is on,
                //so disable for all materials when SetMaterialValue is used for several materials at once
                if (arg.FieldName == nameof(FormulaMaterial.VisualAmountAbsoluteMain)
                    || arg.FieldName == nameof(FormulaMaterial.VisualAmountPercentageMain))
                {
                    // The chained assignment clears both the local flag and the request's
                    // Correct100Percent. SetMaterialValue reads Correct100Percent back from the
                    // same request object, so neither weight correction nor 100 percent correction
                    // is applied to any material in this batch. A single-material edit keeps both
                    // flags as sent.
                    correctWeight = arg.Correct100Percent = false;
                }
            }

            // Throws for an unsupported field name before anything is changed. Returns true only
            // for the seven amount fields; the ten constraint and production fields give false.
            var updateAmounts = IsUpdateAmounts(arg.FieldName);
            var calculateVisualAmountsMain = false;
            
            // Shared by all materials, so the recalculations between materials and the amount
            // setters work on the same helper instance.
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

            // For amount edits, the first material is applied to the composition as loaded. Before
            // each later material the visual main amounts are recalculated, so with three
            // materials CalculateVisualAmountsMain runs twice.
            foreach (var materialSpecificArg in arg.ValueArgs)
            {
                if (updateAmounts)
                {
                    if (calculateVisualAmountsMain)
                    {
                        await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, Entity.FormulaRelatedData.FormulaCache, true); //Combi-ration may need recalcultalted amounts for all subRecipes, if a composition-material is used
                    }
                    else calculateVisualAmountsMain = true;
                }
                
                // The whole request object is passed along, so SetMaterialValue sees the
                // Correct100Percent value that may have been cleared above.
                await SetMaterialValue(formulaHelper, formulaCalculateCompositionAmountsHelper, arg, materialSpecificArg, updateAmounts, correctWeight);
            }
            
            var runEvaluationEquation = false;

            // Only amount edits change the composition, so only they need the follow-up
            // recalculation of analysis, prices and equations.
            if (updateAmounts)
            {
                await formulaHelper.AfterChangedComposition(Entity, arg.DisableCalculateAnalysisAndPrices, arg.AutomaticRunEvaluationEquation, arg.AutomaticRunFinancialEquation);
                // Reported as true only when the formula has an evaluation equation and the
                // request neither disabled analysis calculation nor automatic evaluation.
                // Constraint edits always report false.
                runEvaluationEquation = Entity.EvaluationEquationId.HasValue && !arg.DisableCalculateAnalysisAndPrices && arg.AutomaticRunEvaluationEquation;
            }

            var funcResponse = new ExecutedFormulaFunctionResult(runEvaluationEquation);

            // Runs for every edit type, constraint or amount, once all values are set.
            formulaHelper.SetOptimizationInvalid(Entity);

            return FunctionResponse.Ok(funcResponse);
        }

        /// <summary>
        /// Applies one material's value to each related formula found for it. Amount fields go
        /// straight to the composition helper. Constraint and production fields are wrapped in
        /// actions that run only after the material constraint, and where needed the material info,
        /// exists. For amount fields only the first related formula is processed; constraint fields
        /// are written into every related formula.
        /// </summary>
        private async Task SetMaterialValue(FormulaHelper formulaHelper, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, FormulaSetMaterialValueArg formulaSetMaterialValueArg, FormulaSetMaterialValueArg.ValueArg valueArg, bool updateAmounts, bool correctWeight)
        {
            // The request-level settings are copied into locals once. fieldName is reassigned for
            // each related formula below.
            var fieldName = formulaSetMaterialValueArg.FieldName;
            var correctOwnWeight = formulaSetMaterialValueArg.CorrectOwnWeight;
            var updateClones = formulaSetMaterialValueArg.UpdateClones;
            var shouldUpdatePreviousSolution = formulaSetMaterialValueArg.ShouldUpdatePreviousSolution;
            var alwaysSetPreviousSolution = formulaSetMaterialValueArg.AlwaysSetPreviousSolution;
            var alwaysSavePreviousSolution = formulaSetMaterialValueArg.AlwaysSavePreviousSolution;
            var valueArgmaterialParentFormulaTypedId = valueArg.FormulaMaterialArg.MaterialParentFormulaTypedId;
            var valueArgmaterialTypedId = valueArg.FormulaMaterialArg.MaterialTypedId;
            var valueArgIsConcentrate = valueArg.FormulaMaterialArg.IsConcentrate;
            // A non-null framework constraint makes the min/max and limit actions restore values
            // from it instead of using the entered value.
            var frameworkMaterialConstraint = valueArg.FrameworkMaterialConstraint;
            var isFrameworkValueOverwritten = valueArg.IsFrameworkValueOverwritten;
            // True for exactly the ten fields that IsUpdateAmounts maps to false, so for any
            // supported field this equals !updateAmounts. It suppresses loading of the previous
            // solution and is passed inverted to SetChangedSubFormula.
            var materialConstraintChanged = (fieldName == nameof(FormulaMaterial.Use) || fieldName == nameof(FormulaMaterial.VisualMinimum) || fieldName == nameof(FormulaMaterial.VisualMaximum)
                                     || fieldName == nameof(FormulaMaterial.VisualRootMinimum) || fieldName == nameof(FormulaMaterial.VisualRootMaximum)
                                     || fieldName == nameof(FormulaMaterial.VisualLowerLimit) || fieldName == nameof(FormulaMaterial.VisualUpperLimit)
                                     || fieldName == nameof(FormulaMaterial.VisualProductionMinimum) || fieldName == nameof(FormulaMaterial.VisualCapacity) || fieldName == nameof(FormulaMaterial.VisualStepValue));
            // Holds the numeric input for every field except Use. A null NewValue stays null,
            // which the production fields treat as a request to fall back to the stored base
            // value.
            double? argValue = null;
            var use = false;

            if (fieldName == nameof(FormulaMaterial.Use))
            {
                // Use is the only boolean field. Its NewValue is cast directly and argValue stays
                // null.
                use = (bool)valueArg.NewValue;
            }
            else argValue = valueArg.NewValue == null ? null : Convert.ToDouble(valueArg.NewValue, CultureInfo.InvariantCulture);
            
            var correct100Percent = formulaSetMaterialValueArg.Correct100Percent;

            // If no included sub-formula is flagged as concentrate, the root id is kept as the
            // parent.
            if (valueArgIsConcentrate && valueArgmaterialParentFormulaTypedId == Entity.GetTypedId())
            {
                //if concentrateparent is root, then update the values of the included concentrate-formula instead
                valueArgmaterialParentFormulaTypedId = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate)?.GetTypedId() ?? valueArgmaterialParentFormulaTypedId;
            }

            var relatedFormulasHelper = CreateRelatedFormulasHelper.Create(BusinessServices);
            
            // Each related entry pairs a formula id (Item1) with its IsConcentrate flag.
            // includeMySelf adds the parent formula itself to the list, and UpdateClones decides
            // whether clones are added.
            var relatedFormulas = relatedFormulasHelper.DetermineRelatedFormulas(Entity, valueArgmaterialParentFormulaTypedId, valueArgIsConcentrate, includeMySelf: true, includeClones: updateClones);
            // For ingredients this stays null and the entered material id is used unchanged in
            // every formula. Otherwise it lists the formulas related to the material itself, which
            // are matched against each target formula's constraints below.
            var relatedMaterials = valueArgmaterialTypedId.IsIngredient() ? null : relatedFormulasHelper.DetermineRelatedFormulas(Entity, valueArgmaterialTypedId, valueArgIsConcentrate, includeMySelf: true, includeClones: updateClones);


            // Built once per material value and shared by all conversions between the user's unit
            // system and base units, both in this loop and in the deferred actions.
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

            foreach (var formulaTypeAndMaterialTypedId in relatedFormulas)
            {
                // Field name and value are reset from the request on each pass because the
                // switches below overwrite both for the current formula only. Without the reset, a
                // conversion done for one formula would be applied again to the next.
                fieldName = formulaSetMaterialValueArg.FieldName;
                var value = argValue;

                //formula: Effected sub-recipe, inclusive this recipe.
                var formula = Entity.GetSelfOrSubFormula(formulaTypeAndMaterialTypedId.Item1);
                // The concentrate flag is taken from the related entry, so each formula is
                // addressed with the flag under which it was reached.
                valueArgIsConcentrate = formulaTypeAndMaterialTypedId.IsConcentrate;
                var materialTypedId = valueArgmaterialTypedId;

                if (relatedMaterials != null)
                {
                    //there are related materials that may update.
                    //if a material with the same identity exits in this recipe, Then use this material, else use the entered material (may be the material of the parent recipe)
                    //This is needed if formula use the same recipe as subrecipe but with different child-components under the same subrecipe (sub-child).
                    materialTypedId = formula.MaterialConstraints
                        .Join(relatedMaterials, x => x.MaterialTypedId, x => x.Item1, (_, y) => y.Item1)
                        .FirstOrDefault() ?? valueArgmaterialTypedId;
                }

                // Filled in after the field switch. The lambdas built in that switch capture these
                // variables and read them only when invoked, by which time they hold the found or
                // created objects.
                MaterialConstraint materialConstraint = null;

                MaterialInfo materialInfo = null;

                // The object that receives the stored Minimum, Maximum and root values. This is
                // either the material constraint itself, or a main material constraint of the root
                // when one matches a sub-formula material.
                IHasMaterialConstraint constraint = null;

                // Skipped for constraint fields, where materialConstraintChanged is true. For
                // amount fields it reloads the previous solution into the whole Entity, not only
                // the current formula.
                if (shouldUpdatePreviousSolution && alwaysSetPreviousSolution && !materialConstraintChanged) //load previous already saved solution before doing calculations on signal to do so
                {
                    var formulaPreviousSolutionHelper = new FormulaPreviousSolutionHelper(BusinessServices);
                    await formulaPreviousSolutionHelper.SetPreviousSolution(Entity, formulaCalculateCompositionAmountsHelper);

                    if (alwaysSavePreviousSolution)
                    {
                        // Collects the sub-formulas whose composition state is neither Manual nor
                        // Fixed and passes them to SetChangedSubFormulas with false.
                        var subFormulaIdsInCompositionState = formula.IncludedSubFormulas
                            .Where(x => x.CompositionStateIncName != BestmixFormulaCompositionState.Manual.Name
                                        && x.CompositionStateIncName != BestmixFormulaCompositionState.Fixed.Name)
                            .Select(x => x.GetTypedId());

                        formula.SetChangedSubFormulas(subFormulaIdsInCompositionState, false);
                    }
                }

                // Keeps the field name as received, so the setters below know which field the user
                // actually edited after the switch maps it to another field.
                var fieldNameOriginal = fieldName;

                Func<double?, double?> convertReferenceValueFromBase;

                switch (fieldName)
                {
                    case nameof(FormulaMaterial.VisualAmountAbsoluteDMMain):
                    case nameof(FormulaMaterial.VisualAmountAbsoluteRefMain):
                        // Item1 is the material's dry matter and Item2 its reference value in this
                        // formula.
                        var dryMatterAndReference = await formulaCalculateCompositionAmountsHelper.GetDryMatterAndReference(Entity, formulaTypeAndMaterialTypedId.Item1, materialTypedId);
                        // Dry-matter input is divided by the dry matter directly. Reference input
                        // is divided by the reference value after that value has been scaled by
                        // ApplyFactor100 applied to 1. For example, 40 entered as dry matter with
                        // a dry matter of 0.8 becomes 50.
                        var formulaDivisor = fieldName == nameof(FormulaMaterial.VisualAmountAbsoluteDMMain) ? dryMatterAndReference.Item1 : dryMatterAndReference.Item2 / formulaHelper.ApplyFactor100(Entity, Entity, 1, true);
                        // A zero divisor yields 0 instead of a division by zero, even when the
                        // input was null.
                        value = formulaDivisor == 0 ? 0 : value / formulaDivisor;

                        // A percentual formula gets the converted value through the main
                        // percentage setter, in base units. Otherwise the value is applied as a
                        // main absolute amount.
                        if (Entity.IsPercentual)
                        {
                            fieldName = nameof(FormulaMaterial.VisualAmountPercentageMain);
                            value = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                        }
                        else fieldName = nameof(FormulaMaterial.VisualAmountAbsoluteMain);
                        break;

                    case nameof(FormulaMaterial.VisualAmountAbsoluteMain):
                    {
                        // Only percentual formulas that are formulated as concentrate are
                        // rerouted; in every other case the absolute value is passed on unchanged.
                        if (Entity.IsPercentual && Entity.FormulateAsConcentrate)
                        {
                            //Overwrite fieldname, since input is percentage and substractable formula is concentrate
                            fieldName = nameof(FormulaMaterial.VisualAmountPercentageMain);
                            value = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                        }
                        break;
                    }
                }

                // On the root formula itself, the non-main percentage setter is used instead of
                // the main one.
                if (formula == Entity && fieldName == nameof(FormulaMaterial.VisualAmountPercentageMain))
                {
                    fieldName = nameof(FormulaMaterial.VisualAmountPercentage); //Important when the material i ingredients (the OR)
                }

                // Set by the second switch for constraint and production fields only. Amount
                // fields leave both null and are applied inside the switch itself.
                Action setMaterialConstraint = null;
                Action setMaterialInfo = null;

                // Obtained for the root Entity and captured by the local MaterialConstraintFactor,
                // which needs it to convert reference-based constraint values.
                convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(Entity);

                switch (fieldName)
                {
                    case nameof(FormulaMaterial.VisualAmountAbsoluteMain):
                        // Receives both the correctWeight flag from Execute and the request's
                        // CorrectOwnWeight. fieldNameOriginal tells the helper whether the input
                        // came in as dry matter, reference or a plain amount.
                        await formulaCalculateCompositionAmountsHelper.SetVisualAmountAbsoluteMain(Entity, formula, materialTypedId, valueArgIsConcentrate, fieldNameOriginal, value, correctWeight, correctOwnWeight);
                        break;
                    
                    case nameof(FormulaMaterial.VisualAmountAbsolute):
                    case nameof(FormulaMaterial.VisualAmountPercentage):
                    case nameof(FormulaMaterial.VisualRoundedWeight):
                        // Absolute and rounded-weight input are both turned into the value the
                        // percentage setter expects; a percentage is passed through unchanged.
                        switch (fieldName)
                        {
                            case nameof(FormulaMaterial.VisualAmountAbsolute):
                                // The entered absolute amount is first divided by the formula's
                                // evaporation factor and then converted to base units.
                                value = unitConverterComposition.ConvertValueFromUnitSystemToBase(value / formula.EvaporationFactor);
                                break;
                            case nameof(FormulaMaterial.VisualRoundedWeight):
                                var batchWeight = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                                // The rounded weight becomes a fraction of the root's batch
                                // weight, or null if either weight is null. For example, 250 in
                                // base units with a batch weight of 1000 gives 0.25, which is then
                                // multiplied by the display factor.
                                value = batchWeight == null || Entity.BatchWeight == null ? null : batchWeight / Entity.BatchWeight;
                                var displayFactor = formulaHelper.ApplyCompositionDisplayFactor(Entity, formula);
                                value = value == null ? null : value * displayFactor;
                                break;
                        }
                        await formulaCalculateCompositionAmountsHelper.SetVisualAmountPercentage(Entity, formula, materialTypedId, valueArgIsConcentrate, fieldNameOriginal, correct100Percent, value);
                        break;

                    case nameof(FormulaMaterial.VisualAmountPercentageMain):
                        await formulaCalculateCompositionAmountsHelper.SetVisualAmountPercentageMain(Entity, formula, materialTypedId, valueArgIsConcentrate, fieldNameOriginal, correct100Percent, value);
                        break;

                    case nameof(FormulaMaterial.VisualMinimum):
                        // Enzymes dosed on inclusion rate may not get a minimum. With framework
                        // values present, minimum and maximum are both restored from the framework
                        // constraint. Otherwise the visual minimum is stored as entered, and the
                        // stored minimum is that value divided by the constraint factor, so 5 with
                        // a factor of 100 is stored as 0.05.
                        setMaterialConstraint = () =>
                        {
                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set a minimum when material is this type of enzyme");
                            }
                            
                            if (frameworkMaterialConstraint != null)
                            {
                                UpdateMaterialConstraintFromFrameworkValues(frameworkMaterialConstraint, materialConstraint, isEnzymeOnInclusionRate: false, constraint: constraint, restoreMode: FormulaPushPullRestoreMode.MinMax);
                            }
                            else
                            {
                                materialConstraint.VisualMinimum = value;
                                constraint.Minimum = value / MaterialConstraintFactor(constraint.ConstraintType);
                            }

                            // Records the request's overwrite flag for min/max in both the
                            // framework case and the direct case.
                            SetMaterialConstraintFrameworkValueOverwrite(materialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.MinMax);
                        };
                        break;

                    case nameof(FormulaMaterial.VisualMaximum):
                        // Unlike the minimum, the value is converted to stored units first and the
                        // visual maximum is recomputed from the stored one. For an enzyme on
                        // inclusion rate, the value is snapped to the nearest inclusion step, the
                        // minimum is set to the same value so the material is pinned to one dose,
                        // and the ingredients cache is dropped.
                        setMaterialConstraint = () =>
                        {
                            var factor = MaterialConstraintFactor(constraint.ConstraintType);
                            // Assigns the captured per-iteration value, turning the visual input
                            // into stored units; with a factor of 10, an input of 30 becomes 3.
                            value = value / factor;

                            var isEnzymeOnInclusionRate = materialConstraint.IsEnzymeOnInclusionRate;

                            if (isEnzymeOnInclusionRate)
                            {
                                value = FormulaHelper.NearestEnzymeInclusionStep(materialConstraint, value);

                                constraint.Minimum = value;
                                materialConstraint.VisualMinimum = constraint.Minimum * factor;
                                
                                Entity.IngredientsCache = null;
                            }
                            
                            if (frameworkMaterialConstraint != null)
                            {
                                // The enzyme flag is passed on so the framework values are snapped
                                // to inclusion steps as well.
                                UpdateMaterialConstraintFromFrameworkValues(frameworkMaterialConstraint, materialConstraint, isEnzymeOnInclusionRate: isEnzymeOnInclusionRate, constraint: constraint, restoreMode: FormulaPushPullRestoreMode.MinMax);
                            }
                            else
                            {
                                constraint.Maximum = value;
                                materialConstraint.VisualMaximum = constraint.Maximum * factor;
                            }

                            SetMaterialConstraintFrameworkValueOverwrite(materialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.MinMax);
                        };
                        break;

                    case nameof(FormulaMaterial.VisualLowerLimit):
                        setMaterialConstraint = () =>
                        {
                            // Ration and Recipe entities each need their own permission to edit
                            // lower and upper limits. Any other entity type passes this check.
                            if (((Entity is Ration && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits))) ||
                                (Entity is Recipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits)))
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set an lower limit due to FunctionPermission.ManageLowerAndUpperLimits ");
                            }

                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set a lower limit when material is this type of enzyme");
                            }

                            // Framework values restore both limits together, while the direct path
                            // sets only the lower limit from the entered value.
                            if (frameworkMaterialConstraint != null)
                            {
                                UpdateMaterialConstraintFromFrameworkValues(frameworkMaterialConstraint, materialConstraint, isEnzymeOnInclusionRate: false, constraint: constraint, restoreMode: FormulaPushPullRestoreMode.LowerUpperLimit);
                            }
                            else
                            {
                                materialConstraint.VisualLowerLimit = value;
                                constraint.LowerLimit = value / MaterialConstraintFactor(constraint.ConstraintType);
                            }

                            SetMaterialConstraintFrameworkValueOverwrite(materialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.LowerUpperLimit);
                        };
                        break;

                    case nameof(FormulaMaterial.VisualUpperLimit):
                        setMaterialConstraint = () =>
                        {
                            if (((Entity is Ration && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits))) ||
                                 (Entity is Recipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits)))
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set an upper limit due to FunctionPermission.ManageLowerAndUpperLimits ");
                            }

                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set a upper limit when material is this type of enzyme");
                            }

                            // Follows the same path as the lower limit, writing the upper limit
                            // instead.
                            if (frameworkMaterialConstraint != null)
                            {
                                UpdateMaterialConstraintFromFrameworkValues(frameworkMaterialConstraint, materialConstraint, isEnzymeOnInclusionRate: false, constraint: constraint, restoreMode: FormulaPushPullRestoreMode.LowerUpperLimit);
                            }
                            else
                            {
                                materialConstraint.VisualUpperLimit = value;
                                constraint.UpperLimit = value / MaterialConstraintFactor(constraint.ConstraintType);
                            }

                            SetMaterialConstraintFrameworkValueOverwrite(materialConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.LowerUpperLimit);
                        };
                        break;

                    case nameof(FormulaMaterial.VisualRootMinimum):
                        // The root minimum has no framework handling and no overwrite flag. The
                        // stored value is the visual one divided by the constraint factor.
                        setMaterialConstraint = () =>
                        {
                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set a root minimum when material is this type of enzyme");
                            }

                            materialConstraint.VisualRootMinimum = value;
                            constraint.RootMinimum = value / MaterialConstraintFactor(constraint.ConstraintType);
                        };
                        break;

                    case nameof(FormulaMaterial.VisualRootMaximum):
                        // Works like the maximum, but on the root values: an enzyme on inclusion
                        // rate pins root minimum and root maximum to the nearest inclusion step.
                        // No framework values are consulted.
                        setMaterialConstraint = () =>
                        {
                            var factor = MaterialConstraintFactor(constraint.ConstraintType);
                            value = value / factor;

                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                value = FormulaHelper.NearestEnzymeInclusionStep(materialConstraint, value);

                                constraint.RootMinimum = value;
                                materialConstraint.VisualRootMinimum = constraint.RootMinimum * factor;

                                Entity.IngredientsCache = null;
                            }

                            constraint.RootMaximum = value;
                            materialConstraint.VisualRootMaximum = constraint.RootMaximum * factor;
                        };
                        break;
                        
                    case nameof(FormulaMaterial.Use):
                        // Use is written to the material constraint only, never to a main material
                        // constraint. For an enzyme on inclusion rate the ingredients cache is
                        // also dropped.
                        setMaterialConstraint = () =>
                        {
                            materialConstraint.Use = use;

                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                Entity.IngredientsCache = null;
                            }
                        };
                        break;

                    case nameof(FormulaMaterial.VisualProductionMinimum):
                        // A value sets the visual production minimum and marks it as coming from
                        // the material info. Null clears that override: it shows the stored
                        // ProductionMinimum converted to the user's units and marks the value as
                        // coming from production parameters.
                        setMaterialConstraint = () =>
                        {
                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set a production minimum when material is this type of enzyme");
                            }

                            materialConstraint.VisualProductionMinimum = value ?? unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.ProductionMinimum);
                            // The inner assignment sets ProductionMinimumFromMaterialInfo to value
                            // != null, and the outer one stores its negation, so exactly one of
                            // the two flags is true.
                            materialConstraint.ProductionMinimumFromProductionParameters = !(materialConstraint.ProductionMinimumFromMaterialInfo = value != null);
                        };

                        // The material info keeps the entered production minimum in base units.
                        // The constraint action runs first and the material info action second,
                        // each on its own object.
                        setMaterialInfo = () =>
                        {
                            materialInfo.ProductionMinimum = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                        };
                        break;

                    case nameof(FormulaMaterial.VisualCapacity):
                        // Follows the same pattern as the production minimum, applied to capacity
                        // and its two source flags.
                        setMaterialConstraint = () =>
                        {
                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set a production maximum when material is this type of enzyme");
                            }
                            
                            materialConstraint.VisualCapacity = value ?? unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.Capacity);
                            materialConstraint.CapacityFromProductionParameters = !(materialConstraint.CapacityFromMaterialInfo = value != null);
                        };

                        // Stores the entered capacity in base units on the material info.
                        setMaterialInfo = () =>
                        {
                            materialInfo.Capacity = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                        };
                        break;

                    case nameof(FormulaMaterial.VisualStepValue):
                        // Follows the same pattern as the production minimum, applied to the step
                        // value and its two source flags.
                        setMaterialConstraint = () =>
                        {
                            if (materialConstraint.IsEnzymeOnInclusionRate)
                            {
                                if (_skipExceptions) return;

                                throw new Exception("Not allowed to set a step value when material is this type of enzyme");
                            }
                            
                            materialConstraint.VisualStepValue = value ?? unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.StepValue);
                            materialConstraint.StepValueFromProductionParameters = !(materialConstraint.StepValueFromMaterialInfo = value != null);
                        };

                        // Stores the entered step value in base units on the material info.
                        setMaterialInfo = () =>
                        {
                            materialInfo.StepValue = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                        };
                        break;

                    // Field names unknown to IsUpdateAmounts never get here, since Execute rejects
                    // them first.
                    default:
                        throw new Exception("Unsupported fieldName");
                }

                // Looked up for every field, including amount fields, because the amount branch
                // below passes it to UpdateMaterialInfoOrConstraint.
                materialConstraint = formula.MaterialConstraints.Find(materialTypedId, valueArgIsConcentrate);

                if (setMaterialConstraint != null)
                {
                    if (materialConstraint == null)
                    {
                        // A missing constraint is created with Use on. It counts as an Amount
                        // constraint on the root formula or for a concentrate, and as AmountRecipe
                        // inside a sub-formula.
                        materialConstraint = new MaterialConstraint(materialTypedId, valueArgIsConcentrate)
                        {
                            ConstraintTypeName = (valueArgIsConcentrate || formula == Entity ? BestmixFormulaMaterialConstraintType.Amount : BestmixFormulaMaterialConstraintType.AmountRecipe).Name,
                            Use = true

                        }; 
                        formula.MaterialConstraints.Add(materialConstraint);

                        // A recipe-type material also gets a composition entry, added only when
                        // none with the same domain key exists. The root's included sub-recipes
                        // are then refreshed so the new sub-recipe is known.
                        if (materialTypedId.IsRecipeBase())
                        {
                            var compositionValue = new CompositionValue(materialTypedId, valueArgIsConcentrate);

                            if (formula.Composition.GetByDomainKey(compositionValue.DomainKey) == null)
                            {
                                formula.Composition.Add(compositionValue);
                            }

                            await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(Entity);
                        }
                    }

                    constraint = materialConstraint;

                    // For a material inside a sub-formula, a main material constraint on the root
                    // that matches the material, its concentrate flag and the sub-formula takes
                    // the stored values instead. Visual values still go to the sub-formula's own
                    // constraint.
                    if (!FormulaHelper.IsMainFormula(Entity, formula) && Entity.MainMaterialConstraints.Any())
                    {
                        var key = new MainMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, valueArgIsConcentrate, formula.MaterialTypeName, formula.Id).DomainKey;
                        var x = Entity.MainMaterialConstraints.FirstOrDefault(x2 => x2.DomainKey == key);

                        if (x != null)
                        {
                            constraint = x;
                        }
                    }

                    setMaterialConstraint();
                }

                if (setMaterialInfo != null)
                {
                    // Material infos for the main formula live on the root Entity; for any other
                    // formula they live on that formula.
                    var f = FormulaHelper.IsMainFormula(Entity, formula) ? Entity : formula;

                    // A missing material info is created and added before the action runs.
                    materialInfo = f.FormulaMaterialInfos.Find(materialTypedId, valueArgIsConcentrate);

                    if (materialInfo == null)
                    {
                        materialInfo = new MaterialInfo(materialTypedId, valueArgIsConcentrate);
                        f.FormulaMaterialInfos.Add(materialInfo);
                    } 

                    setMaterialInfo();
                }

                // Decides whether an edit that ended on a main material constraint also marks the
                // sub-formula as changed.
                var saveMainConstraintsWithSubrecipe = new ApplicationSettings(BusinessServices.Context).SaveMainConstraintsWithSubrecipe;

                // Any amount edit, and any constraint or production action, marks the sub-formula
                // changed: with true for amount edits and false for constraint edits. An edit that
                // ended on a main material constraint does so only when
                // SaveMainConstraintsWithSubrecipe is on.
                if (updateAmounts || setMaterialConstraint != null || setMaterialInfo != null)
                {
                    if (constraint is not MainMaterialConstraint || saveMainConstraintsWithSubrecipe)
                    {
                        Entity.SetChangedSubFormula(formulaTypeAndMaterialTypedId.Item1, !materialConstraintChanged);
                    }
                }

                if (setMaterialInfo != null)
                {
                    // A production value changed, so the root's rounded weights are recalculated.
                    // ApplyProductionParameters is passed only when the Entity is a RecipeBase;
                    // otherwise null is passed.
                    var formulaProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);
                    await formulaProductionPropertiesHelper.CalculateRoundedWeights((Entity as RecipeBase)?.ApplyProductionParameters);
                }

                // Amount edits are propagated to the related formulas through
                // UpdateRelatedFormulas with constraints off. The loop then ends, so only the
                // first related formula was set directly.
                if (updateAmounts)
                {
                    await relatedFormulasHelper.UpdateRelatedFormulas(Entity, relatedFormulas, constraints: false, setChanged: true);

                    // materialConstraint is null here when the material had no constraint, since
                    // amount edits never create one.
                    if (materialConstraint != null && UpdateMaterialInfoOrConstraint(materialConstraint))
                    {
                        //When updating min, max, lowerlimit and upperlimit
                        //their values depends on the final evaporation rate and consequently it needs to be recalculated
                        Entity.IngredientsCache = null;
                    }

                    break;
                }

                setMaterialConstraint = null;
                setMaterialInfo = null;

                // Combines the helper's factor for this formula and constraint type with
                // ApplyFactor100, and a null result becomes 1. It uses the formula of the current
                // iteration, so the same constraint type can yield different factors in different
                // related formulas.
                double MaterialConstraintFactor(BestmixFormulaMaterialConstraintType constraintType, bool applyFactor100 = true)
                {
                    var factor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(Entity, formula, constraintType, convertReferenceValueFromBase, unitConverterComposition);

                    if (applyFactor100)
                    {
                        factor = formulaHelper.ApplyFactor100(Entity, Entity, factor, constraintType.IsAbsOrDmConstraint()) ?? 1;
                    }

                    return factor;
                }

                // Copies framework values into the constraints for one restore mode. For an enzyme
                // on inclusion rate, the framework constraint itself is changed first: minimum and
                // maximum both become the nearest inclusion step of its maximum, and the root pair
                // is set the same way from its root maximum.
                void UpdateMaterialConstraintFromFrameworkValues(MaterialConstraint frameworkMaterialConstraint, MaterialConstraint materialConstraint, IHasMaterialConstraint constraint, FormulaPushPullRestoreMode restoreMode, bool isEnzymeOnInclusionRate = false)
                {
                    if (isEnzymeOnInclusionRate)
                    {
                        frameworkMaterialConstraint.Minimum = frameworkMaterialConstraint.Maximum = FormulaHelper.NearestEnzymeInclusionStep(materialConstraint, frameworkMaterialConstraint.Maximum);
                        frameworkMaterialConstraint.RootMinimum = frameworkMaterialConstraint.RootMaximum = FormulaHelper.NearestEnzymeInclusionStep(materialConstraint, frameworkMaterialConstraint.RootMaximum);
                    }

                    // MinMax writes the visual values to the material constraint and the stored
                    // values to the target constraint, which may be a main material constraint.
                    if (restoreMode == FormulaPushPullRestoreMode.MinMax)
                    {
                        materialConstraint.VisualMinimum = frameworkMaterialConstraint.Minimum * MaterialConstraintFactor(constraint.ConstraintType);
                        constraint.Minimum = frameworkMaterialConstraint.Minimum;
                        materialConstraint.VisualMaximum = frameworkMaterialConstraint.Maximum * MaterialConstraintFactor(constraint.ConstraintType);
                        constraint.Maximum = frameworkMaterialConstraint.Maximum;
                    }
                    else if (restoreMode == FormulaPushPullRestoreMode.LowerUpperLimit)
                    {
                        // LowerUpperLimit writes both the visual and the stored limits to the
                        // material constraint.
                        materialConstraint.VisualLowerLimit = frameworkMaterialConstraint.LowerLimit * MaterialConstraintFactor(constraint.ConstraintType);
                        materialConstraint.LowerLimit = frameworkMaterialConstraint.LowerLimit;
                        materialConstraint.VisualUpperLimit = frameworkMaterialConstraint.UpperLimit * MaterialConstraintFactor(constraint.ConstraintType);
                        materialConstraint.UpperLimit = frameworkMaterialConstraint.UpperLimit;
                    }
                }
            }
        }

        /// <summary>
        /// If return true then ingredient cache needs to be cleared so when values changes then they can be recalculated during computation
        /// Having stale or dirty cache may result in wrong results during pushing and pulling of ingredient-constraints 
        /// </summary>
        /// <param name="materialInfoOrConstraint"></param>
        private bool UpdateMaterialInfoOrConstraint(MaterialConstraint materialInfoOrConstraint)
        {
            // An enzyme always needs the cache cleared. A recipe-type material needs it when any
            // constraint of its sub-formula does, checked recursively through nested sub-formulas.
            // Everything else returns false.
            if (materialInfoOrConstraint.IsEnzyme)
            {
                return true; //It can no be return 0 because enzymes may effect enduser-values 
            }

            if (materialInfoOrConstraint.IsRecipeBase && ((Formula)Entity.GetSubFormula(materialInfoOrConstraint.MaterialTypedId)).MaterialConstraints.Any(UpdateMaterialInfoOrConstraint))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Classifies the field: true for the seven amount fields, false for the ten constraint and
        /// production fields, and an exception for anything else.
        /// </summary>
        private bool IsUpdateAmounts(string fieldName)
        {
            switch (fieldName)
            {
                case nameof(FormulaMaterial.VisualAmountAbsoluteMain):
                case nameof(FormulaMaterial.VisualAmountAbsolute):
                case nameof(FormulaMaterial.VisualAmountPercentage):
                case nameof(FormulaMaterial.VisualRoundedWeight):
                case nameof(FormulaMaterial.VisualAmountPercentageMain):
                case nameof(FormulaMaterial.VisualAmountAbsoluteDMMain):
                case nameof(FormulaMaterial.VisualAmountAbsoluteRefMain):
                    return true;

                case nameof(FormulaMaterial.VisualMinimum):
                case nameof(FormulaMaterial.VisualMaximum):
                case nameof(FormulaMaterial.VisualRootMinimum):
                case nameof(FormulaMaterial.VisualRootMaximum):
                case nameof(FormulaMaterial.VisualLowerLimit):
                case nameof(FormulaMaterial.VisualUpperLimit):
                case nameof(FormulaMaterial.Use):
                case nameof(FormulaMaterial.VisualProductionMinimum):
                case nameof(FormulaMaterial.VisualCapacity):
                case nameof(FormulaMaterial.VisualStepValue):
                    return false;
            }

            throw new Exception("Unsupported fieldName");
        }
        
        /// <summary>
        /// Stores the request's overwrite flag on the constraint for the given restore mode: the
        /// limits flag for LowerUpperLimit and the min/max flag for MinMax. Any other mode throws.
        /// </summary>
        internal static void SetMaterialConstraintFrameworkValueOverwrite(MaterialConstraint materialConstraint, bool isFrameworkValueOverwritten, FormulaPushPullRestoreMode restoreMode)
        {
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.LowerUpperLimit:
                    materialConstraint.IsLimitsFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;

                case FormulaPushPullRestoreMode.MinMax:
                    materialConstraint.IsMinMaxFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }
        }
    }
}

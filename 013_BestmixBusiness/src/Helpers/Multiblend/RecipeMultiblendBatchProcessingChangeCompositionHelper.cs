/*
 * Builds and edits the per-recipe rows that multiblend batch processing uses to change a recipe's
 * material and consolidated material constraints, and converts between stored base values and the
 * displayed "Visual" values. The factor methods combine the constraint type, a reference-nutrient
 * conversion, the composition display type and the recipe's percentual flag into one multiplier.
 * The Set methods divide an edited visual value by that multiplier to get the stored value. Row
 * creation copies constraints into row objects and assigns each an Add, Update, NoAction or Remove
 * result, and ConvertToMaterialConstraint maps edited rows back. Unit converters are cached by
 * Initialize; if it has not been awaited, every converter lookup builds a new one through the
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.Multiblend
{
    /// <summary>
    /// Holds no per-recipe state: each method takes the recipe or constraint it works on, and only
    /// the working data set and the two cached converters are shared between calls.
    /// </summary>
    public class RecipeMultiblendBatchProcessingChangeCompositionHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        /// <summary>
        /// Created once from the business services context in the constructor and read only by
        /// ApplyCompositionDisplayFactor, which takes the composition display type from it.
        /// </summary>
        private WorkingDataSet _wds;
        /// <summary>
        /// Null until Initialize has run; GetUnitConverterComposition falls back to the factory
        /// while it is null.
        /// </summary>
        private UnitConverterComposition _unitConverterComposition;
        /// <summary>
        /// Null until Initialize has run; GetUnitConverterNutrient falls back to the factory while
        /// it is null, so nothing fails without Initialize.
        /// </summary>
        private UnitConverterNutrient _unitConverterNutrient;

        public RecipeMultiblendBatchProcessingChangeCompositionHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
            _wds = new WorkingDataSet(_businessServices.Context);
        }

        /// <summary>
        /// Await this once before using the other async methods so the two converters are built a
        /// single time; without it each call to GetUnitConverterComposition or
        /// GetUnitConverterNutrient builds and discards a fresh converter.
        /// </summary>
        public async Task Initialize()
        {
            _unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            _unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
        }

        public async Task<double> MaterialConstraintFactorApplied100(FormulaData recipe, BestmixFormulaMaterialConstraintType constraintType)
        {
            // in case of concentrate always use 100 based (fix as 1000!)
            var applyFactor100ToComposition = false;
            // A percentual recipe formulated as a concentrate with a known total weight skips the
            // extra factor of 100. Every other recipe takes it exactly when it is percentual, and
            // non-percentual recipes never take it.
            if(recipe.FormulateAsConcentrate && recipe.IsPercentual && recipe.TotalWeight != null)
            {
                applyFactor100ToComposition = false;
            }
            else
            {
                applyFactor100ToComposition = recipe.IsPercentual;
            }
            
            // Resolves to the overload for material constraint types, which returns a plain
            // double, so ApplyFactor100 always receives a non-null value here.
            var factor = await MaterialConstraintFactor(recipe, constraintType);

            // The 100 is applied only when the constraint type reports IsAbsOrDmConstraint and the
            // flag above is set; otherwise the factor comes back unchanged. Example: a percentual,
            // non-concentrate recipe with a base factor of 1.0 and a qualifying type yields 100.0.
            return ApplyFactor100(applyFactor100ToComposition, factor, constraintType.IsAbsOrDmConstraint()) ?? 1;
        }

        /// <summary>
        /// Same flag logic as MaterialConstraintFactorApplied100, but for consolidated constraint
        /// types, which select the other MaterialConstraintFactor overload.
        /// </summary>
        public async Task<double> ConsolidatedMaterialConstraintFactorApplied100(FormulaData recipe, BestmixFormulaConsolidatedMaterialConstraintType constraintType)
        {
            // in case of concentrate always use 100 based (fix as 1000!)
            var applyFactor100ToComposition = false;
            if (recipe.FormulateAsConcentrate && recipe.IsPercentual && recipe.TotalWeight != null)
            {
                applyFactor100ToComposition = false;
            }
            else
            {
                applyFactor100ToComposition = recipe.IsPercentual;
            }
            
            var factor = await MaterialConstraintFactor(recipe, constraintType);

            return ApplyFactor100(applyFactor100ToComposition, factor, constraintType.IsAbsOrDmConstraint()) ?? 1;
        }

        public async Task<List<BatchProcessingChangeCompositionPerRecipeRow>> CreateBatchProcessingChangeCompositionRow(
            FormulaData formulaData, 
            List<MaterialConstraint> materialConstraints, 
            string translatedEnumKey, 
            bool changeResult = false, 
            NorrorelTypedId useConstraintsOfIngredientTypedId = null, 
            int? referenceExternalConstraintId = null,
            List<NorrorelTypedId> materialTypeIdUsed = null)
        {
            // Obtained once before the projection so that all rows share one converter instead of
            // looking it up per constraint.
            var unitConverterComposition = await GetUnitConverterComposition();

            return
                materialConstraints.Select(materialConstraintInRecipe =>
                    {
                        // An explicit changeResult marks every row Update; otherwise rows start as
                        // NoAction.
                        var changeResultName = changeResult
                            ? BestmixChangeCompositionResult.Update.Name
                            : BestmixChangeCompositionResult.NoAction.Name;
                        // When constraints are taken over from another ingredient, every row whose
                        // material differs from that ingredient is forced to Update, whatever
                        // changeResult says.
                        if (useConstraintsOfIngredientTypedId != null && materialConstraintInRecipe.MaterialTypedId != useConstraintsOfIngredientTypedId)
                        {
                            changeResultName = BestmixChangeCompositionResult.Update.Name;
                        }

                        // The filter token depends on the recipe's flags, on whether this material
                        // is an enzyme and on whether an external reference constraint id was
                        // given, so it is computed per row.
                        var possibleConstraintTypesFilterValue =
                            GetConstraintTypesFilterValue(formulaData, materialConstraintInRecipe.IsEnzyme, referenceExternalConstraintId);

                        // The computed result name is kept only for materials listed in
                        // materialTypeIdUsed; any other material, and every material when the list
                        // is null, becomes Add. Example: with changeResult false and no ingredient
                        // id, a listed material gets NoAction and an unlisted one gets Add. The
                        // three production-parameter fields are converted from base to the display
                        // unit system, and a null source stays null.
                        var newRow = new BatchProcessingChangeCompositionPerRecipeRow
                        {
                            ChangeCompositionResultName = (materialTypeIdUsed != null && materialTypeIdUsed.Contains(materialConstraintInRecipe.MaterialTypedId)) ? changeResultName : BestmixChangeCompositionResult.Add.Name,
                            RecipeId = formulaData.Id,
                            MaterialTypeName = materialConstraintInRecipe.MaterialTypeName,
                            MaterialId = materialConstraintInRecipe.Id,
                            PossibleConstraintTypesFilterValue = possibleConstraintTypesFilterValue,
                            TranslatedEnumKey = translatedEnumKey,
                            MaterialConstraint = new BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint(materialConstraintInRecipe.MaterialTypeName,
                                materialConstraintInRecipe.Id)
                            {
                                Maximum = materialConstraintInRecipe.Maximum,
                                Minimum = materialConstraintInRecipe.Minimum,
                                LowerLimit = materialConstraintInRecipe.LowerLimit,
                                UpperLimit = materialConstraintInRecipe.UpperLimit,
                                ConstraintTypeName = materialConstraintInRecipe.ConstraintTypeName,
                                EnzymeTypeName = materialConstraintInRecipe.EnzymeTypeName,
                                VisualMinimum = materialConstraintInRecipe.VisualMinimum,
                                VisualMaximum = materialConstraintInRecipe.VisualMaximum,
                                VisualLowerLimit = materialConstraintInRecipe.VisualLowerLimit,
                                VisualUpperLimit = materialConstraintInRecipe.VisualUpperLimit,
                                VisualProductionMinimum = materialConstraintInRecipe.VisualProductionMinimum,
                                VisualCapacity = materialConstraintInRecipe.VisualCapacity,
                                VisualStepValue = materialConstraintInRecipe.VisualStepValue,
                                ProductionMinimumFromProductionParameters = materialConstraintInRecipe.ProductionMinimumFromProductionParameters,
                                CapacityFromProductionParameters = materialConstraintInRecipe.CapacityFromProductionParameters,
                                StepValueFromProductionParameters = materialConstraintInRecipe.StepValueFromProductionParameters,
                                VisualProductionParametersProductionMinimum = materialConstraintInRecipe.ProductionMinimum == null ? null : unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraintInRecipe.ProductionMinimum),
                                VisualParametersCapacity = materialConstraintInRecipe.Capacity == null ? null : unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraintInRecipe.Capacity),
                                VisualProductionParametersStepValue = materialConstraintInRecipe.StepValue == null ? null : unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraintInRecipe.StepValue),
                                LimitsCommandId = materialConstraintInRecipe.LimitsCommandId,
                                IsLimitsFrameworkValueOverwritten = materialConstraintInRecipe.IsLimitsFrameworkValueOverwritten,
                                MinMaxCommandId = materialConstraintInRecipe.MinMaxCommandId,
                                IsMinMaxFrameworkValueOverwritten = materialConstraintInRecipe.IsMinMaxFrameworkValueOverwritten,
                                Use = materialConstraintInRecipe.Use
                            }
                        };

                        // Only Update rows are flagged as changed; Add and NoAction rows start
                        // with IsRowChanged false.
                        newRow.IsRowChanged = newRow.ChangeCompositionResultName == BestmixChangeCompositionResult.Update.Name;

                        return newRow;
                    }).ToList();
        }

        /// <summary>
        /// Mirrors CreateBatchProcessingChangeCompositionRow for consolidated constraints but never
        /// produces Add: each row is Update or NoAction. No filter token or production-parameter
        /// fields are set, so no unit converter is needed and the method is synchronous.
        /// </summary>
        public List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> CreateBatchProcessingChangeConsolidatedCompositionRow(
            FormulaData formulaData, 
            List<ConsolidatedMaterialConstraint> consolidatedMaterialConstraints, 
            string translatedEnumKey, 
            bool changeResult = false, 
            NorrorelTypedId useConstraintsOfIngredientTypedId = null)
        {
            return consolidatedMaterialConstraints.Select(consolidatedMaterialConstraint =>
                {
                    var changeResultName = changeResult
                        ? BestmixChangeCompositionResult.Update.Name
                        : BestmixChangeCompositionResult.NoAction.Name;
                    if (useConstraintsOfIngredientTypedId != null && consolidatedMaterialConstraint.MaterialTypedId != useConstraintsOfIngredientTypedId)
                    {
                        changeResultName = BestmixChangeCompositionResult.Update.Name;
                    }

                    var newRow = new BatchProcessingChangeConsolidatedCompositionPerRecipeRow
                    {
                        ChangeCompositionResultName = changeResultName,
                        RecipeId = formulaData.Id,
                        MaterialTypeName = consolidatedMaterialConstraint.MaterialTypeName,
                        MaterialId = consolidatedMaterialConstraint.Id,
                        TranslatedEnumKey = translatedEnumKey,
                        ConsolidatedMaterialConstraint = new BatchProcessingChangeConsolidatedCompositionMaterialRow.ChangeCompositionConsolidatedMaterialConstraint(consolidatedMaterialConstraint.MaterialTypeName,
                            consolidatedMaterialConstraint.Id)
                        {
                            Maximum = consolidatedMaterialConstraint.Maximum,
                            Minimum = consolidatedMaterialConstraint.Minimum,
                            LowerLimit = consolidatedMaterialConstraint.LowerLimit,
                            UpperLimit = consolidatedMaterialConstraint.UpperLimit,
                            ConstraintTypeName = consolidatedMaterialConstraint.ConstraintTypeName,
                            VisualMinimum = consolidatedMaterialConstraint.VisualMinimum,
                            VisualMaximum = consolidatedMaterialConstraint.VisualMaximum,
                            VisualLowerLimit = consolidatedMaterialConstraint.VisualLowerLimit,
                            VisualUpperLimit = consolidatedMaterialConstraint.VisualUpperLimit,
                            LimitsCommandId = consolidatedMaterialConstraint.LimitsCommandId,
                            IsLimitsFrameworkValueOverwritten = consolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten,
                            MinMaxCommandId = consolidatedMaterialConstraint.MinMaxCommandId,
                            IsMinMaxFrameworkValueOverwritten = consolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                            Use = consolidatedMaterialConstraint.Use
                        }
                    };

                    newRow.IsRowChanged = newRow.ChangeCompositionResultName == BestmixChangeCompositionResult.Update.Name;

                    return newRow;
                }).ToList();
        }

        /// <summary>
        /// Creates one Remove row per requested material that currently has a constraint in the
        /// recipe and silently skips the others. An empty input gives an empty list, and a material
        /// listed twice gives two rows.
        /// </summary>
        public static List<BatchProcessingChangeCompositionPerRecipeRow> CreateBatchProcessingRemoveCompositionRow(
            FormulaData formulaData,
            List<NorrorelTypedId> removeMaterialTypeIds)
        {
            var changeCompositionPerRecipeRows = new List<BatchProcessingChangeCompositionPerRecipeRow>();

            foreach (var removeMaterialTypeId in removeMaterialTypeIds)
            {
                // Presence is checked against the recipe's own MaterialConstraints; a requested
                // material with no constraint there produces no row.
                if (formulaData.MaterialConstraints.FirstOrDefault(x =>
                        x.MaterialTypedId == removeMaterialTypeId) == null) continue;

                var newRow = new BatchProcessingChangeCompositionPerRecipeRow
                {
                    ChangeCompositionResultName = BestmixChangeCompositionResult.Remove.Name,
                    RecipeId = formulaData.Id,
                    MaterialTypeName = removeMaterialTypeId.DomainTypeName,
                    MaterialId = removeMaterialTypeId.Id
                };

                changeCompositionPerRecipeRows.Add(newRow);
            }

            return changeCompositionPerRecipeRows;
        }

        /* because of base presentation this methods is oversized
         * in case that values can be entered relative, a separate or additional field VisualViewValue must
         * be created, containing the representation within the relative units
         */
        public void SetMaterialConstraint(string fieldName, MaterialConstraint materialConstraint, object newValue, double factor)
        {
            // An entered visual value is stored as is, and its stored counterpart is the visual
            // value divided by factor. Example: factor 100 and an entered minimum of 5 give
            // VisualMinimum 5 and Minimum 0.05. A null newValue clears both, because null divided
            // by factor stays null. A factor of 0 gives an infinite or NaN stored value for a
            // non-null entry.
            switch (fieldName)
            {
                case nameof(MaterialConstraint.VisualMinimum):
                    materialConstraint.VisualMinimum = (double?)newValue;
                    materialConstraint.Minimum = (double?)newValue / factor;
                    break;
                // For the maximum the stored value is set first and the visual value is recomputed
                // from it, so VisualMaximum is Maximum times factor rather than the raw entry and
                // can differ from it by floating-point rounding.
                case nameof(MaterialConstraint.VisualMaximum):
                    materialConstraint.Maximum = (double?)newValue / factor;
                    materialConstraint.VisualMaximum = materialConstraint.Maximum * factor;
                    break;
                case nameof(MaterialConstraint.VisualLowerLimit):
                    materialConstraint.VisualLowerLimit = (double?)newValue;
                    materialConstraint.LowerLimit = (double?)newValue / factor;
                    break;
                case nameof(MaterialConstraint.VisualUpperLimit):
                    materialConstraint.VisualUpperLimit = (double?)newValue;
                    materialConstraint.UpperLimit = (double?)newValue / factor;
                    break;
                case nameof(MaterialConstraint.VisualProductionMinimum):
                    // Clearing the field (null) while the material has a production-parameter
                    // ProductionMinimum switches to that parameter value and sets the flag. Any
                    // entered value, or null with no parameter, is taken directly with the flag
                    // false. These production fields are not scaled by factor.
                    materialConstraint.ProductionMinimumFromProductionParameters = newValue == null &&  materialConstraint.ProductionMinimum != null;
                    materialConstraint.VisualProductionMinimum = materialConstraint.ProductionMinimumFromProductionParameters ? materialConstraint.ProductionMinimum.Value : (double?)newValue;
                    break;
                case nameof(MaterialConstraint.VisualCapacity):
                    // Same rule as the production minimum: null with a Capacity parameter present
                    // falls back to that parameter and marks it as taken from the production
                    // parameters.
                    materialConstraint.CapacityFromProductionParameters = newValue == null && materialConstraint.Capacity != null;
                    materialConstraint.VisualCapacity = materialConstraint.CapacityFromProductionParameters ? materialConstraint.Capacity.Value : (double?)newValue;
                    break;
                case nameof(MaterialConstraint.VisualStepValue):
                    // Same rule for the step value: null falls back to StepValue when one exists,
                    // otherwise the entry is used and the flag stays false.
                    materialConstraint.StepValueFromProductionParameters= newValue == null && materialConstraint.StepValue != null;
                    materialConstraint.VisualStepValue = materialConstraint.StepValueFromProductionParameters ? materialConstraint.StepValue.Value : (double?)newValue;
                    break;
                case nameof(MaterialConstraint.Use):
                    // The unboxing cast requires a boxed bool; a null or any other type throws
                    // here.
                    materialConstraint.Use = (bool)newValue;
                    break;
                default:
                    // Every field name not handled above ends here, so callers must pass one of
                    // the listed nameof values.
                    throw new Exception("Unsupported fieldName");
            }
        }

        public void SetConsolidatedMaterialConstraint(string fieldName, ConsolidatedMaterialConstraint materialConstraint, object newValue, double factor)
        {
            // Same conversion rules as SetMaterialConstraint, limited to the limits, min/max and
            // Use fields. Consolidated constraints have no production parameters, so those names
            // end up in the default branch.
            switch (fieldName)
            {
                // nameof yields only the member name, so the MaterialConstraint labels match the
                // same-named fields of the consolidated constraint.
                case nameof(MaterialConstraint.VisualMinimum):
                    materialConstraint.VisualMinimum = (double?)newValue;
                    materialConstraint.Minimum = (double?)newValue / factor;
                    break;
                case nameof(MaterialConstraint.VisualMaximum):
                    // As in SetMaterialConstraint, the visual maximum is derived back from the
                    // stored maximum times factor.
                    materialConstraint.Maximum = (double?)newValue / factor;
                    materialConstraint.VisualMaximum = materialConstraint.Maximum * factor;
                    break;
                case nameof(MaterialConstraint.VisualLowerLimit):
                    materialConstraint.VisualLowerLimit = (double?)newValue;
                    materialConstraint.LowerLimit = (double?)newValue / factor;
                    break;
                case nameof(MaterialConstraint.VisualUpperLimit):
                    materialConstraint.VisualUpperLimit = (double?)newValue;
                    materialConstraint.UpperLimit = (double?)newValue / factor;
                    break;
                case nameof(MaterialConstraint.Use):
                    materialConstraint.Use = (bool)newValue;
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }
        }

        /// <summary>
        /// Copies one production-parameter field from the constraint into the matching
        /// MaterialInfo, converted from the display unit system to base. It reads the constraint's
        /// current visual value, so it must run after SetMaterialConstraint has stored the new
        /// value for the same field.
        /// </summary>
        public async Task UpdateMaterialInfosOnConstraint(string fieldName, MaterialInfoCollection materialInfos, MaterialConstraint materialConstraint)
        {
            var requestedFieldNames = new List<string>
            {
                nameof(MaterialConstraint.VisualProductionMinimum),
                nameof(MaterialConstraint.VisualCapacity),
                nameof(MaterialConstraint.VisualStepValue)
            };

            // Every field outside the three production-parameter fields is ignored without error,
            // so it is safe to call after any edit.
            if (!requestedFieldNames.Contains(fieldName))
            {
                return;
            }

            var materialInfo = materialInfos.Find(materialConstraint.MaterialTypedId);

            // A material with no info entry yet gets a new one, which is added to the collection
            // before it is filled.
            if (materialInfo == null)
            {
                materialInfo = new MaterialInfo(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate);
                materialInfos.Add(materialInfo);
            }

            var unitConverterComposition = await GetUnitConverterComposition();

            switch (fieldName)
            {
                case nameof(MaterialConstraint.VisualProductionMinimum):
                    // A null visual value clears the info's production minimum; otherwise the
                    // value is converted back to base.
                    materialInfo.ProductionMinimum = materialConstraint.VisualProductionMinimum == null ? null : unitConverterComposition.ConvertValueFromUnitSystemToBase(materialConstraint.VisualProductionMinimum);
                    break;
                
                case nameof(MaterialConstraint.VisualCapacity):
                    materialInfo.Capacity = materialConstraint.VisualCapacity == null ? null : unitConverterComposition.ConvertValueFromUnitSystemToBase(materialConstraint.VisualCapacity);
                    break;
                
                case nameof(MaterialConstraint.VisualStepValue):
                    materialInfo.StepValue = materialConstraint.VisualStepValue == null ? null : unitConverterComposition.ConvertValueFromUnitSystemToBase(materialConstraint.VisualStepValue);
                    break;
                
                default:
                    throw new Exception("Unsupported fieldName");
            }
        }
        
        /// <summary>
        /// Builds the token that selects the offered constraint types. A reference value counts
        /// only when both the reference nutrient id and its value are set. An evaporation factor
        /// counts as set when it differs from 1.0 by more than 0.00001: for example, 0.95 counts
        /// and 1.000001 does not. That test fills two of the token's arguments.
        /// </summary>
        private string GetConstraintTypesFilterValue(FormulaData recipe, bool isEnzyme, int? referenceExternalConstraintId =null)
        {
            var referenceValue = recipe.ReferenceNutrientId != null && recipe.ReferenceNutrientValue != null;
            return FormulaMaterialConstraintHelper.GenerateToken(recipe.IsMainFormula,
                ((IHasDomainSubType)recipe.Model.ListFormula).DomainSubTypeName ==
                BestmixRecipeSubType.AbsoluteRecipe.Name, recipe.IsMainFormula && referenceValue,
                referenceValue, isEnzyme, false, Math.Abs(recipe.EvaporationFactor - 1.0d) > 0.00001,
                Math.Abs(recipe.EvaporationFactor - 1.0d) > 0.00001, referenceExternalConstraintId != null);
        }

        // copy from RecipeMultiblendBatchProcessor!
        private async Task<double> MaterialConstraintFactor(FormulaData mainRecipe, BestmixFormulaMaterialConstraintType bestmixFormulaMaterialConstraintType)
        {
            // Delegates to FormulaCompositionDisplayHelper with three inputs: the reference-value
            // conversion, a deferred check for a percentual recipe or percentual ration subtype,
            // and the deferred composition display factor, together with the composition
            // converter. The lambdas are passed unevaluated, so they run only if the helper
            // invokes them.
            var unitConverterComposition = await GetUnitConverterComposition();
            var unitConverterNutrient = await GetUnitConverterNutrient();

            // The nutrient converter fetched just above is passed in so that
            // ConvertReferenceValueFromBase does not fetch a second one.
            var referenceValueFromBase = await ConvertReferenceValueFromBase(mainRecipe, unitConverterNutrient);

            return FormulaCompositionDisplayHelper.MaterialConstraintFactor(bestmixFormulaMaterialConstraintType, referenceValueFromBase,
                () => ((IHasDomainSubType)mainRecipe.Model.ListFormula).DomainSubTypeName ==
                      BestmixRecipeSubType.PercentualRecipe.Name ||
                      ((IHasDomainSubType)mainRecipe.Model.ListFormula).DomainSubTypeName ==
                      BestmixRationSubType.PercentualRation.Name,
                () => ApplyCompositionDisplayFactor(mainRecipe), unitConverterComposition);
        }
        
        // copy from RecipeMultiblendBatchProcessor!
        private async Task<double> MaterialConstraintFactor(FormulaData mainRecipe, BestmixFormulaConsolidatedMaterialConstraintType bestmixFormulaMaterialConstraintType)
        {
            // Same steps as the overload for material constraint types; only the constraint type
            // enum passed on differs.
            var unitConverterComposition = await GetUnitConverterComposition();
            var unitConverterNutrient = await GetUnitConverterNutrient();

            var referenceValueFromBase = await ConvertReferenceValueFromBase(mainRecipe, unitConverterNutrient);

            return FormulaCompositionDisplayHelper.MaterialConstraintFactor(bestmixFormulaMaterialConstraintType, referenceValueFromBase,
                () => ((IHasDomainSubType)mainRecipe.Model.ListFormula).DomainSubTypeName ==
                      BestmixRecipeSubType.PercentualRecipe.Name ||
                      ((IHasDomainSubType)mainRecipe.Model.ListFormula).DomainSubTypeName ==
                      BestmixRationSubType.PercentualRation.Name,
                () =>  ApplyCompositionDisplayFactor(mainRecipe), unitConverterComposition);
        }
        
        // Copy from RecipeMultiblendBatchProcessor!
        private double ApplyCompositionDisplayFactor(FormulaData mainFormula)
        {
            // The override display type, when set, wins over the data set's own type.
            if (( _wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName )== BestmixCompositionDisplayType.OnBatchWeight.Name)
            {
                // On-batch-weight display scales by the recipe's visual batch weight: a batch
                // weight of 2000 gives 2000, and a missing batch weight gives 0 rather than the
                // default of 100.
                return mainFormula.VisualBatchWeight.GetValueOrDefault();
            }

            // default 100
            return 100.0;
        }
        
        /// <summary>
        /// Multiplies by 100 only when both apply and applyFactor100ToComposition are true and the
        /// value is non-null; otherwise the input is returned unchanged. Example: 1.5 becomes 150,
        /// and null stays null.
        /// </summary>
        private double? ApplyFactor100(bool applyFactor100ToComposition, double? visualAmount, bool apply = true)
        {
            // in case of concentrate always use 100 based (fix as 1000!)
            const double fac100 = 100.0;

            if (apply && visualAmount != null)
            {
                if (applyFactor100ToComposition)
                {
                    visualAmount = visualAmount * fac100;
                }
            }

            return visualAmount;  
        }
        
        /// <summary>
        /// Returns a function that converts a base value for the recipe's reference nutrient into
        /// the display unit system, choosing the absolute conversion for absolute recipes and the
        /// weight-based one otherwise.
        /// </summary>
        private async Task<Func<double?, double?>> ConvertReferenceValueFromBase(FormulaData recipe, UnitConverterNutrient? unitConverterNutrient = null)
        {
            // A caller-supplied converter is reused; only when none is given is one fetched or
            // built.
            unitConverterNutrient ??= await GetUnitConverterNutrient();
            
            var hasAbsoluteComposition =
                ((IHasDomainSubType) recipe.Model.ListFormula).DomainSubTypeName ==
                BestmixRecipeSubType.AbsoluteRecipe.Name;
            
            Func<double?, int, bool, double?> convertValueFromBase;
            if (hasAbsoluteComposition)
            {
                convertValueFromBase = unitConverterNutrient
                    .ConvertValueFromBaseToUnitSystemAbsolute;
            }
            else
            {
                convertValueFromBase = unitConverterNutrient
                    .ConvertValueFromBaseToUnitSystemWeightBase;
            }

            // The closure reads ReferenceNutrientId each time it is invoked, not when it is
            // created. A recipe without a reference nutrient maps every input to 1.0. The third
            // argument is true exactly for non-absolute recipes.
            return value => recipe.ReferenceNutrientId != null
                ? convertValueFromBase(value, recipe.ReferenceNutrientId.Value, !hasAbsoluteComposition)
                : 1.0;
        }
        
        /// <summary>
        /// Maps an edited row back into a new MaterialConstraint. It carries the visual production
        /// values and their from-parameter flags, but not the base ProductionMinimum, Capacity or
        /// StepValue, which keep their defaults on the new object.
        /// </summary>
        public MaterialConstraint ConvertToMaterialConstraint(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint changeCompositionMaterialConstraint)
        {
            return new MaterialConstraint(changeCompositionMaterialConstraint.MaterialTypeName, changeCompositionMaterialConstraint.Id, changeCompositionMaterialConstraint.IsConcentrate)
            {
                Use = changeCompositionMaterialConstraint.Use,
                Minimum = changeCompositionMaterialConstraint.Minimum,
                Maximum = changeCompositionMaterialConstraint.Maximum,
                LowerLimit = changeCompositionMaterialConstraint.LowerLimit,
                UpperLimit = changeCompositionMaterialConstraint.UpperLimit,
                VisualMinimum = changeCompositionMaterialConstraint.VisualMinimum,
                VisualMaximum = changeCompositionMaterialConstraint.VisualMaximum,
                VisualLowerLimit = changeCompositionMaterialConstraint.VisualLowerLimit,
                VisualUpperLimit = changeCompositionMaterialConstraint.VisualUpperLimit,
                ConstraintTypeName = changeCompositionMaterialConstraint.ConstraintTypeName,
                VisualProductionMinimum = changeCompositionMaterialConstraint.VisualProductionMinimum,
                VisualCapacity = changeCompositionMaterialConstraint.VisualCapacity,
                VisualStepValue = changeCompositionMaterialConstraint.VisualStepValue,
                StepValueFromProductionParameters = changeCompositionMaterialConstraint.StepValueFromProductionParameters,
                MinMaxCommandId = changeCompositionMaterialConstraint.MinMaxCommandId,
                LimitsCommandId = changeCompositionMaterialConstraint.LimitsCommandId,
                IsMinMaxFrameworkValueOverwritten = changeCompositionMaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                IsLimitsFrameworkValueOverwritten = changeCompositionMaterialConstraint.IsLimitsFrameworkValueOverwritten,
                EnzymeTypeName = changeCompositionMaterialConstraint.EnzymeTypeName,
                ProductionMinimumFromProductionParameters = changeCompositionMaterialConstraint.ProductionMinimumFromProductionParameters,
                CapacityFromProductionParameters = changeCompositionMaterialConstraint.CapacityFromProductionParameters
            };
        }
        
        /// <summary>
        /// Overload for consolidated rows; it copies only the fields a consolidated constraint has,
        /// with no enzyme or production-parameter values.
        /// </summary>
        public ConsolidatedMaterialConstraint ConvertToMaterialConstraint(BatchProcessingChangeConsolidatedCompositionMaterialRow.ChangeCompositionConsolidatedMaterialConstraint changeConsolidatedCompositionMaterialConstraint)
        {
            return new ConsolidatedMaterialConstraint(changeConsolidatedCompositionMaterialConstraint.MaterialTypeName, changeConsolidatedCompositionMaterialConstraint.Id, changeConsolidatedCompositionMaterialConstraint.IsConcentrate)
            {
                Use = changeConsolidatedCompositionMaterialConstraint.Use,
                Minimum = changeConsolidatedCompositionMaterialConstraint.Minimum,
                Maximum = changeConsolidatedCompositionMaterialConstraint.Maximum,
                LowerLimit = changeConsolidatedCompositionMaterialConstraint.LowerLimit,
                UpperLimit = changeConsolidatedCompositionMaterialConstraint.UpperLimit,
                VisualMinimum = changeConsolidatedCompositionMaterialConstraint.VisualMinimum,
                VisualMaximum = changeConsolidatedCompositionMaterialConstraint.VisualMaximum,
                VisualLowerLimit = changeConsolidatedCompositionMaterialConstraint.VisualLowerLimit,
                VisualUpperLimit = changeConsolidatedCompositionMaterialConstraint.VisualUpperLimit,
                ConstraintTypeName = changeConsolidatedCompositionMaterialConstraint.ConstraintTypeName,
                MinMaxCommandId = changeConsolidatedCompositionMaterialConstraint.MinMaxCommandId,
                LimitsCommandId = changeConsolidatedCompositionMaterialConstraint.LimitsCommandId,
                IsMinMaxFrameworkValueOverwritten = changeConsolidatedCompositionMaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                IsLimitsFrameworkValueOverwritten = changeConsolidatedCompositionMaterialConstraint.IsLimitsFrameworkValueOverwritten
            };
        }

        /// <summary>
        /// Returns the cached converter or builds a new one, but never stores the built one, so
        /// repeated calls without Initialize each build their own.
        /// </summary>
        private async Task<UnitConverterComposition> GetUnitConverterComposition()
        {
            return _unitConverterComposition ?? await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        }
        
        /// <summary>
        /// Same caching rule as GetUnitConverterComposition, for the nutrient converter.
        /// </summary>
        private async Task<UnitConverterNutrient> GetUnitConverterNutrient()
        {
            return _unitConverterNutrient ?? await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
        }
        
        /// <summary>
        /// Derives the consolidated factor without the reference-nutrient helper. Absolute
        /// constraint types take the base-to-unit conversion of 1.0. All other types take the
        /// composition display factor: 100, or the batch weight for on-batch-weight display. The
        /// same concentrate rule for the 100 then applies.
        /// </summary>
        public async Task<double> GetConsolidatedCompositionFactor(FormulaData recipe,
            BestmixFormulaConsolidatedMaterialConstraintType constraintType)
        {
            // in case of concentrate always use 100 based (fix as 1000!)
            var applyFactor100ToComposition = false;
            if(recipe.FormulateAsConcentrate && recipe.IsPercentual && recipe.TotalWeight != null)
            {
                applyFactor100ToComposition = false;
            }
            else
            {
                applyFactor100ToComposition = recipe.IsPercentual;
            }

            double? factor;
            // Example: when the display unit system shows base value 1.0 as 1000, an absolute
            // constraint gets factor 1000, multiplied by 100 only if the type reports
            // IsAbsOrDmConstraint and the recipe qualifies.
            if(constraintType.IsAbsoluteConstraint())
            {
                factor = (await GetUnitConverterComposition()).ConvertValueFromBaseToUnitSystem(1.0);
            }
            else
            {
                // actual ConstraintTypes beginning with D% are always related on DM, actual composition type is always relevant
                factor = ApplyCompositionDisplayFactor(recipe);
            }

            // Example: a percentual, non-concentrate recipe with a non-absolute type, default
            // display and IsAbsOrDmConstraint true gets 100 × 100 = 10000. A null from the
            // converter falls back to 1.
            return ApplyFactor100(applyFactor100ToComposition, factor, constraintType.IsAbsOrDmConstraint()) ?? 1;
        }
    }
}

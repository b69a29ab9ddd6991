/*
 * Prepares formula domain objects around editing and calculation. It fills the "on top" display
 * fields for the reference nutrient and for product data, and it applies working-data-set
 * overrides to formulas before they are initialised. It also converts material constraint type
 * names between their main and recipe forms, and swaps the concentrate recipe id and the
 * concentrate sub-formula id in both directions. Further members reset or remove constraints of
 * one kind, prune material information that no constraint reaches any more, and swap active
 * product references for product master references and back. Only the constraint-cleanup group
 * needs an instance, because it reads the application settings passed to the constructor.
 * ReplaceProductMastersWithActiveProducts takes the two lists returned by
 * ReplaceActiveProductsWithProductMasters as its input.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Helpers {
    /// <summary>
    /// Every member is static except the constructor, the Cleanup*Constraints wrappers and the
    /// private helpers they call, which need the settings field.
    /// </summary>
    public class SharedFormulaHelper {
        /// <summary>
        /// Read only by CleanupConstraints, where a non-null ReferenceExternalConstraintId makes
        /// the external-sum cleanup skip every formula.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Fills five display slots on the formula: plain, absolute, on product, on dry matter and
        /// on volume. Each label is the translated property token followed by the nutrient
        /// description in brackets. With no reference nutrient, string interpolation of null gives
        /// an empty bracket pair, " ()". The plain slot never gets a unit description. The other
        /// four get one only when the template carries a matching extra general parameter entry;
        /// otherwise their UnitDescriptionOvl is set to null.
        /// </summary>
        public static void FillReferenceNutrientOnTop<TFormula, TTemplate>(TFormula formula, TTemplate template) where TFormula : Formula where TTemplate : IFormulaRelatedTemplate {
            formula.ReferenceNutrientOnTop.DescriptionOvl = FormulaTemplateInformationOnTopProperty.ReferenceNutrient.TranslateToken.TokenTranslatedValue + $" ({formula.ReferenceNutrient?.DescriptionOrNoDescription})";
            formula.ReferenceNutrientOnTop.VisualValue = formula.VisualReferenceNutrientValue;
            // Read once and reused for all five slots. If the analysis value or its display
            // formatter is null, every UnitId becomes null and NumberOfDecimals falls back to 0.
            var referenceNutrientAnalysisValue = formula.ReferenceNutrientAnalysisValue;
            formula.ReferenceNutrientOnTop.UnitId = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseUnitId;
            formula.ReferenceNutrientOnTop.NumberOfDecimals = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0;
            formula.ReferenceNutrientAbsoluteOnTop.DescriptionOvl = FormulaTemplateInformationOnTopProperty.ReferenceNutrientAbsolute.TranslateToken.TokenTranslatedValue + $" ({formula.ReferenceNutrient?.DescriptionOrNoDescription})";
            formula.ReferenceNutrientAbsoluteOnTop.VisualValue = formula.ReferenceNutrientAbsoluteValue;
            formula.ReferenceNutrientAbsoluteOnTop.UnitId = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseUnitId;
            formula.ReferenceNutrientAbsoluteOnTop.NumberOfDecimals = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0;
            // Only the first template entry with this property name is used. Where throws if
            // ExtraGeneralParameterInformationValues is null, so the template must supply a
            // collection, even an empty one.
            var referenceNutrientAbsoluteOnTopGeneralParameterInformationValue = template.ExtraGeneralParameterInformationValues.Where(x => x.InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientAbsolute.Name).FirstOrDefault();
            formula.ReferenceNutrientAbsoluteOnTop.UnitDescriptionOvl = referenceNutrientAbsoluteOnTopGeneralParameterInformationValue != null? GetUnitDescription(formula.ReferenceNutrient,referenceNutrientAbsoluteOnTopGeneralParameterInformationValue) : null;
            
            formula.ReferenceNutrientOnProductOnTop.DescriptionOvl = FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnProduct.TranslateToken.TokenTranslatedValue + $" ({formula.ReferenceNutrient?.DescriptionOrNoDescription})";
            formula.ReferenceNutrientOnProductOnTop.VisualValue = formula.ReferenceNutrientOnProductValue;
            formula.ReferenceNutrientOnProductOnTop.UnitId = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseUnitId;
            formula.ReferenceNutrientOnProductOnTop.NumberOfDecimals = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0;
            // The on-product slot takes its unit description from GetUnitDescription's first
            // branch, the nutrient's weight base unit without a type suffix.
            var referenceNutrientOnProductOnTopGeneralParameterInformationValue = template.ExtraGeneralParameterInformationValues.Where(x => x.InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnProduct.Name).FirstOrDefault();
            formula.ReferenceNutrientOnProductOnTop.UnitDescriptionOvl = referenceNutrientOnProductOnTopGeneralParameterInformationValue != null? GetUnitDescription(formula.ReferenceNutrient,referenceNutrientOnProductOnTopGeneralParameterInformationValue) : null;

            formula.ReferenceNutrientOnDryMatterOnTop.DescriptionOvl = FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnDryMatter.TranslateToken.TokenTranslatedValue + $" ({formula.ReferenceNutrient?.DescriptionOrNoDescription})";
            formula.ReferenceNutrientOnDryMatterOnTop.VisualValue = formula.ReferenceNutrientOnDryMatterValue;
            formula.ReferenceNutrientOnDryMatterOnTop.UnitId = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseUnitId;
            formula.ReferenceNutrientOnDryMatterOnTop.NumberOfDecimals = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0;
            var referenceNutrientOnDryMatterOnTopGeneralParameterInformationValue = template.ExtraGeneralParameterInformationValues.Where(x => x.InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnDryMatter.Name).FirstOrDefault();
            formula.ReferenceNutrientOnDryMatterOnTop.UnitDescriptionOvl = referenceNutrientOnDryMatterOnTopGeneralParameterInformationValue != null ? GetUnitDescription(formula.ReferenceNutrient, referenceNutrientOnDryMatterOnTopGeneralParameterInformationValue):null;
            
            formula.ReferenceNutrientOnVolumeOnTop.DescriptionOvl = FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnVolume.TranslateToken.TokenTranslatedValue + $" ({formula.ReferenceNutrient?.DescriptionOrNoDescription})";
            formula.ReferenceNutrientOnVolumeOnTop.VisualValue = formula.ReferenceNutrientOnVolumeValue;
            // Unlike the other four slots, the volume slot takes its unit id and decimal count
            // from the volume base fields of the formatter, not the weight base fields.
            formula.ReferenceNutrientOnVolumeOnTop.UnitId = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.VolumeBaseUnitId;
            formula.ReferenceNutrientOnVolumeOnTop.NumberOfDecimals = referenceNutrientAnalysisValue?.NutrientDisplayFormatter?.VolumeBaseNumberOfDecimals ?? 0;
            var referenceNutrientOnVolumeOnTopGeneralParameterInformationValue = template.ExtraGeneralParameterInformationValues.Where(x => x.InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnVolume.Name).FirstOrDefault();
            formula.ReferenceNutrientOnVolumeOnTop.UnitDescriptionOvl = referenceNutrientOnVolumeOnTopGeneralParameterInformationValue != null ? GetUnitDescription(formula.ReferenceNutrient, referenceNutrientOnVolumeOnTopGeneralParameterInformationValue) : null;
        }

        /// <summary>
        /// Builds the unit text shown beside a reference-nutrient slot. On product returns the
        /// weight base unit description, or "" when the nutrient or unit is missing. The other
        /// three names pick a unit and, when ShowType is set, append a space and a type token. Any
        /// other property name leaves both parts null, and string concatenation of two nulls
        /// returns "".
        /// </summary>
        private static string GetUnitDescription(ListNutrient listNutrient, ExtraGeneralParameterInformationValue e) {
            // The early return compares against Name, while the switch below matches nameof(...).
            // The cases therefore hit only when each property's Name equals its member name.
            if (e.InformationPropertyName == FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnProduct.Name) {
                return listNutrient?.WeightBaseUnit?.DescriptionOrNoDescription ?? "";
            }

            string unitTypeName = null;
            ListUnit unit = null;
            switch (e.InformationPropertyName) {
                case nameof(FormulaTemplateInformationOnTopProperty.ReferenceNutrientAbsolute):
                    // Absolute uses the nutrient's AbsoluteUnit. Dry matter shares the weight base
                    // unit with on product but adds its own token.
                    unitTypeName = e.ShowType ? " " + BestmixToken.Field_Abs : "";
                    unit = listNutrient?.AbsoluteUnit;
                    break;
                case nameof(FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnDryMatter):    
                    unitTypeName = e.ShowType ? " " + BestmixToken.Field_DM : "";
                    unit = listNutrient?.WeightBaseUnit;
                    break;
                case nameof(FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnVolume):
                    unitTypeName = e.ShowType ? " " + BestmixToken.Field_Volume : "";
                    unit = listNutrient?.VolumeBaseUnit;
                    break;
            }
            
            // A missing unit with ShowType set yields only the space and the token. A unit with
            // ShowType off yields only the unit description.
            return unit?.DescriptionOrNoDescription + unitTypeName;
        }
        
        /// <summary>
        /// Only recipes are touched; any other formula type returns unchanged. Every value is read
        /// through null-conditional access, so a recipe without related or product data gets null
        /// visual values.
        /// </summary>
        public static void FillProductDataOnTop<TFormula>(TFormula formula, bool toLocalTime = false) where TFormula : Formula {
            if (formula is Recipe recipe) {
                recipe.ActiveProductVersionOnTop.VisualValue = recipe.FormulaRelatedData?.ProductData?.ProductVersion;
                var date = recipe.FormulaRelatedData?.ProductData?.ProductCreatedOn;
                // With toLocalTime set, the nullable date is converted with ToLocalTime; a null
                // date stays null either way.
                recipe.ActiveProductCreatedOnOnTop.VisualValue = toLocalTime ? date?.ToLocalTime() : date;
                recipe.VisualProductPriceOnTop.VisualValue = recipe.FormulaRelatedData?.ProductData?.VisualProductPrice;
                recipe.VisualHistoricalProductPriceOnTop.VisualValue = recipe.FormulaRelatedData?.ProductData?.VisualHistoricalProductPrice;
            }
        }
        
        /// <summary>
        /// Applies per-session settings to every formula in the list. An explicit argument wins
        /// over the matching working-data-set value through ??. The unit system is always
        /// overwritten, even with null. The pricelist, concentrate pricelist and batch weight are
        /// only assigned when a non-null value exists, so a formula keeps its own value otherwise.
        /// </summary>
        public static void PreInitializeFormulas<TFormula>(List<TFormula> formulas, int? overrideIngredientPricelistId, int? overrideUnitSystemId, int? concentrateIngredientPricelistIdOverride, WorkingDataSet wds, bool overrideToPercentage = false, bool formulaOpenedFromProject = false) where TFormula : Formula {
            foreach (var formula in formulas) {
                // Depends on the whole list, not on the current formula. It is true when any
                // formula in the list maps to the Ration domain type and is not percentual, and it
                // gives the same result on every pass.
                var rationInMainFormulaWithVolumeUnit = formulas.Any(x => x.GetMappedDomainType().Name == BestmixDomainType.Ration.Name && x.IsPercentual == false);

                formula.UnitSystemId = overrideUnitSystemId ?? wds.UnitSystemId;
                if ((overrideIngredientPricelistId ?? wds.IngredientPricelistIdOverride) != null) {
                    formula.IngredientPricelistIdOverride = overrideIngredientPricelistId ?? wds.IngredientPricelistIdOverride;
                }
                // The concentrate pricelist applies only to rations formulated as concentrate, and
                // only when the argument or the working data set supplies one.
                if (formula is Ration ration && ration.FormulateAsConcentrate &&
                    (concentrateIngredientPricelistIdOverride ?? wds.ConcentrateIngredientPricelistIdOverride) != null) {
                    ration.ConcentrateIngredientPricelistIdOverride = concentrateIngredientPricelistIdOverride ?? wds.ConcentrateIngredientPricelistIdOverride;
                }
                if (wds.BatchWeightOverride!= null) {
                    formula.BatchWeightOverride = wds.BatchWeightOverride;
                }
                // When the formula comes from a project its own display override is kept.
                // Otherwise it is replaced by the working-data-set override, which may be null and
                // then falls through to the default choice below.
                if (!formulaOpenedFromProject) { 
                    formula.CompositionDisplayTypeNameOverride = wds.CompositionDisplayTypeNameOverride;
                }
                // Default display type when no override survived. InPercent is chosen for a
                // non-percentual ration, for a product listed beside such a ration, or whenever
                // overrideToPercentage is set; anything else takes the working-data-set display
                // type. Example: a product in a list that also holds a ration with IsPercentual
                // false gets InPercent.
                if (formula.CompositionDisplayTypeNameOverride == null) {
                    if(((formula is Ration && formula.IsPercentual == false) || (formula is Product && rationInMainFormulaWithVolumeUnit)) || overrideToPercentage) {
                        formula.CompositionDisplayTypeNameOverride = BestmixCompositionDisplayType.InPercent.Name;    
                    }
                    else {
                        formula.CompositionDisplayTypeNameOverride = wds.CompositionDisplayTypeName;
                    }

                }
            }
        }

        /// <summary>
        /// Rewrites the recipe variants of material constraint types to their main variants for
        /// every formula in the list, in place.
        /// </summary>
        public static void ConvertAmountRecipe2Amount(List<Formula> formulas) {
            foreach (var formula in formulas) {
                ConvertAmountRecipe2Amount(formula.MaterialConstraints);
            }
        }
        /// <summary>
        /// Assigns the converted name back to each constraint; types without a recipe counterpart
        /// are written back unchanged.
        /// </summary>
        public static void ConvertAmountRecipe2Amount(MaterialConstraintCollection materialConstraints) {
            foreach (var materialConstraint in materialConstraints) {
                materialConstraint.ConstraintTypeName = ConvertAmountRecipe2Amount(materialConstraint.ConstraintTypeName);
            }
        }

        /// <summary>
        /// Maps AbsoluteRecipe to Absolute, AmountRecipe to Amount, AmountDMRecipe to AmountDM and
        /// AmountRefRecipe to AmountRef. Any other value, null included, is returned unchanged, so
        /// applying this after ConvertAmount2AmountRecipe restores the original name.
        /// </summary>
        public static string ConvertAmountRecipe2Amount(string constraintTypeName) {
            if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name) {
                return BestmixFormulaMaterialConstraintType.Absolute.Name;
            }
            else if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name) {
                return BestmixFormulaMaterialConstraintType.Amount.Name;
            }
            else if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name) {
                return BestmixFormulaMaterialConstraintType.AmountDM.Name;
            }
            else if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name) {
                return BestmixFormulaMaterialConstraintType.AmountRef.Name;
            }
            else {
                return constraintTypeName;
            }
        }
        
        /// <summary>
        /// Inverse of the mapping above, from each main type to its recipe variant. Example: Amount
        /// becomes AmountRecipe, while AmountRecipe or an unrelated type name comes back as it is.
        /// </summary>
        public static string ConvertAmount2AmountRecipe(string constraintTypeName) {
            if (constraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name) {
                return BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name;
            }
            else if (constraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name) {
                return BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
            }
            else if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name) {
                return BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name;
            }
            else if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name) {
                return BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name;
            }
            else {
                return constraintTypeName;
            }
        }
        

        /// <summary>
        /// Same mapping as the string overload, applied in place to every material constraint of
        /// one formula. Constraints of other types are left untouched.
        /// </summary>
        public static void ConvertAmount2AmountRecipe(Formula formula) {
            foreach (var materialConstraint in formula.MaterialConstraints) {
                if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name) {
                    materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name;
                }
                else if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name) {
                    materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
                }
                else if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name) {
                    materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name;
                }
                else if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name) {
                    materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name;
                }
            }
        }

        /// <summary>
        /// Runs the single-formula replacement for each main formula in order.
        /// </summary>
        public static void ReplaceConcentrateWithSubRecipe(IEnumerable<Formula> mainFormulas) {
            foreach (var mainFormula in mainFormulas) {
                ReplaceConcentrateWithSubRecipe(mainFormula);
            }
        }
        
        /// <summary>
        /// When the formula is linked to a concentrate compound, the first included sub-formula
        /// flagged IsConcentrate takes the place of the stored ConcentrateRecipeId. The floater is
        /// redirected only if it pointed at that id. Material infos that are concentrate, recipe
        /// based and carry that id get the sub-formula's id. Without such a sub-formula nothing
        /// changes.
        /// </summary>
        public static void ReplaceConcentrateWithSubRecipe(Formula mainFormula) {
            if (IsConcentrateLinkedToCompound(mainFormula)) {
                var concentrateRecipe = mainFormula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                if (concentrateRecipe != null) {
                    if (mainFormula.FloaterId != null && mainFormula.FloaterId == mainFormula.ConcentrateRecipeId) {
                        mainFormula.FloaterId = concentrateRecipe.Id;
                    }
                    // Only Id is rewritten on the matching material infos; their type and flags
                    // stay as they were.
                    mainFormula.FormulaMaterialInfos.Where(x => x.IsConcentrate && x.IsRecipeBase && x.Id == mainFormula.ConcentrateRecipeId).ForEach(x => x.Id = concentrateRecipe.Id);
                }
            }
        }
        /// <summary>
        /// Reverses ReplaceConcentrateWithSubRecipe. The floater goes back to ConcentrateRecipeId
        /// only when its type is Recipe and it points at the concentrate sub-formula. Concentrate
        /// material infos are matched by the sub-formula's typed id rather than by id alone.
        /// </summary>
        public static void ReplaceSubRecipeWithConcentrate(Formula mainFormula) {
            if (IsConcentrateLinkedToCompound(mainFormula)) {
                var concentrateRecipe = mainFormula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                if (concentrateRecipe != null) {
                    if (mainFormula.FloaterId != null && mainFormula.FormulaFloaterTypeName==BestmixDomainType.Recipe.Name && mainFormula.FloaterId == concentrateRecipe?.Id) {
                        mainFormula.FloaterId = mainFormula.ConcentrateRecipeId;
                    }
                    // ConcentrateRecipeId.Value cannot throw here, because
                    // IsConcentrateLinkedToCompound already required it to be non-null.
                    mainFormula.FormulaMaterialInfos.Where(x => x.IsConcentrate && x.MaterialTypedId == concentrateRecipe.GetTypedId()).ForEach(x => x.Id = mainFormula.ConcentrateRecipeId.Value);
                }
            }
        }
        /// <summary>
        /// Both conditions must hold: the formula is formulated as concentrate and it names a
        /// concentrate recipe.
        /// </summary>
        public static bool IsConcentrateLinkedToCompound(Formula mainFormula) {
            return mainFormula.FormulateAsConcentrate && mainFormula.ConcentrateRecipeId != null;
        }

        /// <summary>
        /// Wraps the formula in a one-element list so the list overload applies.
        /// </summary>
        public static void FillMissingGeneralConstraints(Formula formula) {
            FillMissingGeneralConstraints(new List<Formula>{formula});
        }

        /// <summary>
        /// Rebuilds each ration's general constraints as exactly one entry per non-report type, in
        /// the order GetAllNonReports returns them. Existing entries are reused by type name and
        /// missing types are created. Entries whose type is not in that set are dropped by the
        /// Clear. Formulas that are not rations are skipped. ToDictionary throws if a ration holds
        /// two constraints with the same type name.
        /// </summary>
        public static void FillMissingGeneralConstraints(List<Formula> formulas) {
            foreach (var ration in formulas.OfType<Ration>()) {
                var existingGeneralConstraints = ration.GeneralConstraints.ToDictionary(x => x.GeneralConstraintTypeName);
                ration.GeneralConstraints.Clear();

                BestmixFormulaGeneralConstraintType.GetAllNonReports().ForEach(x => {
                    var p = existingGeneralConstraints.GetValueForKey(x.Name) ?? new GeneralConstraint(x.Name);
                    // Every entry, reused or new, receives a fresh VariableType carrying only a
                    // data type. The two silo types are integers and all other types are numeric.
                    p.VisualValue = new VariableType { DataTypeName = x.Name == BestmixFormulaGeneralConstraintType.SilosBasis.Name || x.Name == BestmixFormulaGeneralConstraintType.SilosConcentrate.Name ? NorrorelDataType.NumericInt.Name : NorrorelDataType.Numeric.Name };
                    ration.GeneralConstraints.Add(p);
                });
            }
        }
        
        /// <summary>
        /// Stores the settings read later by CleanupConstraints.
        /// </summary>
        public SharedFormulaHelper(ApplicationSettings applicationSettings) {
            _applicationSettings = applicationSettings;
        }

        public void CleanupEvaporationConstraints(Formula formula, bool isMainFormula) {
            CleanupEvaporationConstraints(new List<Formula> { formula }, isMainFormula);
        }
        /// <summary>
        /// Evaporation cleanup resets only material constraints of type AbsoluteRecipe and removes
        /// main material constraints of that type. The nutrient and consolidated steps are off
        /// because their first type names are null.
        /// </summary>
        public void CleanupEvaporationConstraints(List<Formula> formulas, bool isMainFormula) {
            CleanupConstraints(
                formulas,
                isMainFormula,
                null,
                null,
                null, 
                null, 
                BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name,
                null, 
                null,
                BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name,
                null,
                null
            );
        }

        public void CleanupReferenceNutrientConstraints(Formula formula, bool isMainFormula = false) {
            CleanupReferenceNutrientConstraints(new List<Formula> { formula }, isMainFormula);
        }

        /// <summary>
        /// Reference-nutrient cleanup clears OnRef nutrient constraints. It resets the AbsoluteRef
        /// and AmountRefMain consolidated constraints and the AbsoluteRef, AmountRefRecipe and
        /// AmountRef material constraints, and it removes main material constraints of those ref
        /// types. CleanupConstraints skips any formula that still has a valid reference nutrient
        /// and value.
        /// </summary>
        public void CleanupReferenceNutrientConstraints(List<Formula> formulas, bool isMainFormula) {
            CleanupConstraints(
                formulas,
                isMainFormula,
                BestmixFormulaNutrientValueType.OnRef.Name,
                BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name, 
                BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain.Name, 
                null, 
                BestmixFormulaMaterialConstraintType.AbsoluteRef.Name, 
                BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name, 
                BestmixFormulaMaterialConstraintType.AmountRef.Name,
                BestmixFormulaMaterialConstraintType.AbsoluteRef.Name, 
                BestmixFormulaMaterialConstraintType.AmountRef.Name,
                null
            );
        }

        public void CleanupAbsoluteConstraints(Formula formula, bool isMainFormula) {
            CleanupAbsoluteConstraints(new List<Formula> { formula }, isMainFormula);
        }

        /// <summary>
        /// Absolute cleanup covers the Absolute, AbsoluteDM and AbsoluteRef variants in the
        /// nutrient, consolidated, material and main material collections.
        /// </summary>
        public void CleanupAbsoluteConstraints(List<Formula> formulas, bool isMainFormula) {
            CleanupConstraints(
                formulas,
                isMainFormula,
                BestmixFormulaNutrientValueType.Absolute.Name,
                BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name,
                BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM.Name, 
                BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name, 
                BestmixFormulaMaterialConstraintType.Absolute.Name,
                BestmixFormulaMaterialConstraintType.AbsoluteDM.Name,
                BestmixFormulaMaterialConstraintType.AbsoluteRef.Name,
                BestmixFormulaMaterialConstraintType.Absolute.Name,
                BestmixFormulaMaterialConstraintType.AbsoluteDM.Name,
                BestmixFormulaMaterialConstraintType.AbsoluteRef.Name
            );
        }
        
        public void CleanupReferenceExternalConstraints(Formula formula, bool isMainFormula) {
            CleanupReferenceExternalConstraints(new List<Formula> { formula }, isMainFormula);
        }
        
        /// <summary>
        /// External-reference cleanup resets only AmountExternalSum material constraints.
        /// CleanupConstraints skips every formula while the settings hold a
        /// ReferenceExternalConstraintId.
        /// </summary>
        public void CleanupReferenceExternalConstraints(List<Formula> formulas, bool isMainFormula) {
            CleanupConstraints(
                formulas,
                isMainFormula,
                null,
                null, 
                null, 
                null, 
                BestmixFormulaMaterialConstraintType.AmountExternalSum.Name,
                null,
                null,
                null,
                null,
                null
            );
        }
        
        public static void CleanupUnusedMaterials(Formula mainFormula, bool recursive = true) {
            CleanupUnusedMaterials(new List<Formula> { mainFormula }, recursive);
        }

        /// <summary>
        /// For each main formula, a recipe first loses cost constraint values whose material no
        /// longer has a material constraint. Next come the includes pass (when recursive) and the
        /// main pass, which trim constraint and info collections to keys reachable from material
        /// constraints. Last, formula material infos that MaterialsUsedByMaterialInfos does not
        /// return are removed, unless a Consolidate print option keeps them.
        /// </summary>
        public static void CleanupUnusedMaterials(List<Formula> mainFormulas, bool recursive = true) {
            foreach (var mainFormula in mainFormulas) {
                if (mainFormula is Recipe && ((Recipe)mainFormula).MaterialCostConstraintValues.IsNotNullOrEmpty()) {
                    // Iterates a snapshot so the Remove inside the loop does not modify the
                    // collection being enumerated.
                    foreach (var materialCostConstraint in ((Recipe)mainFormula).MaterialCostConstraintValues.ToList()) {
                        // The lookup key is built with the concentrate flag false, so only a
                        // non-concentrate material constraint for that material keeps the cost
                        // value.
                        var domainKey = new MaterialConstraint(materialCostConstraint.MaterialTypedId, false).DomainKey;
                        if (((Recipe)mainFormula).MaterialConstraints.GetByDomainKey(domainKey) == null) {
                            ((Recipe)mainFormula).MaterialCostConstraintValues.Remove(materialCostConstraint);
                        }
                    }   
                }
                // Both passes run before the material-info comparison below, so that comparison
                // sees the trimmed collections.
                if (recursive) {
                    CleanupUnusedMaterialsRecursiveInIncludes(mainFormula, mainFormula);
                }
                CleanupUnusedMaterialsRecursiveInMain(mainFormula, mainFormula, false);

                // Left anti-join on domain key. GroupJoin pairs each info with its matches,
                // DefaultIfEmpty turns no match into a single null, and the Where keeps only those
                // nulls. Example: infos A, B, C against used A, C leaves B.
                var unusedFormulaMaterialInfos = mainFormula.FormulaMaterialInfos
                        .GroupJoin(
                            mainFormula.MaterialsUsedByMaterialInfos(true),
                            materialInfo => materialInfo.DomainKey,
                            materialUsedByMaterialInfos => materialUsedByMaterialInfos.DomainKey,
                            (materialInfo, leftJoined) => new 
                            {
                                materialInfo, 
                                leftJoined
                            }
                        )
                        .SelectMany(
                            a => a.leftJoined.DefaultIfEmpty(),
                            (a, materialUsedByMaterialInfos) => new
                            {
                                a,
                                materialUsedByMaterialInfos
                            }
                        )
                        .Where(a => a.materialUsedByMaterialInfos == null)
                        .Select(a => a.a.materialInfo)
                        .ToList()
                    ;

                // Iterates a copy because matches are removed from unusedFormulaMaterialInfos
                // inside the loop. An info is kept when an included sub-formula still constrains
                // the same domain key and the main formula's material infos for that sub-formula
                // carry the Consolidate print option. The break stops at the first such
                // sub-formula.
                foreach (var unusedFormulaMaterialInfo in unusedFormulaMaterialInfos.ToList()) {
                    foreach (var subFormula in mainFormula.IncludedSubFormulas) {
                        if (subFormula.MaterialConstraints.GetByDomainKey(unusedFormulaMaterialInfo.DomainKey) != null) {
                            if (mainFormula.MainMaterialInfos.ToList().Where(i => i.MaterialTypeName == subFormula.MaterialTypeName && i.Id == subFormula.Id).ToList().Any(p => p.PrintOptionName==BestmixFormulaMaterialPrintOption.Consolidate.Name)) {
                                unusedFormulaMaterialInfos.Remove(unusedFormulaMaterialInfo);
                                break;
                            }
                        }
                    }
                }
                mainFormula.FormulaMaterialInfos.RemoveRange(unusedFormulaMaterialInfos.ToList());
            }
        }
        
        /// <summary>
        /// Walks the include tree depth first and returns every key reachable from this formula's
        /// material constraints, including those of recipe-based sub-formulas. Each constraint adds
        /// a material key with its own concentrate flag. Inside a non-main, non-concentrate
        /// sub-formula it also adds a main-material key tying the material to that sub-formula.
        /// Only such sub-formulas are trimmed here; the main formula and concentrate formulas keep
        /// their collections.
        /// </summary>
        private static HashSet<string> CleanupUnusedMaterialsRecursiveInIncludes(Formula mainFormula, Formula formula) {
            var materialConstraintDomainKeys = new HashSet<string>();
            foreach (var materialConstraint in formula.MaterialConstraints) {
                if (materialConstraint.IsRecipeBase) {
                    var subFormulas = mainFormula.GetSubFormula(materialConstraint.MaterialTypedId);
                    // The child's keys are merged into the parent's set, so a parent sub-formula
                    // keeps entries that point into its own includes.
                    materialConstraintDomainKeys.AddRange(CleanupUnusedMaterialsRecursiveInIncludes(mainFormula, subFormulas));
                }
                materialConstraintDomainKeys.Add(new MaterialConstraint(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate).DomainKey);
                if (formula != mainFormula && !formula.IsConcentrate) {
                    materialConstraintDomainKeys.Add(new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, formula.MaterialTypeName, formula.Id).DomainKey);
                }
            }

            if (formula != mainFormula && !formula.IsConcentrate) {
                // Consolidated constraints, internal numerator constraints, main material
                // constraints and main material infos are all trimmed against the same key set.
                formula.ConsolidatedMaterialConstraints.RemoveRange(formula.ConsolidatedMaterialConstraints.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());
                foreach (var ic in formula.InternalMaterialConstraints) {
                    ic.Constraints.NumeratorConstraints.RemoveRange(ic.Constraints.NumeratorConstraints.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());
                }
                formula.MainMaterialConstraints.RemoveRange(formula.MainMaterialConstraints.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());
                formula.MainMaterialInfos.RemoveRange(formula.MainMaterialInfos.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());
            }
            return materialConstraintDomainKeys;
        }
        
        /// <summary>
        /// Same walk as the includes pass, but only the main formula's collections are trimmed,
        /// against keys from the whole tree. The concentrate flag is inherited downward: once a
        /// recipe-based constraint is concentrate, every material key beneath it is built as
        /// concentrate.
        /// </summary>
        private static HashSet<string> CleanupUnusedMaterialsRecursiveInMain(Formula mainFormula, Formula formula, bool isConcentrate) {
            var materialConstraintDomainKeys = new HashSet<string>();
            foreach (var materialConstraint in formula.MaterialConstraints) {
                if (materialConstraint.IsRecipeBase) {
                    var subFormulas = mainFormula.GetSubFormula(materialConstraint.MaterialTypedId);
                    materialConstraintDomainKeys.AddRange(CleanupUnusedMaterialsRecursiveInMain(mainFormula, subFormulas, materialConstraint.IsConcentrate || isConcentrate));
                }
                // Example: the main formula has a concentrate constraint on recipe R, and R has a
                // plain constraint on material M. M's key is then built with concentrate true,
                // matching how the main formula refers to it. The main-material key on the next
                // lines still uses the constraint's own flag.
                materialConstraintDomainKeys.Add(new MaterialConstraint(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate || isConcentrate).DomainKey);
                if (formula != mainFormula && !formula.IsConcentrate) {
                    materialConstraintDomainKeys.Add(new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, formula.MaterialTypeName, formula.Id).DomainKey);
                }
            }

            if (formula == mainFormula) {
                formula.ConsolidatedMaterialConstraints.RemoveRange(formula.ConsolidatedMaterialConstraints.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());
                foreach (var ic in formula.InternalMaterialConstraints) {
                    ic.Constraints.NumeratorConstraints.RemoveRange(ic.Constraints.NumeratorConstraints.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());
                }
                formula.MainMaterialConstraints.RemoveRange(formula.MainMaterialConstraints.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());
                formula.MainMaterialInfos.RemoveRange(formula.MainMaterialInfos.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());
            }
            return materialConstraintDomainKeys;
        }
        
        /// <summary>
        /// Shared worker for the four cleanup kinds. A null first type name in a group switches
        /// that step off. For each formula the order is: the skip checks, nutrient constraints in
        /// three collections, consolidated constraints, material constraints, main material
        /// constraints, and then the material constraints of the concentrate sub-formula.
        /// </summary>
        private void CleanupConstraints(List<Formula> formulas, bool isMainFormula, string nutrientConstraintTypeName, string consolidatedMaterialConstraintTypeName1, string consolidatedMaterialConstraintTypeName2, string consolidatedMaterialConstraintTypeName3, string materialConstraintTypeName1, string materialConstraintTypeName2, string materialConstraintTypeName3, string mainMaterialConstraintTypeName1, string mainMaterialConstraintTypeName2, string mainMaterialConstraintTypeName3) {
            foreach (var formula in formulas) {
                // A formula that still has a valid reference nutrient and value keeps its OnRef
                // constraints, so the whole reference cleanup is skipped for it.
                if (nutrientConstraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name 
                    && formula.HasValidReferenceNutrientAndValue) {
                    continue;
                }
                // This check is tied to the external-sum cleanup, the only caller passing
                // AmountExternalSum first. While a reference external constraint id is configured,
                // nothing is cleaned for any formula.
                if (materialConstraintTypeName1 == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name) {
                    if (_applicationSettings.ReferenceExternalConstraintId != null) {
                        continue;
                    }
                }

                if (nutrientConstraintTypeName != null) {
                    CleanupInNutrientConstraints(formula.NutrientConstraints, nutrientConstraintTypeName);
                    CleanupInNutrientConstraints(formula.BasisNutrientConstraints, nutrientConstraintTypeName);
                    CleanupInNutrientConstraints(formula.ConcentrateNutrientConstraints, nutrientConstraintTypeName);
                }

                if (consolidatedMaterialConstraintTypeName1 != null) {
                    CleanupInConsolidatedMaterialConstraints(formula, consolidatedMaterialConstraintTypeName1, consolidatedMaterialConstraintTypeName2, consolidatedMaterialConstraintTypeName3);
                }

                if (materialConstraintTypeName1 != null) {
                    CleanupInMaterialConstraints(isMainFormula, formula, materialConstraintTypeName1, materialConstraintTypeName2, materialConstraintTypeName3);
                }
                
                if (mainMaterialConstraintTypeName1 != null) {
                    CleanupInMainMaterialConstraints(isMainFormula, formula, mainMaterialConstraintTypeName1, mainMaterialConstraintTypeName2, mainMaterialConstraintTypeName3);
                }

                // A formula formulated as concentrate also cleans the first included concentrate
                // sub-formula's material constraints, with the same isMainFormula flag and type
                // names.
                if (materialConstraintTypeName1 != null && formula.FormulateAsConcentrate) {
                    var concentrateRecipe = formula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                    if (concentrateRecipe != null) {
                        CleanupInMaterialConstraints(isMainFormula, concentrateRecipe, materialConstraintTypeName1, materialConstraintTypeName2, materialConstraintTypeName3);
                    }    
                }
            }
        }

        /// <summary>
        /// Nulls every bound, root, visual and equation value of the matching nutrient constraints;
        /// the constraint and its type name remain.
        /// </summary>
        private void CleanupInNutrientConstraints(NutrientConstraintCollection nutrientConstraints, string constraintTypeName) {
            foreach (var nutrientConstraint in nutrientConstraints.Where(x => x.ConstraintTypeName == constraintTypeName)) {
                nutrientConstraint.Target = nutrientConstraint.Minimum = nutrientConstraint.Maximum = nutrientConstraint.LowerLimit = nutrientConstraint.UpperLimit = nutrientConstraint.RootMinimum = nutrientConstraint.RootMaximum = nutrientConstraint.VisualMinimum = nutrientConstraint.VisualMaximum = nutrientConstraint.VisualLowerLimit = nutrientConstraint.VisualUpperLimit = nutrientConstraint.VisualRootMinimum = nutrientConstraint.VisualRootMaximum = null;
                nutrientConstraint.TargetFromEquation = nutrientConstraint.MinimumFromEquation = nutrientConstraint.MaximumFromEquation = nutrientConstraint.LowerLimitFromEquation = nutrientConstraint.UpperLimitFromEquation = null;
            }
        }
        
        /// <summary>
        /// Clears the bounds of matching consolidated constraints and retypes them to AmountMain,
        /// so they stay in the collection as plain amount constraints.
        /// </summary>
        private void CleanupInConsolidatedMaterialConstraints(Formula formula, string consolidatedMaterialConstraintTypeName1, string consolidatedMaterialConstraintTypeName2, string consolidatedMaterialConstraintTypeName3) {
            foreach (var materialConstraint in formula.ConsolidatedMaterialConstraints.Where(x => x.ConstraintTypeName == consolidatedMaterialConstraintTypeName1 || x.ConstraintTypeName == consolidatedMaterialConstraintTypeName2 || x.ConstraintTypeName == consolidatedMaterialConstraintTypeName3)) {
                materialConstraint.Minimum = materialConstraint.Maximum = materialConstraint.LowerLimit = materialConstraint.UpperLimit = materialConstraint.RootMinimum = materialConstraint.RootMaximum = materialConstraint.VisualMinimum = materialConstraint.VisualMaximum = materialConstraint.VisualLowerLimit = materialConstraint.VisualUpperLimit = materialConstraint.VisualRootMinimum = materialConstraint.VisualRootMaximum = null;
                materialConstraint.ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
            }
        }

        /// <summary>
        /// Clears the bounds of matching material constraints and retypes them to Amount on a main
        /// formula or AmountRecipe otherwise, the same main and recipe pair used by the conversion
        /// methods.
        /// </summary>
        private void CleanupInMaterialConstraints(bool isMainFormula, Formula formula, string materialConstraintTypeName1, string materialConstraintTypeName2, string materialConstraintTypeName3) {
            foreach (var materialConstraint in formula.MaterialConstraints.Where(x => x.ConstraintTypeName == materialConstraintTypeName1 || x.ConstraintTypeName == materialConstraintTypeName2 || x.ConstraintTypeName == materialConstraintTypeName3)) {
                materialConstraint.Minimum = materialConstraint.Maximum = materialConstraint.LowerLimit = materialConstraint.UpperLimit = materialConstraint.RootMinimum = materialConstraint.RootMaximum = materialConstraint.VisualMinimum = materialConstraint.VisualMaximum = materialConstraint.VisualLowerLimit = materialConstraint.VisualUpperLimit = materialConstraint.VisualRootMinimum = materialConstraint.VisualRootMaximum = null;
                materialConstraint.ConstraintTypeName = isMainFormula ? BestmixFormulaMaterialConstraintType.Amount.Name : BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
            }
        }
        
        /// <summary>
        /// Main material constraints of the given types are removed, not reset. ToList takes a
        /// snapshot so removal inside the loop is allowed.
        /// </summary>
        private void CleanupInMainMaterialConstraints(bool isMainFormula, Formula formula, string mainMaterialConstraintTypeName1, string mainMaterialConstraintTypeName2, string mainMaterialConstraintTypeName3) {
            foreach (var mainMaterialConstraint in formula.MainMaterialConstraints.Where(x => x.ConstraintTypeName == mainMaterialConstraintTypeName1 || x.ConstraintTypeName == mainMaterialConstraintTypeName2 || x.ConstraintTypeName == mainMaterialConstraintTypeName3).ToList()) {
                formula.MainMaterialConstraints.Remove(mainMaterialConstraint);
            }
        }

        
        
        /// <summary>
        /// Maps the typed id of each active-version included sub-product to its ProductMasterId,
        /// leaving out historical products. Product references across the formula's collections and
        /// its floater are then rewritten to the master. Every rewritten object is recorded with
        /// its old id: material-side and main-material-info changes go to the first list,
        /// formula-side main-material-constraint changes to the second. The floater change is not
        /// recorded.
        /// </summary>
        public static (List<(IHasSetMaterial, int)> replacedActiveProducts, List<(MainMaterialConstraint, int)> replacedActiveProductsMainMaterialConstraints) ReplaceActiveProductsWithProductMasters(Formula mainFormula, Formula formula) {
            var replacedActiveProducts = new List<(IHasSetMaterial, int)>();
            var replacedActiveProductsMainMaterialConstraints = new List<(MainMaterialConstraint, int)>();

            // Products marked historical in the main formula's constraints or this formula's
            // composition keep pointing at their own version.
            var historicalProducts = mainFormula.MaterialConstraints.Where(x => x.IsHistoricalProduct).Select(x=>x.MaterialTypedId).Union(
                formula.Composition.Where(x => x.IsHistoricalProduct).Select(x=>x.MaterialTypedId)
                );

            // DistinctBy keeps the first product per typed id, so ToDictionary does not throw when
            // the same product is included more than once.
            var product2ProductMasterId = mainFormula.IncludedSubProducts
                    .Select(x=>(x, x.GetTypedId()))
                    .Where(t=> t.x.ActiveVersion && !historicalProducts.Contains(t.Item2))
                    .DistinctBy(t=>t.Item2)
                    .ToDictionary(
                        t=>t.Item2,
                        t=>t.x.ProductMasterId)
                ;
            
            // Rewrites product-typed materials that have a master in the map. A lookup result of 0
            // is treated as no mapping. The pair recorded holds the object and its id before
            // SetMaterial changes it.
            void cps<T>(OverwritableCollection<T> materials) where T : OverwritableObject, IHasDomainKey, IHasMaterialTypedId, IHasSetMaterial, new() {
                bool changes = false;
                materials
                    .Where(x=>DomainTypeHelper.IsProduct(x.MaterialTypeName))
                    .Select(x=>(x, product2ProductMasterId.GetValueForKey(x.MaterialTypedId)))
                    .Where(x=>x.Item2 != 0)
                    .ForEach(x=> {
                        replacedActiveProducts.Add((x.x, x.x.Id));
                        x.x.SetMaterial(x.Item2, BestmixDomainType.ProductMaster.Name);
                        changes = true;
                    });
                // The domain key map is cleared after any change, because the entries' material
                // ids it was built from have moved.
                if (changes) {
                    materials.ClearDomainKeyMap();
                }
            }
            
            // Formula-side counterpart of cps for main material constraints: FormulaId and
            // FormulaTypeName move to the master, and the old FormulaId is recorded in the second
            // list.
            void cpt(MainMaterialConstraintCollection materials) {
                bool changes = false;
                materials
                    .Where(x=>DomainTypeHelper.IsProduct(x.FormulaTypeName))
                    .Select(x=>(x, product2ProductMasterId.GetValueForKey(x.FormulaTypedId)))
                    .Where(x=>x.Item2 != 0)
                    .ForEach(x=> {
                        replacedActiveProductsMainMaterialConstraints.Add((x.x, x.x.FormulaId));
                        x.x.FormulaId = x.Item2;
                        x.x.FormulaTypeName = BestmixDomainType.ProductMaster.Name;
                        changes = true;
                    });
                if (changes) {
                    materials.ClearDomainKeyMap();
                }
            }

            // Main material constraints pass through both cps for their material side and cpt for
            // their formula side, so one object can be rewritten twice and appear once in each
            // list.
            cps(formula.MaterialConstraints);
            cps(formula.MainMaterialConstraints);
            cpt(formula.MainMaterialConstraints);
            cps(formula.Composition);
            cps(formula.MaterialInfos);
            
            // Main material infos are handled separately, because references to products that
            // sub-products constrain themselves must keep their ids.
            ReplaceMainMaterialInfos(formula, product2ProductMasterId, replacedActiveProducts);
                        
            // A null collection is replaced by a throwaway empty one, so cps runs without a null
            // check and records nothing.
            cps(formula.SensitivityData?.SensitivityMaterials ?? new SensitivityMaterialCollection());
            cps(formula.CompositionRemark ?? new CompositionRemarkValueCollection());
            cps(formula.MaterialScrapValues ?? new MaterialScrapValueCollection());
            
            foreach (var ic in formula.InternalMaterialConstraints) {
                cps(ic.Constraints.NumeratorConstraints);
                cps(ic.Constraints.DenominatorConstraints);
            }
            
            if (formula is Recipe recipe) {
                cps(recipe.MaterialCostConstraintValues);
                foreach (var setting in recipe.RecipeDeclarationSettings) {
                    cps(setting.RecipeDeclarationCompositionValues);
                }
            }
            
            // The floater moves to the master only when it is a product with a mapped master. This
            // change is undone in ReplaceProductMastersWithActiveProducts by searching the
            // recorded objects.
            if (formula.FormulaFloaterId.HasValue && DomainTypeHelper.IsProduct(formula.FormulaFloaterTypeName)) {
                var productMasterId = product2ProductMasterId.GetValueForKey(new NorrorelTypedId { Id = formula.FormulaFloaterId.Value, DomainTypeName = formula.FormulaFloaterTypeName });
                if (productMasterId != 0) {
                    formula.FormulaFloaterId = productMasterId;
                    formula.FormulaFloaterTypeName = BestmixDomainType.ProductMaster.Name;
                }
            }

            return (replacedActiveProducts, replacedActiveProductsMainMaterialConstraints);
        }
        
        /// <summary>
        /// Undoes ReplaceActiveProductsWithProductMasters with the two lists it returned, setting
        /// each recorded object back to its old id and the Product type. Nothing happens when both
        /// lists are null or empty.
        /// </summary>
        public static void ReplaceProductMastersWithActiveProducts(Formula formula, List<(IHasSetMaterial, int)> replacedActiveProducts, List<(MainMaterialConstraint, int)> replacedActiveProductsMainMaterialConstraints) {
            if (replacedActiveProducts != null && replacedActiveProducts.Any() ||
                replacedActiveProductsMainMaterialConstraints != null && replacedActiveProductsMainMaterialConstraints.Any()) {
                if (replacedActiveProducts != null && replacedActiveProducts.Any()) {
                    // The floater is restored from the first recorded object whose current
                    // material typed id equals the floater's master typed id. With no match the
                    // default tuple has Item2 0 and the floater stays as it is.
                    if (formula.FormulaFloaterId.HasValue && DomainTypeHelper.IsProductMaster(formula.FormulaFloaterTypeName)) {
                        var formulaFloaterTypedId = new NorrorelTypedId {
                            Id = formula.FormulaFloaterId.Value, DomainTypeName = formula.FormulaFloaterTypeName
                        };
                        var heh = replacedActiveProducts.FirstOrDefault(x => x.Item1.MaterialTypedId == formulaFloaterTypedId);
                        if (heh.Item2 != 0) {
                            formula.FormulaFloaterId = heh.Item2;
                            formula.FormulaFloaterTypeName = BestmixDomainType.Product.Name;
                        }
                    }

                    // Each recorded object is checked on its formula side and its material side.
                    // Only sides still typed ProductMaster are set back, using the id recorded
                    // with that entry.
                    foreach (var probctm in replacedActiveProducts) {
                        if (probctm.Item1 is IHasSetFormula shf && shf.FormulaTypeName == BestmixDomainType.ProductMaster.Name) {
                            shf.SetFormula(probctm.Item2, BestmixDomainType.Product.Name);
                        }
                        if (probctm.Item1.MaterialTypeName == BestmixDomainType.ProductMaster.Name) {
                            probctm.Item1.SetMaterial(probctm.Item2, BestmixDomainType.Product.Name);
                        }
                    }
                    // Clears the domain key map of every collection the forward pass could have
                    // changed, since ids and type names changed again.
                    formula.MaterialConstraints.ClearDomainKeyMap();
                    formula.Composition.ClearDomainKeyMap();
                    formula.MaterialInfos.ClearDomainKeyMap();
                    formula.MainMaterialInfos.ClearDomainKeyMap();
                    formula.SensitivityData?.SensitivityMaterials?.ClearDomainKeyMap();
                    formula.CompositionRemark?.ClearDomainKeyMap();
                    formula.MaterialScrapValues?.ClearDomainKeyMap();
                    foreach (var ic in formula.InternalMaterialConstraints) {
                        ic.Constraints.NumeratorConstraints.ClearDomainKeyMap();
                        ic.Constraints.DenominatorConstraints.ClearDomainKeyMap();
                    }

                    if (formula is Recipe recipe) {
                        recipe.MaterialCostConstraintValues.ClearDomainKeyMap();
                        foreach (var setting in recipe.RecipeDeclarationSettings) {
                            setting.RecipeDeclarationCompositionValues.ClearDomainKeyMap();
                        }
                    }

                }
                
                // Restores the formula side of main material constraints even when the first list
                // is empty.
                if (replacedActiveProductsMainMaterialConstraints != null) {
                    replacedActiveProductsMainMaterialConstraints.ForEach(x => {
                        x.Item1.FormulaId = x.Item2;
                        x.Item1.FormulaTypeName = BestmixDomainType.Product.Name;
                    });
                }
                
                // Cleared whenever either list had entries, because both restore steps can change
                // this collection.
                formula.MainMaterialConstraints.ClearDomainKeyMap();
            }
        }
        

        
        /// <summary>
        /// Returns the product with the highest Version whose ProductMasterId matches, or null when
        /// none match. The recipe id is required to match only when useRecipeVersions is false.
        /// Example: matching versions 1, 3 and 2 give version 3.
        /// </summary>
        public static TProduct GetActiveProductForRecipe<TProduct>(IReadOnlyCollection<TProduct> products, int? activeProductProductMasterId, int? recipeId, bool useRecipeVersions, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0) where TProduct : class, IRepresentProduct {
            return products
                .Where(x => (useRecipeVersions ? true : x.RecipeId==recipeId) && x.ProductMasterId==activeProductProductMasterId)
                .OrderByDescending(x=>x.Version)
                .ToList()
                .FirstOrDefault();
        }

        /// <summary>
        /// Same master swap as cps for the formula's main material infos, on both the material side
        /// and the formula side. Ids that appear as product-typed material constraints of included
        /// sub-products are collected first, and infos referring to those ids are left as they are.
        /// Each change is recorded in replacedActiveProducts with the id that side had before.
        /// </summary>
        private static void ReplaceMainMaterialInfos(Formula formula, IDictionary<NorrorelTypedId, int> product2ProductMasterId, ICollection<(IHasSetMaterial, int)> replacedActiveProducts) {
            bool changes = false;
            var realProductIds = new HashSet<int>();
            formula.IncludedSubProducts.ForEach(product => {
                realProductIds.AddRange(
                    product.MaterialConstraints
                        .Where(x => x.IsProduct)
                        .Select(x => x.Id)
                );
            });
            // The filter compares bare ids against realProductIds, so any product with a listed id
            // is excluded, whatever its type.
            foreach (var mif in formula.MainMaterialInfos.Where(x => DomainTypeHelper.IsProduct(x.MaterialTypeName) && !realProductIds.Contains(x.Id))) {
                var productMasterId = product2ProductMasterId.GetValueForKey(mif.MaterialTypedId);
                if (productMasterId != 0) {
                    replacedActiveProducts.Add((mif, mif.Id));
                    mif.SetMaterial(productMasterId, BestmixDomainType.ProductMaster.Name);
                    changes = true;
                }
            }
            foreach (var mif in formula.MainMaterialInfos.Where(x => DomainTypeHelper.IsProduct(x.FormulaTypeName) && !realProductIds.Contains(x.FormulaId.Value))) {
                var productMasterId = product2ProductMasterId.GetValueForKey(mif.FormulaTypedId);
                if (productMasterId != 0) {
                    replacedActiveProducts.Add((mif, mif.FormulaId.Value));
                    mif.SetFormula(productMasterId, BestmixDomainType.ProductMaster.Name);
                    changes = true;
                }
            }
            // The domain key map of the main material infos is cleared only when at least one info
            // was rewritten.
            if (changes) {
                formula.MainMaterialInfos.ClearDomainKeyMap();
            }
        }
    }
}

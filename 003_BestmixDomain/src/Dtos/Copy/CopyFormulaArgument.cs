/*
 * Carries the switches that steer how a formula is copied, and builds them from a user's list of
 * selection items. CreateCopyToExistingSelectiveArgument picks a recipe or ration argument by the
 * formula's runtime type and marks it as a selective copy into an existing formula. It then turns
 * each deselected item into a Clear flag and certain selected recipe items into Copy flags. The
 * copy type passed in can force extra Clear flags. Flags are only ever set to true, so an argument
 * passed in keeps any flags it already had. CloneForEntity yields a shallow copy of the whole
 * object, subclass fields included.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;


namespace Bestmix.Domain.Dtos.Copy
{
    /// <summary>
    /// CopyRecipeArgument and CopyRationArgument are assigned to variables of this type in the
    /// factory below, so they must derive from it; every bool flag starts false until set.
    /// </summary>
    public class CopyFormulaArgument : ICopyArgument
    {
        /// <summary>
        /// The factory sets IsSelectiveCopy and IsCopyToExisting to true on both branches;
        /// IsDefaultCopyArgument is neither read nor set in this class.
        /// </summary>
        public bool IsSelectiveCopy { get; set; }
        public bool IsCopyToExisting { get; set; }
        public bool IsDefaultCopyArgument { get; set; }

        #region Model juristic
        /// <summary>
        /// Set by the factory when InputResultParameters is deselected, and unconditionally for a
        /// recipe-to-ration copy.
        /// </summary>
        public bool ClearInPutResultParameters { get; set; }
        #endregion

        #region Composition
        /// <summary>
        /// Set when the Composition item is deselected; the same selection also gates
        /// ClearSensitivityData.
        /// </summary>
        public bool ClearFullComposition { get; set; }
        public bool ClearOtherCompositionConstraints { get; set; }
        public bool ClearMinimumMaximumMaterialConstraints { get; set; }
        public bool ClearLowerUpperLimitMaterialConstraints { get; set; }
        public bool ClearMinimumMaximumConsolidatedCompositionConstraints { get; set; }
        public bool ClearLowerUpperLimitConsolidatedCompositionConstraints { get; set; }

        public bool ClearInternalConstraints { get; set; }
        public bool ClearMinimumMaximumInternalConstraints { get; set; }
        public bool ClearLowerUpperLimitsInternalConstraints { get; set; }
        public bool ClearInternalConsolidatedConstraints { get; set; }
        public bool ClearMinimumMaximumConsolidatedInternalConstraints { get; set; }
        public bool ClearLowerUpperLimitsConsolidatedInternalConstraints { get; set; }
        public bool ClearMinimumMaximumConsolidatedExternalConstraints { get; set; }
        public bool ClearLowerUpperLimitsConsolidatedExternalConstraints { get; set; }

        public bool ClearOtherNutrientConstraints { get; set; }
        public bool ClearMinimumMaximumNutrientConstraints { get; set; }
        public bool ClearLowerUpperLimitNutrientConstraints { get; set; }

        /// <summary>
        /// Set by the factory only when both Composition and NutrientConstraints are deselected.
        /// </summary>
        public bool ClearSensitivityData { get; set; }

        public bool ClearTargetValues { get; set; }
        /// <summary>
        /// Unlike most Clear flags, this is also set when the PreviousSolutionValues item is
        /// missing from the list, and always on a recipe-to-ration copy.
        /// </summary>
        public bool ClearPreviousSolutionValues { get; set; }
        public bool ClearReferenceValues { get; set; }
        #endregion Composition

    #region SaveAs
    /// <summary>
    /// Neither save flag is read or set anywhere in this class.
    /// </summary>
    public bool IsSaveAs { get; set; }
        public bool IsSaveAfterOpenWithoutSaving { get; set; }
        #endregion


        #region Selektives Kopieren in bestehende Rezeptur

        /// <summary>
        /// CopyFormulaArgument für deklaratives selektives Kopieren in eine bestehende Rezeptur.
        /// </summary>
        /// <param name="formula">Formel in die kopiert wird.</param>
        /// <param name="formulaSelectionItems">Liste an BestmixFormulaSelectionItems.</param>
        /// <returns>geparsten Copy-Argument</returns>
        public static ICopyArgument CreateCopyToExistingSelectiveArgument(Formula formula, List<FormulaSelectionItem> formulaSelectionItems, CustomCopyType customCopyType, ICopyArgument createdCopyArgument = null)
        {
            // Declared as the base type so the shared Composition steps below can set flags on
            // either the recipe or the ration variant.
            CopyFormulaArgument copyFormulaArgument;

            // The runtime type decides the variant: a Recipe gets CopyRecipeArgument, and any
            // other Formula gets CopyRationArgument.
            var isRecipe = formula is Recipe;
            if (isRecipe)
            {
                // A supplied createdCopyArgument is reused rather than replaced; here it must be a
                // CopyRecipeArgument, or the cast throws InvalidCastException.
                copyFormulaArgument = createdCopyArgument == null ? new CopyRecipeArgument() : (CopyRecipeArgument)createdCopyArgument;
                copyFormulaArgument.IsSelectiveCopy = true;
                copyFormulaArgument.IsCopyToExisting = true;
                #region Rezepturvorschrift
                // First throws InvalidOperationException if ProductionParameters is absent from
                // the list.
                if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.ProductionParameters.Name).IsSelected == false)
                    ((CopyRecipeArgument)copyFormulaArgument).ClearProductionParameters = true;
                // The FirstOrDefault lookups treat a missing item as not deselected:
                // null?.IsSelected yields null, and null == false is false, so the flag stays
                // unset.
                if (formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.RecipeDeclaration.Name)?.IsSelected == false)
                {
                    ((CopyRecipeArgument)copyFormulaArgument).ClearRecipeDeclarationSettings = true;
                }
                //Vorschausprüfung
                if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.Forecast.Name).IsSelected == true)
                    ((CopyRecipeArgument)copyFormulaArgument).CopyForecastListValues = true;
                //Artikelpreislisten
                if (formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.RecipePriceLists.Name)?.IsSelected == true)
                    ((CopyRecipeArgument)copyFormulaArgument).CopyProductMasterPriceValues = true;
                //Artikelstamm
                if (formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.ProductMasters.Name)?.IsSelected == true)
                    ((CopyRecipeArgument)copyFormulaArgument).CopyProductMasters = true;
                // These recipe options work the other way round: a selected item sets a Copy flag,
                // and a missing or deselected item leaves it false.
                if (formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.DeclarationSettings.Name)?.IsSelected == true)
                    ((CopyRecipeArgument)copyFormulaArgument).CopyDeclarationSettings = true;
                if (formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.ListOfIngredientSettings.Name)?.IsSelected == true)
                    ((CopyRecipeArgument)copyFormulaArgument).CopyListOfIngredientSettings = true;
                if (formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.PackagingSets.Name)?.IsSelected == true)
                    ((CopyRecipeArgument)copyFormulaArgument).CopyPackagingSets = true;
                #endregion Rezepturvorschrift
            }
            else //tatsächlich Ration, nicht Recipe
            {
                // This follows the same reuse rule as the recipe branch, but a supplied argument
                // must be a CopyRationArgument.
                copyFormulaArgument = createdCopyArgument == null ? new CopyRationArgument() : (CopyRationArgument)createdCopyArgument;
                copyFormulaArgument.IsSelectiveCopy = true;
                copyFormulaArgument.IsCopyToExisting = true;
                // GeneralConstraints is consulted only for rations formulated as concentrate;
                // otherwise ClearGeneralConstraints keeps its prior value.
                if (formula.FormulateAsConcentrate)
                {
                    // First throws if GeneralConstraints is missing, but the item is needed only
                    // on this concentrate path.
                    if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.GeneralConstraints.Name).IsSelected == false)
                    {
                        ((CopyRationArgument)copyFormulaArgument).ClearGeneralConstraints = true;
                    }
                }
            }

            #region Composition
            // Each lookup in this region uses First, so the list must contain every named item or
            // InvalidOperationException is thrown. A deselected item sets the matching Clear flag
            // on either variant.
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.Composition.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearFullComposition = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.OtherCompositionConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearOtherCompositionConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.MinimumMaximumMaterialConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearMinimumMaximumMaterialConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.LowerUpperLimitsMaterialConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearLowerUpperLimitMaterialConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.MinimumMaximumConsolidatedCompositionConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearMinimumMaximumConsolidatedCompositionConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.LowerUpperLimitsConsolidatedCompositionConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearLowerUpperLimitConsolidatedCompositionConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.InternalConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearInternalConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.MinimumMaximumInternalConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearMinimumMaximumInternalConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.LowerUpperLimitsInternalConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearLowerUpperLimitsInternalConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.ConsolidatedInternalConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearInternalConsolidatedConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.MinimumMaximumConsolidatedInternalConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearMinimumMaximumConsolidatedInternalConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.LowerUpperLimitsConsolidatedInternalConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearLowerUpperLimitsConsolidatedInternalConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.MinimumMaximumConsolidatedExternalConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearMinimumMaximumConsolidatedExternalConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.LowerUpperLimitsConsolidatedExternalConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearLowerUpperLimitsConsolidatedExternalConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.OtherNutrientConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearOtherNutrientConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.MinimumMaximumNutrientConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearMinimumMaximumNutrientConstraints = true;
            }
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.LowerUpperLimitsNutrientConstraints.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearLowerUpperLimitNutrientConstraints = true;
            }

            #region Nutrient Constraints Sensitivity
            // In the sensitivity rule below, deselecting both Composition and NutrientConstraints
            // sets ClearSensitivityData. If Composition is selected, NutrientConstraints is not
            // looked up and the sensitivity flag is left alone.
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.TargetValues.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearTargetValues = true;
            }
            // FirstOrDefault cannot return null here, because the First lookup on Composition
            // above would already have thrown.
            var isComposition = formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.Composition.Name).IsSelected;
            //bei Composition-only, bzw. ansonsten - falls ncht Nutrient selektiert => Sensivity als nicht selektiert markieren. 
            if (!isComposition == true)
            {
                // The list must contain NutrientConstraints whenever Composition is deselected,
                // since the lookup result is dereferenced directly.
                var isNutrientSelected = formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.NutrientConstraints.Name).IsSelected;
                if (!isNutrientSelected == true)
                {
                    copyFormulaArgument.ClearSensitivityData = true;
                }
            }
            #endregion Nutrient Constraints Sensitivity

            //PreviousSolution 
            //bei false-Fall + keine Property nicht vorhanden-Fall BEIDE Males auf true setzen
            var previousFormulaSelectionItem = formulaSelectionItems.FirstOrDefault(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.PreviousSolutionValues.Name);
            // A null item counts as deselected, so a list lacking this entry still clears previous
            // solution values.
            if (previousFormulaSelectionItem == null || previousFormulaSelectionItem.IsSelected == false)
            {
                copyFormulaArgument.ClearPreviousSolutionValues = true;
            }

            //ReferenceValues
            if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.ReferenceValues.Name).IsSelected == false)
            {
                copyFormulaArgument.ClearReferenceValues = true;
            }
            #endregion Composition

            // This runs after the Composition steps and only adds flags on top of them; nothing
            // set earlier is reset to false.
            switch (customCopyType)
            {
                // The cast requires that the ration branch was taken, so this copy type expects a
                // non-Recipe formula. The three Clear flags are forced true whatever the user
                // selected.
                case CustomCopyType.CopyRecipeToRation:
                    ((CopyRationArgument)copyFormulaArgument).IsCopyRecipeToRation = true;
                    copyFormulaArgument.ClearInPutResultParameters = true;
                    copyFormulaArgument.ClearReferenceValues = true;
                    copyFormulaArgument.ClearPreviousSolutionValues = true;
                    break;
                default:
                    #region Constraints
                    // InputResultParameters is looked up with First, so it must be present for any
                    // copy type other than CopyRecipeToRation.
                    if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.InputResultParameters.Name).IsSelected == false)
                    {
                        copyFormulaArgument.ClearInPutResultParameters = true;
                    }
                    //ReferenceValues
                    if (formulaSelectionItems.First(x => x.FormulaSelectionItemName == NorrorelEnums.BestmixFormulaSelectionItem.ReferenceValues.Name).IsSelected == false)
                    {
                        copyFormulaArgument.ClearReferenceValues = true;
                    }
                    #endregion Constraints
                    break;
            }

            // When createdCopyArgument was passed, this is that same instance with the new flags
            // added.
            return copyFormulaArgument;
        }
        #endregion Selektives Kopieren in bestehende Rezeptur


        /// <summary>
        /// The getter-only auto-property is never assigned here, so the base returns the type's
        /// default value. JsonIgnore keeps it out of Newtonsoft.Json output.
        /// </summary>
        [JsonIgnore]
        public virtual FormulaDimension FormulaDimension { get; }

        /// <summary>
        /// This is the only flag in this class that starts true rather than false.
        /// </summary>
        public bool DirectSaveOfDimensions { get; set; } = true;


        /// <summary>
        /// MemberwiseClone copies the runtime type with all its fields, so a CopyRecipeArgument or
        /// CopyRationArgument clones as itself. Any reference-typed fields in those subclasses stay
        /// shared with the original.
        /// </summary>
        public virtual CopyFormulaArgument CloneForEntity()
        {
            return (CopyFormulaArgument)MemberwiseClone(); //deep == false
        }
    }
}

/*
 * Collects everything a CalveTix calculation needs into one object and supplies the fixed texts
 * used to report its problems. CalveTixInputData carries the CalveTix data, the formulas and their
 * origins, the full origin list, five cross-reference tables, the life-cycle-stage parameter and a
 * unit system. CalveTixCode holds error and warning prefixes, fixed permission and configuration
 * messages, and delegates that build messages from codes passed in.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.CalveTix;
using System;
using System.Collections.Generic;

namespace Bestmix.Business.Equations
{
    public class CalveTixInputData
    {
        public CalveTixData CalveTixData { get; set; }
        public List<FormulaOrigins> FormulaOrigins { get; set; }
        public List<Formula> Formulas { get; set; }
        public IEnumerable<Origin> AllOrigins { get; set; }
        public CrossReferenceTable InputParameterCrossReference { get; set; }
        public CrossReferenceTable RecipeRationParameterCrossReference { get; set; }
        public CrossReferenceTable LifeCycleStageParameterCrossReference { get; set; }
        public Parameter LifeCycleStageParameter { get; set; }
        public CrossReferenceTable IngredientCrossReference { get; set; }
        public CrossReferenceTable ResultParameterCrossReference { get; set; }
        public UnitSystem UnitSystem { get; set; }


        /// <summary>
        /// Parameterless constructor: every property stays null until the caller sets it, so
        /// consumers cannot assume any property is filled.
        /// </summary>
        public CalveTixInputData() { }


        /// <summary>
        /// Copies each argument into its property as given, with no null checks or copying, so the
        /// lists and tables are shared with the caller.
        /// </summary>
        public CalveTixInputData(CalveTixData calveTixData, List<FormulaOrigins> formulaOrigins, List<Formula> formulas, IEnumerable<Origin> allOrigins
            , CrossReferenceTable inputParameterCrossReference, CrossReferenceTable recipeRationParameterCrossReference, CrossReferenceTable lifeCycleStageParameterCrossReference, Parameter lifeCycleStageParameter
            , CrossReferenceTable ingredientCrossReference, CrossReferenceTable resultParameterCrossReference, UnitSystem calveTixUnitSystem)
        {
            CalveTixData = calveTixData;
            FormulaOrigins = formulaOrigins;
            Formulas = formulas;
            AllOrigins = allOrigins;
            InputParameterCrossReference = inputParameterCrossReference;
            RecipeRationParameterCrossReference = recipeRationParameterCrossReference;
            LifeCycleStageParameterCrossReference = lifeCycleStageParameterCrossReference;
            LifeCycleStageParameter = lifeCycleStageParameter;
            IngredientCrossReference = ingredientCrossReference;
            ResultParameterCrossReference = resultParameterCrossReference;
            // The constructor argument calveTixUnitSystem is stored in UnitSystem.
            UnitSystem = calveTixUnitSystem;
        }
    }

    public static class CalveTixCode
    {
        /// <summary>
        /// The prefixes end in a space so a message can be appended directly after them.
        /// </summary>
        public const string Error = "[CalveTix error] ";
        public const string Warning = "[CalveTix warning] ";
        public const string Msg_CalveTixInsufficientPermission = "You do not have the option related to the equation";
        public const string Msg_CalveTixNoPermission = "No permission to use CalveTix";
        public const string Msg_CalveTixNotConfigured = "CalveTix connector is not configured";

        public const string Msg_MissingCalveTixUser = "You cannot calculate the footprint because your user does not exist in CalveTix. Please create your user in CalveTix in the Management tab.";

        /// <summary>
        /// The message builders are public static fields that are not readonly, so any code can
        /// replace them. Example: Msg_CrossReferenceParamMissing("X", "Y") returns "Error: X cross
        /// reference table has no Y parameter defined."
        /// </summary>
        public static Func<string, string, string> Msg_CrossReferenceParamMissing =
            (crossReferenceCode, param) => $"Error: {crossReferenceCode} cross reference table has no {param} parameter defined.";
        public static Func<string, string, string> Msg_MissingParameter =
            (container, param) => $"Error: {container} has no {param} parameter defined.";
        public static Func<string, string, string> Msg_CrossReferenceIngredientMissing =
            (crossReferenceCode, ingredientCode) => $"Error: {crossReferenceCode} cross reference table has no {ingredientCode} ingredient defined.";
        /// <summary>
        /// Takes three values: container, parameter and the location where the parameter already
        /// exists, e.g. ("A", "B", "C") gives "Error: A already has B parameter defined in C.".
        /// </summary>
        public static Func<string, string, string, string> Msg_ParameterDuplication =
            (container, param, location) => $"Error: {container} already has {param} parameter defined in {location}.";
        /// <summary>
        /// Inserts only the formula code into a fixed message about percentual formulas needing a
        /// Total Weight.
        /// </summary>
        public static Func<string, string> Msg_MissingTotalWeight =
            (formulaCode) => $"Error: {formulaCode} formula is percentual so it needs to have Total Weight defined.";
    }
}

namespace Bestmix.Domain.NorrorelEnums
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.ListObjects.Formulas;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.UserSettings;

    /// <summary>
    /// Enum-like set of constraint kinds. Each public static field is one member. The filter
    /// strings below are built once, when the type is first used. The class is COM-visible and
    /// keeps a public parameterless constructor, which ToNonStaticCloneForTranslation relies on.
    /// </summary>
    [ComVisible(true)]
    public class BestmixFormulaMaterialConstraintType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence, IHasFilterCharacters
    {
        /// <summary>
        /// Each string comes from the same ten-flag helper, and a null flag is passed where a kind
        /// sets no value for that position. This one gets the same arguments as
        /// FilterCharactersAmountDM, so the two strings are equal.
        /// </summary>
        private static readonly string FilterCharactersAbsolute = FormulaMaterialConstraintHelper.GenerateTokens(
            null,
            false,
            null,
            null,
            null,
            false,
            null,
            null,
            null,
            null);

        private static readonly string FilterCharactersAbsoluteDM = FormulaMaterialConstraintHelper.GenerateTokens(
            null,
            false,
            true,
            null,
            null,
            false,
            null,
            null,
            null,
            null);

        private static readonly string FilterCharactersAbsoluteRef = FormulaMaterialConstraintHelper.GenerateTokens(
            null,
            false,
            true,
            true,
            null,
            false,
            null,
            null,
            null,
            null);

        /// <summary>
        /// This differs from FilterCharactersAbsolute only in the sixth argument, which is null
        /// here and false there.
        /// </summary>
        private static readonly string FilterCharactersAmount = FormulaMaterialConstraintHelper.GenerateTokens(
            null,
            false,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null);

        private static readonly string FilterCharactersAmountDM = FormulaMaterialConstraintHelper.GenerateTokens(
            null,
            false,
            null,
            null,
            null,
            false,
            null,
            null,
            null,
            null);

        private static readonly string FilterCharactersAmountRef = FormulaMaterialConstraintHelper.GenerateTokens(
            null,
            false,
            null,
            true,
            null,
            false,
            null,
            null,
            null,
            null);

        private static readonly string FilterCharactersIngoingRecipe = FormulaMaterialConstraintHelper.GenerateTokens(
            false,
            null,
            null,
            null,
            null,
            false,
            null,
            null,
            null,
            null);

        private static readonly string FilterCharactersAmountRecipe = FormulaMaterialConstraintHelper.GenerateTokens(
            false,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null);

        private static readonly string FilterCharactersAmountDMRecipe = FormulaMaterialConstraintHelper.GenerateTokens(
            false,
            null,
            null,
            null,
            null,
            false,
            null,
            null,
            null,
            null);

        private static readonly string FilterCharactersAmountRefRecipe = FormulaMaterialConstraintHelper.GenerateTokens(
            false,
            null,
            null,
            null,
            true,
            false,
            null,
            null,
            null,
            null);

        /// <summary>
        /// This gets the same arguments as FilterCharactersAmountConcentrate, so both concentrate
        /// kinds accept the same characters.
        /// </summary>
        private static readonly string FilterCharactersIngoingConcentrate = FormulaMaterialConstraintHelper.GenerateTokens(
            true,
            false,
            null,
            null,
            null,
            false,
            true,
            null,
            null,
            null);

        private static readonly string FilterCharactersAmountConcentrate = FormulaMaterialConstraintHelper.GenerateTokens(
            true,
            false,
            null,
            null,
            null,
            false,
            true,
            null,
            null,
            null);

        /// <summary>
        /// This is the only set that passes true as the tenth flag.
        /// </summary>
        private static readonly string FilterCharactersAmountExternalSum = FormulaMaterialConstraintHelper.GenerateTokens(
            null,
            null,
            null,
            null,
            null,
            false,
            null,
            null,
            null,
            true);

        /// <summary>
        /// (%). The absolute content of a raw material300 g MAT A = 300 g
        /// </summary>
        [DisplaySequenceAttribute(4)]
        [DefaultTranslation("Weight", null, null)]
        public static BestmixFormulaMaterialConstraintType Absolute;
        
        /// <summary>
        /// (Abs.DM). The content of DM for a material which is specified as absolute. 300 g MAT A x 0.5 = 150 g DM
        /// </summary>
        [DisplaySequenceAttribute(1)]
        [DefaultTranslation("DM", null, null)]
        public static BestmixFormulaMaterialConstraintType AbsoluteDM;

        /// <summary>
        /// (Abs.ref). The content as weight of any chemical constituent for a material which is specified as absolute. 300 g MAT A x 0.001 = 0.30 g Cu
        /// </summary>
        [DisplaySequenceAttribute(3)]
        [DefaultTranslation("On ref", null, null)]
        public static BestmixFormulaMaterialConstraintType AbsoluteRef;

        /// <summary>
        /// (Amount). The inclusion percentage of a raw material in a mix 20 % MAT A
        /// </summary>
        [DisplaySequenceAttribute(6)]
        [DefaultTranslation("%", null, null)]
        public static BestmixFormulaMaterialConstraintType Amount;

        /// <summary>
        /// (Amount.DM). The percentage of DM for a material specified by inclusion percentage. (20 % MAT A x 0.5) = 10 % DM x 0.87 (87 % calc. DM) = 8.7 % calc. DM
        /// </summary>
        [DisplaySequenceAttribute(8)]
        [DefaultTranslation("% DM", null, null)]
        public static BestmixFormulaMaterialConstraintType AmountDM;

        /// <summary>
        /// (Amount.ref). The inclusion percentage of any chemical constituent on a raw material specified as inclusion percentage. (20 % MAT A x 0.1 = 2 % AA)
        /// </summary>
        [DisplaySequenceAttribute(12)]
        [DefaultTranslation("% ref", null, null)]
        public static BestmixFormulaMaterialConstraintType AmountRef;

        /// <summary>
        /// (Abs.Ref). The absolute content of a raw material in a Sub Recipe300 g MAT A = 300 g
        /// </summary>
        [DisplaySequenceAttribute(5)]
        [DefaultTranslation("Weight in sub recipe", null, null)]
        public static BestmixFormulaMaterialConstraintType AbsoluteRecipe;

        /// <summary>
        /// The inclusion percentage of a raw material in a Sub Recipe
        /// </summary>
        [DisplaySequenceAttribute(10)]
        [DefaultTranslation("% in sub recipe", null, null)]
        public static BestmixFormulaMaterialConstraintType AmountRecipe;

        /// <summary>
        /// The percentage of DM for a material specified by inclusion percentage. (20 % MAT A x 0.5) = 10 % DM
        /// </summary>
        [DisplaySequenceAttribute(9)]
        [DefaultTranslation("% DM in sub recipe", null, null)]
        public static BestmixFormulaMaterialConstraintType AmountDMRecipe;

        /// <summary>
        /// The inclusion percentage of any chemical constituent on a raw material specified as inclusion percentage. (20 % MAT A x 0.1 = 2 % AA)
        /// </summary>
        [DisplaySequenceAttribute(13)]
        [DefaultTranslation("% ref in sub recipe", null, null)]
        public static BestmixFormulaMaterialConstraintType AmountRefRecipe;

        /// <summary>
        /// The inclusion of a raw material in a Sub Concentrate
        /// </summary>
        [DisplaySequenceAttribute(2)]
        [DefaultTranslation("IW in concentrate", null, null)]
        public static BestmixFormulaMaterialConstraintType AbsoluteConcentrate;

        /// <summary>
        /// The inclusion percentage of a raw material in a Concentrate
        /// </summary>
        [DisplaySequenceAttribute(7)]
        [DefaultTranslation("% concentrate", null, null)]
        public static BestmixFormulaMaterialConstraintType AmountConcentrate;

        /// <summary>
        /// The percentuell inclusion of a raw material in a recipe
        /// </summary>
        [DisplaySequenceAttribute(11)]
        [DefaultTranslation("% of external sum", null, null)]
        public static BestmixFormulaMaterialConstraintType AmountExternalSum;

        /// <summary> Gets or sets the translate token.</summary>
        [System.ComponentModel.EditorBrowsable(state: System.ComponentModel.EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>Gets or sets the display sequence.</summary>
        public double? DisplaySequence { get; set; }

        /// <summary>
        /// Provides the Constraint type coeffecient used in calculating the absolute amount
        /// </summary>
        /// <param name="constraintType"> The constraint type.</param>
        /// <param name="previousFactor"> The previous factor.</param>
        /// <returns> The <see cref="double"/> factor</returns>
        public static double GetConstraintTypeFactor(BestmixFormulaMaterialConstraintType constraintType, double previousFactor)
        {
            // Absolute kinds and a null type always give a factor of 1. Every other kind,
            // including AmountExternalSum, passes previousFactor through unchanged. For example,
            // previousFactor 0.5 with Amount returns 0.5, and with AbsoluteDM returns 1. The
            // comparison is by Name, so a clone from ToNonStaticCloneForTranslation is classified
            // the same as the static member it came from.
            return (constraintType == null)
                   || (constraintType.Name == Absolute.Name)
                   || (constraintType.Name == AbsoluteDM.Name)
                   || (constraintType.Name == AbsoluteRef.Name)
                   || (constraintType.Name == AbsoluteRecipe.Name)
                   || (constraintType.Name == AbsoluteConcentrate.Name)
                       ? 1 
                       : previousFactor;
        }

        /// <summary>
        ///  Returns the characters that are used to filter the available characters the user can input for amounts.
        /// </summary>
        /// <returns> The <see cref="string"/>.</returns>
        public string FilterCharacters
        {
            get
            {
                // The case labels are literal strings and must equal each member's Name exactly. A
                // member whose name is renamed or added without a case here falls to the default.
                switch (this.Name)
                {
                    case "Absolute":
                        return FilterCharactersAbsolute;
                    case "AbsoluteDM":
                        return FilterCharactersAbsoluteDM;
                    case "AbsoluteRef":
                        return FilterCharactersAbsoluteRef;
                    case "Amount":
                        return FilterCharactersAmount;
                    case "AmountDM":
                        return FilterCharactersAmountDM;
                    case "AmountRef":
                        return FilterCharactersAmountRef;
                    case "AbsoluteRecipe":
                        // AbsoluteRecipe is served by the field named IngoingRecipe. The field
                        // names here do not mirror the member names.
                        return FilterCharactersIngoingRecipe;
                    case "AmountRecipe":
                        return FilterCharactersAmountRecipe;
                    case "AmountDMRecipe":
                        return FilterCharactersAmountDMRecipe;
                    case "AmountRefRecipe":
                        return FilterCharactersAmountRefRecipe;
                    case "AmountConcentrate":
                        return FilterCharactersAmountConcentrate;
                    case "AbsoluteConcentrate":
                        // AbsoluteConcentrate is served by the field named IngoingConcentrate.
                        return FilterCharactersIngoingConcentrate;
                    case "AmountExternalSum":
                        return FilterCharactersAmountExternalSum;
                    default:
                        // Unknown names get a single space, not null or an empty string, so
                        // callers always receive a non-null filter.
                        return " ";
                }
            }
        }

        public override string ToString()
        {
            // The display text comes from DisplayValue, not from Name, so it must not be used for
            // lookups through GetByName or FilterCharacters.
            return this.DisplayValue;
        }

        /// <summary> Provides a non-static clone of a static enum, used for translation.</summary>
        /// <returns> The <see cref="NorrorelEnum"/>.</returns>
        public BestmixFormulaMaterialConstraintType ToNonStaticCloneForTranslation()
        {
            // The clone shares this instance's TranslateToken object rather than copying it, and
            // it carries the same DisplaySequence.
            var cloneWithoutStaticFields = new BestmixFormulaMaterialConstraintType
            {
                TranslateToken = this.TranslateToken,
                DisplaySequence = this.DisplaySequence
            };

            // Name is set through InternalSetName because the object initializer above does not
            // assign it.
            cloneWithoutStaticFields.InternalSetName(this.Name);
            return cloneWithoutStaticFields;
        }

        /// <summary>Returns the enum member that has the parameter name.</summary>
        /// <param name="name">The enum name used to find the enum member.</param>
        /// <returns>Enum item of 'T' type.</returns>
        [System.ComponentModel.EditorBrowsable(state: System.ComponentModel.EditorBrowsableState.Never)]
        public static BestmixFormulaMaterialConstraintType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixFormulaMaterialConstraintType>(name);
        }

        /// <returns> List enum items of 'T' type.</returns>
        [System.ComponentModel.EditorBrowsable(state: System.ComponentModel.EditorBrowsableState.Never)]
        public static List<BestmixFormulaMaterialConstraintType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixFormulaMaterialConstraintType>();
        }

        /// <returns> List enum items of 'T' type.</returns>
        [System.ComponentModel.EditorBrowsable(state: System.ComponentModel.EditorBrowsableState.Never)]
        public static List<BestmixFormulaMaterialConstraintType> GetPercentual()
        {
            // Only AbsoluteDM and AbsoluteRef are removed. Absolute, AbsoluteRecipe and
            // AbsoluteConcentrate stay in the list.
            return GetAll().Where(x => x != AbsoluteDM && x != AbsoluteRef).ToList();
        }

        [System.ComponentModel.EditorBrowsable(state: System.ComponentModel.EditorBrowsableState.Never)]
        public static List<BestmixFormulaMaterialConstraintType> GetNonAbsolute()
        {
            // AbsoluteRecipe and AbsoluteConcentrate are not removed here, even though
            // GetConstraintTypeFactor treats them as absolute.
            return GetAll().Where(x => x != Absolute && x != AbsoluteDM && x != AbsoluteRef).ToList();
        }

        [System.ComponentModel.EditorBrowsable(state: System.ComponentModel.EditorBrowsableState.Never)]
        public static List<BestmixFormulaMaterialConstraintType> GetForMaterialEvaluation()
        {
            // This removes every sub recipe and concentrate kind. It keeps the six plain weight
            // and percentage kinds plus AmountExternalSum.
            return GetAll().Where(x => x != AbsoluteConcentrate && x != AbsoluteRecipe && x != AmountRecipe && x != AmountDMRecipe && x != AmountRefRecipe && x != AmountConcentrate).ToList();
        }
        
        [System.ComponentModel.EditorBrowsable(state: System.ComponentModel.EditorBrowsableState.Never)]
        public static List<BestmixFormulaMaterialConstraintType> GetForImport()
        {
            // Import accepts only plain weight and plain percentage.
            return new List<BestmixFormulaMaterialConstraintType> { Absolute, Amount };
        }

        [System.ComponentModel.EditorBrowsable(state: System.ComponentModel.EditorBrowsableState.Never)]
        public static List<BestmixFormulaMaterialConstraintType> GetReferential()
        {
            // These are the kinds measured on a reference constituent. AmountDM-style kinds are
            // not included.
            return new List<BestmixFormulaMaterialConstraintType> { AmountRef, AbsoluteRef, AmountRefRecipe };
        }
        
        public static List<BestmixFormulaMaterialConstraintType> GetFeedingSheet()
        {
            List<BestmixFormulaMaterialConstraintType> constraintTypes = new List<BestmixFormulaMaterialConstraintType>();
            // Each feeding-sheet member is looked up here by its Name, so every feeding-sheet name
            // needs a member of the same name in this class. The order follows the feeding-sheet
            // GetAll.
            constraintTypes.AddRange(BestmixFormulaFeedingSheetMaterialConstraintType.GetAll().Select(x => GetByName(x.Name)));
            return constraintTypes;
        }

        /// <summary>
        /// Get list item default constraint type from user settings.
        /// </summary>
        /// <param name="formula">The formula</param>
        /// <param name="userSettingsService">The user settings service.</param>
        /// <returns>
        /// The Constraint Type or null if there is none.
        /// </returns>
        public static string GetDefaultConstraintTypeNameFromUserSettingsForFormula(Formula formula, IUserSettingsService userSettingsService)
        {
            // All five settings are read whatever the formula type, even though at most one is
            // used.
            var rationDefaultConstraintTypeConcentrateKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name);
            var recipeAbsoluteDefaultConstraintTypeKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name);
            var rationDefaultConstraintTypeKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name);
            var recipePercentualDefaultConstraintTypeKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name);
            var rationPercentualDefaultConstraintTypeKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name);

            return GetDefaultConstraintTypeNameFromUserSettingsForFormula(
                formula,
                rationDefaultConstraintTypeConcentrateKeyName,
                recipeAbsoluteDefaultConstraintTypeKeyName,
                rationDefaultConstraintTypeKeyName,
                recipePercentualDefaultConstraintTypeKeyName,
                rationPercentualDefaultConstraintTypeKeyName);
        }

        public static async Task<string> GetDefaultConstraintTypeNameFromUserSettingsForFormula(Formula formula, Func<string, Task<string>> settingsFetcher)
        {
            // The settings are awaited one after another, in the same order as the synchronous
            // overloads.
            var rationDefaultConstraintTypeConcentrateKeyName = await settingsFetcher.Invoke(UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name);
            var recipeAbsoluteDefaultConstraintTypeKeyName = await settingsFetcher.Invoke(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name);
            var rationDefaultConstraintTypeKeyName = await settingsFetcher.Invoke(UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name);
            var recipePercentualDefaultConstraintTypeKeyName = await settingsFetcher.Invoke(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name);
            var rationPercentualDefaultConstraintTypeKeyName = await settingsFetcher.Invoke(UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name);

            return GetDefaultConstraintTypeNameFromUserSettingsForFormula(
                formula,
                rationDefaultConstraintTypeConcentrateKeyName,
                recipeAbsoluteDefaultConstraintTypeKeyName,
                rationDefaultConstraintTypeKeyName,
                recipePercentualDefaultConstraintTypeKeyName,
                rationPercentualDefaultConstraintTypeKeyName);
        }

        /// <summary>
        /// Get recipe list item default constraint type from user settings.
        /// </summary>
        /// <param name="formula">The formula</param>
        /// <param name="userSettingsService">The user settings service.</param>
        /// <returns>
        /// The Constraint Type or null if there is none.
        /// </returns>
        public static string GetDefaultConstraintTypeNameFromUserSettingsForFormula(IListFormula formula, IUserSettingsService userSettingsService)
        {
            var rationDefaultConstraintTypeConcentrateKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name);
            var recipeAbsoluteDefaultConstraintTypeKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name);
            var rationDefaultConstraintTypeKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name);
            var recipePercentualDefaultConstraintTypeKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name);
            var rationPercentualDefaultConstraintTypeKeyName = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name);

            return GetDefaultConstraintTypeNameFromUserSettingsForFormula(
                formula,
                rationDefaultConstraintTypeConcentrateKeyName,
                recipeAbsoluteDefaultConstraintTypeKeyName,
                rationDefaultConstraintTypeKeyName,
                recipePercentualDefaultConstraintTypeKeyName,
                rationPercentualDefaultConstraintTypeKeyName);
        }

        /// <summary>
        /// Get recipe list item default constraint type from user settings.
        /// </summary>
        /// <param name="listFormula">The formula</param>
        /// <param name="rationDefaultConstraintTypeConcentrateKeyName">The ration default constraint type.</param>
        /// <param name="recipeAbsoluteDefaultConstraintTypeKeyName">The default constraint absolute recipe type.</param>
        /// <param name="rationDefaultConstraintTypeKeyName">The ration default constraint type.</param>
        /// <param name="recipePercentualDefaultConstraintTypeKeyName">The recipe percentual default constraint type.</param>
        /// <param name="rationPercentualDefaultConstraintTypeKeyName">The ration percentual default constraint type.</param>
        /// <returns>
        /// The Constraint Type or null if there is none.
        /// </returns>
        public static string GetDefaultConstraintTypeNameFromUserSettingsForFormula(IListFormula listFormula, string rationDefaultConstraintTypeConcentrateKeyName, string recipeAbsoluteDefaultConstraintTypeKeyName, string rationDefaultConstraintTypeKeyName, string recipePercentualDefaultConstraintTypeKeyName, string rationPercentualDefaultConstraintTypeKeyName)
        {
            // This overload must stay in step with the Formula overload below, so that list
            // formulas and domain formulas get the same default.
            string result = null;
            // Absolute composition is tested first, so a formula that is also percentual takes
            // this branch.
            if (listFormula.HasAbsoluteComposition)
            {
                if (listFormula.FormulateAsConcentrate)
                {
                    // For a concentrate, this setting wins over the sub type. The fallback is
                    // AmountConcentrate, a percentage kind, even though the composition is
                    // absolute.
                    result = rationDefaultConstraintTypeConcentrateKeyName ?? AmountConcentrate.Name;
                }
                else
                {
                    // Only the AbsoluteRecipe sub type reads the recipe setting. Every other
                    // absolute sub type reads the ration setting.
                    var value = (listFormula.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name) ? recipeAbsoluteDefaultConstraintTypeKeyName : rationDefaultConstraintTypeKeyName;
                    // The fallback applies only when the setting is null. An empty string is
                    // returned as it is. For example, with sub type AbsoluteRecipe and a null
                    // recipe setting, the result is Absolute.Name.
                    result = value ?? Absolute.Name; 
                }
            }
            else if (listFormula.IsPercentual)
            {
                // Only the PercentualRecipe sub type reads the recipe setting. Other percentual
                // sub types read the ration setting.
                var value = listFormula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name ? recipePercentualDefaultConstraintTypeKeyName : rationPercentualDefaultConstraintTypeKeyName;
                result = value ?? Amount.Name;
            }

            // A formula that is neither absolute nor percentual gets null, and no setting is
            // consulted.
            return result;
        }
        
        /// <summary>
        /// Get recipe list item default constraint type from user settings.
        /// </summary>
        /// <param name="formula">The formula</param>
        /// <param name="rationDefaultConstraintTypeConcentrateKeyName">The ration default constraint type.</param>
        /// <param name="recipeAbsoluteDefaultConstraintTypeKeyName">The default constraint absolute recipe type.</param>
        /// <param name="rationDefaultConstraintTypeKeyName">The ration default constraint type.</param>
        /// <param name="recipePercentualDefaultConstraintTypeKeyName">The recipe percentual default constraint type.</param>
        /// <param name="rationPercentualDefaultConstraintTypeKeyName">The ration percentual default constraint type.</param>
        /// <returns>
        /// The Constraint Type or null if there is none.
        /// </returns>
        public static string GetDefaultConstraintTypeNameFromUserSettingsForFormula(Formula formula, string rationDefaultConstraintTypeConcentrateKeyName, string recipeAbsoluteDefaultConstraintTypeKeyName, string rationDefaultConstraintTypeKeyName, string recipePercentualDefaultConstraintTypeKeyName, string rationPercentualDefaultConstraintTypeKeyName)
        {
            // The logic is identical to the IListFormula overload above, and both must change
            // together.
            string result = null;
            if (formula.HasAbsoluteComposition)
            {
                if (formula.FormulateAsConcentrate)
                {
                    // The concentrate setting takes precedence over the sub type, with
                    // AmountConcentrate as the fallback when it is null.
                    result = rationDefaultConstraintTypeConcentrateKeyName ?? AmountConcentrate.Name;
                }
                else
                {
                    var value = (formula.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name) ? recipeAbsoluteDefaultConstraintTypeKeyName : rationDefaultConstraintTypeKeyName;
                    // Only a null setting falls back to Absolute.Name.
                    result = value ?? Absolute.Name; 
                }
            }
            else if (formula.IsPercentual)
            {
                var value = formula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name ? recipePercentualDefaultConstraintTypeKeyName : rationPercentualDefaultConstraintTypeKeyName;
                // Only a null setting falls back to Amount.Name.
                result = value ?? Amount.Name;
            }

            // The result is null when the formula has neither an absolute nor a percentual
            // composition.
            return result;
        }
    }
}

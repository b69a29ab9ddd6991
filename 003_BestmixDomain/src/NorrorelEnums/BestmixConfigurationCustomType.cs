/*
 * Declares the named options for custom configuration entries, each a static field with a default
 * display text given by DefaultTranslation. The class derives from NorrorelEnum and exposes a
 * TranslateToken for IHasTranslateToken. Its GetByName and GetAll hide the base versions with new
 * and forward to the base generic methods with this class as the type argument, so callers get
 * typed results.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixConfigurationCustomType : NorrorelEnum, IHasTranslateToken
    {
        #region instances
        
        /// <summary>
        /// Unlike BestmixConstraintSaving and similar lists, these fields are typed as the base
        /// NorrorelEnum, so code reading them gets a NorrorelEnum and must cast to reach members of
        /// this class.
        /// </summary>
        [DefaultTranslation("Production parameters")]
        public static NorrorelEnum ProductionProperties;

        [DefaultTranslation("Functions")]
        public static NorrorelEnum SecurityRoleFunctional;

        [DefaultTranslation("Product compare")]
        public static NorrorelEnum ProductCompare;

        [DefaultTranslation("Recipes equations")]
        public static NorrorelEnum RecipesEquations;

        [DefaultTranslation("Rations equations")]
        public static NorrorelEnum RationsEquations;

        [DefaultTranslation("Premix ingredients")]
        public static NorrorelEnum PremixIngredients;

        [DefaultTranslation("Multiblend project material consumption report")]
        public static NorrorelEnum MultiblendProjectMaterialConsumptionReport;

        [DefaultTranslation("Recipe assign labels")]
        public static NorrorelEnum RecipesAssignLabels;

        [DefaultTranslation("Product masters detail")]
        public static NorrorelEnum ProductMastersDetail;

        [DefaultTranslation("Recipe nutrient deviation")]
        public static NorrorelEnum RecipeNutrientDeviation;

        [DefaultTranslation("Recipe detail")]
        public static NorrorelEnum RecipeDetail;

        #endregion

        #region properties

        /// <summary>
        /// Required by IHasTranslateToken; this class only declares the property and assigns no
        /// value to it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixConfigurationCustomType GetByName(string name)
        {
            // Forwards to the generic base lookup; what comes back for an unknown or null name is
            // decided there, not here.
            return GetByName<BestmixConfigurationCustomType>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixConfigurationCustomType> GetAll()
        {
            // Only the static type of the list is narrowed here; its contents come from the base
            // generic GetAll.
            return GetAll<BestmixConfigurationCustomType>();
        } // GetAll

        #endregion
    } // BestmixConfigurationCustomType
}

/*
 * Lists the kinds of query definition and maps each kind to and from a Bestmix domain type. All
 * comparisons are on the Name string, not on object identity. GetDomainType maps every member,
 * GetForDomainType covers only four domain types and throws for others, and
 * GetDomainTypeForDynamicSelections falls back to Article instead of throwing. The explicit cast
 * to NorrorelDomainType goes through GetDomainType. HasCustomerSpecificFilter and
 * GetAllPossiblePrivateQueryTypes return fixed subsets of the members.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixQueryDefinitionType : NorrorelDomainSubType
    {
        #region Variables

        [DefaultTranslation("Ingredient")]
        public static BestmixQueryDefinitionType IngredientQueryDefinition;

        [DefaultTranslation("Recipe")]
        public static BestmixQueryDefinitionType RecipeQueryDefinition;

        [DefaultTranslation("Used in recipe")]
        public static BestmixQueryDefinitionType UsedInRecipeQueryDefinition;

        [DefaultTranslation("Product")]
        public static BestmixQueryDefinitionType ProductQueryDefinition;

        [DefaultTranslation("Recipe push / pull framework")]
        public static BestmixQueryDefinitionType FormulaPushPullFrameworkQueryDefinition;

        [DefaultTranslation("Ingredient push / pull framework")]
        public static BestmixQueryDefinitionType IngredientPushPullFrameworkQueryDefinition;

        [DefaultTranslation("Compliance framework")]
        public static BestmixQueryDefinitionType ComplianceFrameworkQueryDefinition;

        [DefaultTranslation("Ration")]
        public static BestmixQueryDefinitionType RationQueryDefinition;

        [DefaultTranslation("Recipe workflow")]
        public static BestmixQueryDefinitionType RecipeWorkflowQueryDefintion;

        [DefaultTranslation("Sync configuration")]
        public static BestmixQueryDefinitionType SyncConfigurationQueryDefinition;

        #endregion

        #region Domain Type Members

        /// <summary>
        /// Checks the name against groups of members in order. Each of the ten members falls in
        /// exactly one group: two map to Ingredient, four to Recipe, two to Product, one to Ration
        /// and one to SyncConfiguration. A new member has to be added to one of these groups.
        /// </summary>
        public NorrorelDomainType GetDomainType()
        {
            if (Name == IngredientQueryDefinition.Name ||
                Name == IngredientPushPullFrameworkQueryDefinition.Name)
                return BestmixDomainType.Ingredient;
            if (Name == RecipeQueryDefinition.Name ||
                Name == UsedInRecipeQueryDefinition.Name ||
                Name == FormulaPushPullFrameworkQueryDefinition.Name ||
                Name == RecipeWorkflowQueryDefintion.Name)
                return BestmixDomainType.Recipe;
            if (Name == ProductQueryDefinition.Name ||
                Name == ComplianceFrameworkQueryDefinition.Name)
                return BestmixDomainType.Product;
            if (Name == RationQueryDefinition.Name)
                return BestmixDomainType.Ration;
            if (Name == SyncConfigurationQueryDefinition.Name)
                return BestmixDomainType.SyncConfiguration;

            // This line runs only when an instance's Name matches none of the groups above.
            throw new NotImplementedException("Query definition type " + Name + " is not yet implemented or mapped to its domain!");
        }

        /// <summary>
        /// This is not the inverse of GetDomainType. IngredientPushPullFrameworkQueryDefinition
        /// maps to Ingredient, but Ingredient maps back to IngredientQueryDefinition. Domain type
        /// names other than the four checked here throw NotImplementedException, including
        /// SyncConfiguration and null.
        /// </summary>
        public static BestmixQueryDefinitionType GetForDomainType(string domainTypeName)
        {
            if (domainTypeName == BestmixDomainType.Ingredient.Name)
                return IngredientQueryDefinition;
            if (domainTypeName == BestmixDomainType.Recipe.Name)
                return RecipeQueryDefinition;
            if (domainTypeName == BestmixDomainType.Product.Name)
                return ProductQueryDefinition;
            if(domainTypeName == BestmixDomainType.Ration.Name)
                return RationQueryDefinition;

            // The message names the value that was passed in and this type, which shows which
            // mapping lacks a case.
            throw new NotImplementedException($"Unknown domain type name '{domainTypeName}' for {nameof(BestmixQueryDefinitionType)}!");
        }

        /// <summary>
        /// Only the four base query kinds map to their own domain here. The other six members give
        /// Article. For example, ComplianceFrameworkQueryDefinition gives Article here, while
        /// GetDomainType gives Product for it.
        /// </summary>
        public NorrorelDomainType GetDomainTypeForDynamicSelections()
        {
            if (Name == IngredientQueryDefinition.Name)
                return BestmixDomainType.Ingredient;
            if (Name == RecipeQueryDefinition.Name)
                return BestmixDomainType.Recipe;
            if (Name == ProductQueryDefinition.Name)
                return BestmixDomainType.Product;
            if (Name == RationQueryDefinition.Name)
                return BestmixDomainType.Ration;

            return BestmixDomainType.Article;
        }

        /// <summary>
        /// Lets callers write (NorrorelDomainType)queryType. The result is the same as calling
        /// GetDomainType.
        /// </summary>
        public static explicit operator NorrorelDomainType(BestmixQueryDefinitionType queryDefinitionType)
        {
            // A null argument throws NotImplementedException here and not ArgumentNullException.
            // The guard runs before the Name comparisons in GetDomainType would be reached.
            if (queryDefinitionType == null)
                throw new NotImplementedException($"Query definition type cannot be null. Forgot to add new member in this enum?");

            return queryDefinitionType.GetDomainType();
        }

        #region Customer specific constraint config
        /// <summary>
        /// Returns true for five members: the ingredient, ingredient push/pull, recipe,
        /// used-in-recipe and recipe workflow kinds. Product, ration, compliance, recipe push/pull
        /// and sync configuration give false.
        /// </summary>
        public static bool HasCustomerSpecificFilter(BestmixQueryDefinitionType queryDefinitionType)
        {
            // The array is built fresh on every call from the members' current Name values.
            var allowedEntities = new[]
            {
                IngredientQueryDefinition.Name,
                IngredientPushPullFrameworkQueryDefinition.Name,
                RecipeQueryDefinition.Name,
                UsedInRecipeQueryDefinition.Name,
                RecipeWorkflowQueryDefintion.Name };

            // Compares with the string equality operator, so the match is ordinal and
            // case-sensitive. A null argument throws NullReferenceException, because the array is
            // never empty and the lambda always reads its Name.
            return Array.Exists(allowedEntities, A => A == queryDefinitionType.Name);
        }
        #endregion
        #endregion

        #region NorrorelEnum Members

        public new static BestmixQueryDefinitionType GetByName(string name)
        {
            return (BestmixQueryDefinitionType)GetByName<BestmixQueryDefinitionType>(name);
        }

        public static List<BestmixQueryDefinitionType> GetAllPossiblePrivateQueryTypes()
        {
            // Returns a new list on each call, so a caller can change it without affecting other
            // callers. Push/pull, compliance, ration, workflow and sync kinds are not in it.
            return new List<BestmixQueryDefinitionType>
            {
                IngredientQueryDefinition,
                RecipeQueryDefinition,
                UsedInRecipeQueryDefinition,
                ProductQueryDefinition
            };
        }

        public static List<BestmixQueryDefinitionType> GetAll()
        {
            // Unlike GetAll in the result type, this returns members in whatever order the base
            // method yields, with no sorting.
            return GetAll<BestmixQueryDefinitionType>();
        }

        #endregion
    }
}

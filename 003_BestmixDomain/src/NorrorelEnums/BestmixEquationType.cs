/*
 * Defines the equation subtypes and translates each one to the domain type it belongs to. Two
 * routines hold the same mapping: ConvertToDomainType works from an instance's Name, and
 * GetDomainTypeForEquationTypeName works from a raw name string. Both walk the same chain of name
 * comparisons and throw NotImplementedException when nothing matches, so a new equation type needs
 * a branch in each.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix equation type.
    /// </summary>
    public class BestmixEquationType : NorrorelDomainSubType
    {
        [DefaultTranslation("Ingredient")]
        [ImageName("Equation")]
        public static BestmixEquationType IngredientEquation;

        [DefaultTranslation("Recipe")]
        [ImageName("Equation")]
        public static BestmixEquationType RecipeEquation;

        /// <summary>
        /// Ration, RationProject, ProductionOrder and Label equations carry a RequiredFeature
        /// attribute naming a feature; the other five carry none.
        /// </summary>
        [DefaultTranslation("Ration")]
        [ImageName("Equation")]
        [RequiredFeature("Feed")]
        public static BestmixEquationType RationEquation;

        [DefaultTranslation("Recipe project")]
        [ImageName("Equation")]
        public static BestmixEquationType RecipeProjectEquation;

        [DefaultTranslation("Ration project")]
        [ImageName("Equation")]
        [RequiredFeature("Feed")]
        public static BestmixEquationType RationProjectEquation;

        [DefaultTranslation("Production order")]
        [RequiredFeature("Procision")]
        [ImageName("Equation")]
        public static BestmixEquationType ProductionOrderEquation;
 

        [DefaultTranslation("Label")]
        [ImageName("Equation")]
        [RequiredFeature("ManageDeclaration")]
        public static BestmixEquationType LabelEquation;

        /// <summary>
        /// RecipePriceCalculation and RecipeInMultiblend have no domain type of their own; both
        /// mappings send them to Recipe.
        /// </summary>
        [DefaultTranslation("Recipe price calculation")]
        [ImageName("Equation")]
        public static BestmixEquationType RecipePriceCalculation;

        [DefaultTranslation("Recipe in multiblend")]
        [ImageName("Equation")]
        public static BestmixEquationType RecipeInMultiblend;

        /// <summary>
        /// Returns the domain type for this instance by comparing its Name with each field's Name
        /// in turn; each of the nine fields declared above has a branch, so the final throw is
        /// reached only for a name outside them.
        /// </summary>
        public NorrorelDomainType ConvertToDomainType()
        {
            if (Name == IngredientEquation.Name)
            {
                return BestmixDomainType.Ingredient;
            }
            
            // LabelEquation maps to the Product domain type, not to a label-specific one.
            if (Name == LabelEquation.Name)
            {
                return BestmixDomainType.Product;
            }
                        
            // Three equation types share the Recipe domain type; for example, an instance named
            // like RecipeInMultiblend fails the first two checks and returns Recipe here.
            if (Name == RecipeEquation.Name || Name == RecipePriceCalculation.Name || Name == RecipeInMultiblend.Name)
            {
                return BestmixDomainType.Recipe;
            }
            
            if (Name == RationEquation.Name)
            {
                return BestmixDomainType.Ration;
            }

            if (Name == RecipeProjectEquation.Name)
            {
                return BestmixDomainType.RecipeProject;
            }

            if (Name == RationProjectEquation.Name)
            {
                return BestmixDomainType.RationProject;
            }

            if (Name == ProductionOrderEquation.Name)
            {
                return BestmixDomainType.ProductionOrder;
            }

            throw new NotImplementedException("Equation type " + this.Name + " is not yet implemented!");
        }

        /// <summary>
        /// Static twin of ConvertToDomainType for callers that hold only a name string; the
        /// comparisons are ordinal and case-sensitive, so a name with different casing does not
        /// match.
        /// </summary>
        public static NorrorelDomainType GetDomainTypeForEquationTypeName(string typeName)
        {
            if (typeName == IngredientEquation.Name)
            {
                return BestmixDomainType.Ingredient;
            }

            if (typeName == LabelEquation.Name)
            {
                return BestmixDomainType.Product;
            }

            if (typeName == RecipeEquation.Name || typeName == RecipePriceCalculation.Name || typeName == RecipeInMultiblend.Name)
            {
                return BestmixDomainType.Recipe;
            }

            if (typeName == RationEquation.Name)
            {
                return BestmixDomainType.Ration;
            }

            if (typeName == RecipeProjectEquation.Name)
            {
                return BestmixDomainType.RecipeProject;
            }

            if (typeName == RationProjectEquation.Name)
            {
                return BestmixDomainType.RationProject;
            }

            if (typeName == ProductionOrderEquation.Name)
            {
                return BestmixDomainType.ProductionOrder;
            }

            // A null or unknown typeName falls through every check and ends here, with the name
            // included in the message.
            throw new NotImplementedException("Equation type " + typeName + " is not yet implemented!");
        }

        /// <summary>
        /// Gets the <see cref="BestmixEquationType"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static BestmixEquationType GetByName(string name) => GetByName<BestmixEquationType>(name);

        /// <summary>
        /// Gets all <see cref="BestmixEquationType"/> instances.
        /// </summary>
        public static List<BestmixEquationType> GetAll() => GetAll<BestmixEquationType>();
    }
}

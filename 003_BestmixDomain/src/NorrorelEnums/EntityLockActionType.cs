/*
 * Names the kinds of action for which an entity is locked, as framework-enum values with English
 * default translations, and maps domain objects onto the matching value. The mapping methods check
 * the runtime type of a formula or project, or the name of a composition state, and return the
 * Recipe, Ration or project-specific value. Most of them throw ArgumentOutOfRangeException when
 * the input matches no case, while ManagingSubRecipe falls back to a formula-wide value. GetByName
 * and GetAll forward to the generic base helpers with this type.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.NorrorelEnums
{
    public class EntityLockActionType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Editing recipe")]
        public static EntityLockActionType EditingRecipe;
        [DefaultTranslation("Editing ration")]
        public static EntityLockActionType EditingRation;
        [DefaultTranslation("Editing project")]
        public static EntityLockActionType EditingProject;
        [DefaultTranslation("Setting reference")]
        public static EntityLockActionType SettingReference;
        [DefaultTranslation("Resetting reference")]
        public static EntityLockActionType ResettingReference;
        [DefaultTranslation("Batch processing")]
        public static EntityLockActionType BatchProcessing;
        [DefaultTranslation("Creating recipe")]
        public static EntityLockActionType CreatingRecipe;
        [DefaultTranslation("Creating ration")]
        public static EntityLockActionType CreatingRation;
        [DefaultTranslation("Copying item(s)")]
        public static EntityLockActionType CopyingItems;
        [DefaultTranslation("Deleting item(s)")]
        public static EntityLockActionType DeletingItems;
        [DefaultTranslation("Selecting items(s)")]
        public static EntityLockActionType SelectingItems;
        [DefaultTranslation("Replacing material")]
        public static EntityLockActionType ReplacingMaterial;
        [DefaultTranslation("Adding material to recipe")]
        public static EntityLockActionType AddingMaterialToRecipe;
        [DefaultTranslation("Adding material to ration")]
        public static EntityLockActionType AddingMaterialToRation;
        [DefaultTranslation("Managing sub recipes in formula")]
        public static EntityLockActionType ManagingSubRecipeInFormula;
        [DefaultTranslation("Managing sub recipes in recipe")]
        public static EntityLockActionType ManagingSubRecipeInRecipe;
        [DefaultTranslation("Managing sub recipes in ration")]
        public static EntityLockActionType ManagingSubRecipeInRation;
        [DefaultTranslation("Updating concentrate recipe in ration")]
        public static EntityLockActionType UpdatingConcentrateRecipeInRation;
        [DefaultTranslation("Post processing")]
        public static EntityLockActionType PostProcessing;
        [DefaultTranslation("Adding recipe to project")]
        public static EntityLockActionType AddingRecipeToProject;
        [DefaultTranslation("Adding ration to project")]
        public static EntityLockActionType AddingRationToProject;
        [DefaultTranslation("Optimizing project")]
        public static EntityLockActionType OptimizingProject;
        [DefaultTranslation("Change folder")]
        public static EntityLockActionType ChangeFolder;
        [DefaultTranslation("Change to optimizable recipe")]
        public static EntityLockActionType ChangeToOptimizableRecipe;
        [DefaultTranslation("Change to manual recipe")]
        public static EntityLockActionType ChangeToManualRecipe;
        [DefaultTranslation("Updating recipe via product substitution")]
        public static EntityLockActionType UpdatingRecipeViaProductSubstitution;
        [DefaultTranslation("Setting price overlay")]
        public static EntityLockActionType SettingOverlayPrice;
        [DefaultTranslation("Pushing framework recipe")]
        public static EntityLockActionType PushingFrameworkRecipe;
        [DefaultTranslation("Multiblend batch processing")]
        public static EntityLockActionType MultiblendBatchProcessing;
        [DefaultTranslation("Refreshing recipe")]
        public static EntityLockActionType RefreshingRecipe;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Uses a type pattern on the runtime formula: a Recipe yields EditingRecipe and a Ration
        /// yields EditingRation. Null matches no type pattern, so it reaches default and throws
        /// ArgumentOutOfRangeException, as does any other Formula subtype.
        /// </summary>
        public static EntityLockActionType Editing(Formula formula)
        {
            switch (formula)
            {
                case Recipe _:
                    return EditingRecipe;
                case Ration _:
                    return EditingRation;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same dispatch as Editing but for creation: Recipe gives CreatingRecipe and Ration gives
        /// CreatingRation, while null or any other subtype throws ArgumentOutOfRangeException.
        /// </summary>
        public static EntityLockActionType Creating(Formula formula)
        {
            switch (formula)
            {
                case Recipe _:
                    return CreatingRecipe;
                case Ration _:
                    return CreatingRation;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Dispatches on the project's runtime type instead of a formula's: RecipeProject gives
        /// AddingRecipeToProject and RationProject gives AddingRationToProject, while null or any
        /// other FormulaProject subtype throws ArgumentOutOfRangeException.
        /// </summary>
        public static EntityLockActionType AddingToProject(FormulaProject project)
        {
            switch (project)
            {
                case RecipeProject _:
                    return AddingRecipeToProject;
                case RationProject _:
                    return AddingRationToProject;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Recipe maps to AddingMaterialToRecipe and Ration to AddingMaterialToRation; every other
        /// input, null included, throws ArgumentOutOfRangeException.
        /// </summary>
        public static EntityLockActionType AddingMaterial(Formula formula)
        {
            switch (formula)
            {
                case Recipe _:
                    return AddingMaterialToRecipe;
                case Ration _:
                    return AddingMaterialToRation;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unlike the sibling mappers this one never throws: anything that is neither Recipe nor
        /// Ration, including null, returns the general ManagingSubRecipeInFormula value.
        /// </summary>
        public static EntityLockActionType ManagingSubRecipe(Formula formula)
        {
            switch (formula)
            {
                case Recipe _:
                    return ManagingSubRecipeInRecipe;
                case Ration _:
                    return ManagingSubRecipeInRation;
                default:
                    return ManagingSubRecipeInFormula;
            }
        }

        /// <summary>
        /// Forwards to the generic base lookup with this type, so the caller receives an
        /// EntityLockActionType without a cast.
        /// </summary>
        public static EntityLockActionType GetByName(string name)
        {
            return GetByName<EntityLockActionType>(name);
        }

        /// <summary>
        /// Typed counterpart of the base GetAll, returning the values as a list of this type.
        /// </summary>
        public static List<EntityLockActionType> GetAll()
        {
            return GetAll<EntityLockActionType>();
        }

        /// <summary>
        /// Chooses by the state's Name with an exact, case-sensitive string match: a state named
        /// "Free" returns ChangeToOptimizableRecipe and one named "Manual" returns
        /// ChangeToManualRecipe. Any other name, or a null Name, falls to default and throws
        /// ArgumentOutOfRangeException. A null state fails earlier, with a NullReferenceException
        /// when Name is read.
        /// </summary>
        public static EntityLockActionType ChangingCompositionStateInc(BestmixFormulaCompositionState compositionState)
        {
            switch (compositionState.Name)
            {
                case "Free":
                    return EntityLockActionType.ChangeToOptimizableRecipe;
                case "Manual":
                    return EntityLockActionType.ChangeToManualRecipe;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

/*
 * Holds the three actions for a sub recipe, create, replace or no action, with typed lookup
 * wrappers over the generic NorrorelEnum helpers.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {
    public class ReplaceSubRecipeAction : NorrorelEnum, IHasTranslateToken {
        #region TranslateToken
        /// <summary>
        /// IHasTranslateToken requires this property; it is a plain settable property with no logic
        /// here.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        [DefaultTranslation("Create")]
        public static ReplaceSubRecipeAction Create;

        [DefaultTranslation("Replace")]
        public static ReplaceSubRecipeAction Replace;

        [DefaultTranslation("No action")]
        public static ReplaceSubRecipeAction NoAction;

        public new static ReplaceSubRecipeAction GetByName(string name) {
            return NorrorelEnum.GetByName<ReplaceSubRecipeAction>(name);
        }

        /// <summary>
        /// Hides the inherited GetAll so callers get a list already typed to this class.
        /// </summary>
        public new static List<ReplaceSubRecipeAction> GetAll() {
            return NorrorelEnum.GetAll<ReplaceSubRecipeAction>();
        }
    }
}

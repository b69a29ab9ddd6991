/*
 * Lists the actions that can be switched on for a status setting, as a translatable NorrorelEnum.
 * Besides typed GetByName and GetAll wrappers, it offers a fixed subset of the three recipe
 * version actions.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {
    public class StatusSettingAction : NorrorelEnum, IHasTranslateToken {

        #region TranslateToken
        /// <summary>
        /// IHasTranslateToken requires this property; it is a plain settable property with no logic
        /// here.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        [DefaultTranslation("Post processing")]
        public static StatusSettingAction PostProcessing;

        [DefaultTranslation("Create label")]
        public static StatusSettingAction CreateLabel;

        [DefaultTranslation("Print item report")]
        public static StatusSettingAction PrintItemReport;

        [DefaultTranslation("Export recipe")]
        public static StatusSettingAction ExportRecipe;

        [DefaultTranslation("Create new version")]
        public static StatusSettingAction CreateNewVersion;

        [DefaultTranslation("Save as default version")]
        public static StatusSettingAction SaveAsDefaultVersion;

        [DefaultTranslation("Version information required")]
        public static StatusSettingAction VersionInformationRequired;

        /// <summary>
        /// The field name IgnoreStatusPermissionForWorkflow differs from its caption, which
        /// describes approving, rejecting or proceeding with only read permission on the recipe
        /// because of its status.
        /// </summary>
        [DefaultTranslation("Approve/reject/proceed when having read permission on recipe due to status")]
        public static StatusSettingAction IgnoreStatusPermissionForWorkflow;

        [DefaultTranslation("Copy to sites")]
        public static StatusSettingAction CopyToSites;

        public new static StatusSettingAction GetByName(string name) {
            return NorrorelEnum.GetByName<StatusSettingAction>(name);
        }

        public new static List<StatusSettingAction> GetAll() {
            return NorrorelEnum.GetAll<StatusSettingAction>();
        }

        /// <summary>
        /// Builds a new list on every call, holding three values in this order: create new version,
        /// save as default version and version information required. A caller can change the
        /// returned list without affecting other callers. Values added to the class later do not
        /// appear here unless they are added to this list.
        /// </summary>
        public static List<StatusSettingAction> GetRecipeVersionActions() {
            return new List<StatusSettingAction> { CreateNewVersion, SaveAsDefaultVersion, VersionInformationRequired };
        }
    }

}

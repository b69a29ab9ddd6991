/*
 * Answers, per action, whether an item's current status permits it, by looking in that status's
 * settings for an entry whose action name equals the name of the matching StatusSettingAction.
 * Every public check hands the lookup to the private HasStatusSetting. Seven of them first grant
 * the action outright when the status id is -1. The version-information and workflow-permission
 * checks have no such shortcut and always consult the settings.
 */
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Checks whether the status of an item allows a given action.
    /// Most checks allow the action when the status id is -1.
    /// </summary>
    public static class StatusSettingsHelper
    {
        public static bool CanExecutePostProcessing(this IHasStatus recipe)
        {
            // A null StatusId becomes 0 here, not -1, so an item without a status id still goes
            // through the settings lookup.
            if (recipe.StatusId.GetValueOrDefault() == -1) { return true; }

            return HasStatusSetting(recipe, StatusSettingAction.PostProcessing.Name);
        }

        public static bool CanGenerateLabels(this IHasStatus recipe)
        {
            if (recipe.StatusId.GetValueOrDefault() == -1) { return true; }

            return HasStatusSetting(recipe, StatusSettingAction.CreateLabel.Name);
        }

        public static bool CanPrintItemReport(this IHasStatus recipe)
        {
            if (recipe.StatusId.GetValueOrDefault() == -1) { return true; }

            return HasStatusSetting(recipe, StatusSettingAction.PrintItemReport.Name);
        }

        public static bool CanExportRecipe(this IHasStatus recipe)
        {
            if (recipe.StatusId.GetValueOrDefault() == -1) { return true; }

            return HasStatusSetting(recipe, StatusSettingAction.ExportRecipe.Name);
        }

        public static bool CanCreateNewVersion(this IHasStatus recipe)
        {
            if (recipe.StatusId.GetValueOrDefault() == -1) { return true; }

            return HasStatusSetting(recipe, StatusSettingAction.CreateNewVersion.Name);
        }

        public static bool CanSaveDefaultVersion(this IHasStatus recipe)
        {
            if (recipe.StatusId.GetValueOrDefault() == -1) { return true; }

            return HasStatusSetting(recipe, StatusSettingAction.SaveAsDefaultVersion.Name);
        }

        public static bool CanVersionInformationBeRequired(this IHasStatus recipe)
        {
            // There is no -1 shortcut here, so with status id -1 the answer still depends on
            // whether the status lists this action.
            return HasStatusSetting(recipe, StatusSettingAction.VersionInformationRequired.Name);
        }

        public static bool CanIgnoreStatusPermissionForWorkflow(this IHasStatus recipe)
        {
            return HasStatusSetting(recipe, StatusSettingAction.IgnoreStatusPermissionForWorkflow.Name);
        }

        public static bool CanCopyToSites(this IHasStatus recipe)
        {
            if (recipe.StatusId.GetValueOrDefault() == -1) { return true; }

            return HasStatusSetting(recipe, StatusSettingAction.CopyToSites.Name);
        }

        /// <summary>
        /// Requires recipe.Status to be non-null, because its StatusSettings are read without a
        /// null check. A null settings collection means no action is allowed. The name comparison
        /// is exact and case-sensitive, and one matching entry among duplicates is enough.
        /// </summary>
        private static bool HasStatusSetting(IHasStatus recipe, string actionName)
        {
            var statusSettings = recipe.Status.StatusSettings;
            if (statusSettings == null) { return false; }

            return statusSettings.Any(x => x.ActionName == actionName);
        }
    }
}

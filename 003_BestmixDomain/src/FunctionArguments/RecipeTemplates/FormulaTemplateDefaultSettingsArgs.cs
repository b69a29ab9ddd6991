/*
 * Carries default tab, composition grid, analysis grid and intermediate screen settings, plus a
 * list of template domain keys, as one function argument. Each value sits in a public settable
 * property, and the full constructor only copies the references in.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.RecipeTemplates
{
    /// <summary>
    /// Argument used for setting the default tab and grid values of a recipe/raw material general supplier.
    /// </summary>
    public class FormulaTemplateDefaultSettingsArgs : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves every property null, so a caller using this constructor must assign each setting
        /// it needs before the argument is used.
        /// </summary>
        public FormulaTemplateDefaultSettingsArgs()
        {
        }

        public FormulaTemplateDefaultSettingsArgs(
            TabSettingCollection defaultTabSettings,
            GridColumnSettingCollection defaultCompositionSettings,
            GridColumnSettingCollection defaultAnalysisSettings,
            FormPropertySettingCollection defaultIntermediateScreenSettings,
            List<NorrorelTypedId> templateDomainKeys)
        {
            // The collections are stored by reference, not copied, so later changes the caller
            // makes to them show through this argument.
            DefaultTabSettings = defaultTabSettings;
            DefaultCompositionSettings = defaultCompositionSettings;
            DefaultAnalysisSettings = defaultAnalysisSettings;
            DefaultIntermediateScreenSettings = defaultIntermediateScreenSettings;
            TemplateDomainKeys = templateDomainKeys;
        }

        public TabSettingCollection DefaultTabSettings { get; set; }

        public GridColumnSettingCollection DefaultCompositionSettings { get; set; }

        public GridColumnSettingCollection DefaultAnalysisSettings { get; set; }

        public FormPropertySettingCollection DefaultIntermediateScreenSettings { get; set; }

        public List<NorrorelTypedId> TemplateDomainKeys { get; set; }
    }
}

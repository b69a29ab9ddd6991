/*
 * Describes one recipe-to-dimension copy candidate, built entirely in the constructor from a
 * source recipe, a target dimension and the two settings objects that carry error and warning
 * names. The constructor resolves site, animal type and template from the recipe's ids and turns
 * the combined error and warning names into translate tokens. It derives the tooltip and image
 * once, and because every property is get-only the row does not change after construction.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingCopyToDimensionRow : OverwritableObjectWithListObjects
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sourceRecipe"></param>
        /// <param name="targetDimension"></param>
        /// <param name="sourceRecipeSetting"></param>
        /// <param name="targetDimensionSetting"></param>
        public BatchProcessingCopyToDimensionRow(
            ListRecipe sourceRecipe,
            ListDimension targetDimension,
            FormulaCopyDimensionsRecipeSettings sourceRecipeSetting,
            FormulaCopyDimensionsTargetDimensionSetting targetDimensionSetting)
        {
            SourceRecipe = sourceRecipe;
            TargetDimension = targetDimension;
            SourceRecipeSetting = sourceRecipeSetting;
            TargetDimensionSetting = targetDimensionSetting;
            // sourceRecipe is dereferenced here, so it must not be null; both settings objects are
            // dereferenced the same way below.
            Site = GetListObject<ListSite>(sourceRecipe.SiteId);
            AnimalType = GetListObject<ListAnimalType>(sourceRecipe.AnimalTypeId);
            FormulaTemplate = GetListObject<ListRecipeTemplate>(sourceRecipe.TemplateId);
            // Source errors come before target errors, and each name is resolved to its token by
            // name.
            Errors = sourceRecipeSetting.Errors.Concat(targetDimensionSetting.Errors).Select(NorrorelTranslateToken.GetByName).ToList();
            Warnings = sourceRecipeSetting.Warnings.Concat(targetDimensionSetting.Warnings).Select(NorrorelTranslateToken.GetByName).ToList();
            // Errors take priority over warnings: with one error and two warnings, the tooltip
            // shows only the error text and the image is Cancel. With no errors but some warnings,
            // the warnings are joined one per line and the image is WarningColor. With neither,
            // the row shows the can-be-copied label and Ok.
            ToolTip = Errors.Any() ? string.Join("\n", Errors.Select(x => x.TokenTranslatedValue)) : Warnings.Any() ? string.Join("\n", Warnings.Select(x => x.TokenTranslatedValue)) : (string)BestmixToken.UiLabel_CopyToDimension_CanBeCopied;
            Image = Errors.Any() ? NorrorelImage.Cancel : Warnings.Any() ? NorrorelImage.WarningColor : NorrorelImage.Ok;
        }

        public ListRecipe SourceRecipe { get; }
        public ListDimension TargetDimension { get; }
        public FormulaCopyDimensionsRecipeSettings SourceRecipeSetting { get; }
        public FormulaCopyDimensionsTargetDimensionSetting TargetDimensionSetting { get; }
        public ListSite Site { get; }
        public ListAnimalType AnimalType { get; }
        public IListFormulaTemplate FormulaTemplate { get; }
        public System.Collections.Generic.List<NorrorelTranslateToken> Errors { get; }
        public System.Collections.Generic.List<NorrorelTranslateToken> Warnings { get; }
        public NorrorelImage Image { get; }
        public string ToolTip { get; }
    }
}

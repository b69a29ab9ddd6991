/*
 * Describes copying a customer-specific recipe cluster to a new general recipe: the source recipe
 * id, whether the copy is selective or goes to a new version, and the selected formula items.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    /// <summary>
    /// Argument used for <see cref="NorrorelEntryPoints.Recipe_CopyCustomerSpecificClusterToNewGeneral"/>.
    /// </summary>
    public class RecipeCopyCustomerSpecificClusterToNewGeneralArg : CustomFunctionArgument
    {
        public RecipeCopyCustomerSpecificClusterToNewGeneralArg(
            int sourceRecipeId,
            bool isSelectiveCopy,
            bool isCopyToNewVersion,
            List<FormulaSelectionItem> selectionItems)
        {
            SourceRecipeId = sourceRecipeId;
            IsSelectiveCopy = isSelectiveCopy;
            IsCopyToNewVersion = isCopyToNewVersion;
            SelectionItems = selectionItems;
        }

        /// <summary>
        /// Get-only properties are fixed by the constructor, but anyone holding the SelectionItems
        /// list can still change its contents.
        /// </summary>
        public int SourceRecipeId { get; }

        public bool IsSelectiveCopy { get; }

        public bool IsCopyToNewVersion { get; }

        public List<FormulaSelectionItem> SelectionItems { get; }
    }
}

/*
 * Holds options for selecting products from the selected recipes: whether to check update
 * permissions, whether to update the working copy, and how many versions to take.
 */
using Norrorel.Framework.Core;

using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    public class SelectProductsBasedOnSelectedRecipesArg : CustomFunctionArgument
    {
        /// <summary>
        /// amountOfVersions defaults to 1 when the caller leaves it out.
        /// </summary>
        public SelectProductsBasedOnSelectedRecipesArg(bool checkUpdatePermissions, bool updateWorkingCopy, int amountOfVersions = 1)
        {
            CheckUpdatePermissions = checkUpdatePermissions;
            UpdateWorkingCopy = updateWorkingCopy;
            AmountOfVersions = amountOfVersions;
        }

        public bool CheckUpdatePermissions { get; set; }

        public bool UpdateWorkingCopy { get; set; }

        public int AmountOfVersions { get; set; }
    }
}

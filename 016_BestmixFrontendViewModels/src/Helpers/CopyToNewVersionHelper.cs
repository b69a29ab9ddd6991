/*
 * Asks the backend for the highest existing version of a recipe with the same code, site and
 * customer. It then sets the target recipe's version to one above that, and takes over the
 * returned master guid. When a copy argument is given, it is marked as a copy to a new version
 * whenever an earlier version exists.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ApiFunctions;

namespace Bestmix.Frontend.ViewModels.Helpers
{
public class CopyToNewVersionHelper
{
    public static async Task SetNextRecipeVersion(ViewModelBase parent, Recipe targetRecipe, CopyRecipeArgument copyArg)
    {
            var arg = new GetLatestVersionForRecipeArg
            {
                Code = targetRecipe.Code,
                SiteId = targetRecipe.SiteId,
                CustomerId = targetRecipe.CustomerId,
            };
            var result = (await parent.ExecuteFunction(ApiFunction.GetLatestVersionForRecipe, new Recipe(), arg))
                .Result.Json.FromJson<(int? maxVersion, Guid? masterGuid)>();
            int? maxVersion = result.maxVersion;
            Guid? masterGuid = result.masterGuid;
            // Markera tydligt om detta är ny version (copy to next version)
            if (copyArg != null)
                copyArg.IsCopyToNewVersion = maxVersion.HasValue;

            // For example, a latest version of 3 gives 4, and no existing version gives 1.
            targetRecipe.Version = (maxVersion ?? 0) + 1;
            // Without a returned master guid, the recipe keeps whatever FormulaMasterGuid it
            // already had.
            if (masterGuid.HasValue)
                targetRecipe.FormulaMasterGuid = masterGuid;
    }
}
}

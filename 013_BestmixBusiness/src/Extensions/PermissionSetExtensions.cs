/*
 * Adds a licence check to PermissionSet that reports whether its Features contain any of five
 * fixed CalveTix feature names. The caller chooses the outcome when none is present: return false,
 * or throw a security-coded exception with a message for the user.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Linq;

namespace Bestmix.Business.Extensions
{
    public static class PermissionSetExtensions
    {
        /// <summary>
        /// Licence feature names that count as CalveTix features. Having any one of them is
        /// enough.
        /// </summary>
        private static readonly string[] s_calveTixFeatures = new string[] {  
            BestmixFeature.CalveTixEssential.Name,
            BestmixFeature.CalveTixFeedonly.Name,
            BestmixFeature.CalveTixLCIADairy.Name,
            BestmixFeature.CalveTixLCIAPigs.Name,
            BestmixFeature.CalveTixLCIAPoultry.Name,
        };
        /// <summary>
        /// Each listed name is tested with Contains on the permission set's features, stopping at
        /// the first match. With an empty feature list the result is false. The default for
        /// throwExceptionIfNoPermission returns false quietly. Passing true turns a false result
        /// into a NorrorelException with the Security code, so nothing is returned in that case.
        /// </summary>
        public static bool HasAnyCalveTixFeature(this PermissionSet permissionSet, bool throwExceptionIfNoPermission = false)
        {
            bool hasCalveTixFeature = s_calveTixFeatures.Any(x => permissionSet.Features.Contains(x));

            if (!hasCalveTixFeature && throwExceptionIfNoPermission)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security,
                    "You are currently working with a license which does not support any CalveTix features. \nPlease contact your system administrator for help.");
            }

            return hasCalveTixFeature;
        }
    }
}

/*
 * Describes a user data update: whether the user name or subscription changed, whether the user is
 * being reactivated, and which option names were added and removed.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.User
{
    public class UpdateUserDataArg : CustomFunctionArgument
    {
        /// <summary>
        /// This parameterless constructor leaves both flags false and both option lists null.
        /// </summary>
        public UpdateUserDataArg()
        {
        }

        public UpdateUserDataArg(bool updateUserNameOrSubscription, bool isReactivating, List<string> addedOptions, List<string> removedOptions)
        {
            UpdateUserNameOrSubscription = updateUserNameOrSubscription;
            IsReactivating = isReactivating;
            AddedOptions = addedOptions;
            RemovedOptions = removedOptions;
        }

        public bool UpdateUserNameOrSubscription { get; set; }
        public bool IsReactivating { get; set; }

        public List<string> AddedOptions { get; set; }

        public List<string> RemovedOptions { get; set; }
    }
}

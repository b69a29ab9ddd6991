/*
 * Function argument carrying one user's email address.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.User
{
    public class UserArgs : CustomFunctionArgument
    {
        public string UserEmail { get; set; }
    }
}

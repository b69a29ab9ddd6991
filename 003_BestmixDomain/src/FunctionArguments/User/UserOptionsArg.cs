/*
 * Carries a user's option names and base option names. Only the constructor sets them, and it
 * stores both lists as passed.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.User
{
    public class UserOptionsArg : CustomFunctionArgument
    {
        public UserOptionsArg(List<string> userOptions, List<string> userBaseOptions)
        {
            UserOptions = userOptions;
            UserBaseOptions = userBaseOptions;
        }

        public List<string> UserOptions { get; private set; }
        public List<string> UserBaseOptions { get; private set; }
    }
}

/*
 * Carries a list of (name, optional id) foreign key pairs for a configuration settings blob.
 */
using System;
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    public class SetConfigurationSettingsBlobForeignKeysArg : CustomFunctionArgument
    {
        public SetConfigurationSettingsBlobForeignKeysArg(List<Tuple<string, int?>> foreignKeys)
        {
            ForeignKeys = foreignKeys;
        }

        /// <summary>
        /// Each tuple pairs a string with an int? id, so an entry can carry a name with no id.
        /// </summary>
        public List<Tuple<string, int?>> ForeignKeys { get; set; }
    }
}

/*
 * Names an enum and carries two optional boolean settings, ApplyNST and DefaultValue, for setting
 * a configuration composed type.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    public class SetConfigurationComposedTypeArg: CustomFunctionArgument
    {
        /// <summary>
        /// defaultValue is optional and defaults to null. applyNst must be passed, but it may also
        /// be null.
        /// </summary>
        public SetConfigurationComposedTypeArg(string enumName, bool? applyNst, bool? defaultValue = null)
        {
            EnumName = enumName;
            ApplyNST = applyNst;
            DefaultValue = defaultValue;
        }

        public string EnumName { get; }

        public bool? ApplyNST { get; }

        public bool? DefaultValue { get; }
    }
}

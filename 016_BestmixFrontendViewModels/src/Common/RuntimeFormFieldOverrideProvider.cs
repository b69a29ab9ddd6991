/*
 * Replaces form field settings at run time by key, using a dictionary built once from the given
 * definitions. TryOverride returns the matching definition applied to the original setting, or
 * false with a null result when no definition has that key.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed class RuntimeFormFieldOverrideProvider : IRuntimeFormFieldSettingOverrideProvider
    {
        private readonly Dictionary<BestmixFormFieldKey, RuntimeFieldOverrideDefinition> _map;

        public RuntimeFormFieldOverrideProvider(IEnumerable<RuntimeFieldOverrideDefinition> overrides) =>
            _map = overrides.ToDictionary(x => x.Key);

        public bool TryOverride(
            BestmixFormFieldKey key,
            FormFieldSettingAttribute original,
            out FormFieldSettingAttribute overridden)
        {
            if (_map.TryGetValue(key, out var definition))
            {
                overridden = definition.Apply(original);
                return true;
            }

            overridden = null;
            return false;
        }
    }
}

/*
 * Picks the application setting keys a formula template uses for a given domain type; batch weight
 * is the only key. Instances come only from GetSettingsForDomainType, which matches the type's
 * Name string against the Recipe and Ration types. Both types map to the same batch weight key,
 * and any other type throws NotImplementedException.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using System;

namespace Bestmix.Domain.Dtos.FormulaTemplates
{
    public class FormulaTemplateApplicationSettings
    {
        public NorrorelApplicationSettingKey BatchWeight { get; }

        private FormulaTemplateApplicationSettings(
            NorrorelApplicationSettingKey batchWeight
        )
        {
            BatchWeight = batchWeight;
        }

        public static FormulaTemplateApplicationSettings GetSettingsForDomainType(NorrorelDomainType type)
        {
            // The match is on the Name string, so any domain type object with the same name maps
            // the same way.
            if (type.Name == BestmixDomainType.Recipe.Name)
            {
                return new FormulaTemplateApplicationSettings(
                    BestmixApplicationSettingKey.BatchWeight
                );
            }
            else if (type.Name == BestmixDomainType.Ration.Name)
            {
                return new FormulaTemplateApplicationSettings(
                    BestmixApplicationSettingKey.BatchWeight
                );
            }
            else
            {
                throw new NotImplementedException("This subtype has no corresponding template settings.");
            }
        }
    }
}

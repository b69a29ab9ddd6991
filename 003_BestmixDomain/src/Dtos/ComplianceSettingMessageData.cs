/*
 * Names one compliance setting and maps it to translation tokens: GetTokenError gives the message
 * for a failed check and GetTokenLabel gives the setting's caption. Both methods recognise the
 * same three names by exact, case-sensitive comparison and throw ArgumentException for anything
 * else, so a new setting must be added to both.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos
{
    public class ComplianceSettingMessageData
    {

        /// <summary>
        /// Leaves SettingName null, which falls through every check in both methods and throws
        /// until a name is set.
        /// </summary>
        public ComplianceSettingMessageData() { }
        public ComplianceSettingMessageData(string settingName)
        {
            SettingName = settingName;
        }


        [DatabaseField]
        [JsonProperty("SName")]
        public string SettingName {get;set;}

        public NorrorelTranslateToken GetTokenError()
        {
            if (SettingName == "OnlyPositiveCompositionValues")
            {
                return BestmixToken.ErrMsg_PostProcessing_CompositionNegativeValues;
            }
            
            if (SettingName == "FloaterDefined")
            {
                return BestmixToken.ErrMsg_PostProcessing_FloaterIsMissing;
                
            }

            if (SettingName == "MinimalOptimizationStatus")
            {
                return BestmixToken.ErrMsg_MinimalOptimizationStatusNotMet;
                
            }

            // The message includes the unknown name; when the name is null, the message ends right
            // after the colon.
            throw new ArgumentException("Unknown compliance setting name: "+SettingName);
        }

        public NorrorelTranslateToken GetTokenLabel()
        {
            if (SettingName == "OnlyPositiveCompositionValues")
            {
                return BestmixToken.UiLabel_OnlyPositiveCompositionValues;
            }

            if (SettingName == "FloaterDefined")
            {
                return BestmixToken.UiLabel_FloaterDefined;
            }

            if (SettingName == "MinimalOptimizationStatus")
            {
                return BestmixToken.Field_MinimalOptimizationStatus;
            }
             
            throw new ArgumentException("Unknown compliance setting name: " + SettingName);
        }
    }
}

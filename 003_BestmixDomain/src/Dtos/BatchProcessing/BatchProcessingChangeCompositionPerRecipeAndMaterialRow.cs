/*
 * A composition row keyed recipe first that adds a one-line recipe caption; UseVersions switches
 * the version part of that caption, and both stay out of JSON.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingChangeCompositionPerRecipeAndMaterialRow : BatchProcessingChangeCompositionMaterialRow
    {
        private bool useVersions;
        [JsonIgnore]
        public NorrorelTypedId EntityTypedId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, RecipeId);
        
        public override string Id => $"{RecipeId}|{MaterialTypedId}";

        [JsonIgnore]
        public bool UseVersions
        {
            get { return useVersions; }
            set
            {
                // An equal value returns early; a real change also raises RecipeInformation, since
                // the caption reads this flag.
                if (useVersions == value) return;
                useVersions = value;
                base.NotifyOfPropertyChange("RecipeInformation");
                base.NotifyOfPropertyChange("UseVersions");
            }
        }
        /// <summary>
        /// Joins code, description, the version only while UseVersions is set, then the translated
        /// site label and site; the customer part is dropped when CustomerId is -1.
        /// </summary>
        [JsonIgnore]
        public string RecipeInformation => Recipe.Code + " - " + Recipe.DescriptionOrNoDescription + (UseVersions ? " " + Recipe.VersionDisplayValue : "") +
                                            " -  " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Recipe.Site.DescriptionOrNoDescription +
                                            (Recipe.CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Recipe.Customer.DescriptionOrNoDescription);
    }
}

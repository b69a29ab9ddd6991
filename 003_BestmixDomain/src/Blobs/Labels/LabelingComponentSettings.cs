/*
 * Holds three per-component labeling options as one plain object: a declare-as name and two flags.
 * Every property carries DatabaseField and JsonProperty, so they are stored and serialized
 * together as LabelingComponentSettingsIngredientDetailsValue.Settings.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LabelingComponentSettings : IMetaModelObject
    {
        /// <summary>
        /// Leaves the name null and both flags false until they are set.
        /// </summary>
        public LabelingComponentSettings() { }

        public LabelingComponentSettings(string declareAsName, bool splitCategory, bool useForOptimazation)
        {
            LabelingDeclareAsName = declareAsName;
            SplitCategory = splitCategory;
            UseForOptimization = useForOptimazation;
        }

        [DatabaseField, JsonProperty()]
        public string LabelingDeclareAsName { get; set; }

        [DatabaseField, JsonProperty()]
        public bool SplitCategory  { get; set; }

        [DatabaseField, JsonProperty()]
        public bool UseForOptimization { get; set; }
    }
}

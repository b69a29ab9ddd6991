using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs.Labels
{
    /// <summary>
    /// Settings and detail rows for one layout component within a settings entry.
    /// </summary>
    public class LabelingComponentSettingsIngredientDetailsValue : BlobValue, IHasGetConstraintDetailInfo
    {
        [JsonIgnore]
        public override string DomainKey
        {
            // The key is the layout component id alone, so a list holds at most one entry per
            // component under this key.
            get { return OverwritableObject.CreateDomainKey(LayoutComponentId); }
        }

        [DomainKeyField(1), DatabaseField, JsonProperty()]
        public Int32 LayoutComponentId
        {
            get { return vur; }
            set
            {
                if (vur == value)
                    return;
                vur = value;
                // DomainKey is derived from the id, so it is notified together with the id.
                NotifyOfPropertyChange("DomainKey");                
                NotifyOfPropertyChange("LayoutComponent");
                NotifyOfPropertyChange("LayoutComponentId");
            }
        }
        private Int32 vur;

        [JsonIgnore]
        public ListLayoutComponent LayoutComponent
        {
            get { return GetListObject<ListLayoutComponent>(LayoutComponentId, true); }
        }

        [DatabaseField, JsonProperty()]
        public LabelingComponentSettings Settings
        {
            get { return vus; }
            set
            {
                if (Equals(vus, value))
                    return;
                vus = value;
                NotifyOfPropertyChange("Settings");
            }
        }
        private LabelingComponentSettings vus;

        [DatabaseField, JsonProperty()]
        public LabelingListOfIngredientsDetails Details
        {
            get { return vut; }
            set
            {
                if (Equals(vut, value))
                    return;
                vut = value;
                NotifyOfPropertyChange("Details");
            }
        }
        private LabelingListOfIngredientsDetails vut;

        /// <summary>
        /// Text naming this component when a constraint on it is reported; it reads
        /// LayoutComponent, which must resolve for the id.
        /// </summary>
        public string GetConstraintDetailInfo()
        {
            return LayoutComponent.Code + " - " + LayoutComponent.DescriptionOrNoDescription;
        }
    }
}

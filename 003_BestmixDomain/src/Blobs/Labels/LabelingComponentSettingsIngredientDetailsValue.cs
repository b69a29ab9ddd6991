/*
 * Ties one layout component, identified by LayoutComponentId, to its labeling settings and
 * ingredient-list details inside a ListIngredientsSettingValue.Collection. The id is the only
 * domain-key field, so both DomainKey and the resolved LayoutComponent are computed from it.
 * GetConstraintDetailInfo builds a readable label from that resolved component.
 */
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
    public class LabelingComponentSettingsIngredientDetailsValue : BlobValue, IHasGetConstraintDetailInfo
    {
        [JsonIgnore]
        public override string DomainKey
        {
            get { return OverwritableObject.CreateDomainKey(LayoutComponentId); }
        }

        [DomainKeyField(1), DatabaseField, JsonProperty()]
        public Int32 LayoutComponentId
        {
            get { return _layoutComponentId; }
            set
            {
                // An equal value returns early and raises no notices. Otherwise DomainKey and
                // LayoutComponent are announced along with the id, because both are derived from
                // it.
                if (_layoutComponentId == value)
                    return;
                _layoutComponentId = value;
                NotifyOfPropertyChange("DomainKey");                
                NotifyOfPropertyChange("LayoutComponent");
                NotifyOfPropertyChange("LayoutComponentId");
            }
        }
        private Int32 _layoutComponentId;

        [JsonIgnore]
        public ListLayoutComponent LayoutComponent
        {
            get { return GetListObject<ListLayoutComponent>(LayoutComponentId, true); }
        }

        [DatabaseField, JsonProperty()]
        public LabelingComponentSettings Settings
        {
            get { return _settings; }
            set
            {
                // LabelingComponentSettings does not override Equals, so this is a reference
                // check. Assigning a new object with identical values still replaces the old one
                // and notifies.
                if (Equals(_settings, value))
                    return;
                _settings = value;
                NotifyOfPropertyChange("Settings");
            }
        }
        private LabelingComponentSettings _settings;

        [DatabaseField, JsonProperty()]
        public LabelingListOfIngredientsDetails Details
        {
            get { return _details; }
            set
            {
                if (Equals(_details, value))
                    return;
                _details = value;
                NotifyOfPropertyChange("Details");
            }
        }
        private LabelingListOfIngredientsDetails _details;

        public string GetConstraintDetailInfo()
        {
            // Joins the component code and its description text with " - ". The result depends on
            // LayoutComponent resolving the current id.
            return LayoutComponent.Code + " - " + LayoutComponent.DescriptionOrNoDescription;
        }
    }
}

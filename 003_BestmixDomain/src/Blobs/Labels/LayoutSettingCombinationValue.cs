/*
 * Describes one entry of a layout setting combination. Id names a layout component and Sequence
 * gives its position, and together they form the domain key. The entry can also refer by id to a
 * nutrient set, a nutrient set for RI, an allergen set, a claim set and a collection of
 * parameters. Each id setter notifies both the id and the object resolved from it, and the object
 * is looked up through GetListObject on every read rather than stored. The IsType and IsNotType
 * flags compare the resolved component's DomainSubTypeName with BestmixLayoutComponentType names,
 * which is why a change of Id re-notifies all of them. Persisted values use short JSON property
 * names, and resolved objects are JsonIgnore.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LayoutSettingCombinationValue : BlobValue
                                                 , IHasSequence, IHasDomainKey
    {
        /// <summary>
        /// Leaves Id at 0 and Sequence at 0, and keeps the empty Parameter collection from the
        /// field initializer.
        /// </summary>
        public LayoutSettingCombinationValue()
        {

        }

        public LayoutSettingCombinationValue(int id)
        {
            Id = id;
            // Replaces the initializer's collection through the ParameterIds setter, so the
            // parameter notifications may fire during construction.
            ParameterIds = new EntityIdBlobCollection(BestmixDomainType.Parameter);
        }

        /// <summary>
        /// Built from the two DomainKeyField properties, Id (order 1) and Sequence (order 2). Both
        /// setters therefore notify DomainKey, so keys held by bindings stay current.
        /// </summary>
        public override string DomainKey { get { return CreateDomainKey(Id, Sequence); } }

        private int _id;

        [JsonProperty("Id")]
        [DomainKeyField(1)]
        [DatabaseField]
        [RequiredField]
        public int Id
        {
            get
            {
                return _id;
            }

            set
            {
                if (_id == value)
                {
                    return;
                }

                // Every property listed below is computed from Id through LayoutComponent. A new
                // flag derived from the component must be added to this list, or bindings to it
                // will not refresh when the component changes. IsFirst is absent because it
                // depends only on Sequence.
                _id = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("LayoutComponent");
                NotifyOfPropertyChange("IsNotTypeText");
                NotifyOfPropertyChange("IsNutrientSetReadOnly");
                NotifyOfPropertyChange("IsNutrientSetForRiReadOnly");
                NotifyOfPropertyChange("IsNotTypeAllergens");
                NotifyOfPropertyChange("IsNotTypeClaim");
                NotifyOfPropertyChange("IsNotTypeComposition");
                NotifyOfPropertyChange("IsTypeAnalysis");
                NotifyOfPropertyChange("IsTypeServing");
                NotifyOfPropertyChange("IsTypeAllergens");
                NotifyOfPropertyChange("IsTypeClaim");
                NotifyOfPropertyChange("Id");
            }
        }

        [JsonIgnore]
        public ListLayoutComponent LayoutComponent
        {
            get
            {
                // Resolved on every read, so a changed Id is reflected at once without cached
                // state.
                return GetListObject<ListLayoutComponent>(Id, true);
            }
        }

        #region NutrientSet

        [JsonProperty("NSId")]
        [DatabaseField]
        [FieldToken("Field_NutrientSet")]
        public int? NutrientSetId
        {
            get
            {
                return _nutrientSetId;
            }

            set
            {
                // Comparison of nullable ints: null against null is equal, while null against a
                // number is not. Clearing or setting the id therefore notifies.
                if (_nutrientSetId == value)
                {
                    return;
                }

                _nutrientSetId = value;
                NotifyOfPropertyChange("NutrientSet");
                NotifyOfPropertyChange("NutrientSetId");
            }
        }

        private int? _nutrientSetId;

        [JsonIgnore]
        [FieldToken("Field_NutrientSet")]
        public ListNutrientSet NutrientSet
        {
            get
            {
                return GetListObject<ListNutrientSet>(NutrientSetId, true);
            }
        }
        #endregion

        #region NutrientSetForRI

        [JsonProperty("NSRIId")]
        [DatabaseField]
        [FieldToken("Field_NutrientSetForRi")]
        public int? NutrientSetForRiId
        {
            get
            {
                return _nutrientSetForRiId;
            }

            set
            {
                if (_nutrientSetForRiId == value)
                {
                    return;
                }

                _nutrientSetForRiId = value;
                NotifyOfPropertyChange("NutrientSetForRi");
                NotifyOfPropertyChange("NutrientSetForRiId");
            }
        }

        private int? _nutrientSetForRiId;

        [JsonIgnore]
        [FieldToken("Field_NutrientSetForRi")]
        public ListNutrientSet NutrientSetForRi
        {
            get
            {
                return GetListObject<ListNutrientSet>(NutrientSetForRiId, true);
            }
        }

        #endregion

        #region AllergenSet

        [JsonProperty("ASId")]
        [DatabaseField]
        [FieldToken("Field_AllergenSet")]
        public int? AllergenSetId
        {
            get
            {
                return _allergenSetId;
            }

            set
            {
                if (_allergenSetId == value)
                {
                    return;
                }

                _allergenSetId = value;
                NotifyOfPropertyChange("AllergenSet");
                NotifyOfPropertyChange("AllergenSetId");
            }
        }

        private int? _allergenSetId;

        [JsonIgnore]
        [FieldToken("Field_AllergenSet")]
        public ListAllergenSet AllergenSet
        {
            get
            {
                return GetListObject<ListAllergenSet>(AllergenSetId, true);
            }
        }

        #endregion

        #region ClaimSet

        [JsonProperty("CSId")]
        [DatabaseField]
        [FieldToken("Field_ClaimSet")]
        public int? ClaimSetId
        {
            get
            {
                return _claimSetId;
            }

            set
            {
                if (_claimSetId == value)
                {
                    return;
                }

                _claimSetId = value;
                NotifyOfPropertyChange("ClaimSet");
                NotifyOfPropertyChange("ClaimSetId");
            }
        }

        private int? _claimSetId;

        [JsonIgnore]
        [FieldToken("Field_ClaimSet")]
        public ListClaimSet ClaimSet
        {
            get
            {
                return GetListObject<ListClaimSet>(ClaimSetId, true);
            }
        }

        #endregion

        #region Parameter

        [JsonProperty("ParameterIds")]
        [DatabaseField]
        public EntityIdBlobCollection ParameterIds
        {
            get
            {
                return _parameterIds;
            }

            set
            {
                // Only replacing the whole collection passes through here. Adding or removing ids
                // inside the existing collection does not raise the Parameters or
                // ParametersDisplayValue notifications from this setter.
                if (Equals(_parameterIds, value))
                {
                    return;
                }

                _parameterIds = value;
                NotifyOfPropertyChange("Parameters");
                NotifyOfPropertyChange("ParametersDisplayValue");
                NotifyOfPropertyChange("ParameterIds");
            }
        }

        private EntityIdBlobCollection _parameterIds = new EntityIdBlobCollection(BestmixDomainType.Parameter);

        [JsonIgnore]
        public List<ListParameter> Parameters
        {
            get
            {
                // A new list is built on each read, so changes to the returned list do not reach
                // ParameterIds. Cast throws InvalidCastException if any resolved object is not a
                // ListParameter.
                return new List<ListParameter>(ParameterIds.ListObjects.Cast<ListParameter>());
            }
        }

        [JsonIgnore]
        public string ParametersDisplayValue
        {
            get
            {
                // For example, parameters described "Fat" and "Salt" give "Fat, Salt", while an
                // empty collection gives an empty string.
                return string.Join(", ", Parameters.Select(x => x.DescriptionOrNoDescription));
            }
        }

        #endregion

        #region PrintIf

        [JsonProperty("PID")]
        [DatabaseField]
        public bool? PrintIfData
        {
            get
            {
                return _printIfData;
            }

            set
            {
                // Three states (null, true, false); any move between them notifies.
                if (_printIfData == value)
                {
                    return;
                }

                _printIfData = value;
                NotifyOfPropertyChange("PrintIfData");
            }
        }

        private bool? _printIfData;

        [JsonProperty("SANL")]
        [DatabaseField]
        public bool StartAtNewLine
        {
            get
            {
                return _startAtNewLine;
            }

            set
            {
                if (_startAtNewLine == value)
                {
                    return;
                }

                _startAtNewLine = value;
                NotifyOfPropertyChange("StartAtNewLine");
            }
        }

        private bool _startAtNewLine;
        #endregion


        #region Sequence
        private int _sequence;

        [JsonProperty("S")]
        [DomainKeyField(2)]
        [DatabaseField]
        public int Sequence
        {
            get
            {
                return _sequence;
            }

            set
            {
                if (_sequence == value)
                {
                    return;
                }

                // Sequence also drives DomainKey and IsFirst, so both are notified with it.
                _sequence = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("IsFirst");
                NotifyOfPropertyChange("Sequence");
            }
        }
        #endregion

        [JsonIgnore]
        public bool IsNotTypeText
        {
            get
            {
                // This flag and those below resolve LayoutComponent on each read, so they follow
                // Id as soon as it changes.
                return LayoutComponent.DomainSubTypeName != BestmixLayoutComponentType.LayoutComponentText.Name;
            }
        }

        [JsonIgnore]
        public bool IsNutrientSetReadOnly
        {
            get
            {
                // The nutrient set is editable only for Analysis and Serving components. A Text
                // component gives true (read-only), while an Analysis component gives false.
                return LayoutComponent.DomainSubTypeName != BestmixLayoutComponentType.LayoutComponentAnalysis.Name
                    && LayoutComponent.DomainSubTypeName != BestmixLayoutComponentType.LayoutComponentServing.Name;
            }
        }

        [JsonIgnore]
        public bool IsNutrientSetForRiReadOnly
        {
            get
            {
                // Narrower than the nutrient set rule: only a Serving component makes the RI
                // nutrient set editable.
                return LayoutComponent.DomainSubTypeName != BestmixLayoutComponentType.LayoutComponentServing.Name;
            }
        }

        [JsonIgnore]
        public bool IsNotTypeAllergens
        {
            get
            {
                return LayoutComponent.DomainSubTypeName != BestmixLayoutComponentType.LayoutComponentAllergens.Name;
            }
        }

        [JsonIgnore]
        public bool IsNotTypeClaim
        {
            get
            {
                return LayoutComponent.DomainSubTypeName != BestmixLayoutComponentType.LayoutComponentClaim.Name;
            }
        }

        [JsonIgnore]
        public bool IsNotTypeComposition
        {
            get
            {
                return LayoutComponent.DomainSubTypeName != BestmixLayoutComponentType.LayoutComponentComposition.Name;
            }
        }

        [JsonIgnore]
        public bool IsTypeAnalysis
        {
            get
            {
                return LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentAnalysis.Name;
            }
        }

        [JsonIgnore]
        public bool IsTypeServing
        {
            get
            {
                return LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentServing.Name;
            }
        }

        [JsonIgnore]
        public bool IsTypeAllergens
        {
            get
            {
                return LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentAllergens.Name;
            }
        }

        [JsonIgnore]
        public bool IsTypeClaim
        {
            get
            {
                return LayoutComponent.DomainSubTypeName == BestmixLayoutComponentType.LayoutComponentClaim.Name;
            }
        }

        [JsonIgnore]
        public bool IsFirst
        {
            get
            {
                // Only a Sequence of exactly 0 counts as first, so in a combination numbered from
                // 1 no entry reports IsFirst.
                return Sequence == 0;
            }
        }

        public override string ToString()
        {
            // Shows the resolved layout component's DisplayValue rather than any value held by
            // this entry.
            return LayoutComponent.DisplayValue;
        }
    }
}

/*
 * Describes one nutrient chosen for display, identified by its nutrient id, with a sort position,
 * flags for the value types it should appear under, the animal types it applies to and a display
 * unit. ShowForType picks one of the flags from the name of a value type. The indexer reads and
 * edits the animal-type set one id at a time. Nutrient and DisplayUnit are looked up from their
 * ids on every read. Each setter returns early on an unchanged value and otherwise raises change
 * notices for the property and for anything derived from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// IHasSequence is met through the Sequence property.
    /// </summary>
    public class NutrientSelectionValue : BlobValue, IHasSequence
    {
        #region IHaveKey

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key uses NutrientId alone, so entries for the same nutrient share a key
                // whatever their flags are.
                return CreateDomainKey(NutrientId);
            }
        }

        #endregion

        private int _nutrientId;

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int NutrientId
        {
            get
            {
                return _nutrientId;
            }
            set
            {
                // An unchanged id returns early; a change also notifies DomainKey, Nutrient and
                // EntityId, because each is derived from the id.
                if (_nutrientId == value)
                    return;
                _nutrientId = value;

                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange("EntityId");
                NotifyOfPropertyChange("NutrientId");
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            get
            {
                // Resolved from the current id on each read and not cached.
                return GetListObject<ListNutrient>(NutrientId);
            }
        }

        [JsonIgnore]
        public int EntityId
        {
            get
            {
                // The same value as NutrientId, exposed under the name used for entity matching.
                return NutrientId;
            }
        }

        private int _sequence;

        [JsonProperty("Seq")]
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
                    return;
                _sequence = value;
                NotifyOfPropertyChange("Sequence");
            }
        }

        private bool _absolute;

        [JsonProperty("Abs")]
        [DatabaseField]
        public bool Absolute
        {
            get
            {
                return _absolute;
            }
            set
            {
                if (_absolute == value)
                    return;

                _absolute = value;
                NotifyOfPropertyChange("Absolute");
            }
        }

        private bool _onProduct;

        [JsonProperty("Prod")]
        [DatabaseField]
        public bool OnProduct
        {
            get
            {
                return _onProduct;
            }
            set
            {
                if (_onProduct == value)
                    return;
                _onProduct = value;
                NotifyOfPropertyChange("OnProduct");
            }
        }

        private bool _onDryMatter;

        [JsonProperty("DM")]
        [DatabaseField]
        public bool OnDryMatter
        {
            get
            {
                return _onDryMatter;
            }
            set
            {
                if (_onDryMatter == value) return;

                _onDryMatter = value;
                NotifyOfPropertyChange("OnDryMatter");
            }
        }

        private bool _onVolume;

        [JsonProperty("Vol")]
        [DatabaseField]
        public bool OnVolume
        {
            get
            {
                return _onVolume;
            }
            set
            {
                if (_onVolume == value) return;

                _onVolume = value;
                NotifyOfPropertyChange("OnVolume");
            }
        }

        private bool _onReferenceNutrient;

        [JsonProperty("Ref")]
        [DatabaseField]
        public bool OnReferenceNutrient
        {
            get
            {
                return _onReferenceNutrient;
            }
            set
            {
                if (_onReferenceNutrient == value) return;

                _onReferenceNutrient = value;
                NotifyOfPropertyChange("OnReferenceNutrient");
            }
        }

        private bool _inConcentrate;

        [JsonProperty("Conc")]
        [DatabaseField]
        public bool InConcentrate
        {
            get
            {
                return _inConcentrate;
            }
            set
            {
                if (_inConcentrate == value) return;

                _inConcentrate = value;
                NotifyOfPropertyChange("InConcentrate");
            }
        }

        /// <summary>
        /// The choice is made on the type's name string, and any name not listed falls back to
        /// OnProduct; "OnDM" returns OnDryMatter, while "OnProduct" or any unknown name returns
        /// OnProduct.
        /// </summary>
        public bool ShowForType(BestmixFormulaNutrientValueType type)
        {
            switch (type.Name)
            {
                case "Absolute":
                    return Absolute;
                case "OnDM":
                    return OnDryMatter;
                case "OnRef":
                    return OnReferenceNutrient;
                case "OnVolume":
                    return OnVolume;
                case "InConcentrate":
                    return InConcentrate;
                default:
                    return OnProduct;
            }
        }

        /// <summary>
        /// The elements are nullable ints, so null can itself be a member of the set.
        /// </summary>
        private HashSet<int?> _animalTypeIds;

        [JsonProperty("AtIds")]
        [DatabaseField]
        public HashSet<int?> AnimalTypeIds
        {
            get
            {
                return _animalTypeIds;
            }
            set
            {
                // HashSet does not override Equals, so this compares references: assigning the
                // same instance returns early, but a different set with the same contents still
                // raises a notice.
                if (Equals(_animalTypeIds, value))
                    return;

                _animalTypeIds = value;
                NotifyOfPropertyChange("AnimalTypeIds");
            }
        }

        [JsonIgnore]
        public bool this[int? id]
        {
            get
            {
                // AnimalTypeIds must already hold a set; the indexer does not create one.
                return AnimalTypeIds.Contains(id);
            }
            set
            {
                // Setting true adds the id and setting false removes it, both on the existing set
                // in place, so no AnimalTypeIds change notice is raised.
                if (value)
                {
                    if (!AnimalTypeIds.Contains(id))
                        AnimalTypeIds.Add(id);
                }
                else
                {
                    if (AnimalTypeIds.Contains(id))
                        AnimalTypeIds.Remove(id);
                }
            }
        }

        private int _displayUnitId;

        /// <summary>
        /// Unlike the other settable properties, it carries no DatabaseField or JsonProperty
        /// attribute.
        /// </summary>
        [ProtectedField]
        public int DisplayUnitId
        {
            get
            {
                return _displayUnitId;
            }
            set
            {
                if (_displayUnitId == value)
                    return;
                _displayUnitId = value;
                // DisplayUnit is notified too, because it is looked up from this id.
                NotifyOfPropertyChange("DisplayUnit");
                NotifyOfPropertyChange("DisplayUnitId");
            }
        }

        [JsonIgnore]
        public ListUnit DisplayUnit
        {
            get
            {
                return GetListObject<ListUnit>(DisplayUnitId);
            }
        }

        public override string ToString()
        {
            // The text comes from the looked-up nutrient's display value.
            return Nutrient.DisplayValue;
        }
    }
}

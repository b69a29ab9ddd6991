/*
 * Holds the general synchronization settings as one blob whose key is always the same fixed
 * application setting name. Each setting is kept as a nullable id under a short JSON name and a
 * database field. A matching read-only property turns that id into its list object through
 * GetListObject. Every setter ignores an unchanged value; otherwise it stores the new one and
 * raises notifications for both the resolved object and the id, so bindings to either one refresh.
 * The boolean flag at the end stands alone and has no list lookup.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Blobs
{
    public class GeneralSyncSettings : BlobObject
    {
        /// <summary>
        /// Backing ids for the settings below; null means nothing is chosen, and the matching
        /// lookup property then passes null to GetListObject.
        /// </summary>
        private int? unitSystemId;
        private int? languageId;
        private int? currencyId;
        private int? priceWeightUnitId;
        private int? compositionWeightUnitId;
        private int? dimensionId;
        private int? siteId;
        private int? animalTypeId;
        /// <summary>
        /// Backing value for UseCDbl, false until it is set.
        /// </summary>
        private bool useCDbl;

        /// <summary>
        /// The key does not depend on any field value: it is always the name of the general
        /// synchronization settings key, and it is kept out of the JSON.
        /// </summary>
        [JsonIgnore]
        [DomainKeyField(1)]
        public string Id => BestmixApplicationSettingKey.SynchronizationSettingsGeneral.Name;

        [JsonProperty("USYS")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.UnitSystem))]
        public int? UnitSystemId
        {
            get { return unitSystemId; }
            set
            {
                // Equals on the boxed nullable ints treats null as equal to null and 3 as equal to
                // 3, so setting the same id again stores nothing and raises no notification.
                if (Equals(unitSystemId, value))
                {
                    return;
                }

                unitSystemId = value;
                // UnitSystem is computed from the id and has no setter, so it is notified here;
                // without this a binding to UnitSystem would keep showing the old object.
                NotifyOfPropertyChange(() => UnitSystem);
                NotifyOfPropertyChange(() => UnitSystemId);
            }
        }

        [JsonIgnore]
        public ListUnitSystem UnitSystem => GetListObject<ListUnitSystem>(UnitSystemId);

        [JsonProperty("LANG")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Language))]
        public int? LanguageId
        {
            get { return languageId; }
            set
            {
                if (Equals(languageId, value))
                {
                    return;
                }

                languageId = value;
                NotifyOfPropertyChange(() => Language);
                NotifyOfPropertyChange(() => LanguageId);
            }
        }

        [JsonIgnore]
        public ListDataLanguage Language => GetListObject<ListDataLanguage>(LanguageId);


        [JsonProperty("CURR")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Currency))]
        public int? CurrencyId
        {
            get { return currencyId; }
            set
            {
                if (Equals(currencyId, value))
                {
                    return;
                }

                currencyId = value;
                NotifyOfPropertyChange(() => Currency);
                NotifyOfPropertyChange(() => CurrencyId);
            }
        }

        [JsonIgnore]
        public ListUnit Currency => GetListObject<ListUnit>(CurrencyId);

        [JsonProperty("PWU")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.PriceWeightUnit))]
        public int? PriceWeightUnitId
        {
            get { return priceWeightUnitId; }
            set
            {
                if (Equals(priceWeightUnitId, value))
                {
                    return;
                }

                priceWeightUnitId = value;
                NotifyOfPropertyChange(() => PriceWeightUnit);
                NotifyOfPropertyChange(() => PriceWeightUnitId);
            }
        }

        [JsonIgnore]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);

        [JsonProperty("CWU")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.CompositionWeightUnit))]
        public int? CompositionWeightUnitId
        {
            get { return compositionWeightUnitId; }
            set
            {
                if (Equals(compositionWeightUnitId, value))
                {
                    return;
                }

                compositionWeightUnitId = value;
                NotifyOfPropertyChange(() => CompositionWeightUnit);
                NotifyOfPropertyChange(() => CompositionWeightUnitId);
            }
        }

        [JsonIgnore]
        public ListUnit CompositionWeightUnit => GetListObject<ListUnit>(CompositionWeightUnitId);

        [JsonProperty("DIM")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Dimension))]
        public int? DimensionId
        {
            get { return dimensionId; }
            set
            {
                if (Equals(dimensionId, value))
                {
                    return;
                }

                dimensionId = value;
                NotifyOfPropertyChange(() => Dimension);
                NotifyOfPropertyChange(() => DimensionId);
            }
        }

        [JsonIgnore]
        public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

        [JsonProperty("SITE")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Site))]
        public int? SiteId
        {
            get { return siteId; }
            set
            {
                if (Equals(siteId, value))
                {
                    return;
                }

                siteId = value;
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => SiteId);
            }
        }

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        [JsonProperty("AT")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Site))]
        public int? AnimalTypeId
        {
            get { return animalTypeId; }
            set
            {
                if (Equals(animalTypeId, value))
                {
                    return;
                }

                animalTypeId = value;
                NotifyOfPropertyChange(() => AnimalType);
                NotifyOfPropertyChange(() => AnimalTypeId);
            }
        }

        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);

        /// <summary>
        /// A plain boolean setting with no list object, and unlike the ids above it has no
        /// ProtectedField attribute.
        /// </summary>
        [JsonProperty("CDbl")]
        [DatabaseField]
        public bool UseCDbl
        {
            get
            {
                return useCDbl;
            }

            set
            {
                // Compared directly, so only a real change from false to true or back raises the
                // notification.
                if (useCDbl == value)
                {
                    return;
                }

                useCDbl = value;
                NotifyOfPropertyChange(() => UseCDbl);
            }
        }
    }
}

/*
 * Holds the selections of one configuration as ten collections, each stored under a short JSON key
 * (MainObj, SubObj, OvlObj, Obj4, Obj5, CustomColl, FLCollN, FLCollP, FSIC, DSIC). Every property
 * uses the same setter pattern: compare the new value with the backing field, return early if they
 * are equal, and otherwise store it and raise a change notification through the base class. The
 * constructor gives each property an empty instance, so a new object starts with no null
 * collections.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.Copy;
using Attr = Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Serve as the matching object via JSON conversion to recall selection data from the Blob column of the Configuration table.
    /// </summary>
    public class ConfigurationSelections : BlobObject
    {
        /// <summary>
        /// Gets/sets the primary selections' EntityIdBlobCollection
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("MainObj")]
        public EntityIdBlobCollection ObjectCollection1
        {
            get => _ObjectCollection1;
            set
            {
                // The static object.Equals returns true when both values are null or are the same
                // reference, and otherwise uses the collection's own Equals. Assigning the
                // instance that is already held therefore raises no notification.
                if (Equals(_ObjectCollection1, value))
                    return;

                // The field is written before the notification, so a handler that reads
                // ObjectCollection1 sees the new collection, not the old one.
                _ObjectCollection1 = value;
                NotifyOfPropertyChange(() => ObjectCollection1);
            }
        }
        private EntityIdBlobCollection _ObjectCollection1;

        /// <summary>
        /// Gets/sets the secondary selections' EntityIdBlobCollection
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("SubObj")]
        public EntityIdBlobCollection ObjectCollection2
        {
            get => _ObjectCollection2;
            set
            {
              // Same early return as ObjectCollection1. Setting null while the field is already
              // null also returns here without notifying.
              if (Equals(_ObjectCollection2, value))
                return;

              _ObjectCollection2 = value;
              NotifyOfPropertyChange(() => ObjectCollection2);
            }
        }
        private EntityIdBlobCollection _ObjectCollection2;

        /// <summary>
        /// Gets/sets the ternary selections' EntityIdBlobCollection
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("OvlObj")]
        public EntityIdBlobCollection ObjectCollection3
        {
            get => _ObjectCollection3;
            set
            {
              // Same equality guard as the other object collections. Only replacing the whole
              // collection notifies, not changing its contents.
              if (Equals(_ObjectCollection3, value))
                return;

              _ObjectCollection3 = value;
              NotifyOfPropertyChange(() => ObjectCollection3);
            }
        }
        private EntityIdBlobCollection _ObjectCollection3;

        /// <summary>
        /// Gets/sets the 4th Object selections' EntityIdBlobCollection
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("Obj4")]
        public EntityIdBlobCollection ObjectCollection4
        {
            get => _ObjectCollection4;
            set
            {
              if (Equals(_ObjectCollection4, value))
                return;

              _ObjectCollection4 = value;
              NotifyOfPropertyChange(() => ObjectCollection4);
            }
        }
        private EntityIdBlobCollection _ObjectCollection4;

        /// <summary>
        /// Gets/sets the 5th Object selections' EntityIdBlobCollection
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("Obj5")]
        public EntityIdBlobCollection ObjectCollection5
        {
            get => _ObjectCollection5;
            set
            {
              if (Equals(_ObjectCollection5, value))
                return;

              _ObjectCollection5 = value;
              NotifyOfPropertyChange(() => ObjectCollection5);
            }
        }
        private EntityIdBlobCollection _ObjectCollection5;

        /// <summary>
        /// Holds ConfigurationCustomValue items. WithoutEmpty on this collection type keeps only
        /// items whose Value is true, so entries set to false are treated as empty.
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("CustomColl")]
        public ConfigurationCustomValueCollection CustomValueCollection
        {
            get => _CustomValueCollection;
            set
            {
                // An equal or identical collection is ignored, so no change notification is
                // raised.
                if (Equals(_CustomValueCollection, value))
                    return;

                _CustomValueCollection = value;
                NotifyOfPropertyChange(() => CustomValueCollection);
            }
        }
        private ConfigurationCustomValueCollection _CustomValueCollection;

        /// <summary>
        /// Gets/sets the FeedingLivestock Nutrients collection selections.
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("FLCollN")]
        public ConfigurationFeedingLivestockNutrientsCollection FeedingLivestockNutrientsCollection
        {
            // WithoutEmpty on this collection type keeps only items with NutrientId greater than
            // 0. For example, ids 3, 0 and -1 reduce to just 3.
            get => _FeedingLivestockNutrientsCollection;
            set
            {
                if (Equals(_FeedingLivestockNutrientsCollection, value))
                    return;

                _FeedingLivestockNutrientsCollection = value;
                NotifyOfPropertyChange(() => FeedingLivestockNutrientsCollection);
            }
        }
        private ConfigurationFeedingLivestockNutrientsCollection _FeedingLivestockNutrientsCollection;

        /// <summary>
        /// Gets/sets the FeedingLivestock Parameters collection selections.
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("FLCollP")]
        public ConfigurationFeedingLivestockParametersCollection FeedingLivestockParametersCollection
        {
            // WithoutEmpty on this collection type drops items whose ParameterId is 0 or below.
            get => _FeedingLivestockParametersCollection;
            set
            {
                if (Equals(_FeedingLivestockParametersCollection, value))
                    return;

                _FeedingLivestockParametersCollection = value;
                NotifyOfPropertyChange(() => FeedingLivestockParametersCollection);
            }
        }
        private ConfigurationFeedingLivestockParametersCollection _FeedingLivestockParametersCollection;

        /// <summary>
        /// This is a plain List rather than a blob collection, so it has no WithoutEmpty filter.
        /// Adding or removing items raises no notification from this class; only assigning a
        /// different list reaches NotifyOfPropertyChange.
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("FSIC")]
        public List<FormulaSelectionItem> FormulaSelectionItems
        {
            get => _FormulaSelectionItems;
            set
            {
                if (Equals(_FormulaSelectionItems, value))
                    return;

                _FormulaSelectionItems = value;
                NotifyOfPropertyChange(() => FormulaSelectionItems);
            }
        }
        private List<FormulaSelectionItem> _FormulaSelectionItems;

        /// <summary>
        /// Like FormulaSelectionItems, this is a plain List. Changes made inside the list go
        /// unnoticed here, and only a new list assignment notifies.
        /// </summary>
        [Attr.DatabaseField]
        [JsonProperty("DSIC")]
        public List<DimensionSelectionItem> DimensionSelectionItems
        {
            get => _DimensionSelectionItems;
            set
            {
                if (Equals(_DimensionSelectionItems, value))
                    return;

                _DimensionSelectionItems = value;
                NotifyOfPropertyChange(() => DimensionSelectionItems);
            }
        }
        private List<DimensionSelectionItem> _DimensionSelectionItems;

        /// <summary>
        /// Fills every property with an empty collection, so code that reads them on a new instance
        /// can add items without null checks.
        /// </summary>
        public ConfigurationSelections()
        {
            // The assignments go through the setters. The fields start as null and each value is a
            // new instance, so the equality check fails and one change notification is raised per
            // property during construction.
            ObjectCollection1 = new EntityIdBlobCollection();
            ObjectCollection2 = new EntityIdBlobCollection();
            ObjectCollection3 = new EntityIdBlobCollection();
            ObjectCollection4 = new EntityIdBlobCollection();
            ObjectCollection5 = new EntityIdBlobCollection();
            CustomValueCollection = new ConfigurationCustomValueCollection();
            FeedingLivestockNutrientsCollection = new ConfigurationFeedingLivestockNutrientsCollection();
            FeedingLivestockParametersCollection = new ConfigurationFeedingLivestockParametersCollection();
            // The two List properties are created with their default capacity, and their items are
            // left empty like the blob collections above.
            FormulaSelectionItems = new List<FormulaSelectionItem>();
            DimensionSelectionItems = new List<DimensionSelectionItem>();
        }
    }
}

/*
 * A row that pairs a material, given by a typed id, with a site and holds the production settings
 * for that pair: availability, thresholds, capacities, rounding factors, scale, dosing order, bin
 * and dosing place. Each setter returns early when the new value equals the stored one. Otherwise
 * it stores the value and raises change notifications for that property and for every derived
 * read-only property that depends on it, so bound views re-read lookups such as Site or Material.
 * The derived lookups turn ids into list objects through GetListObject and are excluded from JSON,
 * so only the raw ids and values are serialized.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    using System;

    using Norrorel.Framework.Core;

    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.ListObjects;

    using Newtonsoft.Json;

    public class BatchProcessingProductionParameterRow : BatchProcessingRowBase, IHasProductionProperties
    {
        private NorrorelTypedId entityTypedId;

        private int siteId;

        private int compositionUnitId;

        private bool isAvailable;

        private double? threshold;

        private double? visualThreshold;

        private double? capacity;

        private double? visualCapacity;

        private string roundingFactor;

        private string visualRoundingFactor;

        private string scale;

        private int? dosingOrder;

        private int? bin;

        private int? dosingPlaceId;

        private bool isReadOnly;

        /// <summary>
        /// Composite key made of the string form of EntityTypedId, a pipe and SiteId, so the same
        /// material at two sites gives two distinct keys. Because the key depends on both ids, both
        /// of their setters notify Id.
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{this.EntityTypedId}|{this.SiteId}";

        public NorrorelTypedId EntityTypedId
        {
            get => this.entityTypedId;
            set
            {
                if (this.entityTypedId == value)
                {
                    return;
                }

                this.entityTypedId = value;
                // Notifications are raised only after the field is assigned, so handlers that read
                // Id or the Material properties see the new material. Every Material-derived
                // property is listed here because none of them caches a value, and they change
                // only through this id.
                this.NotifyOfPropertyChange(nameof(this.Id));
                this.NotifyOfPropertyChange(nameof(this.Material));
                this.NotifyOfPropertyChange(nameof(this.MaterialSite));
                this.NotifyOfPropertyChange(nameof(this.MaterialFolder));
                this.NotifyOfPropertyChange(nameof(this.MaterialCustomer));
                this.NotifyOfPropertyChange(nameof(this.MaterialStatus));
                this.NotifyOfPropertyChange(nameof(this.MaterialVersion));
                this.NotifyOfPropertyChange(nameof(this.EntityTypedId));
            }
        }

        public int SiteId
        {
            get => this.siteId;
            set
            {
                if (this.siteId == value)
                {
                    return;
                }

                this.siteId = value;
                // Site and Id both depend on this id, so both are refreshed before SiteId itself
                // is announced.
                this.NotifyOfPropertyChange(nameof(this.Id));
                this.NotifyOfPropertyChange(nameof(this.Site));
                this.NotifyOfPropertyChange(nameof(this.SiteId));
            }
        }

        [JsonIgnore]
        public ListSite Site => this.GetListObject<ListSite>(this.SiteId, true);

        public int CompositionUnitId
        {
            get => this.compositionUnitId;
            set
            {
                if (this.compositionUnitId == value)
                {
                    return;
                }

                this.compositionUnitId = value;
                // CompositionUnit is derived from this id, so it must be notified whenever the id
                // changes.
                this.NotifyOfPropertyChange(nameof(this.CompositionUnit));
                this.NotifyOfPropertyChange(nameof(this.CompositionUnitId));
            }
        }

        [JsonIgnore]
        public ListUnit CompositionUnit => this.GetListObject<ListUnit>(this.CompositionUnitId, true);

        public bool IsAvailable
        {
            get => this.isAvailable;
            set
            {
                if (this.isAvailable == value)
                {
                    return;
                }

                this.isAvailable = value;
                this.NotifyOfPropertyChange(nameof(this.IsAvailable));
            }
        }

        public double? Threshold
        {
            get => this.threshold;
            set
            {
                // Nullable.Equals treats two nulls as equal and treats a null and a value as
                // different. For example, changing 5.0 to null raises a notification, but
                // assigning null over null does not.
                if (Nullable.Equals(this.threshold, value))
                {
                    return;
                }

                this.threshold = value;
                this.NotifyOfPropertyChange(nameof(this.Threshold));
            }
        }

        public double? VisualThreshold
        {
            get => this.visualThreshold;
            set
            {
                if (Nullable.Equals(this.visualThreshold, value))
                {
                    return;
                }

                this.visualThreshold = value;
                this.NotifyOfPropertyChange(nameof(this.VisualThreshold));
            }
        }

        public double? Capacity
        {
            get => this.capacity;
            set
            {
                if (Nullable.Equals(this.capacity, value))
                {
                    return;
                }

                this.capacity = value;
                this.NotifyOfPropertyChange(nameof(this.Capacity));
            }
        }

        public double? VisualCapacity
        {
            get => this.visualCapacity;
            set
            {
                if (Nullable.Equals(this.visualCapacity, value))
                {
                    return;
                }

                this.visualCapacity = value;
                this.NotifyOfPropertyChange(nameof(this.VisualCapacity));
            }
        }

        public string RoundingFactor
        {
            get => this.roundingFactor;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so "1" and "1.0"
                // count as different values and raise a notification.
                if (string.Equals(this.roundingFactor, value))
                {
                    return;
                }

                this.roundingFactor = value;
                this.NotifyOfPropertyChange(nameof(this.RoundingFactor));
            }
        }

        public string VisualRoundingFactor
        {
            get => this.visualRoundingFactor;
            set
            {
                if (string.Equals(this.visualRoundingFactor, value))
                {
                    return;
                }

                this.visualRoundingFactor = value;
                this.NotifyOfPropertyChange(nameof(this.VisualRoundingFactor));
            }
        }

        public string Scale
        {
            get => this.scale;
            set
            {
                if (string.Equals(this.scale, value))
                {
                    return;
                }

                this.scale = value;
                this.NotifyOfPropertyChange(nameof(this.Scale));
            }
        }

        public int? DosingOrder
        {
            get => this.dosingOrder;
            set
            {
                // The lifted == on int? counts null and null as equal, so clearing an order that
                // is already empty raises nothing.
                if (this.dosingOrder == value)
                {
                    return;
                }

                this.dosingOrder = value;
                this.NotifyOfPropertyChange(nameof(this.DosingOrder));
            }
        }

        public int? Bin
        {
            get => this.bin;
            set
            {
                if (this.bin == value)
                {
                    return;
                }

                this.bin = value;
                this.NotifyOfPropertyChange(nameof(this.Bin));
            }
        }

        public int? DosingPlaceId
        {
            get => this.dosingPlaceId;
            set
            {
                if (this.dosingPlaceId == value)
                {
                    return;
                }

                this.dosingPlaceId = value;
                // DosingPlace is derived from this nullable id, so it is notified together with
                // the id.
                this.NotifyOfPropertyChange(nameof(this.DosingPlace));
                this.NotifyOfPropertyChange(nameof(this.DosingPlaceId));
            }
        }

        [JsonIgnore]
        public ListDosingPlace DosingPlace => this.GetListObject<ListDosingPlace>(this.DosingPlaceId, true);

        public bool IsReadOnly
        {
            get => this.isReadOnly;
            set
            {
                if (this.isReadOnly == value)
                {
                    return;
                }

                this.isReadOnly = value;
                this.NotifyOfPropertyChange(nameof(this.IsReadOnly));
            }
        }

        [JsonIgnore]
        public IMaterial Material => this.GetListObject(this.EntityTypedId.DomainType, this.EntityTypedId.Id) as IMaterial;

        [JsonIgnore]
        public ListSite MaterialSite => (this.Material as IHasSite)?.Site;

        [JsonIgnore]
        public ListFolder MaterialFolder => (this.Material as IHasFolder)?.Folder;

        [JsonIgnore]
        public ListCustomer MaterialCustomer => (this.Material as IHasCustomer)?.Customer;

        [JsonIgnore]
        public ListStatus MaterialStatus => (this.Material as IHasStatus)?.Status;

        [JsonIgnore]
        public int? MaterialVersion => (this.Material as Norrorel.Framework.DomainObjectInterfaces.IHasVersion)?.Version;
    }
}

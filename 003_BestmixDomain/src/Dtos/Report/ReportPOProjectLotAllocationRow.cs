/*
 * Holds one production-order project's allocation to one lot, with the order and lot figures
 * needed to show it. Every setter returns early when the new value equals the stored one;
 * otherwise it stores the value and raises change notifications for itself and for any resolved
 * property built from it. The resolved properties (order, project, lot, linked material, site)
 * look up list objects from the stored ids on each read and are left out of JSON. Both price
 * getters consult the current permission set on each read. DomainKey always throws, although
 * ProductionOrderId carries a key-field attribute.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

/// <summary>
/// Flat row combining a project-lot allocation of one production order project with the
/// lot data needed to render it.
/// </summary>
public sealed class ReportPOProjectLotAllocationRow : BlobValue {
    /// <summary>
    /// Backing id for the order; stays 0 until a setter assigns it, and ProductionOrder resolves
    /// from whatever value is here.
    /// </summary>
    private int _productionOrderId;
    /// <summary>
    /// Surrogate key of the parent production order.
    /// </summary>
    [DomainKeyField(1)]
    public int ProductionOrderId {
        get { return this._productionOrderId; }
        set {
            // The equality guard stops repeated notifications: setting 5 when the field already
            // holds 5 raises nothing, while setting 6 stores it and raises two.
            if (this._productionOrderId == value) { return; }
            this._productionOrderId = value;
            // ProductionOrder has no field of its own and is read through this id, so listeners
            // must be told it changed as well; the resolved name is raised before the id name.
            this.NotifyOfPropertyChange("ProductionOrder");
            this.NotifyOfPropertyChange("ProductionOrderId");
        }
    }

    /// <summary>
    /// Backing id for the project; ProductionOrderProject resolves from it on each read.
    /// </summary>
    private int _productionOrderProjectId;
    /// <summary>
    /// Surrogate key of the parent production order project.
    /// </summary>
    public int ProductionOrderProjectId {
        get { return this._productionOrderProjectId; }
        set {
            if (this._productionOrderProjectId == value) { return; }
            this._productionOrderProjectId = value;
            // Notifies the resolved project property first, because its value is derived from this
            // id.
            this.NotifyOfPropertyChange("ProductionOrderProject");
            this.NotifyOfPropertyChange("ProductionOrderProjectId");
        }
    }

    /// <summary>
    /// Resolved production order entity.
    /// </summary>
    [JsonIgnore]
    public ListProductionOrder ProductionOrder { get { return this.GetListObject<ListProductionOrder>(this.ProductionOrderId, true); } }

    /// <summary>
    /// Resolved production order project entity.
    /// </summary>
    [JsonIgnore]
    public ListProductionOrderProject ProductionOrderProject { get { return this.GetListObject<ListProductionOrderProject>(this.ProductionOrderProjectId, true); } }

    /// <summary>
    /// Price on the production-order project. Only returned when the
    /// calling user has show-prices permission.
    /// </summary>
    private double? _poPrice;
    public double? POPrice {
        // The check runs on every read, so the same row returns the stored price or null depending
        // on the current permission set. Newtonsoft serializes through the getter, so without the
        // permission the JSON carries null for this price.
        get { return PermissionSet.Current.ShowPrices ? this._poPrice : null; }
        set {
            // Nullable.Equals treats null and null as equal and null against any number as
            // different, so going from null to 0.0 notifies but null to null does not. The
            // comparison uses the raw field, not the gated getter.
            if (Nullable.Equals(this._poPrice, value)) { return; }
            this._poPrice = value;
            this.NotifyOfPropertyChange("POPrice");
        }
    }

    /// <summary>
    /// Each nullable quantity setter below follows the same guard, store and notify order, with
    /// null meaning no value.
    /// </summary>
    private double? _poNetQuantity;
    public double? PONetQuantity {
        get { return this._poNetQuantity; }
        set {
            if (Nullable.Equals(this._poNetQuantity, value)) { return; }
            this._poNetQuantity = value;
            this.NotifyOfPropertyChange("PONetQuantity");
        }
    }

    private double? _poIngoingQuantity;
    public double? POIngoingQuantity {
        get { return this._poIngoingQuantity; }
        set {
            if (Nullable.Equals(this._poIngoingQuantity, value)) { return; }
            this._poIngoingQuantity = value;
            this.NotifyOfPropertyChange("POIngoingQuantity");
        }
    }

    private double? _poAllocatedQuantity;
    public double? POAllocatedQuantity {
        get { return this._poAllocatedQuantity; }
        set {
            if (Nullable.Equals(this._poAllocatedQuantity, value)) { return; }
            this._poAllocatedQuantity = value;
            this.NotifyOfPropertyChange("POAllocatedQuantity");
        }
    }

    private string _poPriceListDescription;
    /// <summary>
    /// Description of the pricelist used by the order.
    /// </summary>
    public string POPriceListDescription {
        get { return this._poPriceListDescription; }
        set {
            // Ordinal comparison is case-sensitive, so changing "Kg" to "kg" counts as a change
            // and notifies; two nulls count as equal.
            if (String.Equals(this._poPriceListDescription, value, StringComparison.Ordinal)) { return; }
            this._poPriceListDescription = value;
            this.NotifyOfPropertyChange("POPriceListDescription");
        }
    }

    private double? _poVisualBatchWeight;
    public double? POVisualBatchWeight {
        get { return this._poVisualBatchWeight; }
        set {
            if (Nullable.Equals(this._poVisualBatchWeight, value)) { return; }
            this._poVisualBatchWeight = value;
            this.NotifyOfPropertyChange("POVisualBatchWeight");
        }
    }

    private int? _poNumberOfBatches;
    public int? PONumberOfBatches {
        get { return this._poNumberOfBatches; }
        set {
            if (Nullable.Equals(this._poNumberOfBatches, value)) { return; }
            this._poNumberOfBatches = value;
            this.NotifyOfPropertyChange("PONumberOfBatches");
        }
    }

    /// <summary>
    /// Backing id for the allocated lot; Lot resolves from it on each read.
    /// </summary>
    private int _lotId;
    /// <summary>
    /// Surrogate key of the allocated lot.
    /// </summary>
    public int LotId {
        get { return this._lotId; }
        set {
            if (this._lotId == value) { return; }
            this._lotId = value;
            // Lot is derived from this id, so its notification is raised along with the id's own.
            this.NotifyOfPropertyChange("Lot");
            this.NotifyOfPropertyChange("LotId");
        }
    }

    /// <summary>
    /// Resolved lot entity.
    /// </summary>
    [JsonIgnore]
    public ListLot Lot { get { return this.GetListObject<ListLot>(this.LotId, true); } }

    /// <summary>
    /// This size is kept as a string and stored exactly as given, with no parsing or unit handling
    /// here.
    /// </summary>
    private string _lotAveragePackagingSize;
    public string LotAveragePackagingSize {
        get { return this._lotAveragePackagingSize; }
        set {
            if (String.Equals(this._lotAveragePackagingSize, value, StringComparison.Ordinal)) { return; }
            this._lotAveragePackagingSize = value;
            this.NotifyOfPropertyChange("LotAveragePackagingSize");
        }
    }

    private double? _lotMinimum;
    public double? LotMinimum {
        get { return this._lotMinimum; }
        set {
            if (Nullable.Equals(this._lotMinimum, value)) { return; }
            this._lotMinimum = value;
            this.NotifyOfPropertyChange("LotMinimum");
        }
    }

    private double? _lotMaximum;
    public double? LotMaximum {
        get { return this._lotMaximum; }
        set {
            if (Nullable.Equals(this._lotMaximum, value)) { return; }
            this._lotMaximum = value;
            this.NotifyOfPropertyChange("LotMaximum");
        }
    }

    private double? _lotMinimumQuantity;
    public double? LotMinimumQuantity {
        get { return this._lotMinimumQuantity; }
        set {
            if (Nullable.Equals(this._lotMinimumQuantity, value)) { return; }
            this._lotMinimumQuantity = value;
            this.NotifyOfPropertyChange("LotMinimumQuantity");
        }
    }

    private double? _lotMaximumQuantity;
    public double? LotMaximumQuantity {
        get { return this._lotMaximumQuantity; }
        set {
            if (Nullable.Equals(this._lotMaximumQuantity, value)) { return; }
            this._lotMaximumQuantity = value;
            this.NotifyOfPropertyChange("LotMaximumQuantity");
        }
    }

    private double? _lotMinimumBatch;
    public double? LotMinimumBatch {
        get { return this._lotMinimumBatch; }
        set {
            if (Nullable.Equals(this._lotMinimumBatch, value)) { return; }
            this._lotMinimumBatch = value;
            this.NotifyOfPropertyChange("LotMinimumBatch");
        }
    }

    private double? _lotMaximumBatch;
    public double? LotMaximumBatch {
        get { return this._lotMaximumBatch; }
        set {
            if (Nullable.Equals(this._lotMaximumBatch, value)) { return; }
            this._lotMaximumBatch = value;
            this.NotifyOfPropertyChange("LotMaximumBatch");
        }
    }

    private double? _lotPercentage;
    public double? LotPercentage {
        get { return this._lotPercentage; }
        set {
            if (Nullable.Equals(this._lotPercentage, value)) { return; }
            this._lotPercentage = value;
            this.NotifyOfPropertyChange("LotPercentage");
        }
    }

    private double? _lotAllocatedQuantity;
    public double? LotAllocatedQuantity {
        get { return this._lotAllocatedQuantity; }
        set {
            if (Nullable.Equals(this._lotAllocatedQuantity, value)) { return; }
            this._lotAllocatedQuantity = value;
            this.NotifyOfPropertyChange("LotAllocatedQuantity");
        }
    }

    private double? _lotQuantityPerBatch;
    public double? LotQuantityPerBatch {
        get { return this._lotQuantityPerBatch; }
        set {
            if (Nullable.Equals(this._lotQuantityPerBatch, value)) { return; }
            this._lotQuantityPerBatch = value;
            this.NotifyOfPropertyChange("LotQuantityPerBatch");
        }
    }

    /// <summary>
    /// Plain flag with no null state; it starts as false.
    /// </summary>
    private bool _lotAllocated;
    public bool LotAllocated {
        get { return this._lotAllocated; }
        set {
            // For a bool the guard means only a real flip from false to true or back raises a
            // notification.
            if (this._lotAllocated == value) { return; }
            this._lotAllocated = value;
            this.NotifyOfPropertyChange("LotAllocated");
        }
    }

    private double? _lotPrice;
    /// <summary>
    /// Price on the lot, hidden when no show-prices permission is in effect on
    /// the calling session.
    /// </summary>
    public double? LotPrice {
        // Gated in the same way as POPrice. The setter still compares against and writes the raw
        // field, so a value assigned without the permission is kept and returned once the
        // permission is in effect.
        get { return PermissionSet.Current.ShowPrices ? this._lotPrice : null; }
        set {
            if (Nullable.Equals(this._lotPrice, value)) { return; }
            this._lotPrice = value;
            this.NotifyOfPropertyChange("LotPrice");
        }
    }

    private bool _lotIgnoreCompletePackaging;
    public bool LotIgnoreCompletePackaging {
        get { return this._lotIgnoreCompletePackaging; }
        set {
            if (this._lotIgnoreCompletePackaging == value) { return; }
            this._lotIgnoreCompletePackaging = value;
            this.NotifyOfPropertyChange("LotIgnoreCompletePackaging");
        }
    }

    /// <summary>
    /// Type-and-id pair from which LotLinkedMaterial is resolved.
    /// </summary>
    private NorrorelTypedId _lotLinkedMaterialTypedId;
    /// <summary>
    /// Typed reference to the material linked to this lot.
    /// </summary>
    public NorrorelTypedId LotLinkedMaterialTypedId {
        get { return this._lotLinkedMaterialTypedId; }
        set {
            // Compared with ==; whether two typed ids with the same type and id count as equal
            // depends on NorrorelTypedId's operator.
            if (this._lotLinkedMaterialTypedId == value) { return; }
            this._lotLinkedMaterialTypedId = value;
            // Two derived properties depend on this id: LotLinkedMaterial resolves from it, and
            // MaterialSite reads through LotLinkedMaterial, so both are notified before the id
            // itself.
            this.NotifyOfPropertyChange("LotLinkedMaterial");
            this.NotifyOfPropertyChange("MaterialSite");
            this.NotifyOfPropertyChange("LotLinkedMaterialTypedId");
        }
    }

    /// <summary>
    /// Resolved material entity linked from the lot.
    /// </summary>
    [JsonIgnore]
    public IMaterial LotLinkedMaterial { get { return this.GetListObject(this.LotLinkedMaterialTypedId.DomainType, this.LotLinkedMaterialTypedId.Id) as IMaterial; } }

    /// <summary>
    /// Site of the linked material, when the material implements <see cref="IHasSite"/>.
    /// </summary>
    [JsonIgnore]
    public ListSite MaterialSite { get { return (this.LotLinkedMaterial as IHasSite)?.Site; } }

    /// <summary>
    /// The version is stored apart from the typed id and is not used when LotLinkedMaterial is
    /// resolved, which uses only the type and id.
    /// </summary>
    private int? _lotLinkedMaterialVersion;
    /// <summary>
    /// Version of the linked material.
    /// </summary>
    public int? LotLinkedMaterialVersion {
        // Returns the stored version unchanged, with null when none was set.
        get { return this._lotLinkedMaterialVersion; }
        set {
            if (Nullable.Equals(this._lotLinkedMaterialVersion, value)) { return; }
            this._lotLinkedMaterialVersion = value;
            this.NotifyOfPropertyChange("LotLinkedMaterialVersion");
        }
    }

    /// <summary>
    /// Packaging counts are doubles, so fractional counts can be stored; nothing here rounds them
    /// or ties them to LotAveragePackagingSize.
    /// </summary>
    private double? _numberOfPackagings;
    public double? NumberOfPackagings {
        get { return this._numberOfPackagings; }
        set {
            if (Nullable.Equals(this._numberOfPackagings, value)) { return; }
            this._numberOfPackagings = value;
            this.NotifyOfPropertyChange("NumberOfPackagings");
        }
    }

    /// <summary>
    /// Per-batch packaging count, stored separately from NumberOfPackagings; the row does not
    /// compute either one from the other.
    /// </summary>
    private double? _numberOfPackagingsPerBatch;
    public double? NumberOfPackagingsPerBatch {
        get { return this._numberOfPackagingsPerBatch; }
        set {
            if (Nullable.Equals(this._numberOfPackagingsPerBatch, value)) { return; }
            this._numberOfPackagingsPerBatch = value;
            this.NotifyOfPropertyChange("NumberOfPackagingsPerBatch");
        }
    }

    /// <summary>
    /// This row has no domain key, so reading the property always throws.
    /// </summary>
    public override string DomainKey { get { throw new NotSupportedException(); } }
}

/*
 * Holds quality data for one production-order project and one nutrient, together with the order's
 * quantities and the nutrient's values. Setters skip equal values and otherwise store the value
 * and notify each property derived from it. DomainKey is built from ProductionOrderId and
 * NutrientId, so those two setters also raise a DomainKey notification. NutrientDisplayFormatter
 * depends on both UnitSystemId and NutrientId, so both setters notify it. The price and pricelist
 * getters consult the current permission set on each read.
 */
using System;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;

namespace Bestmix.Domain.Dtos.Report;

/// <summary>
/// Flat row representing the quality for one production-order project and nutrient combination.
/// </summary>
public sealed class ReportPOProjectPOQualityRow : BlobValue {

    /// <summary>
    /// Surrogate key of the production order.
    /// </summary>
    [DomainKeyField(1)]
    public int ProductionOrderId {
        // Returns the raw id; it is one of the two parts of DomainKey.
        get { return this._productionOrderId; }
        set {
            if (this._productionOrderId == value) { return; }
            this._productionOrderId = value;
            this.NotifyOfPropertyChange("ProductionOrder");
            // Changing the order id changes the composite key, so listeners are told that
            // DomainKey changed as well; for example, order 7 and nutrient 3 become order 8 and
            // nutrient 3.
            this.NotifyOfPropertyChange("DomainKey");
            this.NotifyOfPropertyChange("ProductionOrderId");
        }
    }
    /// <summary>
    /// Backing field declared after its property; it defaults to 0 until set.
    /// </summary>
    int _productionOrderId;



    /// <summary>
    /// Surrogate key of the production order project.
    /// </summary>
    public int ProductionOrderProjectId {
        get { return this._productionOrderProjectId; }
        set {
            if (this._productionOrderProjectId == value) { return; }
            this._productionOrderProjectId = value;
            // ProductionOrderProjectId is not part of DomainKey, so only the resolved project and
            // the id are notified.
            this.NotifyOfPropertyChange("ProductionOrderProject");
            this.NotifyOfPropertyChange("ProductionOrderProjectId");
        }
    }
    int _productionOrderProjectId;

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
        // The gate is evaluated per read, so the stored price is returned only while the current
        // permission set allows prices and is null otherwise.
        get { return PermissionSet.Current.ShowPrices ? this._poPrice : null; }
        set {
            // Compares against the raw field, so a hidden price is still stored and guarded
            // normally.
            if (Nullable.Equals(this._poPrice, value)) { return; }
            this._poPrice = value;
            this.NotifyOfPropertyChange("POPrice");
        }
    }

    /// <summary>
    /// Net quantity of the production-order project.
    /// </summary>
    public double? PONetQuantity {
        get { return this._poNetQuantity; }
        set {
            if (Nullable.Equals(this._poNetQuantity, value)) { return; }
            this._poNetQuantity = value;
            this.NotifyOfPropertyChange("PONetQuantity");
        }
    }
    double? _poNetQuantity;

    /// <summary>
    /// Ingoing quantity of the production-order project.
    /// </summary>
    public double? POIngoingQuantity {
        get { return this._poIngoingQuantity; }
        set {
            if (Nullable.Equals(this._poIngoingQuantity, value)) { return; }
            this._poIngoingQuantity = value;
            this.NotifyOfPropertyChange("POIngoingQuantity");
        }
    }
    double? _poIngoingQuantity;

    /// <summary>
    /// Allocated quantity of the production-order project.
    /// </summary>
    public double? POAllocatedQuantity {
        get { return this._poAllocatedQuantity; }
        set {
            if (Nullable.Equals(this._poAllocatedQuantity, value)) { return; }
            this._poAllocatedQuantity = value;
            this.NotifyOfPropertyChange("POAllocatedQuantity");
        }
    }
    double? _poAllocatedQuantity;

    /// <summary>
    /// Surrogate key of the ingredient pricelist, hidden without show-prices permission.
    /// </summary>
    public int? PriceListId {
        // PriceList passes this gated getter rather than the field, so without the permission the
        // pricelist is looked up from null instead of the stored id.
        get { return PermissionSet.Current.ShowPrices ? this._priceListId : null; }
        set {
            if (Nullable.Equals(this._priceListId, value)) { return; }
            this._priceListId = value;
            // PriceList derives from this id, so it is notified before the id.
            this.NotifyOfPropertyChange("PriceList");
            this.NotifyOfPropertyChange("PriceListId");
        }
    }
    public int? _priceListId;

    /// <summary>
    /// Resolved ingredient pricelist entity.
    /// </summary>
    [JsonIgnore]
    public ListIngredientPricelist PriceList { get { return this.GetListObject<ListIngredientPricelist>(this.PriceListId, true); } }


    /// <summary>
    /// Batch weight and batch count are stored as given; the row does not derive one from the
    /// other.
    /// </summary>
    double? _poVisualBatchWeight;
    public double? POVisualBatchWeight {
        get { return this._poVisualBatchWeight; }
        set {
            if (Nullable.Equals(this._poVisualBatchWeight, value)) { return; }
            this._poVisualBatchWeight = value;
            this.NotifyOfPropertyChange("POVisualBatchWeight");
        }
    }


    int? _poNumberOfBatches;
    public int? PONumberOfBatches {
        get { return this._poNumberOfBatches; }
        set {
            if (Nullable.Equals(this._poNumberOfBatches, value)) { return; }
            this._poNumberOfBatches = value;
            this.NotifyOfPropertyChange("PONumberOfBatches");
        }
    }


    /// <summary>
    /// Second part of DomainKey, alongside ProductionOrderId.
    /// </summary>
    int _nutrientId;
    /// <summary>
    /// Surrogate key of the nutrient represented by the row.
    /// </summary>
    public int NutrientId {
        get { return this._nutrientId; }
        set {
            if (this._nutrientId == value) { return; }
            this._nutrientId = value;
            this.NotifyOfPropertyChange("Nutrient");
            // Three values depend on this id: the resolved nutrient, the composite key and the
            // display formatter, which is looked up by nutrient; all three are notified before the
            // id.
            this.NotifyOfPropertyChange("DomainKey");
            this.NotifyOfPropertyChange("NutrientDisplayFormatter");
            this.NotifyOfPropertyChange("NutrientId");
        }
    }

    /// <summary>
    /// Resolved nutrient entity.
    /// </summary>
    [JsonIgnore]
    public ListNutrient Nutrient { get { return this.GetListObject<ListNutrient>(this.NutrientId, true); } }


    string _nutrientCode;
    public string NutrientCode {
        get { return this._nutrientCode; }
        set {
            // Ordinal and case-sensitive, so "CP" and "cp" count as different codes.
            if (String.Equals(this._nutrientCode, value, StringComparison.Ordinal)) { return; }
            this._nutrientCode = value;
            this.NotifyOfPropertyChange("NutrientCode");
        }
    }


    string _nutrientDescription;
    public string NutrientDescription {
        get { return this._nutrientDescription; }
        set {
            if (String.Equals(this._nutrientDescription, value, StringComparison.Ordinal)) { return; }
            this._nutrientDescription = value;
            this.NotifyOfPropertyChange("NutrientDescription");
        }
    }


    int? _nutrientUnitId;
    public int? NutrientUnitId {
        get { return this._nutrientUnitId; }
        set {
            if (Nullable.Equals(this._nutrientUnitId, value)) { return; }
            this._nutrientUnitId = value;
            // NutrientUnit resolves from this nullable id; a null id is passed to the lookup as
            // is.
            this.NotifyOfPropertyChange("NutrientUnit");
            this.NotifyOfPropertyChange("NutrientUnitId");
        }
    }

    /// <summary>
    /// Resolved unit entity associated with the nutrient value.
    /// </summary>
    [JsonIgnore]
    public ListUnit NutrientUnit { get { return this.GetListObject<ListUnit>(this.NutrientUnitId, true); } }


    /// <summary>
    /// The nutrient values below are nullable doubles, where null means no value and compares equal
    /// only to another null.
    /// </summary>
    double? _nutrientOnProductValue;
    public double? NutrientOnProductValue {
        get { return this._nutrientOnProductValue; }
        set {
            if (Nullable.Equals(this._nutrientOnProductValue, value)) { return; }
            this._nutrientOnProductValue = value;
            this.NotifyOfPropertyChange("NutrientOnProductValue");
        }
    }


    double? _nutrientVisualMinimum;
    public double? NutrientVisualMinimum {
        get { return this._nutrientVisualMinimum; }
        set {
            if (Nullable.Equals(this._nutrientVisualMinimum, value)) { return; }
            this._nutrientVisualMinimum = value;
            this.NotifyOfPropertyChange("NutrientVisualMinimum");
        }
    }


    double? _nutrientVisualMaximum;
    public double? NutrientVisualMaximum {
        get { return this._nutrientVisualMaximum; }
        set {
            if (Nullable.Equals(this._nutrientVisualMaximum, value)) { return; }
            this._nutrientVisualMaximum = value;
            this.NotifyOfPropertyChange("NutrientVisualMaximum");
        }
    }


    double? _nutrientVisualTarget;
    public double? NutrientVisualTarget {
        get { return this._nutrientVisualTarget; }
        set {
            if (Nullable.Equals(this._nutrientVisualTarget, value)) { return; }
            this._nutrientVisualTarget = value;
            this.NotifyOfPropertyChange("NutrientVisualTarget");
        }
    }

    /// <summary>
    /// Domain key combining the production order and nutrient ids.
    /// </summary>
    public override string DomainKey => OverwritableObject.CreateDomainKey(this.ProductionOrderId, this.NutrientId);

    /// <summary>
    /// Surrogate key of the unit system used to express the quality values.
    /// </summary>
    public int UnitSystemId {
        // The formatter lookup resolves the unit system from this id on each read, then asks it
        // for the formatter of the current NutrientId.
        get { return this._unitSystemId; }
        set {
            if (this._unitSystemId == value) { return; }
            this._unitSystemId = value;
            // Only the formatter and the id are notified; DomainKey does not include the unit
            // system, so switching from 1 to 2 leaves the key unchanged.
            this.NotifyOfPropertyChange("NutrientDisplayFormatter");
            this.NotifyOfPropertyChange("UnitSystemId");
        }
    }
    int _unitSystemId;

    /// <summary>
    /// Resolved nutrient display formatter for the row unit system.
    /// </summary>
    [JsonIgnore]
    public NutrientDisplayFormatter NutrientDisplayFormatter { get { return this.GetListObject<ListUnitSystem>(this.UnitSystemId, true).GetFormatter(this.NutrientId); } }

    /// <summary>
    /// Ordering sequence for the nutrient row.
    /// </summary>
    public int? Sequence {
        // Nullable ordering value for the nutrient row; nothing in this row enforces that
        // sequences are unique or contiguous.
        get { return this._sequence; }
        set {
            if (Nullable.Equals(this._sequence, value)) { return; }
            this._sequence = value;
            this.NotifyOfPropertyChange("Sequence");
        }
    }
    int? _sequence;

}

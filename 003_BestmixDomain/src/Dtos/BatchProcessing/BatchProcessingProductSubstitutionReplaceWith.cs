/*
 * Holds one replacement material for a product substitution, with a quantity and a display scaling
 * factor. The material is found by its typed id through the base class's list lookup each time it
 * is read. Site, customer, version and status are then read from whichever of those interfaces the
 * material implements. VisualValue is a scaled view of Value with no storage of its own, so Value
 * and ValueFactor both report it as changed.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing;

using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

public class BatchProcessingProductSubstitutionReplaceWith : OverwritableObjectWithListObjects
{
    #region Constructors

    public BatchProcessingProductSubstitutionReplaceWith()
    {
    }

    public BatchProcessingProductSubstitutionReplaceWith(NorrorelTypedId materialTypedId) : this() =>
        MaterialTypedId = materialTypedId;

    #endregion

    #region Public properties

    private NorrorelTypedId _materialTypedId;
    public NorrorelTypedId MaterialTypedId
    {
        get => _materialTypedId;
        set
        {
            // Assigning the same id raises no notices.
            if (_materialTypedId == value) return;
            _materialTypedId = value;

            // Material, Site, Customer, Version and Status have no setters and are derived from
            // this id, so they are notified here.
            this.NotifyOfPropertyChange("Material");
            this.NotifyOfPropertyChange("Site");
            this.NotifyOfPropertyChange("Customer");
            this.NotifyOfPropertyChange("Version");
            this.NotifyOfPropertyChange("Status");
            this.NotifyOfPropertyChange("MaterialTypedId");
        }
    }

    private double? _value;
    public double? Value
    {
        get => _value;
        set
        {
            // Nullable Equals treats two nulls as equal and a null and a number as different, so a
            // change either way raises notices.
            if (_value.Equals(value)) return;
            _value = value;

            this.NotifyOfPropertyChange("VisualValue");
            this.NotifyOfPropertyChange("Value");
        }
    }

    private double _valueFactor;
    [Newtonsoft.Json.JsonIgnore] public double ValueFactor
    {
        get => _valueFactor;
        set
        {
            if (_valueFactor == value) return;
            _valueFactor = value;

            this.NotifyOfPropertyChange("VisualValue");
            this.NotifyOfPropertyChange("ValueFactor");
        }
    }

    [Newtonsoft.Json.JsonIgnore] public double? VisualValue
    {
        // Example: Value 2.5 and ValueFactor 1000 give 2500, and writing 2500 stores 2.5. A null
        // Value gives null. ValueFactor is 0 until assigned, so any non-null Value then reads as
        // 0.
        get => Value * ValueFactor;
        set
        {
            if (VisualValue.Equals(value)) return;
            Value = value / ValueFactor;
            this.NotifyOfPropertyChange("VisualValue");
        }
    }

    [Newtonsoft.Json.JsonIgnore] public IListObjectWithCodeDesc Material => (IListObjectWithCodeDesc)GetListObject(MaterialTypedId.DomainType, MaterialTypedId.Id);
    /// <summary>
    /// Each of these four returns null when the material does not implement the matching interface.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public ListSite Site => (Material as IHasSite)?.Site;
    [Newtonsoft.Json.JsonIgnore] public ListCustomer Customer => (Material as IHasCustomer)?.Customer;
    [Newtonsoft.Json.JsonIgnore] public int? Version => (Material as IHasVersion)?.Version;
    [Newtonsoft.Json.JsonIgnore] public ListStatus Status => (Material as IHasStatus)?.Status;

    /// <summary>
    /// Stored on its own and not derived from Material, so changing MaterialTypedId leaves it as it
    /// was.
    /// </summary>
    private int _materiaCustomerId;
    public int MaterialCustomerId
    {
        get => _materiaCustomerId;
        set
        {
            if (_materiaCustomerId == value) return;
            _materiaCustomerId = value;
            this.NotifyOfPropertyChange("MaterialCustomerId");
        }
    }
    #endregion
}

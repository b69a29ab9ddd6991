/*
 * Holds one material line of a consolidated materials overview for production orders, plus a
 * collection that finds rows by material. A row's identity is its Id and MaterialTypeName, which
 * form both DomainKey and MaterialTypedId. The other fields are display data, filled by
 * SetMaterial, by SetMaterialConstraint or by the value constructor. Each notifying setter returns
 * early when the value is unchanged. Otherwise it raises change notifications for itself and for
 * the computed properties read from it, so listeners also see dependent values change. SetMaterial
 * and SetMaterialConstraint return the row, so calls can be chained after construction.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows;

public class ProductionOrderProjectConsolidatedMaterialsOverviewRow
    : OverwritableObjectWithListObjects, IHasDomainKey, INorrorelErrorInfo, IHasCustomRowColor
{
    private int _id;
    
    private string _materialTypeName;
    
    private string _code;
    
    private string _description;
    
    private string _extendedDescription;
    
    private string _materialCustomer;
    
    private bool _isIngredient;
    
    private double? _availableQuantity;
    
    private double? _allocatedQuantity;
    
    private double? _visualMinimum;
    
    private double? _visualMaximum;
    
    private string _error;
    
    private NorrorelColor _rowColor;
    
    private NorrorelColor _alternateRowColor;

    /// <summary>
    /// Newtonsoft.Json uses this constructor, then fills properties through their setters. Computed
    /// JsonIgnore members such as DomainKey and MaterialTypedId are derived again from Id and
    /// MaterialTypeName, while Error and the row colours start at their defaults.
    /// </summary>
    [JsonConstructor]
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow()
    {
    }
    
    /// <summary>
    /// Sets both key fields through their setters, so the key-related notifications fire; the other
    /// two constructors chain here to set the key.
    /// </summary>
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow(int id, string materialTypeName)
    {
        Id = id;
        MaterialTypeName = materialTypeName;
    }

    /// <summary>
    /// A row for a material of the given production order.
    /// </summary>
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow(Bestmix.Domain.DomainObjects.Procision.ProductionOrder productionOrder, NorrorelTypedId materialTypedId)
        : this(materialTypedId.Id, materialTypedId.DomainTypeName)
    {
        // Only the order's Id is kept; a null productionOrder throws here, after the chained
        // constructor has already set the key.
        ProductionOrderId = productionOrder.Id;
    }

    /// <summary>
    /// A row with its values; a production order id of -1 means the row belongs to no production
    /// order.
    /// </summary>
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow(int productionOrderId, NorrorelTypedId materialTypedId, double? visualAllocatedQuantity, double? visualMinimum, double? visualMaximum, double? visualPriceOnProduct)
        : this(materialTypedId.Id, materialTypedId.DomainTypeName)
    {
        ProductionOrderId = productionOrderId;
        // The visual allocated quantity is stored in AllocatedQuantity; there is no separate
        // visual field for it.
        AllocatedQuantity = visualAllocatedQuantity;
        VisualMinimum = visualMinimum;
        VisualMaximum = visualMaximum;
        VisualPriceOnProduct = visualPriceOnProduct;
    }

    /// <summary>
    /// Unlike the other value properties, ProductionOrderId and VisualPriceOnProduct are plain
    /// auto-properties and raise no change notification when set.
    /// </summary>
    public int ProductionOrderId { get; set; }

    public double? VisualPriceOnProduct { get; set; }

    /// <summary>
    /// Built from Id and MaterialTypeName, the pair marked with DomainKeyField, so rows with the
    /// same pair share a key; the collection's Find relies on this.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => CreateDomainKey(Id, MaterialTypeName);

    [JsonIgnore]
    public NorrorelTranslateToken DisplayToken
    {
        get
        {
            // Example: Code "A1" and Description "Salt" give "A1 - Salt"; a null Code or
            // Description becomes empty text here. With a customer set, a separator, the
            // translated customer label and the customer name are appended.
            var displayText = $"{Code} - {Description}";

            return MaterialCustomer.IsNullOrEmpty()
                ? displayText.AsToken()
                : (displayText + $" - {BestmixToken.Field_Customer.TokenTranslatedValue} {MaterialCustomer}").AsToken();
        }
    }

    [DomainKeyField(1)]
    [ProtectedField]
    public int Id
    {
        get => _id;
        set
        {
            // An unchanged value raises no notifications. Otherwise DomainKey, MaterialTypedId and
            // Material are refreshed, because each is computed from Id.
            if (_id == value)
            {
                return;
            }
            
            _id = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            // Refresh Material
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Material));
            // End Refresh Material
            NotifyOfPropertyChange();
        }
    }

    [RequiredField]
    [DomainKeyField(2)]
    [ProtectedField]
    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            // Ordinal comparison, so names that differ only in case count as a change; DomainKey,
            // MaterialType and MaterialTypedId are notified because they read this name.
            if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _materialTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    /// <summary>
    /// Copies display fields from the material and leaves the row's key untouched; IsIngredient
    /// comes from the material's own type name, not from this row's MaterialTypeName.
    /// </summary>
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow SetMaterial(IMaterial material)
    {
        Code = material.Code;
        Description = material.DescriptionText;
        ExtendedDescription = material.ExtendedDescriptionText;
        // Customer text is set only when the material implements IHasCustomer and has a customer;
        // otherwise it becomes null, which drops the customer part of DisplayToken.
        MaterialCustomer = material is IHasCustomer customerReferenceInfo ? customerReferenceInfo.Customer?.DescriptionOrNoDescription : null;
        IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);

        return this;
    }
    
    public string Code
    {
        get => _code;
        set
        {
            if (string.Equals(_code, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _code = value;
            // DisplayToken is built from Code, so its listeners are told as well.
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange();
        }
    }
    
    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _description = value;
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange();
        }
    }
    
    public string ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (string.Equals(_extendedDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _extendedDescription = value;
            // ExtendedDescription is not part of DisplayToken, so only this property is notified.
            NotifyOfPropertyChange();
        }
    }
    
    public string MaterialCustomer
    {
        get => _materialCustomer;
        set
        {
            if (string.Equals(_materialCustomer, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _materialCustomer = value;
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange();
        }
    }
    
    public bool IsIngredient
    {
        get => _isIngredient;
        set
        {
            if (_isIngredient == value) 
            {
                return; 
            }

            _isIngredient = value; 
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Fetched through GetListObject on every read and keyed by Id alone; the Id setter notifies
    /// this property so listeners read it again.
    /// </summary>
    [JsonIgnore]
    public ListIngredient Material => GetListObject<ListIngredient>(Id, true);

    public double? AvailableQuantity
    {
        get => _availableQuantity;
        set
        {
            // Nullable Equals treats two nulls as equal, so setting null over null raises nothing;
            // a change between null and a number, or between two numbers, notifies.
            if (_availableQuantity.Equals(value))
            {
                return;
            }
            
            _availableQuantity = value;
            NotifyOfPropertyChange();
        }
    }

    public double? AllocatedQuantity
    {
        get => _allocatedQuantity;
        set
        {
            if (_allocatedQuantity.Equals(value))
            {
                return;
            }
            
            _allocatedQuantity = value;
            NotifyOfPropertyChange();
        }
    }
    
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow SetMaterialConstraint(ConsolidatedMaterialConstraint materialConstraint)
    {
        // A null constraint leaves VisualMinimum and VisualMaximum as they were rather than
        // clearing them.
        if (materialConstraint == null)
        {
            return this;
        }
        
        VisualMinimum = materialConstraint.VisualMinimum;
        VisualMaximum = materialConstraint.VisualMaximum;
        
        return this;
    }

    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            if (_visualMinimum.Equals(value))
            {
                return;
            }
            
            _visualMinimum = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            if (_visualMaximum.Equals(value))
            {
                return;
            }
            
            _visualMaximum = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public string Error
    {
        get => _error;
        set
        {
            if (string.Equals(_error, value, StringComparison.Ordinal))
            {
                return;
            }

            _error = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Returns null for every column name, so no per-column errors are reported; errors surface
    /// only through Error.
    /// </summary>
    [JsonIgnore]
    public string this[string columnName] => null;

    /// <summary>
    /// Stores the token's translated text as it is at the time of the call, not the token itself.
    /// </summary>
    public void SetEntityError(NorrorelTranslateToken message) => Error = message.TokenTranslatedValue;

    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => _rowColor;
        set
        {
            if (Equals(_rowColor, value))
            {
                return;
            }

            _rowColor = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => _alternateRowColor;
        set
        {
            if (Equals(_alternateRowColor, value))
            {
                return;
            }

            _alternateRowColor = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Example: with Code "A1" this prints the MaterialTypedId's text followed by " - A1".
    /// </summary>
    public override string ToString() => $"{MaterialTypedId} - {Code}";
}

public class ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection
    : OverwritableCollection<ProductionOrderProjectConsolidatedMaterialsOverviewRow>
{
    public ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection()
    {
    }
    
    public ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection(IEnumerable<ProductionOrderProjectConsolidatedMaterialsOverviewRow> items)
    {
        AddRange(items);
    }

    /// <summary>
    /// Builds a throwaway row only to compute the DomainKey for the given typed id, then looks it
    /// up with GetByDomainKey, so the match depends on Id and MaterialTypeName alone.
    /// </summary>
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow Find(NorrorelTypedId materialTypedId)
    {
        var rowToFind = new ProductionOrderProjectConsolidatedMaterialsOverviewRow
            {
                Id = materialTypedId.Id,
                MaterialTypeName = materialTypedId.DomainTypeName
            };

        var domainKey = rowToFind.DomainKey;
        return GetByDomainKey(domainKey);
    }
}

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

/// <summary>
/// One row per material in the consolidated overview; the row's identity is the pair of Id and
/// MaterialTypeName, which together form DomainKey.
/// </summary>
public class ProductionOrderProjectConsolidatedMaterialsOverviewRow
    : OverwritableObjectWithListObjects, IHasDomainKey, INorrorelErrorInfo, IHasCustomRowColor
{
    private int fdi;
    
    private string fdj;
    
    private string fdk;
    
    private string fdl;
    
    private string fdm;
    
    private string fdn;
    
    private bool fdo;
    
    private double? fdp;
    
    private double? fdq;
    
    private double? fdr;
    
    private double? fds;
    
    private string fdt;
    
    private NorrorelColor fdu;
    
    private NorrorelColor fdv;

    /// <summary>
    /// Parameterless constructor kept for JSON deserialization and for building lookup probes in
    /// the collection's Find.
    /// </summary>
    [JsonConstructor]
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow()
    {
    }
    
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
        AllocatedQuantity = visualAllocatedQuantity;
        VisualMinimum = visualMinimum;
        VisualMaximum = visualMaximum;
        VisualPriceOnProduct = visualPriceOnProduct;
    }

    public int ProductionOrderId { get; set; }

    public double? VisualPriceOnProduct { get; set; }

    /// <summary>
    /// Derived from Id and MaterialTypeName on each read, so the setters of both raise a change for
    /// it.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => CreateDomainKey(Id, MaterialTypeName);

    [JsonIgnore]
    public NorrorelTranslateToken DisplayToken
    {
        get
        {
            // With Code "A1", Description "Flour" and no customer this gives "A1 - Flour"; a
            // customer text is appended only when MaterialCustomer is not null or empty.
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
        get => fdi;
        set
        {
            // Equal values return early so no change notifications fire for a no-op assignment.
            if (fdi == value)
            {
                return;
            }
            
            fdi = value;
            // MaterialTypedId and the Material lookup both depend on Id, so bindings to them must
            // be refreshed as well.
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
        get => fdj;
        set
        {
            // Ordinal comparison: a change in case alone counts as a new type name and refreshes
            // the key.
            if (string.Equals(fdj, value, StringComparison.Ordinal))
            {
                return;
            }
            
            fdj = value;
            // DomainKey, MaterialType and MaterialTypedId are all built from the type name and
            // must refresh with it.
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
    /// Copies display fields from the material and returns this so calls can be chained; the
    /// material must not be null.
    /// </summary>
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow SetMaterial(IMaterial material)
    {
        Code = material.Code;
        Description = material.DescriptionText;
        ExtendedDescription = material.ExtendedDescriptionText;
        // Only materials implementing IHasCustomer carry a customer; all others leave
        // MaterialCustomer null, which drops the customer part from DisplayToken.
        MaterialCustomer = material is IHasCustomer customerReferenceInfo ? customerReferenceInfo.Customer?.DescriptionOrNoDescription : null;
        IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);

        return this;
    }
    
    public string Code
    {
        get => fdk;
        set
        {
            if (string.Equals(fdk, value, StringComparison.Ordinal))
            {
                return;
            }
            
            fdk = value;
            // Code, Description and MaterialCustomer feed DisplayToken, so each of their setters
            // also raises a change for it.
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange();
        }
    }
    
    public string Description
    {
        get => fdl;
        set
        {
            if (string.Equals(fdl, value, StringComparison.Ordinal))
            {
                return;
            }
            
            fdl = value;
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange();
        }
    }
    
    public string ExtendedDescription
    {
        get => fdm;
        set
        {
            if (string.Equals(fdm, value, StringComparison.Ordinal))
            {
                return;
            }

            fdm = value;
            NotifyOfPropertyChange();
        }
    }
    
    public string MaterialCustomer
    {
        get => fdn;
        set
        {
            if (string.Equals(fdn, value, StringComparison.Ordinal))
            {
                return;
            }
            
            fdn = value;
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange();
        }
    }
    
    public bool IsIngredient
    {
        get => fdo;
        set
        {
            if (fdo == value) 
            {
                return; 
            }

            fdo = value; 
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Resolved from Id on each read, not stored, which is why the Id setter notifies Material.
    /// </summary>
    [JsonIgnore]
    public ListIngredient Material => GetListObject<ListIngredient>(Id, true);

    public double? AvailableQuantity
    {
        get => fdp;
        set
        {
            // Nullable Equals treats two nulls as equal, so clearing an already empty quantity
            // raises nothing.
            if (fdp.Equals(value))
            {
                return;
            }
            
            fdp = value;
            NotifyOfPropertyChange();
        }
    }

    public double? AllocatedQuantity
    {
        get => fdq;
        set
        {
            if (fdq.Equals(value))
            {
                return;
            }
            
            fdq = value;
            NotifyOfPropertyChange();
        }
    }
    
    /// <summary>
    /// A null constraint leaves the current visual limits untouched rather than clearing them.
    /// </summary>
    public ProductionOrderProjectConsolidatedMaterialsOverviewRow SetMaterialConstraint(ConsolidatedMaterialConstraint materialConstraint)
    {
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
        get => fdr;
        set
        {
            if (fdr.Equals(value))
            {
                return;
            }
            
            fdr = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualMaximum
    {
        get => fds;
        set
        {
            if (fds.Equals(value))
            {
                return;
            }
            
            fds = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public string Error
    {
        get => fdt;
        set
        {
            if (string.Equals(fdt, value, StringComparison.Ordinal))
            {
                return;
            }

            fdt = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// No per-column errors are reported; only the row-level Error text is used.
    /// </summary>
    [JsonIgnore]
    public string this[string columnName] => null;

    /// <summary>
    /// Stores the translated text, so later language changes do not update an error already set.
    /// </summary>
    public void SetEntityError(NorrorelTranslateToken message) => Error = message.TokenTranslatedValue;

    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => fdu;
        set
        {
            if (Equals(fdu, value))
            {
                return;
            }

            fdu = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => fdv;
        set
        {
            if (Equals(fdv, value))
            {
                return;
            }

            fdv = value;
            NotifyOfPropertyChange();
        }
    }

    public override string ToString() => $"{MaterialTypedId} - {Code}";
}

/// <summary>
/// Rows are looked up by domain key, i.e. by material type name and id.
/// </summary>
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

    public ProductionOrderProjectConsolidatedMaterialsOverviewRow Find(NorrorelTypedId materialTypedId)
    {
        // A temporary row is built only so the key is produced by the same CreateDomainKey call
        // the rows use, keeping lookup and stored keys in step.
        var rowToFind = new ProductionOrderProjectConsolidatedMaterialsOverviewRow
            {
                Id = materialTypedId.Id,
                MaterialTypeName = materialTypedId.DomainTypeName
            };

        var domainKey = rowToFind.DomainKey;
        return GetByDomainKey(domainKey);
    }
}

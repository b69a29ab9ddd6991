/*
 * Declares the production-order form-field keys as static fields of the key class itself. Each
 * field carries three attributes: a default label, a RepresentsProperty link to a ProductionOrder
 * property, and a mandatory/availability setting. No field has an initializer here, so the
 * attributes hold all per-key data. Two static helpers pass this class as the type argument to
 * generic lookups inherited from BestmixFormFieldKey. One resolves a single key from a string name
 * and the other returns the keys of this type paired with a FormFieldSettingAttribute. Adding a
 * key means adding another decorated static field of this type.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys;

/// <summary>
/// Each key is an instance of this class exposed as a static field, and the generic base helpers
/// called below are parameterised with this type.
/// </summary>
public class ProductionOrderFormFieldKey : BestmixFormFieldKey
{
    /// <summary>
    /// Code, Folder, Product, Version and NumberOfBatches share one pattern: SystemMandatory with
    /// both availability arguments set to Disabled.
    /// </summary>
    [DefaultTranslation("Code")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.Code))]
    [FormFieldSetting(MandatorySetting.SystemMandatory,AvailabilitySetting.Disabled,AvailabilitySetting.Disabled)]
    public static ProductionOrderFormFieldKey Code;

    /// <summary>
    /// The field name is an abbreviation while RepresentsProperty points at Description, so the
    /// link to the domain object comes from the attribute, not the field name. Only a
    /// MandatorySetting is passed here, with no availability arguments.
    /// </summary>
    [DefaultTranslation("Description")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.Description))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey Descr;

    [DefaultTranslation("Extended description")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.ExtendedDescription))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey ExtDescr;

    [DefaultTranslation("Folder")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.Folder))]
    [FormFieldSetting(MandatorySetting.SystemMandatory,AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductionOrderFormFieldKey Folder;

    /// <summary>
    /// Bound to the order's DomainSubTypeName property. BasalQuantity below also sets a
    /// DomainSubTypeName on its setting attribute.
    /// </summary>
    [DefaultTranslation("Type")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.DomainSubTypeName))]
    [FormFieldSetting(MandatorySetting.Disabled,AvailabilitySetting.Enabled,AvailabilitySetting.Enabled)]
    public static ProductionOrderFormFieldKey Type;

    [DefaultTranslation("Template")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.ProductionOrderTemplate))]
    [FormFieldSetting(MandatorySetting.Disabled ,AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductionOrderFormFieldKey Template;

    /// <summary>
    /// Sets DefaultAvailabilityForNew = false, with the second availability argument Disabled and
    /// the third Enabled. BasalQuantity repeats this same combination.
    /// </summary>
    [DefaultTranslation("PO number")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.PONumber))]
    [FormFieldSetting(MandatorySetting.Disabled,AvailabilitySetting.Disabled, AvailabilitySetting.Enabled,DefaultAvailabilityForNew = false)]
    public static ProductionOrderFormFieldKey PONumber;

    /// <summary>
    /// Product maps to the ProductMaster property and Version maps to the Product property, so key
    /// names and property names are offset. Any code matching keys to properties must read
    /// RepresentsProperty rather than the field name.
    /// </summary>
    [DefaultTranslation("Product")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.ProductMaster))]
    [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductionOrderFormFieldKey Product;

    [DefaultTranslation("Version")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.Product))]
    [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductionOrderFormFieldKey Version;

    [DefaultTranslation("Memo")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.Memo))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey Memo;

    [DefaultTranslation("Price list")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.IngredientPricelist))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey Pricelist;

    [DefaultTranslation("Production line")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.ProductionLine))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey ProductionLine;

    [DefaultTranslation("Production date")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.ProductionDate))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey ProductionDate;

    /// <summary>
    /// The only key in this class whose setting names a DomainTypeName and a DomainSubTypeName.
    /// Both are taken via nameof, the subtype from
    /// BestmixProductionOrderSubType.AllLevelsOptimization, so renaming that member changes the
    /// stored string.
    /// </summary>
    [DefaultTranslation("Basal quantity")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.BasalQuantity))]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Disabled, AvailabilitySetting.Enabled, DefaultAvailabilityForNew = false, DomainTypeName = nameof(DomainObjects.Procision.ProductionOrder), DomainSubTypeName = nameof(BestmixProductionOrderSubType.AllLevelsOptimization))]
    public static ProductionOrderFormFieldKey BasalQuantity;

    /// <summary>
    /// IngoingQuantity and NetQuantity use OverridableFormFieldSetting instead of FormFieldSetting.
    /// NetQuantity is bound to the Quantity property, not a property named NetQuantity.
    /// </summary>
    [DefaultTranslation("Ingoing quantity")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.IngoingQuantity))]
    [OverridableFormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey IngoingQuantity;

    [DefaultTranslation("Net quantity")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.Quantity))]
    [OverridableFormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductionOrderFormFieldKey NetQuantity;

    [DefaultTranslation("Number of batches")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.NrOfBatches))]
    [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductionOrderFormFieldKey NumberOfBatches;

    [DefaultTranslation("Batch weight")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.BatchWeight))]
    [FormFieldSetting(MandatorySetting.Disabled ,AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductionOrderFormFieldKey BatchWeight;

    [DefaultTranslation("Internal reference")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.InternalReference))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey InternalReference;

    [DefaultTranslation("Sequence")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.Sequence))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderFormFieldKey Sequence;

    [DefaultTranslation("Reference nutrient")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.ReferenceNutrient))]
    [FormFieldSetting(MandatorySetting.Disabled,AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductionOrderFormFieldKey ReferenceNutrient;

    [DefaultTranslation("Optimization type")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.OptimizationType))]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductionOrderFormFieldKey OptimizationType;

    [DefaultTranslation("Duration of PO")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrder), nameof(DomainObjects.Procision.ProductionOrder.Duration))]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductionOrderFormFieldKey Duration;

    /// <summary>
    /// Passes this class as the type argument so the result is typed as
    /// ProductionOrderFormFieldKey. Behaviour for an unknown or null name is decided by the
    /// inherited generic method.
    /// </summary>
    public static ProductionOrderFormFieldKey GetByName(string name)
    {
        return GetByName<ProductionOrderFormFieldKey>(name);
    }

    /// <summary>
    /// Delegates to the inherited GetAllForDomainType with this type and returns its dictionary
    /// unchanged. IngoingQuantity and NetQuantity carry OverridableFormFieldSetting rather than
    /// FormFieldSetting, so how they appear in the result depends on that base method.
    /// </summary>
    public static Dictionary<ProductionOrderFormFieldKey, FormFieldSettingAttribute> GetAll()
    {
        return GetAllForDomainType<ProductionOrderFormFieldKey>();
    }
}

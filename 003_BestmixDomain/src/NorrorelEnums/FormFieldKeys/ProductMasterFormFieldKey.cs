/*
 * Declares the product master form fields as static keys of one class. Each key carries a default
 * label, the ProductMaster property it stands for, and a form setting made of a mandatory setting,
 * two availability settings and, for some keys, DefaultAvailabilityForNew set to false. Nothing in
 * this class assigns the fields, so the attributes are the only data held here. GetAll passes the
 * key type to the inherited GetAllForDomainType to get keys paired with settings attributes, and
 * GetByName resolves a key from a string through NorrorelEnum.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys;

/// <summary>
/// The keys follow a few setting patterns: SystemMandatory with both availabilities Disabled (Code,
/// Folder, Site, AnimalType); Enabled with both DecidedByMandatory; Disabled with both Enabled; and
/// Disabled, Disabled, Enabled with DefaultAvailabilityForNew false (Customer, PackagingSet and the
/// two configuration keys).
/// </summary>
public class ProductMasterFormFieldKey:BestmixFormFieldKey
{
    /// <summary>
    /// Code is SystemMandatory with both availability settings Disabled, the same combination used
    /// by Folder, Site and AnimalType.
    /// </summary>
    [DefaultTranslation("Code")]
    [RepresentsProperty(typeof(ProductMaster), "Code")]
    [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductMasterFormFieldKey Code ;
    /// <summary>
    /// The field name is shortened while RepresentsProperty names Description, so a key's name and
    /// its mapped ProductMaster property cannot be assumed equal; ExtDescr, Type, Template,
    /// Pricelist and the weight keys differ the same way.
    /// </summary>
    [DefaultTranslation("Description")]
    [RepresentsProperty(typeof(ProductMaster), "Description")]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey Descr;
    [DefaultTranslation("Extended description")]
    [RepresentsProperty(typeof(ProductMaster), "ExtendedDescription")]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey ExtDescr;
    [DefaultTranslation("Folder")]
    [RepresentsProperty(typeof(ProductMaster), "Folder")]
    [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductMasterFormFieldKey Folder ;
    [DefaultTranslation("Article")]
    [RepresentsProperty(typeof(ProductMaster), "Article")]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey Article ;
    [DefaultTranslation("Site")]
    [RepresentsProperty(typeof(ProductMaster), "Site")]
    [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductMasterFormFieldKey Site ;
    /// <summary>
    /// Unlike the keys with both availabilities Enabled, Customer has its first availability
    /// Disabled, its second Enabled, and DefaultAvailabilityForNew false.
    /// </summary>
    [DefaultTranslation("Customer")]
    [RepresentsProperty(typeof(ProductMaster), "Customer")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Disabled, AvailabilitySetting.Enabled, DefaultAvailabilityForNew=false)]
    public static ProductMasterFormFieldKey Customer;
    /// <summary>
    /// The property mapped is DomainSubTypeName, not one called Type.
    /// </summary>
    [DefaultTranslation("Type")]
    [RepresentsProperty(typeof(ProductMaster), "DomainSubTypeName")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductMasterFormFieldKey Type ; 
    /// <summary>
    /// The property mapped is ProductMasterTemplate.
    /// </summary>
    [DefaultTranslation("Template")]
    [RepresentsProperty(typeof(ProductMaster), "ProductMasterTemplate")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductMasterFormFieldKey Template;
    [DefaultTranslation("Animal type")]
    [RepresentsProperty(typeof(ProductMaster), "AnimalType")]
    [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductMasterFormFieldKey AnimalType;
    [DefaultTranslation("Status")]
    [RepresentsProperty(typeof(ProductMaster), "Status")]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey Status;
    [DefaultTranslation("Packaging set")]
    [RepresentsProperty(typeof(ProductMaster), "PackagingSet")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Disabled, AvailabilitySetting.Enabled, DefaultAvailabilityForNew=false)]
    public static ProductMasterFormFieldKey PackagingSet;
    [DefaultTranslation("Memo")]
    [RepresentsProperty(typeof(ProductMaster), "Memo")]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey Memo;
    /// <summary>
    /// The property mapped is IngredientPricelist, not a plain Pricelist.
    /// </summary>
    [DefaultTranslation("Price list")]
    [RepresentsProperty(typeof(ProductMaster), "IngredientPricelist")]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey Pricelist;
    /// <summary>
    /// BatchWeight, NetBatchWeight and Scrap map to the Visual-prefixed properties, for example
    /// VisualBatchWeight. BatchWeight and Scrap are mandatory Enabled with DecidedByMandatory
    /// availability, while NetBatchWeight is mandatory Disabled with both availabilities Enabled.
    /// </summary>
    [DefaultTranslation("Batch weight")]
    [RepresentsProperty(typeof(ProductMaster), "VisualBatchWeight")]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey BatchWeight;
    [DefaultTranslation("Net batch weight")]
    [RepresentsProperty(typeof(ProductMaster), "VisualNetBatchWeight")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductMasterFormFieldKey NetBatchWeight;
    [DefaultTranslation("Scrap")]
    [RepresentsProperty(typeof(ProductMaster), "VisualScrap")]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey Scrap;
    [DefaultTranslation("Activate new product")]
    [RepresentsProperty(typeof(ProductMaster), "ActivateNewProduct")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductMasterFormFieldKey ActivateNewProduct;
    [DefaultTranslation("Use historical/recalculated price")]
    [RepresentsProperty(typeof(ProductMaster), "UsePriceOption")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductMasterFormFieldKey UsePriceOption;
    [DefaultTranslation("Use historical/recalculated analysis")]
    [RepresentsProperty(typeof(ProductMaster), "UseAnalysisOption")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductMasterFormFieldKey UseAnalysisOption;
    /// <summary>
    /// This is the only key that pairs MandatorySetting.Disabled with DecidedByMandatory
    /// availabilities. It and the two configuration keys below are the only fields declared
    /// nullable.
    /// </summary>
    [DefaultTranslation("Perform GHS classification")]
    [RepresentsProperty(typeof(ProductMaster), "PerformGhsClassification")]
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductMasterFormFieldKey? PerformGhsClassification;

    /// <summary>
    /// Here FormFieldSetting is listed before the other two attributes; its values match Customer
    /// and PackagingSet.
    /// </summary>
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Disabled, AvailabilitySetting.Enabled, DefaultAvailabilityForNew=false)]
    [DefaultTranslation("When used as main recipe")]
    [RepresentsProperty(typeof(ProductMaster), "ProductMasterConfigurationMain")]
    public static ProductMasterFormFieldKey? ProductMasterConfigurationMain;
    
    /// <summary>
    /// The settings are the same as for the main-recipe key; the two differ only in their label and
    /// in the property they map to.
    /// </summary>
    [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Disabled, AvailabilitySetting.Enabled, DefaultAvailabilityForNew=false)]
    [DefaultTranslation("When used as sub recipe")]
    [RepresentsProperty(typeof(ProductMaster), "ProductMasterConfigurationSub")]
    public static ProductMasterFormFieldKey? ProductMasterConfigurationSub;

    /// <summary>
    /// This wraps NorrorelEnum.GetByName for this key type, so callers need not pass the type
    /// argument.
    /// </summary>
    public static ProductMasterFormFieldKey GetByName(string name)
    {
        return NorrorelEnum.GetByName<ProductMasterFormFieldKey>(name);
    }

    /// <summary>
    /// Passes this class as the type argument, so the result is keyed by ProductMasterFormFieldKey
    /// with a FormFieldSettingAttribute as each value, from which callers can read the mandatory
    /// and availability settings declared above.
    /// </summary>
    public static Dictionary<ProductMasterFormFieldKey, FormFieldSettingAttribute> GetAll()
    {
        return GetAllForDomainType<ProductMasterFormFieldKey>();
    }
}

/*
 * Declares the production-order-project form-field keys with the same layout as the
 * production-order keys. Each static field of this class carries a default label, a
 * RepresentsProperty link to a ProductionOrderProject property and a FormFieldSetting. No field is
 * initialized here, so the attributes hold all per-key data. GetByName and GetAll forward to the
 * generic BestmixFormFieldKey helpers with this class as type argument. One returns a single typed
 * key for a name and the other returns the keys with their settings.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys;

public class ProductionOrderProjectFormFieldKey : BestmixFormFieldKey
{
    /// <summary>
    /// Code and Folder use SystemMandatory with both availability arguments set to Disabled,
    /// matching the same keys on the production order.
    /// </summary>
    [DefaultTranslation("Code")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.Code))]
    [FormFieldSetting(MandatorySetting.SystemMandatory,AvailabilitySetting.Disabled,AvailabilitySetting.Disabled)]
    public static ProductionOrderProjectFormFieldKey Code;

    [DefaultTranslation("Description")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.Description))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey Descr;

    [DefaultTranslation("Extended description")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.ExtendedDescription))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey ExtDescr;

    [DefaultTranslation("Folder")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.Folder))]
    [FormFieldSetting(MandatorySetting.SystemMandatory,AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
    public static ProductionOrderProjectFormFieldKey Folder;

    [DefaultTranslation("Type")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.DomainSubTypeName))]
    [FormFieldSetting(MandatorySetting.Disabled,AvailabilitySetting.Enabled,AvailabilitySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey Type;

    /// <summary>
    /// Bound to ProductionOrderProjectTemplate, not to the ProductionOrderTemplate property that
    /// the production-order key of the same name uses.
    /// </summary>
    [DefaultTranslation("Template")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.ProductionOrderProjectTemplate))]
    [FormFieldSetting(MandatorySetting.Disabled ,AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey Template;

    /// <summary>
    /// The label speaks of using the animal type's nutrient selection, but the key is bound
    /// directly to the AnimalType property.
    /// </summary>
    [DefaultTranslation("Use nutrient selection of animal type")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.AnimalType))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey AnimalType;

    [DefaultTranslation("Memo")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.Memo))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey Memo;

    [DefaultTranslation("Price list")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.IngredientPricelist))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey Pricelist;

    [DefaultTranslation("Production line")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.ProductionLine))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey ProductionLine;

    /// <summary>
    /// This key passes only MandatorySetting.Enabled, whereas the production-order key of the same
    /// name uses Disabled with both availability arguments Enabled.
    /// </summary>
    [DefaultTranslation("Optimization type")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.OptimizationType))]
    [FormFieldSetting(MandatorySetting.Enabled)]
    public static ProductionOrderProjectFormFieldKey OptimizationType;

    /// <summary>
    /// The only key in either class whose availability arguments are both
    /// AvailabilitySetting.DecidedByMandatory, paired here with MandatorySetting.Enabled.
    /// </summary>
    [DefaultTranslation("Allowed deviation")]
    [RepresentsProperty(typeof(DomainObjects.Procision.ProductionOrderProject), nameof(DomainObjects.Procision.ProductionOrderProject.AllowedDeviation))]
    [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
    public static ProductionOrderProjectFormFieldKey AllowedDeviation;

    /// <summary>
    /// Passes this class as the type argument so the returned key is typed as
    /// ProductionOrderProjectFormFieldKey. Handling of an unknown or null name rests with the
    /// inherited method.
    /// </summary>
    public static ProductionOrderProjectFormFieldKey GetByName(string name)
    {
        return GetByName<ProductionOrderProjectFormFieldKey>(name);
    }

    /// <summary>
    /// Returns the inherited GetAllForDomainType result for this type unchanged. Each key maps to
    /// its FormFieldSettingAttribute.
    /// </summary>
    public static Dictionary<ProductionOrderProjectFormFieldKey, FormFieldSettingAttribute> GetAll()
    {
        return GetAllForDomainType<ProductionOrderProjectFormFieldKey>();
    }
}

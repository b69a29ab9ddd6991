/*
 * Defines the ingredient form fields as static instances of an enum-like key class. Each instance
 * carries attributes that give its default display text, the Ingredient property it stands for (as
 * a string), and one mandatory setting with two availability settings. The fields have no
 * initializer in this class. GetByName and GetAll reach them through the NorrorelEnum lookup and
 * the inherited GetAllForDomainType rather than by reading the fields directly. GetAll hands back
 * keys paired with their FormFieldSetting attribute, so callers can read each field's mandatory
 * and availability values from one dictionary.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys
{
    /// <summary>
    /// GetByName matches a key by its static field name, while RepresentsProperty holds a separate
    /// plain string. That string is not checked against Ingredient when compiling, so renaming an
    /// Ingredient property means editing the matching string here by hand, and renaming a field
    /// changes the name lookups must use.
    /// </summary>
    public class IngredientFormFieldKey : BestmixFormFieldKey
    {
        /// <summary>
        /// This is the system-mandatory combination: SystemMandatory with both availability
        /// settings Disabled. Folder, AnalysisBase and PriceBase use the same combination.
        /// </summary>
        [DefaultTranslation("Code"), RepresentsProperty(typeof(Ingredient), "Code"),
         FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static IngredientFormFieldKey Code;
        /// <summary>
        /// Every entry with MandatorySetting.Enabled pairs it with DecidedByMandatory for both
        /// availability settings. The value name says availability is derived from the mandatory
        /// setting rather than set per field. The key is named Descr even though its property and
        /// default text are Description.
        /// </summary>
        [DefaultTranslation("Description"), RepresentsProperty(typeof(Ingredient), "Description"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey Descr;
        [DefaultTranslation("Extended description"), RepresentsProperty(typeof(Ingredient), "ExtendedDescription"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey ExtDescr;
        [DefaultTranslation("Folder"), RepresentsProperty(typeof(Ingredient), "Folder"),
         FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static IngredientFormFieldKey Folder;
        [DefaultTranslation("Status"), RepresentsProperty(typeof(Ingredient), "Status"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey Status;
        [DefaultTranslation("Valid from"), RepresentsProperty(typeof(Ingredient), "ValidFrom"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey ValidFrom;
        [DefaultTranslation("Valid till"), RepresentsProperty(typeof(Ingredient), "ValidTill"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey ValidTill;
        [DefaultTranslation("Article"), RepresentsProperty(typeof(Ingredient), "Article"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey Article;
        [DefaultTranslation("Push / Pull framework"), RepresentsProperty(typeof(Ingredient), "PushPullFramework"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey PushPullFramework;
        /// <summary>
        /// Customer is the only entry whose two availability settings differ (Disabled, then
        /// Enabled). It is also the only one that sets DefaultAvailabilityForNew, here to false.
        /// Change it with that in mind, since no other key shows this combination.
        /// </summary>
        [DefaultTranslation("Customer"), RepresentsProperty(typeof(Ingredient), "Customer"),
         FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Disabled, AvailabilitySetting.Enabled, DefaultAvailabilityForNew = false)]
        public static IngredientFormFieldKey Customer;
        /// <summary>
        /// Every MandatorySetting.Disabled entry except Customer uses Enabled for both availability
        /// settings. That group is this one plus Evaporate, Water, EnzymeType, LockSiteAnalysis,
        /// LockCustomerAnalysis and SplitSource. The represented property here is
        /// IngredientTemplate, not Template.
        /// </summary>
        [DefaultTranslation("Template"), RepresentsProperty(typeof(Ingredient), "IngredientTemplate"),
         FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static IngredientFormFieldKey Template;
        [DefaultTranslation("Evaporate"), RepresentsProperty(typeof(Ingredient), "Evaporate"),
         FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static IngredientFormFieldKey Evaporate;
        [DefaultTranslation("Water"), RepresentsProperty(typeof(Ingredient), "Water"),
         FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static IngredientFormFieldKey Water;
        /// <summary>
        /// The property string is AnalysisBaseName, not AnalysisBase. Likewise PriceBase maps to
        /// PriceBaseName and EnzymeType to EnzymeTypeName. The key name and the property string are
        /// therefore not interchangeable when going from one to the other.
        /// </summary>
        [DefaultTranslation("Analysis base"), RepresentsProperty(typeof(Ingredient), "AnalysisBaseName"),
         FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static IngredientFormFieldKey AnalysisBase;
        [DefaultTranslation("Coefficient set"), RepresentsProperty(typeof(Ingredient), "CoefficientSet"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey CoefficientSet;
        [DefaultTranslation("Price base"), RepresentsProperty(typeof(Ingredient), "PriceBaseName"),
         FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static IngredientFormFieldKey PriceBase;
        [DefaultTranslation("Equation"), RepresentsProperty(typeof(Ingredient), "Equation"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey Equation;
        [DefaultTranslation("Enzyme type"), RepresentsProperty(typeof(Ingredient), "EnzymeTypeName"),
         FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static IngredientFormFieldKey EnzymeType;
        [DefaultTranslation("Use enzyme info of ingredient"), RepresentsProperty(typeof(Ingredient), "EnzymeUseIngredient"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey EnzymeUseIngredient;
        /// <summary>
        /// Scrap points at VisualScrap, and CustomerForReport below points at ReportCustomer.
        /// Looking these keys up by property name would need the RepresentsProperty string, because
        /// the field names do not match.
        /// </summary>
        [DefaultTranslation("Scrap"), RepresentsProperty(typeof(Ingredient), "VisualScrap"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey Scrap;
        [DefaultTranslation("Sequence"), RepresentsProperty(typeof(Ingredient), "Sequence"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey Sequence;
        [DefaultTranslation("Customer info for report"), RepresentsProperty(typeof(Ingredient), "ReportCustomer"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey CustomerForReport;
        [DefaultTranslation("Lock site analysis"), RepresentsProperty(typeof(Ingredient), "LockSiteAnalysis"),
         FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static IngredientFormFieldKey LockSiteAnalysis;
        [DefaultTranslation("Lock customer analysis"), RepresentsProperty(typeof(Ingredient), "LockCustomerAnalysis"),
         FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static IngredientFormFieldKey LockCustomerAnalysis;
        [DefaultTranslation("Split Source"), RepresentsProperty(typeof(Ingredient), "SplitSource"),
         FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static IngredientFormFieldKey SplitSource;
        /// <summary>
        /// Memo uses the mandatory-enabled pattern, so its availability follows the same
        /// DecidedByMandatory rule as Descr and the other Enabled entries.
        /// </summary>
        [DefaultTranslation("Memo"), RepresentsProperty(typeof(Ingredient), "Memo"),
         FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static IngredientFormFieldKey Memo;

        /// <summary>
        /// Returns the single registered instance for a field name, so comparing keys by reference
        /// works for results of this call. What comes back for a null or unknown name depends on
        /// NorrorelEnum.GetByName.
        /// </summary>
        public static IngredientFormFieldKey GetByName(string name)
        {
            // Lookup goes through the shared NorrorelEnum registry, so the name must match one of
            // the static field names below (for example "Descr"), not the property name in
            // RepresentsProperty or the default translation text.
            return NorrorelEnum.GetByName<IngredientFormFieldKey>(name);
        }

        /// <summary>
        /// Returns a fresh view of the key set with the attribute settings attached. Use this
        /// instead of reflecting over the fields, so the rules in the base class apply.
        /// </summary>
        public static Dictionary<IngredientFormFieldKey, FormFieldSettingAttribute> GetAll()
        {
            // Both extra arguments to the base method are passed as null, and whatever filtering
            // or defaults they control is left to BestmixFormFieldKey. Each dictionary value is
            // the FormFieldSetting attribute of its key, so the mandatory and availability choices
            // declared above are what callers read back here.
            return GetAllForDomainType<IngredientFormFieldKey>(null, null);
        }
    }
}

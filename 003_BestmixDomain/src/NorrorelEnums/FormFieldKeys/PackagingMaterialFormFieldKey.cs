/*
 * Declares the fields a PackagingMaterial form can show as static keys, each linked by attributes
 * to a default label, its FormFieldSetting and the PackagingMaterial property it stands for.
 * GetByName returns one typed key through NorrorelEnum. GetAll collects keys with their settings
 * through the base helper, passing null for domain type and subtype, and no key here names a
 * subtype.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Norrorel.Framework.DomainObjects;
using System.Collections.Generic;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjects.Packaging;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys {
    /// <summary>
    /// Geeft de valden weer die gebruikt kunnen worden in een formulier
    /// </summary>
    public class PackagingMaterialFormFieldKey : BestmixFormFieldKey
    {

        //Basic
        [DefaultTranslation("Code")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(PackagingMaterial), "Code")]
        public static PackagingMaterialFormFieldKey Code;


        /// <summary>
        /// Unlike the Lot key of the same name, whose availability settings are Enabled, this one
        /// uses DecidedByMandatory for both; the field name Descr again differs from the
        /// Description property.
        /// </summary>
        [DefaultTranslation("Description")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(PackagingMaterial), "Description")]
        public static PackagingMaterialFormFieldKey Descr;

        [DefaultTranslation("Extended description")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(PackagingMaterial), "ExtendedDescription")]
        public static PackagingMaterialFormFieldKey ExtDescr;

        [DefaultTranslation("Folder")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(PackagingMaterial), "Folder")]
        public static PackagingMaterialFormFieldKey Folder;

        [DefaultTranslation("Measure")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(PackagingMaterial), "Measure")]
        public static PackagingMaterialFormFieldKey Measure;

        /// <summary>
        /// Labelled Weight but bound to the VisualWeight property, not to a property named Weight.
        /// </summary>
        [DefaultTranslation("Weight")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(PackagingMaterial), "VisualWeight")]
        public static PackagingMaterialFormFieldKey Weight;

        [DefaultTranslation("Weight unit")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(PackagingMaterial), "WeightUnit")]
        public static PackagingMaterialFormFieldKey WeightUnit;

        
        /// <summary>
        /// The only key here that sets DefaultAvailabilityForNew and DefaultAvailabilityForEdit,
        /// both to false, while its two availability settings are Enabled.
        /// </summary>
        [DefaultTranslation("Status")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, DefaultAvailabilityForNew = false, DefaultAvailabilityForEdit = false)]
        [RepresentsProperty(typeof(PackagingMaterial), "Status")]
        public static PackagingMaterialFormFieldKey Status;




        /// <summary>
        /// Uses MandatorySetting.Disabled and maps to PackagingMaterialTemplate, where the Lot
        /// Template key is SystemMandatory and maps to LotTemplate.
        /// </summary>
        [DefaultTranslation("Template")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        [RepresentsProperty(typeof(PackagingMaterial), "PackagingMaterialTemplate")]
        public static PackagingMaterialFormFieldKey Template;

        /// <summary>
        /// new hides the inherited GetByName so the result is typed as
        /// PackagingMaterialFormFieldKey; the generic NorrorelEnum.GetByName does the lookup.
        /// </summary>
        public static new PackagingMaterialFormFieldKey GetByName(string name) {
            return NorrorelEnum.GetByName<PackagingMaterialFormFieldKey>(name);
        }

        /// <summary>
        /// Passes null for domain type and subtype to the base helper; new hides the inherited
        /// GetAll so the dictionary is keyed by this class.
        /// </summary>
        public static new Dictionary<PackagingMaterialFormFieldKey, FormFieldSettingAttribute> GetAll() {
            return BestmixFormFieldKey.GetAllForDomainType<PackagingMaterialFormFieldKey>(null, null);
        }
    }
}

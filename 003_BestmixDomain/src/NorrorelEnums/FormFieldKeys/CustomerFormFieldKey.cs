/*
 * Declares the form field keys for customers in the same attribute pattern as the contract keys: a
 * default caption, the Customer property each key stands for and one FormFieldSetting. GetAll and
 * GetByName return them typed as CustomerFormFieldKey. Unlike the contract keys, this class is not
 * sealed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Attributes;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys
{
    public class CustomerFormFieldKey : BestmixFormFieldKey
    {
        /// <summary>
        /// Code, Folder and Responsible are the keys with SystemMandatory and Disabled for both
        /// availability arguments.
        /// </summary>
        [DefaultTranslation("Code")]
        [RepresentsProperty(typeof(Customer), "Code")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static CustomerFormFieldKey Code;

        /// <summary>
        /// Descr and ExtDescr use DecidedByMandatory for availability here, while the contract keys
        /// of the same names use Enabled.
        /// </summary>
        [DefaultTranslation("Description")]
        [RepresentsProperty(typeof(Customer), "Description")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static CustomerFormFieldKey Descr;

        [DefaultTranslation("Extended description")]
        [RepresentsProperty(typeof(Customer), "ExtendedDescription")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static CustomerFormFieldKey ExtDescr;

        [DefaultTranslation("Folder")]
        [RepresentsProperty(typeof(Customer), "Folder")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static CustomerFormFieldKey Folder;

        /// <summary>
        /// Bound to CustomerTemplate. It uses Disabled for mandatory and Enabled for both
        /// availabilities, unlike the contract Template key, which is SystemMandatory.
        /// </summary>
        [DefaultTranslation("Template")]
        [RepresentsProperty(typeof(Customer), "CustomerTemplate")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static CustomerFormFieldKey Template;

        [DefaultTranslation("Responsible")]
        [RepresentsProperty(typeof(Customer), "Responsible")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static CustomerFormFieldKey Responsible;

        /// <summary>
        /// The field is RecognitionNr but the represented property is RecognitionNumber, and
        /// lookups by property name need the latter.
        /// </summary>
        [DefaultTranslation("Recognition number")]
        [RepresentsProperty(typeof(Customer), "RecognitionNumber")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static CustomerFormFieldKey RecognitionNr;

        /// <summary>
        /// Currency, PriceWeightUnit and SiteForOverlayValues, like RecognitionNr, Descr and
        /// ExtDescr, use Enabled with DecidedByMandatory.
        /// </summary>
        [DefaultTranslation("Currency")]
        [RepresentsProperty(typeof(Customer), "Currency")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static CustomerFormFieldKey Currency;

        [DefaultTranslation("Price weight unit")]
        [RepresentsProperty(typeof(Customer), "PriceWeightUnit")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static CustomerFormFieldKey PriceWeightUnit;
        
        [DefaultTranslation("Site for overlay values")]
        [RepresentsProperty(typeof(Customer), "SiteForOverlayValues")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static CustomerFormFieldKey SiteForOverlayValues;


        #region DistinctiveMethods


        /// <summary>
        /// Resolves one key by name through the framework's NorrorelEnum lookup.
        /// </summary>
        public static CustomerFormFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<CustomerFormFieldKey>(name);
        }

        /// <summary>
        /// No domain type is passed, so the map holds only the keys that have a setting under the
        /// general key.
        /// </summary>
        public static Dictionary<CustomerFormFieldKey, FormFieldSettingAttribute> GetAll()
        {
            return GetAllForDomainType<CustomerFormFieldKey>();
        }

        #endregion
    }
}

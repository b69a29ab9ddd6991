/*
 * Declares the form field keys for contracts. Each key is a static field whose attributes give its
 * default caption, the Contract property it stands for and one FormFieldSetting. Given one of
 * these fields, the inherited Initialize turns the attributes into per-key settings, and GetAll
 * and GetByName expose them typed as ContractFormFieldKey. The class is sealed, so the set of keys
 * is fixed here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Attributes;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys
{
    public sealed class ContractFormFieldKey : BestmixFormFieldKey
    {
        /// <summary>
        /// Code, Folder, ContractType, Ingredient and Template all pair SystemMandatory with
        /// Disabled for both availability arguments.
        /// </summary>
        [DefaultTranslation("Code")]
        [RepresentsProperty(typeof(Contract), "Code")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static ContractFormFieldKey Code;

        /// <summary>
        /// Descr and ExtDescr are the only keys here with Enabled for all three arguments.
        /// </summary>
        [DefaultTranslation("Description")]
        [RepresentsProperty(typeof(Contract), "Description")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static ContractFormFieldKey Descr;

        [DefaultTranslation("Extended description")]
        [RepresentsProperty(typeof(Contract), "ExtendedDescription")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static ContractFormFieldKey ExtDescr;

        [DefaultTranslation("Folder")]
        [RepresentsProperty(typeof(Contract), "Folder")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static ContractFormFieldKey Folder;

        /// <summary>
        /// Stands for the contract's DomainSubType property, so GetByPropertyName finds this key
        /// with "DomainSubType", not "ContractType".
        /// </summary>
        [DefaultTranslation("Contract type")]
        [RepresentsProperty(typeof(Contract), "DomainSubType")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static ContractFormFieldKey ContractType;

        [DefaultTranslation("Ingredient")]
        [RepresentsProperty(typeof(Contract), "Ingredient")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static ContractFormFieldKey Ingredient;

        /// <summary>
        /// Status, ValidFrom, ValidTill, Price and Memo combine Enabled with DecidedByMandatory for
        /// both availability arguments.
        /// </summary>
        [DefaultTranslation("Status")]
        [RepresentsProperty(typeof(Contract), "Status")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static ContractFormFieldKey Status;

        [DefaultTranslation("Valid from")]
        [RepresentsProperty(typeof(Contract), "ValidFrom")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static ContractFormFieldKey ValidFrom;

        [DefaultTranslation("Valid till")]
        [RepresentsProperty(typeof(Contract), "ValidTill")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static ContractFormFieldKey ValidTill;

        [DefaultTranslation("Template")]
        [RepresentsProperty(typeof(Contract), "ContractTemplate")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        public static ContractFormFieldKey Template;

        /// <summary>
        /// Quantity is the only key here whose mandatory setting is Disabled while both
        /// availabilities are Enabled.
        /// </summary>
        [DefaultTranslation("Quantity")]
        [RepresentsProperty(typeof(Contract), "Quantity")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        public static ContractFormFieldKey Quantity;

        /// <summary>
        /// Bound to VisualPrice rather than to a property named Price, which matters when the key
        /// is resolved by property name.
        /// </summary>
        [DefaultTranslation("Price")]
        [RepresentsProperty(typeof(Contract), "VisualPrice")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static ContractFormFieldKey Price;

        [DefaultTranslation("Memo")]
        [RepresentsProperty(typeof(Contract), "Memo")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        public static ContractFormFieldKey Memo;


        #region DistinctiveMethods


        /// <summary>
        /// Resolves one key by name through the framework's NorrorelEnum lookup.
        /// </summary>
        public static ContractFormFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ContractFormFieldKey>(name);
        }

        /// <summary>
        /// No domain type is passed, so only settings stored under the general key are returned,
        /// and keys without one are dropped.
        /// </summary>
        public static Dictionary<ContractFormFieldKey, FormFieldSettingAttribute> GetAll()
        {
            return GetAllForDomainType<ContractFormFieldKey>();
        }

        #endregion
    }
}

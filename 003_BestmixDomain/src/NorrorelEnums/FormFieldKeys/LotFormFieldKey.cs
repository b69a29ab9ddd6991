/*
 * Declares the fields a Lot form can show as static keys, each tied by attributes to a default
 * label, a FormFieldSetting and the Lot property it stands for. The static methods look up one
 * typed key by name, or collect keys with their FormFieldSettingAttribute into a dictionary
 * through the BestmixFormFieldKey helper. A few keys carry a DomainTypeName and DomainSubTypeName
 * of "Lot" with "IngredientLot" or "ProductLot". GetAllForIngredientLot and GetAllForProductLot
 * pass that domain type and subtype to the helper, while GetAll passes null for both.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Norrorel.Framework.DomainObjects;
using System.Collections.Generic;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys {
    /// <summary>
    /// Geeft de velden weer die gebruikt kunnen worden in een formulier
    /// </summary>
    public class LotFormFieldKey : BestmixFormFieldKey
    {

        //Basic
        [DefaultTranslation("Code")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(Lot), "Code")]
        public static LotFormFieldKey Code;


        /// <summary>
        /// The field is named Descr while RepresentsProperty names Description, and ExtDescr below
        /// likewise maps to ExtendedDescription, so key names and property names cannot be assumed
        /// equal.
        /// </summary>
        [DefaultTranslation("Description")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        [RepresentsProperty(typeof(Lot), "Description")]
        public static LotFormFieldKey Descr;

        [DefaultTranslation("Extended description")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        [RepresentsProperty(typeof(Lot), "ExtendedDescription")]
        public static LotFormFieldKey ExtDescr;

        [DefaultTranslation("Folder")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(Lot), "Folder")]
        public static LotFormFieldKey Folder;

        /// <summary>
        /// Marked for the IngredientLot subtype of Lot through DomainTypeName and
        /// DomainSubTypeName, and bound to LinkedMaterial, the same property the Product key binds
        /// for ProductLot.
        /// </summary>
        [DefaultTranslation("Ingredient")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, DomainTypeName = "Lot", DomainSubTypeName = "IngredientLot")]
        [RepresentsProperty(typeof(Lot), "LinkedMaterial")]
        public static LotFormFieldKey Ingredient;

        /// <summary>
        /// Marked for ProductLot and bound to the ProductMaster property, so product lots get one
        /// key for ProductMaster and another, Product, for LinkedMaterial.
        /// </summary>
        [DefaultTranslation("Product")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, DomainTypeName = "Lot", DomainSubTypeName = "ProductLot")]
        [RepresentsProperty(typeof(Lot), "ProductMaster")]
        public static LotFormFieldKey ProductMaster;

        /// <summary>
        /// Labelled "Product version" but bound to LinkedMaterial; it differs from Ingredient only
        /// in label and in naming ProductLot instead of IngredientLot as its subtype.
        /// </summary>
        [DefaultTranslation("Product version")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, DomainTypeName = "Lot", DomainSubTypeName = "ProductLot")]
        [RepresentsProperty(typeof(Lot), "LinkedMaterial")]
        public static LotFormFieldKey Product;


        /// <summary>
        /// Bound to LinkedMaterialTypeName and marked for no subtype, unlike the three keys above
        /// that also point at linked material data.
        /// </summary>
        [DefaultTranslation("Type")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(Lot), "LinkedMaterialTypeName")]
        public static LotFormFieldKey Type;

        [DefaultTranslation("Template")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled)]
        [RepresentsProperty(typeof(Lot), "LotTemplate")]
        public static LotFormFieldKey Template;

        /// <summary>
        /// Site and the keys after it use DecidedByMandatory for both availability settings, where
        /// the keys above use Disabled or Enabled.
        /// </summary>
        [DefaultTranslation("Site")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "Site")]
        public static LotFormFieldKey Site;

        [DefaultTranslation("Storage bin")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "StorageBinEntity")]
        public static LotFormFieldKey StorageBin;

        [DefaultTranslation("Storage location")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "StorageLocation")]
        public static LotFormFieldKey StorageLocation;


        /// <summary>
        /// UnlimitedQuantity, Quantity and AllocatedQuantity use MandatorySetting.Disabled with
        /// both availability settings Enabled, while AvailableQuantity between them follows the
        /// Enabled and DecidedByMandatory pattern.
        /// </summary>
        [DefaultTranslation("Unlimited quantity")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        [RepresentsProperty(typeof(Lot), "HasUnlimitedQuantity")]
        public static LotFormFieldKey UnlimitedQuantity;

        [DefaultTranslation("Quantity")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        [RepresentsProperty(typeof(Lot), "Quantity")]
        public static LotFormFieldKey Quantity;

        [DefaultTranslation("Available quantity")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "AvailableQuantity")]
        public static LotFormFieldKey AvailableQuantity;

        [DefaultTranslation("Allocated quantity")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled)]
        [RepresentsProperty(typeof(Lot), "AllocatedQuantity")]
        public static LotFormFieldKey AllocatedQuantity;


        [DefaultTranslation("Price")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "Price")]
        public static LotFormFieldKey Price;

        [DefaultTranslation("Status")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "Status")]
        public static LotFormFieldKey Status;

        [DefaultTranslation("Nutrient tolerance table")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "NutrientToleranceTable")]
        public static LotFormFieldKey NutrientToleranceTable;


        [DefaultTranslation("Packaging")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "LotPackaging")]
        public static LotFormFieldKey Packaging;

        /// <summary>
        /// The only key in this class whose FormFieldSetting gets a fourth argument, the string
        /// "Packaging", which matches the name of the Packaging key declared just above; the
        /// property it maps to is AveragePackagingWeight, not one named after the size label.
        /// </summary>
        [DefaultTranslation("Average packaging size")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, "Packaging")]
        [RepresentsProperty(typeof(Lot), "AveragePackagingWeight")]
        public static LotFormFieldKey AveragePackagingSize;


        [DefaultTranslation("Memo")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "Memo")]
        public static LotFormFieldKey Memo;

        [DefaultTranslation("Internal reference")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "InternalReference")]
        public static LotFormFieldKey InternalReference;

        [DefaultTranslation("External reference")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "ExternalReference")]
        public static LotFormFieldKey ExternalReference;

        [DefaultTranslation("Version")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "Version")]
        public static LotFormFieldKey Version;

        [DefaultTranslation("Address type")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "AddressType")]
        public static LotFormFieldKey AddressType;

        [DefaultTranslation("Address number")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "AddressNumber")]
        public static LotFormFieldKey AddressNumber;

        [DefaultTranslation("Article type")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "ArticleType")]
        public static LotFormFieldKey ArticleType;

        [DefaultTranslation("Intake date")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "IntakeDate")]
        public static LotFormFieldKey IntakeDate;

        /// <summary>
        /// The represented property is Available, not AvailableDate as the key name suggests.
        /// </summary>
        [DefaultTranslation("Available date")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "Available")]
        public static LotFormFieldKey AvailableDate;

        /// <summary>
        /// The property name ShelflifeDate is spelled with a lowercase l in life, the same as this
        /// key.
        /// </summary>
        [DefaultTranslation("Shelf life date")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)]
        [RepresentsProperty(typeof(Lot), "ShelflifeDate")]
        public static LotFormFieldKey ShelflifeDate;

        /// <summary>
        /// The new modifier hides the inherited GetByName, so callers on this class get a
        /// LotFormFieldKey without casting; the lookup itself is done by the generic
        /// NorrorelEnum.GetByName.
        /// </summary>
        public static new LotFormFieldKey GetByName(string name) {
            return NorrorelEnum.GetByName<LotFormFieldKey>(name);
        }


        /// <summary>
        /// Passes null for both domain type and subtype to the base helper, so unlike the two
        /// methods below it names no Lot subtype; new hides the inherited GetAll of the same name
        /// so the dictionary is keyed by LotFormFieldKey.
        /// </summary>
        public static new Dictionary<LotFormFieldKey, FormFieldSettingAttribute> GetAll() {
            return BestmixFormFieldKey.GetAllForDomainType<LotFormFieldKey>(null, null);
        }

        /// <summary>
        /// Calls the same helper with BestmixDomainType.Lot and BestmixLotSubType.IngredientLot,
        /// the pair that matches the "Lot" and "IngredientLot" strings on the Ingredient key.
        /// </summary>
        public static Dictionary<LotFormFieldKey, FormFieldSettingAttribute> GetAllForIngredientLot() {
            return BestmixFormFieldKey.GetAllForDomainType<LotFormFieldKey>(BestmixDomainType.Lot, BestmixLotSubType.IngredientLot);
        }

        /// <summary>
        /// Calls the same helper with BestmixLotSubType.ProductLot, matching the "ProductLot"
        /// strings on the ProductMaster and Product keys.
        /// </summary>
        public static Dictionary<LotFormFieldKey, FormFieldSettingAttribute> GetAllForProductLot() {
            return BestmixFormFieldKey.GetAllForDomainType<LotFormFieldKey>(BestmixDomainType.Lot, BestmixLotSubType.ProductLot);
        }
    }
}

/*
 * Names thirteen file layouts as static instances on the framework's enum base: XML and JSON
 * variants, CSV, ASCII, DAT, EXP, XF1, a public API and three BESTMIX® CONNECT variants. The
 * fields carry no display sequence attribute. Apart from GetAll and GetByName, each Get helper
 * builds a new fixed list of the layouts that fit one kind of data and direction, and every one of
 * those lists starts with BestmixJSON. Two string tests group layouts by their Name.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    public class BestmixImportExportFileLayoutType : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields

        [DefaultTranslation("XML")]
        public static BestmixImportExportFileLayoutType BestmixXML;

        [DefaultTranslation("ASCII")]
        public static BestmixImportExportFileLayoutType Ascii;

        [DefaultTranslation("CSV")]
        public static BestmixImportExportFileLayoutType Csv;

        [DefaultTranslation("JSON")]
        public static BestmixImportExportFileLayoutType BestmixJSON;

        [DefaultTranslation("PUBLIC API")]
        public static BestmixImportExportFileLayoutType PublicAPI;

        [DefaultTranslation("XF1")]
        public static BestmixImportExportFileLayoutType XF1;

        [DefaultTranslation("DAT")]
        public static BestmixImportExportFileLayoutType Dat;

        [DefaultTranslation("EXP")]
        public static BestmixImportExportFileLayoutType Exp;
        
        [DefaultTranslation("BESTMIX® CONNECT")]
        public static BestmixImportExportFileLayoutType BestmixConnect;

        [DefaultTranslation("BESTMIX® CONNECT ASCII")]
        public static BestmixImportExportFileLayoutType BestmixConnectAscii;

        [DefaultTranslation("BESTMIX® CONNECT XML")]
        public static BestmixImportExportFileLayoutType BestmixConnectXML;

        [DefaultTranslation("XML Food")]
        public static BestmixImportExportFileLayoutType BestmixXMLFood;

        [DefaultTranslation("XML (simple)")]
        public static BestmixImportExportFileLayoutType BestmixXMLSimple;

        #endregion

        #region Public Properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public Methods

        public static BestmixImportExportFileLayoutType GetByName(string name)
        {
            return GetByName<BestmixImportExportFileLayoutType>(name);
        }

        /// <summary>
        /// Returns whatever the base helper yields for this type. Unlike the hand-written lists
        /// below, it is not narrowed to any import or export context.
        /// </summary>
        public static List<BestmixImportExportFileLayoutType> GetAll()
        {
            return GetAll<BestmixImportExportFileLayoutType>();
        }

        /// <summary>
        /// A fixed import set of three layouts. The per-kind import lists below are not subsets of
        /// it: GetImportRecipes, for example, also names BestmixXMLSimple, XF1 and Exp.
        /// </summary>
        public static List<BestmixImportExportFileLayoutType> GetAllImport()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                BestmixXML, 
                Csv, 
            };
        }

        /// <summary>
        /// Holds only JSON and XML. Per-kind export helpers such as GetExportIngredients add Csv,
        /// XF1 and BestmixConnect, so the specific helper, not this one, decides what a given
        /// export offers.
        /// </summary>
        public static List<BestmixImportExportFileLayoutType> GetAllExport()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                BestmixXML, 
            };
        }
        
        /// <summary>
        /// A one-item list, still returned as a new List so that callers get the same shape as from
        /// the other helpers.
        /// </summary>
        public static List<BestmixImportExportFileLayoutType> GetAllJson()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
            };
        }

        /// <summary>
        /// Eleven of the thirteen layouts, missing only BestmixXMLSimple and Exp. BestmixXMLFood,
        /// Ascii, PublicAPI, BestmixConnectAscii and BestmixConnectXML appear in no other helper
        /// list.
        /// </summary>
        public static List<BestmixImportExportFileLayoutType> GetFileLayoutsForProductsCommunicationRoute()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                BestmixXML, 
                BestmixXMLFood, 
                Csv, 
                Dat, 
                Ascii, 
                PublicAPI, 
                BestmixConnect, 
                BestmixConnectAscii, 
                BestmixConnectXML, 
                XF1
            };
        }

        /// <summary>
        /// Six layouts, and each of them is also in the products route list. A layout added here
        /// but not there would break that containment.
        /// </summary>
        public static List<BestmixImportExportFileLayoutType> GetFileLayoutsForProductsAndLabelsCommunicationRoute()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                BestmixXML, 
                Csv, 
                Dat, 
                XF1, 
                BestmixConnect
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetExportCoefficientSets()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                Csv
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetExportIngredients()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                Csv, 
                XF1,
                BestmixConnect
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetExportIngredientPricelists()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                Csv,
                BestmixConnect,
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetExportRecipePricelists()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                BestmixXML,
                Csv,
                BestmixConnect,
            };
        }

        /// <summary>
        /// Recipes export as JSON, XML or XF1. GetExportRecipePricelists offers Csv and
        /// BestmixConnect in place of XF1.
        /// </summary>
        public static List<BestmixImportExportFileLayoutType> GetExportRecipes()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                BestmixXML, 
                XF1
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportStockLists()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                Csv
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportForecastLists()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                Csv,
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportCoefficientSets()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                Csv,
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportLots()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                BestmixXML,
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportProductionOrders()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                BestmixXML,
            };
        }

        /// <summary>
        /// The widest of the GetImport lists, with five layouts, and the only helper list that
        /// names BestmixXMLSimple.
        /// </summary>
        public static List<BestmixImportExportFileLayoutType> GetImportRecipes()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                BestmixXML,
                BestmixXMLSimple,
                XF1,
                Exp,
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportProducts()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                XF1, 
                Exp
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportIngredients()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON, 
                Csv,
                XF1,
                Exp
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportIngredientPrices()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                Csv,
                XF1
            };
        }

        public static List<BestmixImportExportFileLayoutType> GetImportSamples()
        {
            return new List<BestmixImportExportFileLayoutType>
            {
                BestmixJSON,
                BestmixXML
            };
        }

        /// <summary>
        /// Compares the given text with each Connect variant's Name using the string == operator,
        /// which is ordinal and case-sensitive. For example, the name of BestmixConnectXML gives
        /// true and that of BestmixXML gives false. A name that differs only in letter case also
        /// gives false.
        /// </summary>
        public static bool HasBestmixConnectFileLayout(string fileLayoutName)
        {
            return fileLayoutName == BestmixConnect.Name ||
                   fileLayoutName == BestmixConnectAscii.Name ||
                   fileLayoutName == BestmixConnectXML.Name;
        }

        /// <summary>
        /// Gives true for exactly three names: those of BestmixXMLSimple, Exp and BestmixXML. The
        /// names of BestmixXMLFood and BestmixJSON give false, because only exact ordinal matches
        /// count.
        /// </summary>
        public static bool DoesNotSupportMultiLanguageDescriptions(string fileLayoutName)
        {
            return fileLayoutName == BestmixXMLSimple.Name || fileLayoutName == Exp.Name || fileLayoutName == BestmixXML.Name;
        }

        #endregion
    }
}

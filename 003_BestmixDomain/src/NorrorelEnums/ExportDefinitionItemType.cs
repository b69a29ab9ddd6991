/*
 * Enumerates the kinds of item an export definition can hold, namely product, label, layout
 * component and pictogram, as framework-enum values with English default translations. Each
 * instance carries a settable translate token. GetByName and GetAll forward to the generic base
 * helpers with this type, so results come back typed.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class ExportDefinitionItemType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Product")]
        public static ExportDefinitionItemType Product;
        [DefaultTranslation("Label")]
        public static ExportDefinitionItemType Label;
        [DefaultTranslation("Layout component")]
        public static ExportDefinitionItemType LayoutComponent;
        [DefaultTranslation("Pictogram")]
        public static ExportDefinitionItemType Pictogram;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static ExportDefinitionItemType GetByName(string name)
        {
            return GetByName<ExportDefinitionItemType>(name);
        }

        /// <summary>
        /// Lists all item types through the generic NorrorelEnum helper.
        /// </summary>
        public static List<ExportDefinitionItemType> GetAll()
        {
            return GetAll<ExportDefinitionItemType>();
        }
    }

}

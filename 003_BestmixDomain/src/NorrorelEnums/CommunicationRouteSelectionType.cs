/*
 * Lists what a communication route can be selected by, such as animal type, customer, folders,
 * parameters, site, label definition or languages, each with a default caption. Offers a typed
 * lookup by name but no typed GetAll.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class CommunicationRouteSelectionType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Members have no DisplaySequence tag, so this code sets no display order for them.
        /// </summary>
        [DefaultTranslation("Animal Type")]
        public static CommunicationRouteSelectionType AnimalType;

        [DefaultTranslation("Customer")]
        public static CommunicationRouteSelectionType Customer;

        [DefaultTranslation("Ingredient Parameter")]
        public static CommunicationRouteSelectionType IngredientParameter;

        [DefaultTranslation("Product Folder")]
        public static CommunicationRouteSelectionType ProductFolder;

        [DefaultTranslation("Product Parameter")]
        public static CommunicationRouteSelectionType ProductParameter;

        [DefaultTranslation("Recipe folder")]
        public static CommunicationRouteSelectionType RecipeFolder;

        [DefaultTranslation("Site")]
        public static CommunicationRouteSelectionType Site;

        [DefaultTranslation("Label definition")]
        public static CommunicationRouteSelectionType LabelDefinition;

        [DefaultTranslation("Languages")]
        public static CommunicationRouteSelectionType Languages;

        /// <summary>
        /// Declared new so the result is a CommunicationRouteSelectionType without a cast.
        /// </summary>
        public static new CommunicationRouteSelectionType GetByName(string name)
        {
            return NorrorelEnum.GetByName<CommunicationRouteSelectionType>(name);
        }

        /// <summary>
        /// Required by IHasTranslateToken; this code neither sets nor reads it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken
        {
            get;
            set;
        }
    }
}

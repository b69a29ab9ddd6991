/*
 * Lists the communication route kinds and returns the subset a permission set allows, sorted by
 * translated text. This type declares no TranslateToken property of its own, yet
 * GetAllByPermissions reads x.TranslateToken, so that member comes from NorrorelDomainSubType.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCommunicationRouteType : NorrorelDomainSubType
    {
        [DefaultTranslation("Labels")]
        public static BestmixCommunicationRouteType Labels;
        [DefaultTranslation("Products")]
        public static BestmixCommunicationRouteType Products;
        [DefaultTranslation("Products and labels")]
        public static BestmixCommunicationRouteType ProductsAndLabels;

        public BestmixCommunicationRouteType()
        {
        }

        public static BestmixCommunicationRouteType GetByName(string name)
        {
            return GetByName<BestmixCommunicationRouteType>(name);
        }

        public static List<BestmixCommunicationRouteType> GetAll()
        {
            return GetAll<BestmixCommunicationRouteType>();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixCommunicationRouteType> GetAllByPermissions(PermissionSet permissionSet)
        {
            // Products is always in the result. Labels and ProductsAndLabels are added only when
            // the ManageDeclaration feature is present.
            var communicationRouteTypes = new List<BestmixCommunicationRouteType> { Products };

            if (permissionSet.HasFeature(BestmixFeature.ManageDeclaration))
            {
                communicationRouteTypes.Add(Labels);
                communicationRouteTypes.Add(ProductsAndLabels);
            }

            // The order follows the TokenTranslatedValue strings, not the order items were added;
            // for example, Labels can come before Products if its text sorts first.
            return
                communicationRouteTypes
                .OrderBy(x => x.TranslateToken.TokenTranslatedValue)
                .ToList();
        }
    }
}

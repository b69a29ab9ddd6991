/*
 * Enum-style navigation groups for domain types, with a translation token, an image name and a
 * display order. Only NotSet is declared here, and NorrorelDomainType resolves its
 * NavigationCategory through GetByName.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Norrorel.Framework.NorrorelEnums
{
	public class NorrorelDomainNavigationCategory : NorrorelEnum, DomainObjectInterfaces.IHasTranslateToken, DomainObjectInterfaces.IHasDisplaySequence
	{
		public NorrorelTranslateToken TranslateToken { get; set; }

		[DefaultTranslation("Not set")]
		[ImageName("NotSet")]
		public static NorrorelDomainNavigationCategory NotSet;
		
		public double? DisplaySequence { get; set; }

		public static NorrorelDomainNavigationCategory GetByName(string name)
		{
			return GetByName<NorrorelDomainNavigationCategory>(name);
		}

		public static List<NorrorelDomainNavigationCategory> GetAll()
		{
			return GetAll<NorrorelDomainNavigationCategory>();
		}
	}
}

/*
 * Enum-style categories that group domain types, with a translation token and a display order.
 * System, DomainOnly and Hidden are declared here with null default translations.
 * GetAllApplicationCategories returns every registered category except those three.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Norrorel.Framework.NorrorelEnums
{
	public class NorrorelDomainCategory : NorrorelEnum, DomainObjectInterfaces.IHasTranslateToken, DomainObjectInterfaces.IHasDisplaySequence
	{
		public NorrorelTranslateToken TranslateToken { get; set; }
		
		[DefaultTranslation(null)]
		public static NorrorelDomainCategory System;
		[DefaultTranslation(null)]
		public static NorrorelDomainCategory DomainOnly;
		[DefaultTranslation(null)]	
		public static NorrorelDomainCategory Hidden;
		public double? DisplaySequence { get; set; }
		
		public static List<NorrorelDomainCategory> GetAllApplicationCategories()
		{
			// Excludes the three built-in categories by reference and sorts the rest by
			// DisplaySequence, with unsequenced ones first; if no other categories are registered,
			// the list is empty.
			return GetAll<NorrorelDomainCategory>().Where(x => x != System && x != DomainOnly && x != Hidden).OrderBy(x => x.DisplaySequence).ToList();
		}
		public static NorrorelDomainCategory GetByName(string name)
		{
			return GetByName<NorrorelDomainCategory>(name);
		}

		public static List<NorrorelDomainCategory> GetAll()
		{
			return GetAll<NorrorelDomainCategory>();
		}
	}
}

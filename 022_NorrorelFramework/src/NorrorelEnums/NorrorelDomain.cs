/*
 * Sealed enum-style list of the application domains, from Framework to SupplyChainPortal. Unlike
 * the other enums here, it has no translation token or attributes, so each value is known only by
 * the name that GetByName matches.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Newtonsoft.Json;

namespace Norrorel.Framework.NorrorelEnums
{
	public sealed class NorrorelDomain : NorrorelEnum
	{
		public static NorrorelDomain Framework;
		public static NorrorelDomain Test;
		public static NorrorelDomain Bestmix;
		public static NorrorelDomain Subscription;
		public static NorrorelDomain Translation;
		public static NorrorelDomain Collaboration;
		public static NorrorelDomain Notification;
		public static NorrorelDomain Adifood;
		public static NorrorelDomain SupplyChainPortal;
		public static NorrorelDomain GetByName(string name)
		{
			return GetByName<NorrorelDomain>(name);
		}
		public static List<NorrorelDomain> GetAll()
		{
			return GetAll<NorrorelDomain>();
		}
	}
}

/*
 * Enum-style set of relation kinds used when deleting: blocking, non-blocking, cascade-deleted and
 * All. Each has a default English translation, and GetByName and GetAll forward to the generic
 * NorrorelEnum lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Norrorel.Framework.NorrorelEnums
{
	public class NorrorelDeleteRelationType : NorrorelEnum, DomainObjectInterfaces.IHasTranslateToken
	{
		public NorrorelTranslateToken TranslateToken { get; set; }
		
		[DefaultTranslation("Blocking relations")]
		public static NorrorelDeleteRelationType Blocking;
		
		[DefaultTranslation("Non-blocking relations")]
		public static NorrorelDeleteRelationType NonBlocking;
		
		[DefaultTranslation("Items that will also be deleted")]
		public static NorrorelDeleteRelationType CascadeDelete;
		
		/// <summary>
		/// All is a separate value; nothing in this class combines the other three.
		/// </summary>
		[DefaultTranslation("All")]
		public static NorrorelDeleteRelationType All;
		
		public static NorrorelDeleteRelationType GetByName(string name)
		{
			return GetByName<NorrorelDeleteRelationType>(name);
		}
		
		public static List<NorrorelDeleteRelationType> GetAll()
		{
			return GetAll<NorrorelDeleteRelationType>();
		}
	}
}

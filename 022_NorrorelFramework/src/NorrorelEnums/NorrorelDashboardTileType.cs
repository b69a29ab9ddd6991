/*
 * Enum-style dashboard tile types that carry translation tokens; GetAll copies every registered
 * value into a new list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.NorrorelEnums
{
	public class NorrorelDashboardTileType : NorrorelEnum, DomainObjectInterfaces.IHasTranslateToken
	{
		public static NorrorelDashboardTileType GetByName(string name)
		{
			var tileType = GetByName<NorrorelDashboardTileType>(name);
			if (tileType == null)
			{
				// When the exact name is not found, a name starting with List is retried without
				// that prefix, so ListX resolves as X; any other miss returns null.
				if (name == null || !name.StartsWith("List")) return null;
				tileType = GetByName<NorrorelDashboardTileType>(name.Substring(("List".Length)));
			}
			return tileType;
		}
		public static List<NorrorelDashboardTileType> GetAll()
		{
			return GetAll<NorrorelDashboardTileType>().ToList();
		}
		public NorrorelTranslateToken TranslateToken { get; set; }
	}
}

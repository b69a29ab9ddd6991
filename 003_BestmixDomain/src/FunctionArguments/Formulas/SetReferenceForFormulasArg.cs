/*
 * Carries formula ids, a lock group id and a domain type stored by its name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class SetReferenceForFormulasArg : CustomFunctionArgument
	{
		public SetReferenceForFormulasArg() { }

		public SetReferenceForFormulasArg(NorrorelDomainType domainType, List<int> ids, int entityLockGroupId)
		{
			Ids = ids;
			EntityLockGroupId = entityLockGroupId;
			// Keeps only domainType.Name, a string. The parameterless constructor leaves it null,
			// and passing a null domainType here throws NullReferenceException.
			DomainTypeName = domainType.Name;
		}

		public List<int> Ids { get; set; }

		public int EntityLockGroupId { get; set; }

		public string DomainTypeName { get; set; }
	}
}

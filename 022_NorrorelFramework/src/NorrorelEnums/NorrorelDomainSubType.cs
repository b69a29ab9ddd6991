/*
 * Abstract base for domain subtypes, each naming its owning domain type and any required features.
 * RegisterInternalAsType returns this base type for every subclass, which is the same type that
 * GetByName looks names up under.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums
{
	public abstract class NorrorelDomainSubType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
	{
		public NorrorelTranslateToken TranslateToken { get; set; }
		public NorrorelTranslateToken TranslateTokenPlural { get; set; }

		public double? DisplaySequence { get; set; }
		
		public override Type RegisterInternalAsType => typeof(NorrorelDomainSubType);
		

		public string DomainTypeName { get; set; }
		public List<string> RequiredFeatures { get; set; }
		
		
		public static NorrorelDomainSubType GetByName(string name)
		{
			return GetByName<NorrorelDomainSubType>(name);
		}
	}
}

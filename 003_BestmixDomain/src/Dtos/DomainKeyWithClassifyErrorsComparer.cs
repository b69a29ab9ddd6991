/*
 * Treats two pairs as equal when their keys match under the supplied key comparer and their errors
 * match under a ClassifyErrorsComparer that it creates itself. The hash XORs the hashes of the two
 * parts.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
	public class DomainKeyWithClassifyErrorsComparer : EqualityComparer<DomainKeyWithClassifyErrors>
	{
		readonly EntityCreationLoggingKeyDataComparer _loggingKeyDataComparer;
		readonly ClassifyErrorsComparer _classifyErrorsComparer;

		public DomainKeyWithClassifyErrorsComparer(EntityCreationLoggingKeyDataComparer loggingKeyDataComparer)
		{
			_loggingKeyDataComparer = loggingKeyDataComparer;
			_classifyErrorsComparer = new ClassifyErrorsComparer();
		}

		public override bool Equals(DomainKeyWithClassifyErrors x, DomainKeyWithClassifyErrors y)
		{
			if(ReferenceEquals(x,y)){ return true; }
			if(x == null || y == null){ return false; }
			return _loggingKeyDataComparer.Equals(x.DomainKeyData, y.DomainKeyData) &&
			       _classifyErrorsComparer.Equals(x.ClassifyErrors, y.ClassifyErrors);
		}

		public override int GetHashCode(DomainKeyWithClassifyErrors obj)
		{
			return _loggingKeyDataComparer.GetHashCode(obj.DomainKeyData) ^
			       _classifyErrorsComparer.GetHashCode(obj.ClassifyErrors);
		}
	}
}

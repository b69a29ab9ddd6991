/*
 * Compares two ClassifyErrors by their three arrays, using TokenWithParametersComparer for the
 * token array, and hashes them from the array lengths only.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos
{
	public class ClassifyErrorsComparer : EqualityComparer<ClassifyErrors>
	{
		readonly TokenWithParametersComparer _tokenWithParameterComparer;

		public ClassifyErrorsComparer()
		{
			_tokenWithParameterComparer = new TokenWithParametersComparer();
		}

		public override bool Equals(ClassifyErrors x, ClassifyErrors y)
		{
			if (x == null || y == null) { return false; }
			if (ReferenceEquals(x, y)) { return true; }
			if (!x.ExessErrors.IsEqualTo(y.ExessErrors)) { return false; }
			if (!x.BestmixErrors.IsEqualTo(y.BestmixErrors, _tokenWithParameterComparer)) { return false; }
			if (!x.ExessWarnings.IsEqualTo(y.ExessWarnings)) { return false; }
			return true;
		}

		public override int GetHashCode(ClassifyErrors obj)
		{
			// ClassifyErrors does not override ToString, so this seed is the same for every
			// instance and only the XORed lengths vary. For example, 2 errors and 3 warnings give
			// seed^2^3 = seed^1, while 2 and 2 cancel back to the seed.
			int hashCode = obj.ToString().ToLower().GetHashCode();
			if (obj.ExessErrors.IsNotNullOrEmpty())
			{
				hashCode = hashCode ^ obj.ExessErrors.Length;
			}
			if (obj.ExessWarnings.IsNotNullOrEmpty())
			{
				hashCode = hashCode ^ obj.ExessWarnings.Length;
			}
			if (obj.BestmixErrors.IsNotNullOrEmpty())
			{
				hashCode = hashCode ^ obj.BestmixErrors.Length;
			}
			return hashCode;
		}
	}
}

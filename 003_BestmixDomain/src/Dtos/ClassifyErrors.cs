/*
 * Groups classification messages and flattens the errors into one list of strings; warnings are
 * held but GetErrors does not return them.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos
{
	public class ClassifyErrors
	{
		public string[] ExessErrors { get; set; }

		public TokenWithParameters[] BestmixErrors { get; set; }

		public string[] ExessWarnings { get; set; }

		public IReadOnlyList<string> GetErrors()
		{
			// Translated Bestmix errors come first, then the Exess errors as they are; a null
			// array is skipped, so with both null the result is empty.
			var errors = new List<string>();
			if (BestmixErrors != null)
			{
				var translatedErrors = BestmixErrors.Select(x => x.ToTranslateToken().TokenTranslatedValue).ToArray();
				errors.AddRange(translatedErrors);
			}
			if (ExessErrors != null)
			{
				errors.AddRange(ExessErrors);
			}
			return errors;
		}
	}
}

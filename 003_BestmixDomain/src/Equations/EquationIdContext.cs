/*
 * Collects equation ids paired with context names, in insertion order. AddEquationIdWithContext
 * returns the map so calls can be chained, and EquationIds projects just the ids.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Bestmix.Domain.Equations
{
	public class EquationContextMap
	{
		public EquationContextMap AddEquationIdWithContext(int? equationId, string contextName)
		{
			// A null id is skipped without error, and duplicate pairs are kept.
			if (equationId.HasValue)
				EquationIdsWithEquationContexts.Add(new EquationIdContext(equationId.Value, contextName));
			return this;
		}

		/// <summary>
		/// Rebuilt from the pairs on every read and left out of JSON, so only the pairs are
		/// serialized.
		/// </summary>
		[JsonIgnore]
		public List<int> EquationIds => EquationIdsWithEquationContexts.Select(x => x.EquationId).ToList();

		public List<EquationIdContext> EquationIdsWithEquationContexts { get; private set; } = new List<EquationIdContext>();

		public EquationContextMap()
		{
		}
	}

	public record EquationIdContext(int EquationId, string ContextName);
}

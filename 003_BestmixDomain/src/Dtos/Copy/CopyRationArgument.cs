/*
 * Extends the formula copy argument with two ration flags, a ration dimension that also serves as
 * the inherited FormulaDimension, and lookups keyed by int id.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Copy
{
	public class CopyRationArgument : CopyFormulaArgument
	{
		public bool ClearGeneralConstraints { get; set; }
		public bool IsCopyRecipeToRation { get; set; }
		public RationDimension RationDimension { get; set; }
		/// <summary>
		/// Skipped in JSON so that the dimension is written only once, through RationDimension.
		/// </summary>
		[JsonIgnore]
		public override FormulaDimension FormulaDimension => RationDimension;
		public Dictionary<int, List<ForecastList>> RationIdsToForecastListsDict;

		public Dictionary<int, List<RationDimension>> RationIdsToRationDimensionsDict;
	}
}

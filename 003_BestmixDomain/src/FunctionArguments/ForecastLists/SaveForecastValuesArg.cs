/*
 * Bundles a forecast list id with a collection of recipe forecast values. The parameterless
 * constructor leaves the id at 0 and the collection null until the setters fill them, while the
 * other constructor assigns both.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.ForecastLists
{
	public class SaveForecastValuesArg : CustomFunctionArgument
	{
		public SaveForecastValuesArg()
		{}

		public SaveForecastValuesArg(int forecastListId, ForecastValueCollection recipeForecastValues)
		{
			ForecastListId = forecastListId;
			RecipeForecastValues = recipeForecastValues;
		}
		
		public int ForecastListId { get; set; }

		public ForecastValueCollection RecipeForecastValues { get; set; }
	}
}

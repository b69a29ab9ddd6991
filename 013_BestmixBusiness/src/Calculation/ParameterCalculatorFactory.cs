/*
 * Creates ParameterCalculator instances whose definitions are the ListParameter objects held in
 * the list-object cache. The async overload awaits caching of ListParameter before reading it. The
 * synchronous overload reads the cache directly, so it depends on the cache having been filled
 * earlier. It also wraps selection values in a ParameterValueCollection.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Calculation
{
	public class ParameterCalculatorFactory
	{
		public static async Task<ParameterCalculator> BuildParameterCalculator(BlobValueCollection<ParameterValue> parameterValues, IBestmixSharedBusinessServices businessServices, ParameterValueHelper parameterValueHelper)
		{
			await businessServices.ListObjectCache.CacheListObjects<ListParameter>();
			var listParameters = businessServices.ListObjectCache.Get<ListParameter>();
			return new ParameterCalculator(parameterValueHelper, listParameters, parameterValues);
		}

		/// <summary>
		/// No caching is awaited here; the calculator gets whatever ListParameter entries the cache
		/// already holds.
		/// </summary>
		public static ParameterCalculator BuildParameterCalculator(BlobValueCollection<ParameterSelectionValue> parameterSelectionValues, IBestmixSharedBusinessServices services, ParameterValueHelper parameterValueHelper)
		{
			var listParameters = services.ListObjectCache.Get<ListParameter>();
			var parameterValues = new ParameterValueCollection(parameterSelectionValues);
			return new ParameterCalculator(parameterValueHelper, listParameters, parameterValues);
		}
	}
}

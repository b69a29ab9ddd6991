/*
 * Evaluates parameter expressions through the shared ExpressionsCalculator base. The base is built
 * from parameters implementing IHasUserExpression, keyed by Id, with a parameter expression
 * helper. Both methods wrap a parameter value collection in ExpressionsParameterValue<T> so the
 * base reads and writes values through it.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Calculation
{
	public class ParameterExpressionsCalculator : ExpressionsCalculator
	{
		/// <summary>
		/// ToDictionary throws an ArgumentException if two parameters with user expressions share
		/// the same Id.
		/// </summary>
		public ParameterExpressionsCalculator(IEnumerable<IParameter> parameters) : base(parameters.OfType<IHasUserExpression>().ToDictionary(x => x.Id), new DomainParameterExpressionHelper())
		{
		}

		public HashSet<int> CalculateExpressions<T>(IOverwritableCollection<T> parameterValueCollection, IParameter parameter) where T : ParameterValue, new()
		{
			var parameterExpressionValue = new ExpressionsParameterValue<T>(parameterValueCollection);
			// Overlay is always passed as false for parameters; the result is the set of parameter
			// ids recalculated.
			return CalculateExpressions(parameterExpressionValue, parameter, false);
		}

		public bool CheckExpressions<T>(Domain.DomainObjects.Parameter parameter, IOverwritableCollection<T> parameterValueCollection, string expressions) where T : ParameterValue, new()
		{
			var parameterExpressionValue = new ExpressionsParameterValue<T>(parameterValueCollection);
			return CheckExpressions(parameter, parameterExpressionValue, expressions);
		}
	}
}

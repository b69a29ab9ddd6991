/*
 * Carries the code of an equation with an invalid subscription; nested execution stores it on the
 * runtime before rethrowing.
 */
using System;

namespace Bestmix.Domain.Exceptions
{
	public class EquationHasInvalidSubscriptionException : ApplicationException
	{
		public string EquationCode { get; }

		public EquationHasInvalidSubscriptionException(string equationCode)
		{
			this.EquationCode = equationCode;
		}
	}
}

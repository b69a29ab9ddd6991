/*
 * Lets one equation script run another by id. The getter passed at construction resolves the id to
 * an Equation. That equation must match the caller's currency, unit system, data language and
 * price weight unit before its code and script text go to the runtime's script executor.
 */
using System;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Equations
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EquationNestedExecutor : NorrorelScriptFunctionExecutor
	{
		private readonly Func<int, Equation> _scriptGetter;
		private Equation _callerEquation;

		public EquationNestedExecutor(Equation callerEquation, Func<int, Equation> scriptGetter)
		{
			_scriptGetter = scriptGetter;
			_callerEquation = callerEquation;
			ScriptPropertyName = string.Empty;
		}

		public void ExecuteEquation(int id)
		{
			try
			{
				var script = _scriptGetter?.Invoke(id);
				// A missing equation, including one missed because no getter was supplied, fails
				// here before any settings are compared.
				Ensure.NotNull(script, $"Cannot find nested script with id '{id}'");

				// The exception message is the token's Name, not translated text.
				if (script.CurrencyId != _callerEquation.CurrencyId
					|| script.UnitSystemId != _callerEquation.UnitSystemId
					|| script.DataLanguageId != _callerEquation.DataLanguageId
					|| script.PriceWeightUnitId != _callerEquation.PriceWeightUnitId)
					throw new NotSupportedException(BestmixToken.ErrMsg_InvalidNestedEquationSettings.Name);

				Runtime.ScriptExecutor.ExecuteNestedScript(script?.Code, script?.EquationScript?.EquationScriptText);
			}
			catch (Exception e) when (e is EquationHasInvalidSubscriptionException)
			{
				// Only subscription errors are stored on the runtime, and they are then rethrown
				// unchanged; other exceptions pass through without being recorded.
				Runtime.NestedEquationException = e;
				throw;
			}
		}
	}
}

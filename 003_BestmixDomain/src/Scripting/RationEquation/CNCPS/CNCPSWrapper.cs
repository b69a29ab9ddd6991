/*
 * Lets a script run an injected executor against the wrapped ration by calling ExecuteCNCPS.
 * SetCustomValues must supply the executor beforehand. Any exception the executor throws is stored
 * on the runtime's NestedEquationException and does not propagate.
 */
using System.ComponentModel;
using Bestmix.Domain.Scripting.Base.Blobs;
using Bestmix.Domain.Scripting.Base.Dtos;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Demystification;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS
{
	[Demystify]
	public sealed class CNCPSWrapper : NorrorelScriptObject
    {
        /// <summary>
        /// The cast throws InvalidCastException when the wrapped object is not a domain ration.
        /// </summary>
        private Bestmix.Domain.DomainObjects.Formulas.Ration Source => (Bestmix.Domain.DomainObjects.Formulas.Ration)SourceObject;
        private ICNCPSExecutor Executor { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
        {
            runtime.AddScriptObjectType(GetType(), null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetCustomValues(ICNCPSExecutor executor)
        {
            this.Executor = executor;
        }

        public void ExecuteCNCPS()
        {
            try
            {
                this.Executor.Execute(this.Runtime, this.Source);
            }
            catch (System.Exception e)
            {
                // The script carries on after a failure, so callers must check
                // NestedEquationException; an executor never set also ends up here as a
                // NullReferenceException.
                this.Runtime.NestedEquationException = e;
            }
        }
    }
}

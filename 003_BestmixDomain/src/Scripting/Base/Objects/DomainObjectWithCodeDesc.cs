/*
 * Base script wrapper that exposes the Code of a framework domain object with code and description
 * as a read-only script property.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.Base.Objects
{

    /// <inheritdoc cref="Norrorel.Framework.Scripting.Enums.SystemEntity.DomainObjectWithCodeDesc"/>
    public abstract class DomainObjectWithCodeDesc : NorrorelScriptObject
    {
        /// <summary>
        /// Casts SourceObject on every access; if the wrapped object is not this framework type,
        /// the explicit cast throws InvalidCastException.
        /// </summary>
        private Norrorel.Framework.DomainObjects.DomainObjectWithCodeDesc Source => ((Norrorel.Framework.DomainObjects.DomainObjectWithCodeDesc)SourceObject);

        /// <inheritdoc cref="IHasEquationCode.Code"/>
        public string Code => GetProperty(Source.Code, nameof(Code));

    }

}

/*
 * Extends the code wrapper with the folder id of a Bestmix domain object, exposed read-only as
 * Folder.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Scripting.Base.Objects
{
    /// <inheritdoc cref="Scripting.Enums.SystemEntity.DomainObjectWithCodeDescFolder" />
    public abstract class DomainObjectWithCodeDescFolder : DomainObjectWithCodeDesc
    {
        /// <summary>
        /// Casts to the Bestmix DomainObjectWithCodeDescFolder, a different type from the framework
        /// one the base class casts to. The same SourceObject therefore has to satisfy both casts.
        /// </summary>
        private Bestmix.Domain.DomainObjects.DomainObjectWithCodeDescFolder Source => ((Bestmix.Domain.DomainObjects.DomainObjectWithCodeDescFolder)SourceObject);

        /// <summary>
        /// Folder - common integer value of Bestmix.Domain.ListObjects.Formula.Folder
        /// </summary>
        public int Folder => GetProperty(Source.FolderId, nameof(Folder));
    }
}

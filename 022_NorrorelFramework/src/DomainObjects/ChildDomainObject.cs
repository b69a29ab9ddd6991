/*
 * Abstract base for child objects stored as blob values. Subclasses report whether they are new,
 * deleted or dirty, and change that state when they are deleted, saved under a parent id, or
 * marked new.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjects
{
    public abstract class ChildDomainObject : BlobValue, IChildDomainObject
    {
        protected ChildDomainObject()
        {
        }

        public abstract bool IsNew { get; }

        public abstract bool IsDeleted { get; }

        public abstract bool IsDirty { get; }

        public abstract void MarkAsDeleted();

        public abstract void MarkAsSaved(int parentId);

        public abstract void MarkAsNew();
    }
}

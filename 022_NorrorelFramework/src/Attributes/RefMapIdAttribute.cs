using System;

namespace Norrorel.Framework.Attributes
{
    /// <summary>
    /// On a field or property: its ref map id. A domain class may name the ref map ids of its blob fields too, more
    /// than one (RationTemplate).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RefMapIdAttribute : Attribute
    {
        public short RefMapId { get; }

        public RefMapIdAttribute(short refMapId)
        {
            RefMapId = refMapId;
        }
    }
}

using System;

namespace Norrorel.Framework.Attributes
{
    /// <summary>
    /// No AttributeUsage, so it can be placed on any target and only once.
    /// </summary>
    public class RefMapIdAttribute : Attribute
    {
        public short RefMapId { get; }

        public RefMapIdAttribute(short refMapId)
        {
            RefMapId = refMapId;
        }
    }
}

/*
 * Property attribute holding one read-only integer, Sequence, set only through the constructor.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DomainKeyFieldAttribute : Attribute
    {
        public int Sequence { get; }

        public DomainKeyFieldAttribute(int sequence)
        {
            Sequence = sequence;
        }
    }
}

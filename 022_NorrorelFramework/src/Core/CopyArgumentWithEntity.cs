/*
 * Adds an Entity string to a GenericCopyArgument and passes the copy argument and its type JSON
 * unchanged to the base constructor.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Core
{
    public class CopyArgumentWithEntity : GenericCopyArgument
    {
        public CopyArgumentWithEntity(string entity, ICopyArgument copyArgument, string copyArgumentTypeJson)
            : base(copyArgument, copyArgumentTypeJson)
        {
            Entity = entity;
        }

        public string Entity { get; set; }
    }
}

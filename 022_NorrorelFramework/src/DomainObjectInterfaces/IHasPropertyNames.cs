/*
 * Holds a settable list of property names.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.DomainObjectInterfaces
{
    public interface IHasPropertyNames
    {
        List<string> PropertyNames { get; set; }
    }
}

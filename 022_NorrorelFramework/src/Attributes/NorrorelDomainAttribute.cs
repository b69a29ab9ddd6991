/*
 * Assembly or field attribute holding a domain name. Domain resolves it through
 * NorrorelDomain.GetByName on every read, not once when built.
 */
using Norrorel.Framework.NorrorelEnums;
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Field)]
    public class NorrorelDomainAttribute : Attribute
    {
        private readonly string _norrorelDomainName;

        public NorrorelDomain Domain => NorrorelDomain.GetByName(_norrorelDomainName);

        public NorrorelDomainAttribute(string norrorelDomainName)
        {
            _norrorelDomainName = norrorelDomainName;
        }
    }
}

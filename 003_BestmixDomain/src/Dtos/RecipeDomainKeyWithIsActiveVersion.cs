/*
 * Immutable key for a recipe: its Id, its code, site and customer, whether it is the active
 * version, and an optional formula master Guid. Every value is set once in the constructor and
 * exposed only through a getter.
 */
using System;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos
{
    public sealed class RecipeDomainKeyWithIsActiveVersion
    {
        public RecipeDomainKeyWithIsActiveVersion(int id, string code, int siteId, int customerId, bool activeVersion, Guid? formulaMasterGuid)
        {
            Id = id;
            Code = code;
            SiteId = siteId;
            CustomerId = customerId;
            ActiveVersion = activeVersion;
            FormulaMasterGuid = formulaMasterGuid;
        }
        public int Id { get; }
        public string Code { get; }
        public int SiteId { get; }
        public int CustomerId { get; }
        public bool ActiveVersion { get; }
        public Guid? FormulaMasterGuid { get; }
    }
}

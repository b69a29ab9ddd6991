/*
 * Holds a formula's id and domain type name together with a site id, and rebuilds the typed-id and
 * domain-type views from the stored name on each read. Equality and hashing consider only the type
 * name and id, so the same formula at two sites counts as one.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaTypedIdWithSiteId
    {
        /// <summary>
        /// Json.NET uses this when deserializing, matching parameters to properties by name, so
        /// SiteId is filled even though it has no setter.
        /// </summary>
        [JsonConstructor]
        public FormulaTypedIdWithSiteId(int formulaId, string formulaTypeName, int siteId)
        {
            FormulaId = formulaId;
            FormulaTypeName = formulaTypeName;
            SiteId = siteId;
        }

        public FormulaTypedIdWithSiteId(NorrorelTypedId formulaTypedId, int siteId)
        {
            FormulaId = formulaTypedId.Id;
            FormulaTypeName = formulaTypedId.DomainTypeName;
            SiteId = siteId;
        }

        public int FormulaId { get; set; }
        public string FormulaTypeName { get; set; }

        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);
        
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, FormulaId);
        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(FormulaTypeName);
        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(FormulaTypeName);
        public int SiteId { get; }

        protected bool Equals(FormulaTypedIdWithSiteId other)
        {
            return FormulaTypeName == other.FormulaTypeName && FormulaId == other.FormulaId;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match means a subclass instance is never equal to a base instance, even
            // with the same id and type name.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((FormulaTypedIdWithSiteId) obj);
        }

        public static bool operator ==(FormulaTypedIdWithSiteId a, FormulaTypedIdWithSiteId b)
        {
            // With both null, both sides lift to null and compare equal. With one null, a null is
            // compared to a value and the result is false.
            return a?.FormulaId == b?.FormulaId && a?.FormulaTypeName == b?.FormulaTypeName;
        }

        public static bool operator !=(FormulaTypedIdWithSiteId a, FormulaTypedIdWithSiteId b)
        {
            return !(a == b);
        }


        public override int GetHashCode()
        {
            // SiteId is left out of the hash, as it is left out of Equals.
            return ((FormulaTypeName != null ? FormulaTypeName.GetHashCode() : 0) * 397) ^ FormulaId.GetHashCode();
        }
    
        public override string ToString()
        {
            return $"{FormulaTypeName} Id: {FormulaId} SiteId: {SiteId}";
        }
    }
}

/*
 * Ingredient template list entry keyed by its code and secured by its folder. It stores an
 * optional equation id and the name of a product source type, which is resolved on demand.
 */
using System;
using Newtonsoft.Json;
using Norrorel.Framework.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListIngredientTemplate : ListObjectWithCodeDescFolder<IngredientTemplate>
    {
        /// <summary>
        /// Only Code forms the key, so two templates with the same code share a key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private int? equationId;
        public int? EquationId
        {
            get { return equationId; }
            set
            {
                if (Nullable.Equals(equationId, value)) return;
                equationId = value;
                NotifyOfPropertyChange(nameof(EquationId));
            }
        }

        private string productSourceTypeName;
        public string ProductSourceTypeName
        {
            get { return productSourceTypeName; }
            set
            {
                if (string.Equals(productSourceTypeName, value)) return;
                productSourceTypeName = value;
                // ProductSourceType is derived from this name, so it is notified alongside it.
                NotifyOfPropertyChange(nameof(ProductSourceType));
                NotifyOfPropertyChange(nameof(ProductSourceTypeName));
            }
        }

        /// <summary>
        /// True only when the Create flag is set in Permission. Other flags set alongside it don't
        /// change the result.
        /// </summary>
        [JsonIgnore]
        public bool HasCreatePermission => Permission.HasFlag(EntityPermission.Create);

        /// <summary>
        /// Looked up by name on every read, so it always matches the current ProductSourceTypeName.
        /// </summary>
        [JsonIgnore]
        public BestmixProductSourceType ProductSourceType => BestmixProductSourceType.GetByName(ProductSourceTypeName);
        
    }
}

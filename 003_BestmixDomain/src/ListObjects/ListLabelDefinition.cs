/*
 * Label definition list entry keyed by its code and secured by its folder. It exposes an optional
 * equation, resolved from its stored id, to satisfy IHasEquation.
 */
using System;
using Newtonsoft.Json;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListLabelDefinition : ListObjectWithCodeDescFolder<LabelDefinition>, IHasEquation
    {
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
                // Equation is derived from this id, so it is notified first.
                NotifyOfPropertyChange(nameof(Equation));
                NotifyOfPropertyChange(nameof(EquationId));
            }
        }

        [JsonIgnore]
        public ListEquation Equation => GetListObject<ListEquation>(EquationId);

    }
}

/*
 * Holds an equation model identified only by its subtype name. That name is the input of the
 * domain key and the display value, and it resolves to a subtype through BestmixEquationModelType.
 * The security key is created from Id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListEquationModel : ListObject<EquationModel>, IHasDomainSubType<BestmixEquationModelType> {

[JsonIgnore]
        public override string DomainKey {
            get { return CreateDomainKey(DomainSubTypeName); }
        }
[JsonIgnore]
        public override string SecurityKey {
            get { return CreateSecurityKey(Id); }
        }
[JsonIgnore]
        public override string DisplayValue {
            get { return DomainSubTypeName; }
        }
        private string _DomainSubTypeName;
        public string DomainSubTypeName
        {
            get { return _DomainSubTypeName; }
            set
            {
                // A change that only alters case is ignored, so changing "Abc" to "ABC" leaves
                // DomainKey and DisplayValue based on "Abc".
                if (string.Equals(_DomainSubTypeName, value, System.StringComparison.InvariantCultureIgnoreCase))
                    return;

                _DomainSubTypeName = value;
                // DomainKey and DisplayValue are notified because both are computed from this
                // name.
                NotifyOfPropertyChange(nameof(this.DomainKey));
                NotifyOfPropertyChange(nameof(this.DisplayValue));
                NotifyOfPropertyChange(nameof(this.DomainSubType));
                NotifyOfPropertyChange(nameof(this.DomainSubTypeName));
            }
        }

[JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            // This resolves through BestmixEquationModelType, while the other classes use
            // NorrorelDomainSubType.
            get { return BestmixEquationModelType.GetByName(DomainSubTypeName); }
        }
    }
}

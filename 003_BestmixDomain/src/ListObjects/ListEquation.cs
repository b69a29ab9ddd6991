/*
 * Holds an equation as a list entry. The subtype name drives a chain of derived values: it
 * resolves to a BestmixEquationType, which converts to a domain type, which in turn picks the kind
 * of list object that DebugEntityId is looked up as. The DomainSubTypeName setter therefore
 * notifies every member along that chain. Other ids resolve to a unit system, a currency, a price
 * weight unit and a data language, and ModelName resolves to a NorrorelModel by name.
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
    public sealed class ListEquation : ListObjectWithCodeDescFolder<Equation>, IHasDomainSubType<BestmixEquationType>, ICanHavePassword, IPermissionNoneAllowed, IHasModelThatNeedsValidSubscription {

[JsonIgnore]
        public override string DomainKey {
            // The key comes from Code only, so the subtype setter, unlike the one in
            // ListEnzymeModel, does not notify DomainKey.
            get { return CreateDomainKey(Code); }
        }
[JsonIgnore]
        public override string SecurityKey {
            get { return CreateSecurityKey(FolderId); }
        }
        private string _DomainSubTypeName;
        public string DomainSubTypeName
        {
            get { return _DomainSubTypeName; }
            set
            {
                // Case-insensitive: changing "Abc" to "ABC" returns early and keeps the stored
                // casing.
                if (string.Equals(_DomainSubTypeName, value, System.StringComparison.InvariantCultureIgnoreCase))
                    return;

                _DomainSubTypeName = value;
                NotifyOfPropertyChange(nameof(this.DomainSubType));
                NotifyOfPropertyChange(nameof(this.EquationType));
                NotifyOfPropertyChange(nameof(this.ForDomainType));
                // DebugEntity is included because its domain type comes from this name through
                // EquationType and ForDomainType.
                NotifyOfPropertyChange(nameof(this.DebugEntity));
                NotifyOfPropertyChange(nameof(this.EquationTypeName));
                NotifyOfPropertyChange(nameof(this.DomainSubTypeName));
            }
        }

[JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }
        private string _ModelName;
        public string ModelName
        {
            get { return _ModelName; }
            set
            {
                // A change to ModelName that only alters case is ignored, so Model keeps resolving
                // from the earlier spelling.
                if (string.Equals(_ModelName, value, System.StringComparison.InvariantCultureIgnoreCase))
                    return;

                _ModelName = value;
                NotifyOfPropertyChange(nameof(this.Model));
                NotifyOfPropertyChange(nameof(this.ModelName));
            }
        }

[JsonIgnore]
        public NorrorelModel Model
        {
            // Looked up by name on every read; nothing is cached.
            get { return NorrorelEnum.GetByName<NorrorelModel>(ModelName); }
        }

[JsonIgnore]
        public NorrorelDomainType ForDomainType
        {
            // Derived from EquationType, so it changes whenever DomainSubTypeName does.
            get { return EquationType.ConvertToDomainType(); }
        }
[JsonIgnore]
        public BestmixEquationType EquationType
        {
            get { return BestmixEquationType.GetByName(DomainSubTypeName); }
        }
[JsonIgnore]
        public string EquationTypeName
        {
            // This reads Name from the result of GetByName, and is null when no type matches.
            get { return EquationType?.Name; }
        }

        private bool _HasPassword;
        public bool HasPassword
        {
            get { return _HasPassword; }
            set
            {
                // This is a flag only; this class holds no password value.
                if (_HasPassword == value)
                    return;

                _HasPassword = value;
                NotifyOfPropertyChange(nameof(this.HasPassword));
            }
        }
        private int? _DebugEntityId;
        public int? DebugEntityId
        {
            get { return _DebugEntityId; }
            set
            {
                if (_DebugEntityId == value)
                    return;

                _DebugEntityId = value;
                NotifyOfPropertyChange(nameof(this.DebugEntity));
                NotifyOfPropertyChange(nameof(this.DebugEntityId));
            }
        }
[JsonIgnore]
        public IListObject DebugEntity
        {
            // The same DebugEntityId can name different kinds of object: the lookup follows
            // ForDomainType, so changing the subtype changes what is resolved even when the id
            // stays the same.
            get { return GetListObject(ForDomainType, DebugEntityId); }
        }
        /// <summary>
        /// Not nullable, unlike CurrencyId: the field holds 0 until a unit system id is assigned.
        /// </summary>
        private int _UnitSystemId;
        public int UnitSystemId
        {
            get { return _UnitSystemId; }
            set
            {
                if (_UnitSystemId == value)
                    return;

                _UnitSystemId = value;
                NotifyOfPropertyChange(nameof(this.UnitSystem));
                NotifyOfPropertyChange(nameof(this.UnitSystemId));
            }
        }
        [JsonIgnore]
        public ListUnitSystem UnitSystem
        {
            get { return GetListObject<ListUnitSystem>(UnitSystemId); }
        }
        private int? _CurrencyId;
        public int? CurrencyId
        {
            get { return _CurrencyId; }
            set
            {
                if (_CurrencyId == value)
                    return;

                _CurrencyId = value;
                NotifyOfPropertyChange(nameof(this.Currency));
                NotifyOfPropertyChange(nameof(this.CurrencyId));
            }
        }
        /// <summary>
        /// Currency and PriceWeightUnit both resolve to ListUnit, each from its own id.
        /// </summary>
        [JsonIgnore]
        public ListUnit Currency
        {
            get { return GetListObject<ListUnit>(CurrencyId); }
        }
        private int? _PriceWeightUnitId;
        public int? PriceWeightUnitId
        {
            get { return _PriceWeightUnitId; }
            set
            {
                if (_PriceWeightUnitId == value)
                    return;

                _PriceWeightUnitId = value;
                NotifyOfPropertyChange(nameof(this.PriceWeightUnit));
                NotifyOfPropertyChange(nameof(this.PriceWeightUnitId));
            }
        }
        [JsonIgnore]
        public ListUnit PriceWeightUnit
        {
            get { return GetListObject<ListUnit>(PriceWeightUnitId); }
        }
        /// <summary>
        /// Not nullable, so it also holds 0 until it is set.
        /// </summary>
        private int _DataLanguageId;
        public int DataLanguageId
        {
            get { return _DataLanguageId; }
            set
            {
                if (_DataLanguageId == value)
                    return;

                _DataLanguageId = value;
                NotifyOfPropertyChange(nameof(this.Language));
                NotifyOfPropertyChange(nameof(this.DataLanguageId));
            }
        }
        [JsonIgnore]
        public ListDataLanguage Language
        {
            get { return GetListObject<ListDataLanguage>(DataLanguageId); }
        }
    }
}

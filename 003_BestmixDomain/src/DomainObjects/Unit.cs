/*
 * Defines a unit of measure with a conversion Factor, a unit type stored as the name string
 * DomainSubTypeName, and flags for weight basis and base-unit status. UnitType, DomainSubType and
 * the explicit IHasUnitType.UnitTypeName all derive from that one string. HasBaseFactor derives
 * from Factor. The two setters involved therefore notify each dependent name before their own.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using System;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class Unit : DomainObjectWithCodeDescFolder, IUnit
    {
        #region Properties
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private double? _factor;
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Factor))]
        [OverviewField(11)]
        public double? Factor
        {
            get { return _factor; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against any number as
                // different, so clearing Factor notifies once.
                if (Nullable.Equals(_factor, value))
                    return;
                _factor = value;
                NotifyOfPropertyChange(nameof(HasBaseFactor));
                NotifyOfPropertyChange(nameof(Factor));
            }
        }

        bool _useWeightBase;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_UseWeightBase))]
        public bool UseWeightBase
        {
            get { return _useWeightBase; }
            set
            {
                if (_useWeightBase == value)
                    return;
                _useWeightBase = value;
                NotifyOfPropertyChange(nameof(UseWeightBase));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_UnitType))]
        public BestmixUnitType UnitType => BestmixUnitType.GetByName(DomainSubTypeName);

        string IHasUnitType.UnitTypeName => DomainSubTypeName;

        bool _isBaseUnit;
        /// <summary>
        /// Unlike the stored properties in this class, this one carries no DatabaseField attribute.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_BaseUnit))]
        [OverviewField(12)]
        public bool IsBaseUnit
        {
            get { return _isBaseUnit; }
            set
            {
                if (_isBaseUnit == value)
                    return;
                _isBaseUnit = value;
                NotifyOfPropertyChange(nameof(IsBaseUnit));
            }
        }

        [JsonIgnore]
        public bool HasBaseFactor
        {
            get
            {
                // A missing Factor counts as 0, so HasBaseFactor is false. Otherwise the factor
                // must lie within 0.00001 of 1; for example, 1.000005 gives true and 1.0001 gives
                // false.
                return Math.Abs(Factor.GetValueOrDefault() - 1) < 0.00001;
            }
        }

        string _domainSubTypeName;
        [RequiredField][ProtectedField][ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_UnitType))]
        [EnumNameField(nameof(DomainSubType))]
        public string DomainSubTypeName
        {
            get { return _domainSubTypeName; }
            set
            {
                if (string.Equals(_domainSubTypeName,value, StringComparison.Ordinal))
                    return;
                _domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(UnitType));
                // Explicit interface members are named with the interface's full name, and nameof
                // cannot produce that string, so it is written out. It must be kept matching if
                // the interface is renamed or moved.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasUnitType.UnitTypeName");
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        /// <summary>
        /// Resolved from DomainSubTypeName on each read, the same source that UnitType uses.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_UnitType))]
        [OverviewField(10)]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        #endregion
    }
}

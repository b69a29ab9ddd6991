/*
 * Lists units of measure with a conversion factor, flags for weight base and base unit, and a
 * sub-type name. That name is the single source for three views: the unit type, the interface's
 * unit type name and the domain sub type. Each view is resolved by name on every read, so the
 * name's setter announces all of them. HasBaseFactor is likewise derived on each read, from
 * Factor.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListUnit : ListObjectWithCodeDescFolder<Unit>, IUnit
    {
        /// <summary>
        /// Null means no factor is set; HasBaseFactor then treats it as 0.
        /// </summary>
        private double? _factor;
        private bool _useWeightBase;
        private bool _isBaseUnit;
        private string _domainSubTypeName;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(this.Code);
            }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                return CreateSecurityKey(this.FolderId);
            }
        }

        public double? Factor
        {
            get
            {
                return this._factor;
            }
            set
            {
                if (Nullable.Equals(this._factor, value))
                {
                    return;
                }

                this._factor = value;

                // HasBaseFactor is computed from Factor, so its bindings must refresh as well.
                NotifyOfPropertyChange(nameof(this.HasBaseFactor));
                NotifyOfPropertyChange();
            }
        }

        public bool UseWeightBase
        {
            get
            {
                return this._useWeightBase;
            }
            set
            {
                if (this._useWeightBase == value)
                {
                    return;
                }

                this._useWeightBase = value;

                NotifyOfPropertyChange();
            }
        }

        public bool IsBaseUnit
        {
            get
            {
                return this._isBaseUnit;
            }
            set
            {
                if (this._isBaseUnit == value)
                {
                    return;
                }

                this._isBaseUnit = value;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public BestmixUnitType UnitType
        {
            get
            {
                return BestmixUnitType.GetByName(this.DomainSubTypeName);
            }
        }

        /// <summary>
        /// Explicit interface implementation that returns the same stored sub-type name.
        /// </summary>
        string IHasUnitType.UnitTypeName
        {
            get
            {
                return this.DomainSubTypeName;
            }
        }

        [JsonIgnore]
        public bool HasBaseFactor
        {
            get
            {
                // The 1e-05 tolerance absorbs floating-point error. A factor of 1.000004 counts as
                // a base factor and 1.1 does not; a null factor becomes 0 and gives false.
                return Math.Abs((this.Factor ?? 0) - 1) < 1e-05;
            }
        }

        public string DomainSubTypeName
        {
            get
            {
                return this._domainSubTypeName;
            }
            set
            {
                // For strings, the == operator compares ordinally, matching the checks in the
                // other string setters.
                if (this._domainSubTypeName == value)
                {
                    return;
                }

                this._domainSubTypeName = value;

                NotifyOfPropertyChange(nameof(this.UnitType));
                // The explicit interface member has no plain name on this class, so it is raised
                // under the interface's qualified name; nameof would give only the short member
                // name.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasUnitType.UnitTypeName");
                NotifyOfPropertyChange(nameof(this.DomainSubType));
                // Does the same as the parameterless call the other setters use for their own
                // property.
                NotifyOfPropertyChange(nameof(this.DomainSubTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            get
            {
                return NorrorelDomainSubType.GetByName(this.DomainSubTypeName);
            }
        }
    }
}

/*
 * Describes the bounds set on one material used in a formula: Minimum/Maximum,
 * LowerLimit/UpperLimit, RootMinimum/RootMaximum and a constraint type. The material is identified
 * by Id, MaterialTypeName and IsConcentrate, which make up the DomainKey in that order. DomainKey,
 * the typed id and the material-kind flags are not stored; they are recomputed from those fields
 * on each read. That is why every identity setter also raises notifications for each property
 * derived from it. UsedMainMaterialConstraintCollection is the blob collection type that stores
 * these values.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class UsedMainMaterialConstraint : BlobValue
    {
        public UsedMainMaterialConstraint()
        {

        }

        /// <summary>
        /// SetMaterial runs before IsConcentrate is assigned, so DomainKey is notified once per
        /// identity field that changes.
        /// </summary>
        public UsedMainMaterialConstraint(string materialTypeName, int id, bool isConcentrate)
        {
            SetMaterial(id, materialTypeName);
            IsConcentrate = isConcentrate;
        }

        /// <summary>
        /// Sets Id and then the type name through their setters, so each one raises its own
        /// notifications. Changing both fires the DomainKey notification twice.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => MaterialType;

        /// <summary>
        /// Built on each read from the three DomainKeyField properties. There is no backing field,
        /// so the setters of those fields must notify DomainKey themselves.
        /// </summary>
        public override string DomainKey { get => OverwritableObject.CreateDomainKey(Id, MaterialTypeName, IsConcentrate); }

        /// <summary>
        /// DomainKeyField(1) places Id first in the key, followed by MaterialTypeName (2) and
        /// IsConcentrate (3).
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        [DatabaseField]
        [JsonPropertyAttribute("Id")]
        public int Id
        {
            get { return _Id; }
            set
            {
                // An unchanged id returns before any notification is raised.
                if (_Id == value)
                    return;

                _Id = value;
                this.NotifyOfPropertyChange(() => DomainKey);
                this.NotifyOfPropertyChange(() => MaterialTypedId);
                this.NotifyOfPropertyChange(() => Id);
            }
        }
        private int _Id;

        [RequiredField]
        [ProtectedField]
        [DomainKeyField(2)]
        [DatabaseField]
        [FieldToken("Field_MaterialType")]
        [JsonPropertyAttribute("MTN")]
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get { return _MaterialTypeName; }

            set
            {
                // Ordinal comparison: a change in letter case alone counts as a new type name.
                if (String.Equals(_MaterialTypeName, value, StringComparison.Ordinal))
                    return;

                _MaterialTypeName = value;
                // Every property in this list is computed from MaterialTypeName, so all of them
                // may show stale values unless they are notified here.
                this.NotifyOfPropertyChange(() => DomainKey);
                this.NotifyOfPropertyChange(() => MaterialType);
                this.NotifyOfPropertyChange(() => DomainType);
                this.NotifyOfPropertyChange(() => MaterialTypedId);
                this.NotifyOfPropertyChange(() => IsIngredient);
                this.NotifyOfPropertyChange(() => IsRecipe);
                this.NotifyOfPropertyChange(() => IsRecipeBase);
                this.NotifyOfPropertyChange(() => IsProduct);
                this.NotifyOfPropertyChange(() => IsProductMaster);
                this.NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }
        private string _MaterialTypeName;

        [RequiredField]
        [ProtectedField]
        [DomainKeyField(3)]
        [JsonPropertyAttribute("C")]
        [DatabaseField]
        [FieldToken("Field_Concentrate")]
        public bool IsConcentrate
        {
            get
            {
                return _IsConcentrate;
            }
            set
            {
                // Setting the current value again raises no DomainKey notification.
                if (_IsConcentrate == value)
                    return;

                _IsConcentrate = value;
                this.NotifyOfPropertyChange(() => DomainKey);
                this.NotifyOfPropertyChange(() => IsConcentrate);

            }
        }
        private bool _IsConcentrate;

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// This and the following flags pass the stored type name to DomainTypeHelper on each read.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => (DomainTypeHelper.IsIngredient(MaterialTypeName));

        [JsonIgnore]
        public bool IsRecipe => (DomainTypeHelper.IsRecipe(MaterialTypeName));

        [JsonIgnore]
        public bool IsRecipeBase => (DomainTypeHelper.IsRecipeBase(MaterialTypeName));

        [JsonIgnore]
        public bool IsProduct => (DomainTypeHelper.IsProduct(MaterialTypeName));

        [JsonIgnore]
        public bool IsProductMaster => (DomainTypeHelper.IsProductMaster(MaterialTypeName));

        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                return null;
            }
        }

        [JsonIgnore]
        public string Code => null;

        /// <summary>
        /// The bound values are stored independently, and this class does not check that Minimum is
        /// at most Maximum or any similar ordering.
        /// </summary>
        [JsonPropertyAttribute("Min")]
        [DatabaseField]
        [FieldToken("Field_Min")]
        public double? Minimum
        {
            get
            {
                return _Minimum;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty bound is
                // a no-op. 2.5 against 2.5 is also equal and is skipped.
                if (Nullable.Equals(_Minimum, value))
                    return;

                _Minimum = value;
                this.NotifyOfPropertyChange(() => Minimum);
            }
        }
        double? _Minimum;

        [JsonPropertyAttribute("Max")]
        [DatabaseField]
        [FieldToken("Field_Max")]
        public double? Maximum
        {
            get { return _Maximum; }
            set
            {
                if (Nullable.Equals(_Maximum, value))
                    return;

                _Maximum = value;
                this.NotifyOfPropertyChange(() => Maximum);
            }
        }
        double? _Maximum;

        [JsonPropertyAttribute("LL")]
        [DatabaseField]
        [FieldToken("Field_LowerLimit")]
        public double? LowerLimit
        {
            get { return _LowerLimit; }
            set
            {
                if (Nullable.Equals(_LowerLimit, value))
                    return;

                _LowerLimit = value;
                this.NotifyOfPropertyChange(() => LowerLimit);
            }
        }
        double? _LowerLimit;

        [JsonPropertyAttribute("UL")]
        [DatabaseField]
        [FieldToken("Field_UpperLimit")]
        public double? UpperLimit
        {
            get
            {
                return _UpperLimit;
            }
            set
            {
                if (Nullable.Equals(_UpperLimit, value))
                    return;

                _UpperLimit = value;
                this.NotifyOfPropertyChange(() => UpperLimit);
            }
        }
        double? _UpperLimit;

        [JsonPropertyAttribute("RMin")]
        [DatabaseField]
        [FieldToken("Field_RootMin")]
        public double? RootMinimum
        {
            get { return _RootMinimum; }
            set
            {
                if (Nullable.Equals(_RootMinimum, value))
                    return;

                _RootMinimum = value;
                this.NotifyOfPropertyChange(() => RootMinimum);
            }
        }
        double? _RootMinimum;

        [JsonPropertyAttribute("RMax")]
        [DatabaseField]
        [FieldToken("Field_RootMax")]
        public double? RootMaximum
        {
            get { return _RootMaximum; }
            set
            {
                if (Nullable.Equals(_RootMaximum, value))
                    return;

                _RootMaximum = value;
                this.NotifyOfPropertyChange(() => RootMaximum);
            }
        }
        double? _RootMaximum;

        /// <summary>
        /// The JSON name is "ConstraintType", not the property name, so serialized data uses that
        /// token.
        /// </summary>
        [JsonPropertyAttribute("ConstraintType")]
        [DatabaseField]
        [FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get { return _ConstraintTypeName; }
            set
            {
                // The string == operator compares ordinally, the same as the other name setters.
                if (_ConstraintTypeName == value)
                    return;

                _ConstraintTypeName = value;
                // ConstraintType is derived from this name, so it is notified first.
                this.NotifyOfPropertyChange(() => ConstraintType);
                this.NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }
        private string _ConstraintTypeName;

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            get
            {
                // A missing name reads as Amount, so older data without a constraint type behaves
                // as an amount constraint.
                if (ConstraintTypeName == null)
                {
                    return BestmixFormulaMaterialConstraintType.Amount;
                }
                // Any non-null name is resolved through
                // BestmixFormulaMaterialConstraintType.GetByName.
                return BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);
            }
            set
            {
                // Compares against the resolved getter value. When the name is null and Amount is
                // assigned, nothing changes, and the name stays null.
                if (object.Equals(ConstraintType, value))
                    return;

                // Only the name is stored. Assigning null clears it, and reading the property
                // afterwards returns Amount.
                ConstraintTypeName = value?.Name;
                this.NotifyOfPropertyChange(() => ConstraintType);
            }
        }
    }

    public class UsedMainMaterialConstraintCollection : BlobValueCollection<UsedMainMaterialConstraint>
    {
        public UsedMainMaterialConstraintCollection()
        {

        }

        /// <summary>
        /// Copies each item of content into the new collection through AddRange.
        /// </summary>
        public UsedMainMaterialConstraintCollection(IEnumerable<UsedMainMaterialConstraint> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<UsedMainMaterialConstraint> WithoutEmpty()
        {
            return new UsedMainMaterialConstraintCollection(this);
        }
    }
}

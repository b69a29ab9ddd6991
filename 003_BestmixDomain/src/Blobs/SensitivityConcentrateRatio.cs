/*
 * Holds cost sensitivity figures for one ratio constraint. An entry is identified by a constraint
 * type name, a nutrient id and the ids of the ratio's numerator and denominator nutrients. These
 * four values form the domain key in that order, and each of their setters announces DomainKey.
 * Three optional doubles, CostUnit, CostFrom and CostTill, carry the figures, and null means not
 * set. The collection class adds WithoutEmpty, which returns a new collection without the entries
 * that have none of the three figures set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	[UsedImplicitly]
	public class SensitivityConcentrateRatio : BlobValue, IHasCostSensitivity
    {
		public SensitivityConcentrateRatio(){}

        /// <summary>
        /// Assigns through the property setters, so change notices fire during construction. The
        /// parameterless constructor instead leaves the ids at 0 and the name null.
        /// </summary>
        public SensitivityConcentrateRatio(string constraintTypeName, int nutrientId, int numeratorNutrientId, int denominatorNutrientId)
	    {
	        ConstraintTypeName = constraintTypeName;
	        NutrientId = nutrientId;
	        NumeratorNutrientId = numeratorNutrientId;
	        DenominatorNutrientId = denominatorNutrientId;
	    }

        [UsedImplicitly]
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(ConstraintTypeName, NutrientId, NumeratorNutrientId, DenominatorNutrientId);

	    /// <summary>
	    /// Unlike the three ids, the constraint type name carries no RequiredField attribute.
	    /// </summary>
	    private string _constraintTypeName;
	    [DomainKeyField(1)]
	    [ProtectedField]
        [JsonProperty("ConstraintType")]
	    [DatabaseField]
	    public string ConstraintTypeName
	    {
	        get { return _constraintTypeName; }
	        set
	        {
	            if (string.Equals(_constraintTypeName, value)) return;
	            _constraintTypeName = value;
	            NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ConstraintTypeName");
	        }
	    }

	    /// <summary>
	    /// Serialized under the short name Id, while the numerator and denominator ids use IdNum
	    /// and IdDen. Renaming these JSON names would stop stored blobs from mapping back.
	    /// </summary>
	    private int _nutrientId;
	    [DomainKeyField(2)]
	    [ProtectedField]
        [JsonProperty("Id")]
	    [RequiredField]
	    [DatabaseField]
	    public int NutrientId
        {
	        get { return _nutrientId; }
	        set
	        {
	            if (_nutrientId == value) return;
	            _nutrientId = value;
	            NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("NutrientId");
	        }
	    }

	    private int _numeratorNutrientId;
	    [DomainKeyField(3)]
	    [ProtectedField]
        [JsonProperty("IdNum")]
	    [RequiredField]
	    [DatabaseField]
	    public int NumeratorNutrientId
        {
	        get { return _numeratorNutrientId; }
	        set
	        {
	            if (_numeratorNutrientId == value) return;
	            _numeratorNutrientId = value;
	            NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("NumeratorNutrientId");
	        }
	    }

        private int _denominatorNutrientId;
	    [DomainKeyField(4)]
	    [ProtectedField]
        [JsonProperty("IdDen")]
	    [RequiredField]
	    [DatabaseField]
	    public int DenominatorNutrientId
        {
	        get { return _denominatorNutrientId; }
	        set
	        {
	            if (_denominatorNutrientId == value) return;
	            _denominatorNutrientId = value;
	            NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DenominatorNutrientId");
	        }
	    }

	    private double? _costUnit;
	    [JsonProperty("CU")]
	    [DatabaseField]
	    public double? CostUnit
	    {
	        get { return _costUnit; }
	        set
	        {
	            // Nullable.Equals treats two nulls as equal and a null and a number as different,
	            // so both clearing and setting a value raise a notice.
	            if (Nullable.Equals(_costUnit, value)) return;
	            _costUnit = value;
	            NotifyOfPropertyChange("CostUnit");
	        }
	    }

        /// <summary>
        /// CostFrom and CostTill are stored independently; this class does not check how they
        /// compare.
        /// </summary>
        private double? _costFrom;
	    [JsonProperty("CF")]
	    [DatabaseField]
	    public double? CostFrom
        {
	        get { return _costFrom; }
	        set
	        {
	            if (Nullable.Equals(_costFrom, value)) return;
	            _costFrom = value;
	            NotifyOfPropertyChange("CostFrom");
	        }
	    }

        private double? _costTill;
	    [JsonProperty("CT")]
	    [DatabaseField]
	    public double? CostTill
        {
	        get { return _costTill; }
	        set
	        {
	            if (Nullable.Equals(_costTill, value)) return;
	            _costTill = value;
	            NotifyOfPropertyChange("CostTill");
	        }
	    }
    }

    [UsedImplicitly]
    public class SensitivityConcentrateRatioCollection : BlobValueCollection<SensitivityConcentrateRatio>
    {
        public SensitivityConcentrateRatioCollection()
        {
        }

        public SensitivityConcentrateRatioCollection(IEnumerable<SensitivityConcentrateRatio> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<SensitivityConcentrateRatio> WithoutEmpty()
        {
            // An entry is kept if any one of the three costs is non-null. For example, CostUnit
            // null, CostFrom 2.5 and CostTill null is kept, while all three null is dropped. This
            // collection itself is not changed.
            return new SensitivityConcentrateRatioCollection(this.Where(x => x.CostUnit != null || x.CostFrom != null || x.CostTill != null));
        }
    }
}

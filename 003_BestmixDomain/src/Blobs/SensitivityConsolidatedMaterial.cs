/*
 * Holds cost sensitivity figures for one material, identified by its id, its material type name
 * and whether it counts as a concentrate. A collection type that can filter out entries without
 * figures is defined alongside it. Id and MaterialTypeName together locate the material:
 * MaterialType turns the name into a NorrorelDomainType, Material looks the object up through it,
 * and MaterialTypedId pairs name and id. Because these are computed on read, the key setters
 * announce every dependent name. The three optional costs and the WithoutEmpty rule match those of
 * SensitivityConcentrateRatio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	[UsedImplicitly]
	public class SensitivityConsolidatedMaterial : BlobValue, IHasCostSensitivity
    {
		public SensitivityConsolidatedMaterial(){}

	    /// <summary>
	    /// Sets the three key fields through their setters, firing their notices, and leaves all
	    /// three costs null.
	    /// </summary>
	    public SensitivityConsolidatedMaterial(int id, string materialTypeName, bool isConcentrate)
	    {
	        Id = id;
	        MaterialTypeName = materialTypeName;
            IsConcentrate = isConcentrate;
	    }

        [UsedImplicitly]
		[JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

		[JsonIgnore]
		public IMaterial Material 
		{
			// The as cast yields null rather than throwing when the looked-up object does not
			// implement IMaterial.
			get { return GetListObject(MaterialType, Id) as IMaterial; }
		}

	    private int _id;
	    [DomainKeyField(1)]
	    [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
	    public int Id
	    {
	        get { return _id; }
	        set
	        {
	            if (_id == value) return;
	            _id = value;
	            // Id feeds DomainKey, Material and MaterialTypedId, so all three are announced.
	            // MaterialType depends only on the name and is not announced here.
	            NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("Id");
	        }
	    }

	    private string _materialTypeName;
	    [DomainKeyField(2)]
	    [ProtectedField]
        [DatabaseField]
	    [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
	    [EnumNameField("MaterialType")]
	    [RequiredField]
	    public string MaterialTypeName
	    {
	        get { return _materialTypeName; }
	        set
	        {
	            if (string.Equals(_materialTypeName, value)) return;
	            _materialTypeName = value;
	            // The name feeds MaterialType as well as everything the id feeds, so its list of
	            // notices is longer.
	            NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialTypeName");
	        }
	    }

	    [JsonIgnore]
	    public NorrorelDomainType MaterialType
	    {
	        // Converted on each read; the result for a null or unknown name is decided by
	        // NorrorelDomainType.GetByName.
	        get { return NorrorelDomainType.GetByName(MaterialTypeName); }
	    }

	    [JsonIgnore]
	    public NorrorelTypedId MaterialTypedId
	    {
	        // Built fresh on each read from the current name and id, so it never lags behind
	        // either field.
	        get { return NorrorelTypedId.Create(MaterialTypeName, Id); }
	    }

	    private bool _isConcentrate;
	    [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
	    [FieldToken("Field_Concentrate")]
        [JsonProperty("C")]
	    [RequiredField]
	    public bool IsConcentrate
        {
	        get { return _isConcentrate; }
	        set
	        {
	            if (_isConcentrate == value) return;
	            _isConcentrate = value;
	            // DomainKey is the only computed property that depends on the flag.
	            NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("IsConcentrate");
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
	            // This uses the same null-aware comparison as the other cost setters, so a change
	            // from null to 0.0 counts as a change and is announced.
	            if (Nullable.Equals(_costUnit, value)) return;
	            _costUnit = value;
	            NotifyOfPropertyChange("CostUnit");
	        }
	    }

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
    public class SensitivityConsolidatedMaterialCollection : BlobValueCollection<SensitivityConsolidatedMaterial>
    {
        public SensitivityConsolidatedMaterialCollection()
        {
        }

        public SensitivityConsolidatedMaterialCollection(IEnumerable<SensitivityConsolidatedMaterial> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<SensitivityConsolidatedMaterial> WithoutEmpty()
        {
            // For example, an entry with only CostTill set to 10 is kept and one with all three
            // costs null is left out. The result is a new collection, and this one is not changed.
            return new SensitivityConsolidatedMaterialCollection(this.Where(x => x.CostUnit != null || x.CostFrom != null || x.CostTill != null));
        }
    }
}

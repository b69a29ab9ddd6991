/*
 * Holds a text remark for one material in a composition, identified by material id, material type
 * name and a concentrate flag, which together form the domain key. The material itself is not
 * stored: MaterialType, MaterialTypedId and Material are recomputed from the id and type name on
 * each read, so those setters announce them along with DomainKey. The remark collection's Find
 * builds its lookup key from the same three parts.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class CompositionRemarkValue :
		BlobValue, IHasSetMaterial, IHasMaterialTypedId, IHasMaterialTypeName, IHasId
	{
		private int _id;
		private string _materialTypeName;
		private bool _isConcentrate;
		private string _value;

		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

		public CompositionRemarkValue() { }

		/// <summary>
		/// The typed-id constructors split the id into its numeric Id and DomainTypeName and pass
		/// them to the three-argument constructor; Value stays null unless the overload taking it
		/// is used.
		/// </summary>
		public CompositionRemarkValue(NorrorelTypedId materialTypedId, bool isConcentrate)
			: this(materialTypedId.Id, materialTypedId.DomainTypeName, isConcentrate)
		{ }

		public CompositionRemarkValue(NorrorelTypedId materialTypedId, bool isConcentrate, string value)
			: this(materialTypedId.Id, materialTypedId.DomainTypeName, isConcentrate)
		{
			Value = value;
		}

		public CompositionRemarkValue(int materialId, string materialTypeName, bool isConcentrate)
		{
			Id = materialId;
			MaterialTypeName = materialTypeName;
			IsConcentrate = isConcentrate;
		}

		/// <summary>
		/// Sets Id before MaterialTypeName, so handlers reacting to the Id notifications see the
		/// new id paired with the old type name.
		/// </summary>
		public void SetMaterial(int id, string materialTypeName)
		{
			Id = id;
			MaterialTypeName = materialTypeName;
		}

        [DatabaseField, JsonProperty("Id"), DomainKeyField(1)]
		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				if (_id == value)
				{
					return;
				}
				_id = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange(nameof(MaterialTypedId));
				NotifyOfPropertyChange(nameof(Material));
				NotifyOfPropertyChange();
			}
		}

        [DatabaseField, JsonProperty("MTN"), DomainKeyField(2)]
		public string MaterialTypeName
		{
			get
			{
				return _materialTypeName;
			}
			set
			{
				// Case-insensitive, so a type name changed only in letter case keeps its stored
				// spelling and raises nothing.
				if (string.Equals(_materialTypeName, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				_materialTypeName = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange(nameof(MaterialType));
				NotifyOfPropertyChange(nameof(Material));
				NotifyOfPropertyChange(nameof(MaterialTypedId));
				NotifyOfPropertyChange();
			}
		}

		[JsonIgnore]
		public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

		[JsonIgnore]
		public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

		/// <summary>
		/// The as cast yields null when the list object found is not an IMaterial.
		/// </summary>
		[JsonIgnore]
		public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

        /// <summary>
        /// IsConcentrate
        /// </summary>
        [DatabaseField, JsonProperty("C"), DomainKeyField(3)]
		[FieldToken("Field_Concentrate")]
		public bool IsConcentrate
		{
			get
			{
				return _isConcentrate;
			}
			set
			{
				if (_isConcentrate == value)
				{
					return;
				}
				_isConcentrate = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// Value
        /// </summary>
        [DatabaseField, JsonProperty("V")]
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Compares exactly, so editing only the case of remark text is saved.
				if (string.Equals(_value, value, System.StringComparison.Ordinal))
				{
					return;
				}
				_value = value;
				NotifyOfPropertyChange();
			}
		}
	}
}

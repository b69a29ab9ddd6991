/*
 * Defines four domain objects: nutrient sets, nutrient tolerance tables, origins and packaging
 * sets. The first three key themselves by Code and take their security key from FolderId.
 * PackagingSet is keyed by its GUID and returns the framework's SECURITYKEYNONE constant instead
 * of a folder-based key. Setters return early when the value is unchanged; otherwise they store it
 * and raise change notifications for the property and for any properties derived from it.
 * NutrientSet checks its per-animal-type rows for invalid bounds and duplicates, and PackagingSet
 * passes saved or new state down to its child collections.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public sealed class NutrientSet : DomainObjectWithCodeDescFolder
	{
		public NutrientSet()
		{
			// Starting with an empty collection lets both validation methods enumerate a freshly
			// constructed set.
			PerSelectedAnimalTypeValues = (new PerSelectedAnimalTypeValueCollection());
		}

		[JsonIgnore]
		public override string DomainKey
		{
			get
			{
				return CreateDomainKey(Code);
			}
		}

		[JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				return CreateSecurityKey(FolderId);
			}
		}

		private PerSelectedAnimalTypeValueCollection _perSelectedAnimalTypeValues;

		[DatabaseField]
		[RefMapId(92)]
		public PerSelectedAnimalTypeValueCollection PerSelectedAnimalTypeValues
		{
			get
			{
				return _perSelectedAnimalTypeValues;
			}
			set
			{
				// An equal collection skips the assignment and raises no notification.
				if (object.Equals((object)_perSelectedAnimalTypeValues, value))
				{
					return;
				}
				_perSelectedAnimalTypeValues = value;
				this.NotifyOfPropertyChange("PerSelectedAnimalTypeValues");
			}
		}

		/// <summary>
		/// Reports whether any row has a minimum greater than its maximum.
		/// </summary>
		public bool HasSelectedAnimalTypeValuesMinMaxErrors()
		{
			return this.PerSelectedAnimalTypeValues.Any((PerSelectedAnimalTypeValue x) =>
			{
				uint? minDecimals = x.MinDecimals;
				uint? maxDecimals = x.MaxDecimals;
				// GetValueOrDefault turns a missing bound into 0, so the null checks are what stop
				// a half-filled row from counting. Min 3 with Max 2 is an error; Min 3 with Max
				// null is not, even though 3 > 0.
				return minDecimals.GetValueOrDefault() > maxDecimals.GetValueOrDefault() && minDecimals != null && maxDecimals != null;
			});
		}

		/// <summary>
		/// Flags rows that share both NutrientId and AnimalTypeId and also have thresholds equal
		/// within tolerance. Returns true if any such pair exists.
		/// </summary>
		public bool HasSelectedAnimalTypeDuplicateErrors()
		{
			var hasErrors = false;
			// Clears the flags from any earlier call first, so rows that are no longer duplicates
			// lose their error.
			this.PerSelectedAnimalTypeValues.ForEach(x =>
			{
				x.DuplicateErrors = false;
			});
			// The anonymous-type key compares by value, so rows are grouped only when both ids
			// match. Rows that share a nutrient but differ in animal type are never compared.
			foreach (var duplicates in this.PerSelectedAnimalTypeValues.GroupBy(x =>
			{
				return new { x.NutrientId, x.AnimalTypeId };
			}).Where(g =>
			{
				return g.Count() > 1;
			}))
			{
				// Materialising the group allows it to be scanned repeatedly while each member is
				// checked against the others.
				var duplicatesToCheck = duplicates.ToList();
				foreach (var duplicatedNutrient in duplicatesToCheck)
				{
					if (duplicatesToCheck.Any(x =>
					{
						// The row itself is excluded, so a group needs two rows with matching
						// thresholds. For thresholds 10, 10 and 20, the two rows at 10 are flagged
						// and the row at 20 is not.
						return x != duplicatedNutrient && x.Threshold.EqualsWithinTolerance(duplicatedNutrient.Threshold);
					}))
					{
						duplicatedNutrient.DuplicateErrors = true;
						// Both sides of every match are marked, so each row in a matching pair
						// ends up flagged.
						duplicatesToCheck.Where(x =>
						{
							return x != duplicatedNutrient && x.Threshold.EqualsWithinTolerance(duplicatedNutrient.Threshold);
						}).ForEach(x =>
						{
							x.DuplicateErrors = true;
						});
						hasErrors = true;
					}
				}
			}
			return hasErrors;
		}
	}
	
	public class NutrientToleranceTable : DomainObjectWithCodeDescFolder
	{
		public NutrientToleranceTable()
		{
			// Starts with an empty collection, so a new table has no tolerance values but is never
			// missing its collection.
			NutrientToleranceValues = (new NutrientToleranceValueCollection());
		}

		[JsonIgnore]
		public override string DomainKey
		{
			get
			{
				return CreateDomainKey(Code);
			}
		}

		[JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				return CreateSecurityKey(FolderId);
			}
		}

		private NutrientToleranceValueCollection _nutrientToleranceValues;

		[DatabaseField]
		[RefMapId(80)]
		public NutrientToleranceValueCollection NutrientToleranceValues
		{
			get
			{
				return _nutrientToleranceValues;
			}
			set
			{
				if (object.Equals((object)_nutrientToleranceValues, value))
				{
					return;
				}
				_nutrientToleranceValues = value;
				this.NotifyOfPropertyChange("NutrientToleranceValues");
			}
		}
	}
	public sealed class Origin : DomainObjectWithCodeDescFolder
	{
		[JsonIgnore]
		public override string DomainKey
		{
			get
			{
				return CreateDomainKey(Code);
			}
		}

		[JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				return CreateSecurityKey(FolderId);
			}
		}

		/// <summary>
		/// Overridden so these attributes apply to FolderId on origins.
		/// </summary>
		[ProtectedField]
		[ReadOnlyForExistingEntity]
		[RequiredField]
		[DatabaseField]
		[AlwaysAvailableField]
		[Browsable(false)]
		[FieldToken("Field_Folder")]
		public override int FolderId
		{
			get
			{
				return base.FolderId;
			}
			set
			{
				if (FolderId == value)
				{
					return;
				}
				base.FolderId = value;
				// SecurityKey is computed from FolderId, so bindings to it must refresh whenever
				// the folder changes.
				NotifyOfPropertyChange("SecurityKey");
			}
		}
	}

	public sealed class PackagingSet : DomainObject, IUsesClientSideBusinessLogic, IParentDomainObject, IHasParameterValues
	{
		/// <summary>
		/// Initialised at the field, and marked NonDatabaseField on its property, so it always
		/// starts as an empty in-memory collection.
		/// </summary>
		private ParameterValueCollection _parameterValues = new ParameterValueCollection();
		private MultiLanguageText _description;

		public PackagingSet()
		{
			Packaging = new PackagingValueCollection();
			PackagingSetPropertyValues = new PackagingSetPropertyValueCollection();
		}

		[JsonIgnore]
		public override string DomainKey
		{
			get
			{
				return CreateDomainKey(PackagingSetGuid);
			}
		}

		[JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				return Norrorel.Framework.Constants.SECURITYKEYNONE;
			}
		}

		[FieldToken("Field_Description")]
		[DatabaseField]
		[MaxLength(100)]
		[AlwaysAvailableField]
		[RefMapIgnore]
		public MultiLanguageText Description
		{
			// The parent callback is reattached on every read, so edits made inside the
			// MultiLanguageText still raise this object's description notifications.
			get
			{
				var result = _description;
				if (result !=null)
				{
					result.NotifyParent = new Action(NotifyDescriptionChanged);
				}

				return result;
			}
			set
			{
				if (_description == value)
				{
					return;
				}
				_description = value;
				// Assigning a new description raises the Description-related notifications here,
				// then raises them again through NotifyDescriptionChanged together with
				// DisplayValue and DisplayToken.
				NotifyOfPropertyChange("DescriptionText");
				NotifyOfPropertyChange("DescriptionOrNoDescription");
				NotifyOfPropertyChange("Description");
				if (value != null)
				{
					value.NotifyParent = NotifyDescriptionChanged;
				}
				NotifyDescriptionChanged();
			}
		}

		[JsonIgnore]
		public string DescriptionText => Description?.Text;

		[JsonIgnore]
		[LookupEditField(2d)]
		[OverviewField(2d)]
		[FieldToken("Field_Description")]
		public string DescriptionOrNoDescription => (Description?.Text).DescriptionOrNoDescription();

		/// <summary>
		/// Serves as the callback handed to the MultiLanguageText, so changes to the inner text
		/// refresh every property derived from the description.
		/// </summary>
		private void NotifyDescriptionChanged()
		{
			NotifyOfPropertyChange("Description");
			NotifyOfPropertyChange("DescriptionText");
			NotifyOfPropertyChange("DisplayValue");
			NotifyOfPropertyChange("DisplayToken");
			NotifyOfPropertyChange("DescriptionOrNoDescription");
		}

		private int _recipeId;

		[DatabaseField] 
        [FieldToken("Field_Recipe")]
		public int RecipeId
		{
			get
			{
				return _recipeId;
			}
			set
			{
				if (_recipeId == value)
				{
					return;
				}
				_recipeId = value;
				// Recipe is resolved from RecipeId, so its binding is refreshed together with the
				// id.
				this.NotifyOfPropertyChange("Recipe");
				this.NotifyOfPropertyChange("RecipeId");
			}
		}

		[JsonIgnore]
		public ListRecipe Recipe
		{
			get
			{
				// Looked up on each read, so the value always follows the current RecipeId.
				return GetListObject<ListRecipe>(RecipeId);
			}
		}


		private double? _weight;

		[DatabaseField]
		public double? Weight
		{
			get
			{
				return _weight;
			}
			set
			{
				// Nullable.Equals treats two nulls as equal and otherwise compares the doubles
				// exactly.
				if (Nullable.Equals(_weight, value))
				{
					return;
				}
				_weight = value;
				this.NotifyOfPropertyChange("Weight");
			}
		}

		private double? _visualWeight;

		/// <summary>
		/// Has no DatabaseField attribute, unlike Weight, so it is a separate value that is not
		/// persisted.
		/// </summary>
		public double? VisualWeight
		{
			get
			{
				return _visualWeight;
			}
			set
			{
				if (Nullable.Equals(_visualWeight, value))
				{
					return;
				}
				_visualWeight = value;
				this.NotifyOfPropertyChange("VisualWeight");
			}
		}


		private int? _weightUnitId;

		[DatabaseField]
		public int? WeightUnitId
		{
			get
			{
				return _weightUnitId;
			}
			set
			{
				if (_weightUnitId == value)
				{
					return;
				}
				_weightUnitId = value;
				// WeightUnit is derived from this id, so its binding refreshes here as well.
				NotifyOfPropertyChange("WeightUnit");
				NotifyOfPropertyChange("WeightUnitId");
			}
		}

		[JsonIgnore]
		public ListUnit WeightUnit
		{
			get
			{
				return GetListObject<ListUnit>(WeightUnitId);
			}
		}
		
		private bool _default;

		[DatabaseField]
		public bool Default
		{
			get
			{
				return _default;
			}
			set
			{
				if (_default == value)
				{
					return;
				}
				_default = value;
				this.NotifyOfPropertyChange("Default");
			}
		}
		
		[JsonIgnore]
		public override string CreatedByUserName
		{
			get
			{
				// Builds a ListUser domain key from the stored creator name. If no such user is
				// found, the raw CreatedBy value is shown instead.
				var listUser = GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy));

				return listUser?.Name ?? CreatedBy;
			}
		}

		[JsonIgnore]
		public override string ModifiedByUserName
		{
			get
			{
				// Uses the same lookup and fallback as CreatedByUserName, applied to ModifiedBy.
				var listUser = GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy));

				return listUser?.Name ?? ModifiedBy;
			}
		}

		private bool _isDirty;

		/// <summary>
		/// IsDirty and IsDeleted are in-memory flags only and are not stored in the database.
		/// </summary>
		[NonDatabaseField]
		public bool IsDirty
		{
			get
			{
				return _isDirty;
			}
			set
			{
				if (_isDirty == value)
				{
					return;
				}
				_isDirty = value;
				this.NotifyOfPropertyChange("IsDirty");
			}
		}
		private bool _isDeleted;

		[NonDatabaseField]
		public bool IsDeleted
		{
			get
			{
				return _isDeleted;
			}
			set
			{
				if (_isDeleted == value)
				{
					return;
				}
				_isDeleted = value;
				this.NotifyOfPropertyChange("IsDeleted");
			}
		}
		private PackagingValueCollection _packaging;

		[DatabaseField]
		[RefMapIgnore]
		public PackagingValueCollection Packaging
		{
			get
			{
				return _packaging;
			}
			set
			{
				if (object.Equals((object)_packaging, value))
				{
					return;
				}
				_packaging = value;
				this.NotifyOfPropertyChange("Packaging");
			}
		}
		
		private PackagingSetPropertyValueCollection _packagingSetPropertyValues;

		[DatabaseField]
		[RefMapIgnore]
		public PackagingSetPropertyValueCollection PackagingSetPropertyValues
		{
			get
			{
				return _packagingSetPropertyValues;
			}
			set
			{
				if (object.Equals((object)_packagingSetPropertyValues, value))
				{
					return;
				}
				_packagingSetPropertyValues = value;
				this.NotifyOfPropertyChange("PackagingSetPropertyValues");
			}
		}

		[NonDatabaseField]
        public ParameterValueCollection ParameterValues
        {
            get
            {
                return _parameterValues;
            }
            set
            {
                if (object.Equals(_parameterValues, value))
                {
                    return;
                }
                _parameterValues = value;
                NotifyOfPropertyChange("ParameterValues");
            }
        }

		private Guid _packagingSetGuid;

		[DatabaseField]
		[AlwaysAvailableField]
		[DomainKeyField(1)]
		public Guid PackagingSetGuid
		{
			get
			{
				return _packagingSetGuid;
			}
			set
			{
				if (_packagingSetGuid == value)
				{
					return;
				}
				_packagingSetGuid = value;
				// DomainKey is built from this GUID, so its binding must refresh whenever the GUID
				// changes.
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("PackagingSetGuid");
			}
		}


		
		/// <summary>
		/// Gives every packaging value and property value this set's Id, so the children record the
		/// parent they were saved under. ParameterValues is not touched.
		/// </summary>
		public void MarkChildDomainObjectsAsSaved()
		{
			foreach (var packaging in this.Packaging)
			{
				packaging.MarkAsSaved(Id);
			}

			foreach (var propertyValue in PackagingSetPropertyValues)
			{
				propertyValue.MarkAsSaved(Id);
			}
		}

		/// <summary>
		/// Marks both child collections as new again, which is the reverse of
		/// MarkChildDomainObjectsAsSaved; ParameterValues is not touched here either.
		/// </summary>
		public void MarkChildDomainObjectsAsNew()
		{
			foreach (var packaging in this.Packaging)
			{
				packaging.MarkAsNew();
			}

			foreach (var propertyValue in PackagingSetPropertyValues)
			{
				propertyValue.MarkAsNew();
			}
		}

		public void MakeDirty()
		{
			// Raises IsDirty only if the set was not already dirty, because the setter ignores
			// unchanged values.
			IsDirty = true;
		}

		/// <summary>
		/// The explicit interface member forwards to the base property, so callers through the
		/// interface and through the class read and write the same stored JSON.
		/// </summary>
		string IUsesClientSideBusinessLogic.OriginalJson
		{
			get
			{
				return base.OriginalJson;
			}
			set
			{
				base.OriginalJson = value;
			}
		}
	}
}

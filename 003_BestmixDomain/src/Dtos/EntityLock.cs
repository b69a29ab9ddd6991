/*
 * Records one locked entity within a lock group, identified by a domain type name and an id.
 * Entity resolves that pair to a list object. For a "RecipeDimension" lock it returns the owning
 * recipe instead and, as a side effect, fills DimensionCode. Setting EntityId or DomainTypeName
 * also raises changes for Entity and EntityTypedId, because both are computed from them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Multiblend;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos
{
	public class EntityLock : OverwritableObjectWithListObjects
	{
		int _entityLockGroupId;
		int _entityId;
		string _domainTypeName;
		string _dimensionCode;

		public int EntityLockGroupId
		{
			get { return _entityLockGroupId; }
			set
			{
				if (_entityLockGroupId == value) { return; }
				_entityLockGroupId = value;
				NotifyOfPropertyChange(nameof(EntityLockGroupId));
			}
		}

		public int EntityId
		{
			get { return _entityId; }
			set
			{
				if (_entityId == value) { return; }
				_entityId = value;
				NotifyOfPropertyChange(nameof(Entity));
				NotifyOfPropertyChange(nameof(EntityTypedId));
				NotifyOfPropertyChange(nameof(EntityId));
			}
		}

		public string DomainTypeName
		{
			get { return _domainTypeName; }
			set
			{
				if (string.Equals(_domainTypeName, value, StringComparison.Ordinal)) { return; }
				_domainTypeName = value;
				NotifyOfPropertyChange(nameof(Entity));
				NotifyOfPropertyChange(nameof(EntityTypedId));
				NotifyOfPropertyChange(nameof(DomainTypeName));
			}
		}


		[JsonIgnore]
		public IListObjectWithCodeDesc Entity
		{
			get
			{
				// Matching is exact and case-sensitive; a null or unlisted type name throws
				// ArgumentOutOfRangeException.
				switch (DomainTypeName)
				{
					case "Recipe":
						return GetListObject<ListRecipe>(EntityId, true);
					case "RecipeDimension":
						return HandleRecipeDimension(EntityId);
					case "Ration":
						return GetListObject<ListRation>(EntityId, true);
					case "RecipeProject":
						return GetListObject<ListRecipeProject>(EntityId, true);
					case "RationProject":
						return GetListObject<ListRationProject>(EntityId, true);
					case "RecipeMultiblend":
						return GetListObject<ListRecipeMultiblend>(EntityId, true);
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public NorrorelTypedId EntityTypedId
		{
			get
			{
				return NorrorelTypedId.Create(DomainTypeName, EntityId);
			}
		}

		ListRecipe HandleRecipeDimension(int recipeDimensionId)
		{
			// The ids 0 and -1 are rejected before any lookup is made.
			if (recipeDimensionId == 0 || recipeDimensionId == -1) { throw new InvalidOperationException("Invalid recipeDimensionId"); }

			ListRecipe recipe;
			ListRecipeDimension recipeDimension = GetListObject<ListRecipeDimension>(recipeDimensionId, true);

			// A dimension row with FormulaId 0 has no recipe, so Entity returns null and
			// DimensionCode is cleared.
			if (recipeDimension.FormulaId == 0)
			{
				recipe = null;
				DimensionCode = null;
			}
			else
			{
				ListDimension dimension = GetListObject<ListDimension>(recipeDimension.DimensionId, true);
				recipe = GetListObject<ListRecipe>(recipeDimension.FormulaId, true);
				DimensionCode = dimension.Code;
			}
			return recipe;
		}

		/// <summary>
		/// Assigned only when Entity is read for a RecipeDimension lock; for other types it keeps
		/// whatever value was last set.
		/// </summary>
		public string DimensionCode
		{
			get { return _dimensionCode; }
			set
			{
				if(string.Equals(_dimensionCode, value, StringComparison.Ordinal)){ return; }
				_dimensionCode = value;
				NotifyOfPropertyChange(nameof(DimensionCode));
			}
		}
	}
}

/*
 * Answers which kind of domain object an id or a domain type name refers to by comparing the name
 * against the BestmixDomainType constants. The string extensions in DomainTypeHelper hold the
 * comparisons. The NorrorelTypedId extensions forward the id's DomainTypeName to them, so both
 * entry points always agree. ReplaceProductIdsByProductMasterId uses the material to turn a
 * product id into an id of its product master.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain
{
	/// <summary>
	/// Each member passes the id's DomainTypeName to the matching DomainTypeHelper check, so a rule
	/// changed there applies to typed ids too.
	/// </summary>
	public static class NorrorelTypedIdExt
	{
		public static bool IsIngredient(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsIngredient(norrorelTypedId.DomainTypeName);
		}
		public static bool IsRecipe(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsRecipe(norrorelTypedId.DomainTypeName);
		}
		public static bool IsProduct(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsProduct(norrorelTypedId.DomainTypeName);
		}
		public static bool IsProductMaster(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsProductMaster(norrorelTypedId.DomainTypeName);
		}
		public static bool IsRecipeBase(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsRecipeBase(norrorelTypedId.DomainTypeName);
		}
		public static bool IsInclude(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsInclude(norrorelTypedId.DomainTypeName);
		}
		public static bool IsRation(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsRation(norrorelTypedId.DomainTypeName);
		}
		public static bool IsProductionOrder(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsProductionOrder(norrorelTypedId.DomainTypeName);
		}
		public static bool IsLot(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsLot(norrorelTypedId.DomainTypeName);
		}
		public static bool IsContract(this NorrorelTypedId norrorelTypedId)
		{
			return DomainTypeHelper.IsContract(norrorelTypedId.DomainTypeName);
		}
		/// <summary>
		/// Ids of any type other than Product are returned unchanged; a product id is swapped for a
		/// ProductMaster id taken from the given material.
		/// </summary>
		public static NorrorelTypedId ReplaceProductIdsByProductMasterId(this NorrorelTypedId typedId, IMaterial material)
		{
			if (typedId.DomainTypeName == BestmixDomainType.Product.Name)
			{
				// The material is read as a ListProduct first, then as a Product; if it is
				// neither, the forced access throws a NullReferenceException rather than returning
				// a value.
				var productMasterId =
					(material as ListProduct)?.ProductMasterId ??
					(material as Product)!.ProductMasterId;

				return NorrorelTypedId.Create(BestmixDomainType.ProductMaster, productMasterId);
			}

			return typedId;
		}
	}

	/// <summary>
	/// Comparisons use string equality on the type name, so a null or unknown name simply yields
	/// false from every check.
	/// </summary>
	public static class DomainTypeHelper
	{
		public static bool IsIngredient(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.Ingredient.Name;
		}

		public static bool IsRecipe(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.Recipe.Name;
		}

		public static bool IsProduct(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.Product.Name;
		}

		public static bool IsProductMaster(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.ProductMaster.Name;
		}

		public static bool IsInclude(this string domainTypeName)
		{
			// This covers the three recipe-base types plus ProductionOrder, so it is true wherever
			// IsRecipeBase is true.
			return IsRecipe(domainTypeName) || IsProduct(domainTypeName) || IsProductMaster(domainTypeName) || IsProductionOrder(domainTypeName);
		}
		public static bool IsRecipeBase(this string domainTypeName)
		{
			// True for Recipe, Product and ProductMaster, but not for ProductionOrder.
			return IsRecipe(domainTypeName) || IsProduct(domainTypeName) || IsProductMaster(domainTypeName);
		}

		public static bool IsRation(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.Ration.Name;
		}
		public static bool IsProductionOrder(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.ProductionOrder.Name;
		}
		public static bool IsLot(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.Lot.Name;
		}
		/// <summary>
		/// The packaging checks have no typed-id counterpart in NorrorelTypedIdExt.
		/// </summary>
		public static bool IsPackagingMaterial(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.PackagingMaterial.Name;
		}
		public static bool IsPackagingGroup(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.PackagingGroup.Name;
		}
		public static bool IsContract(this string domainTypeName)
		{
			return domainTypeName == BestmixDomainType.Contract.Name;
		}
	}
}

/*
 * List view of a formula for multiblend use, assembled from many small capability interfaces
 * (code, descriptions, folder, customer, site, version, article, status and more). It adds the
 * recipe composition state, the reference nutrient, batch and evaporation settings, price
 * components, inclusion rate, animal type and version information.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.ListObjects.Formulas
{
	public interface IMultiblendListFormula : IListObject, IMaterial, IHasMaterialTypeName, IHasCode, IHasDescription, IHasExtendedDescription, IHasHistoricalPrice, IHasDomainSubType, IHasFolder, IHasFolderId, IHasCustomer, IHasCustomerId, IHasSite, IHasSiteId, IHasVersion, IHasArticle, IHasStatus, IHasStatusId
	{
		Nullable<Int32> TemplateId { get; }

		MultiLanguageTextDto Description { get; }

		MultiLanguageTextDto ExtendedDescription { get; }

		String CompositionStateName { get; }

		String CompositionStateIncName { get; }

		Boolean BlockedRecipe { get; }

		Nullable<Int32> ReferenceNutrientId { get; }

		Nullable<Double> ReferenceNutrientValue { get; }

		Nullable<Double> BatchWeight { get; }

		Nullable<Double> Evaporation { get; }

		String EvaporationMethodName { get; }

		Nullable<Double> EvaporationTill { get; }

		Nullable<Int32> CurrencyId { get; }

		/// <summary>
		/// The cost, margin and price components are nullable, so each can be absent independently
		/// of the others.
		/// </summary>
		Nullable<Double> AddedCost { get; }

		Nullable<Double> ProductionCost { get; }

		Nullable<Double> Margin { get; }

		Nullable<Double> OverlayPrice { get; }

		Nullable<Double> InclusionRate { get; }

		Nullable<Int32> FormulaIngredientPricelistId { get; }

		Boolean FormulateAsConcentrate { get; }

		Boolean OptimizeMinPricePerRefNutr { get; }

		/// <summary>
		/// AnimalTypeId is the only member here with a setter; AnimalType itself stays read-only.
		/// </summary>
		Int32 AnimalTypeId { get; set; }

		ListAnimalType AnimalType { get; }

		Boolean Premix { get; }

		Boolean ActiveVersion { get; }

		MultiLanguageTextDto VersionInformation { get; }
	}
}

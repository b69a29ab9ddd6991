/*
 * Turns swing deviations, measured against a reference product, into minimum and maximum bounds
 * for materials, nutrients and external materials. CalculateConstraints checks its inputs and then
 * runs the three public calculators. Each calculator filters deviations by activity, finds the
 * matching reference and passes it to GetMinMax to derive the bounds. Material ids that point at a
 * product master are rewritten to the mapped product id. The class holds no state, so the
 * calculators can also be called directly and in any order.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers.Swing
{
	public static class SwingConstraintsCalculations
	{
		/// <summary>
		/// The same basis type and includeNotActiveSwing flag apply to all three lists. A
		/// NotSupportedException from GetMinMax for an unknown deviation type propagates out of
		/// this method.
		/// </summary>
		public static SwingConstraints CalculateConstraints(
			SwingDeviations? swingDeviations,
			SwingReferences? swingReferences,
			IReadOnlyDictionary<int, int> productIdsByProductMasterId,
			string swingBasedOnTypeName,
			bool swingFromAnimalType,
			MaterialConstraintCollection? recipeMaterialConstraints,
			bool includeNotActiveSwing)
		{
			// With no deviations or no reference product, all three lists come back empty.
			// A null swingReferences also gives an empty result.
			if (swingDeviations == null || swingReferences == null || swingReferences.NoReferenceProduct)
			{
				return SwingConstraints.Empty();
			}

			// Only the material list uses swingFromAnimalType, recipeMaterialConstraints and the
			// product master mapping.
			var materialConstraints = CalculateMaterialConstraints(swingDeviations, swingReferences, productIdsByProductMasterId, swingBasedOnTypeName, swingFromAnimalType, recipeMaterialConstraints, includeNotActiveSwing);
			var nutrientConstraints = CalculateNutrientConstraints(swingDeviations, swingReferences, swingBasedOnTypeName, includeNotActiveSwing);
			var externalMaterialConstraints = CalculateExternalMaterialConstraints(swingDeviations, swingReferences, swingBasedOnTypeName, includeNotActiveSwing);

			return new SwingConstraints
			{
				MaterialConstraints = materialConstraints,
				NutrientConstraints = nutrientConstraints,
				ExternalMaterialConstraints = externalMaterialConstraints
			};
		}

		/// <summary>
		/// Expects non-null swingDeviations and swingReferences, because both are dereferenced
		/// before any null guard. It repeats the NoReferenceProduct check, so a direct caller also
		/// gets an empty list in that case.
		/// </summary>
		public static List<SwingMaterialConstraint> CalculateMaterialConstraints(SwingDeviations? swingDeviations, SwingReferences? swingReferences, IReadOnlyDictionary<int, int> productIdsByProductMasterId, string swingBasedOnTypeName, bool swingFromAnimalType = false, MaterialConstraintCollection? recipeMaterialConstraints = null, bool includeNotActiveSwing = false)
		{
			var materialConstraints = new List<SwingMaterialConstraint>();
			if (swingDeviations.MaterialDeviations == null || swingReferences.NoReferenceProduct)
			{
				return materialConstraints;
			}

			// When includeNotActiveSwing is true, every deviation passes this filter. Inactive
			// ones then end up in the result with Active set to false.
			var materialDeviations = swingDeviations.MaterialDeviations.Where(x => includeNotActiveSwing || x.SwingDeviation.Active);

			if (swingFromAnimalType)
			{
				// recipeMaterialConstraints must be supplied when swingFromAnimalType is true. The
				// set is built once, so each membership test takes constant time. Deviations for
				// materials that are not in the recipe are dropped.
				var existingRecipeMaterials = new HashSet<NorrorelTypedId>(recipeMaterialConstraints.Select(x => x.MaterialTypedId));
				materialDeviations = materialDeviations.Where(x => existingRecipeMaterials.Contains(x.MaterialTypedId));
			}

			foreach (var materialDeviation in materialDeviations)
			{
				var deviation = materialDeviation.SwingDeviation;
				var deviationType = deviation.SwingDeviationTypeName;
				// A material with no reference gives null here, and GetMinMax then uses 0 as its
				// reference value.
				var materialReference = swingReferences?.GetMaterialReference(materialDeviation.MaterialTypedId);
				var minMax = GetMinMax(materialReference, deviation, deviationType, swingBasedOnTypeName);
				// The mapping runs before the skip check. So the dictionary must contain every
				// product master id among the filtered deviations.
				var materialTypedId = ReplaceProductMasterIdsByProductId(materialDeviation.MaterialTypedId, productIdsByProductMasterId);
				if (minMax?.Minimum == null && minMax?.Maximum == null)
				{
					continue;
				}

				var materialConstraint = new SwingMaterialConstraint
				{
					Active = deviation.Active,
					MaterialId = materialTypedId.Id,
					MaterialTypeName = materialTypedId.DomainTypeName,
					Minimum = minMax?.Minimum,
					Maximum = minMax?.Maximum
				};

				materialConstraints.Add(materialConstraint);
			}
			return materialConstraints;
		}

		public static List<SwingNutrientConstraint> CalculateNutrientConstraints(SwingDeviations? swingDeviations, SwingReferences? swingReferences, string swingBasedOnTypeName, bool includeNotActiveSwing = false)
		{
			var nutrientConstraints = new List<SwingNutrientConstraint>();
			if (swingDeviations.NutrientDeviations == null || swingReferences.NoReferenceProduct)
			{
				return nutrientConstraints;
			}

			foreach (var nutrientDeviation in swingDeviations.NutrientDeviations.Where(x => includeNotActiveSwing || x.SwingDeviation.Active))
			{
				var deviation = nutrientDeviation.SwingDeviation;
				var deviationType = deviation.SwingDeviationTypeName;
				// Only the first reference with a matching NutrientId is used. When no reference
				// matches, the bounds are computed from 0.
				var refenceNutrient = swingReferences?.NutrientReferences.FirstOrDefault(x => x.NutrientId == nutrientDeviation.NutrientId);
				var minMax = GetMinMax(refenceNutrient?.SwingReference, deviation, deviationType, swingBasedOnTypeName);
				if (minMax?.Minimum == null && minMax?.Maximum == null)
				{
					continue;
				}

				var nutrientConstraint = new SwingNutrientConstraint
				{
					NutrientId = nutrientDeviation.NutrientId,
					Active = nutrientDeviation.SwingDeviation.Active,
					Minimum = minMax?.Minimum,
					Maximum = minMax?.Maximum,
				};

				nutrientConstraints.Add(nutrientConstraint);
			}
			return nutrientConstraints;
		}

		public static List<SwingExternalMaterialConstraint> CalculateExternalMaterialConstraints(SwingDeviations? swingDeviations, SwingReferences? swingReferences, string swingBasedOnTypeName, bool includeNotActiveSwing = false)
		{
			var externalMaterialConstraints = new List<SwingExternalMaterialConstraint>();
			if (swingDeviations.ExternalMaterialDeviations == null || swingReferences.NoReferenceProduct)
			{
				return externalMaterialConstraints;
			}

			foreach (var externalMaterialDeviation in swingDeviations.ExternalMaterialDeviations.Where(x => includeNotActiveSwing || x.SwingDeviation.Active))
			{
				var deviation = externalMaterialDeviation.SwingDeviation;
				var deviationType = deviation.SwingDeviationTypeName;
				// References are matched by ExternalConstraintId in the same way: the first match
				// wins, and a missing reference counts as 0.
				var externalMaterialReference = swingReferences?.ExternalMaterialReferences.FirstOrDefault(x => x.ExternalConstraintId == externalMaterialDeviation.ExternalConstraintId);
				var minMax = GetMinMax(externalMaterialReference?.SwingReference, deviation, deviationType, swingBasedOnTypeName);
				if (minMax?.Minimum == null && minMax?.Maximum == null)
				{
					continue;
				}

				var externalMaterialConstraint = new SwingExternalMaterialConstraint
				{
					ExternalConstraintId = externalMaterialDeviation.ExternalConstraintId,
					Active = deviation.Active,
					Minimum = minMax?.Minimum,
					Maximum = minMax?.Maximum
				};
				externalMaterialConstraints.Add(externalMaterialConstraint);
			}
			return externalMaterialConstraints;
		}

		/// <summary>
		/// Only ProductMaster ids are rewritten. For example, ProductMaster 42 mapped to 7 becomes
		/// Product 7. A missing key makes the indexer throw KeyNotFoundException, and ids of any
		/// other type are returned unchanged.
		/// </summary>
		private static NorrorelTypedId ReplaceProductMasterIdsByProductId(NorrorelTypedId typedId, IReadOnlyDictionary<int, int> productIdsByProductMasterId)
		{
			if (typedId.DomainTypeName == BestmixDomainType.ProductMaster.Name)
			{
				var productMasterId = typedId.Id;
				var productId = productIdsByProductMasterId[productMasterId];
				return NorrorelTypedId.Create(BestmixDomainType.Product, productId);
			}
			else
			{
				return typedId;
			}
		}

		private static (double? Minimum, double? Maximum)? GetMinMax(SwingReference? swingReference, SwingDeviation swingDeviation, string deviationType, string swingBasedOnTypeName)
		{
			double referenceMinimum;
			double referenceMaximum;
			// ToughestConstraint takes separate minimum and maximum reference values. Any other
			// basis uses the single ReferenceValue for both ends. A null reference gives 0 in both
			// cases.
			if (swingBasedOnTypeName == BestmixSwingBasedOnType.ToughestConstraint.Name)
			{
				referenceMinimum = swingReference?.ReferenceMinimumValue ?? 0;
				referenceMaximum = swingReference?.ReferenceMaximumValue ?? 0;
			}
			else
			{
				referenceMinimum = referenceMaximum = swingReference?.ReferenceValue ?? 0;
			}

			double? minimum;
			double? maximum;
			// Absolute deviations are subtracted from and added to the reference in its own units.
			// For example, a reference of 10 with Lower 3 and Upper 2 gives the range 7 to 12.
			if (deviationType == SwingDeviationType.AbsoluteFromReference.Name)
			{
				minimum = referenceMinimum - swingDeviation.Lower;
				maximum = referenceMaximum + swingDeviation.Upper;
			}
			else if (deviationType == SwingDeviationType.PercentualFromReference.Name)
			{
				// Lower and Upper act as fractions of the reference here. For example, a reference
				// of 10 with Lower 0.2 and Upper 0.1 gives 10 - 2 = 8 and 10 + 1 = 11.
				minimum = referenceMinimum - referenceMinimum * swingDeviation.Lower;
				maximum = referenceMaximum + referenceMaximum * swingDeviation.Upper;
			}
			else
			{
				throw new NotSupportedException($"SwingDeviationType - type {deviationType} is not supported");
			}

			// When the reference minimum is zero or positive (within a 0.000001 tolerance), the
			// minimum is clamped at 0. For example, an absolute reference of 2 with Lower 5 gives
			// -3, which becomes 0. A negative reference minimum such as -4 keeps its negative
			// result.
			if (minimum.HasValue && referenceMinimum > -0.000001)
			{
				minimum = Math.Max(0, minimum.Value);
			}

			return (minimum, maximum);
		}
	}
}

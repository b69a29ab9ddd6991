using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS
{
	/// <summary>
	/// CNCPS AMTS value object for an ingredient that keeps a reference to
	/// the formula ingredient overlay and the nutrient it refers to.
	/// </summary>
	public class AMTSIngredientOverlay : AMTSObject
	{
		/// <summary>
		/// Held only as a reference; this class never reads it, so the caller keeps ownership of
		/// the overlay it passes in.
		/// </summary>
		protected ScriptFormulaIngredientOverlay Overlay { get; }

		/// <summary>
		/// Primary constructor for all instances.
		/// </summary>
		/// <param name="amtsCode">The AMTS code to use for this instance.</param>
		/// <param name="value">The value to use for this instance.</param>
		/// <param name="nutrientId">The nutrientId to use.</param>
		/// <param name="overlay">The overlay.</param>
		public AMTSIngredientOverlay(string amtsCode, double? value, int nutrientId, ScriptFormulaIngredientOverlay overlay)
			: base(amtsCode, value) {
			// Kept apart from the base value so a result can be matched back to its nutrient when
			// several share one AMTS code.
			NutrientId = nutrientId;
			Overlay = overlay;
		}

		/// <summary>
		/// Gets the NutrientId this overlay refers to.
		/// </summary>
		public int NutrientId { get; }
	}
}

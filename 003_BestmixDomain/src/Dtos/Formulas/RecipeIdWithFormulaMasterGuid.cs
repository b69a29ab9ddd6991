/*
 * Carries a recipe id together with its formula master Guid and an active-version flag. The
 * parameterless constructor leaves every property at its default.
 */
using System;

namespace Bestmix.Domain.Dtos.Formulas
{
	public class RecipeIdWithFormulaMasterGuid
	{
		public int Id { get; set; }
		public Guid FormulaMasterGuid { get; set; }
		public bool ActiveVersion { get; set; }
		
		public RecipeIdWithFormulaMasterGuid()
		{
		}

		public RecipeIdWithFormulaMasterGuid(int id, Guid formulaMasterGuid, bool activeVersion)
		{
			Id = id;
			FormulaMasterGuid = formulaMasterGuid;
			ActiveVersion = activeVersion;
		}
    }
}

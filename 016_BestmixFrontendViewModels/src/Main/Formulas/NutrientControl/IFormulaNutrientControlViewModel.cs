/*
 * Declares a single asynchronous call that invalidates a formula's nutrient control, optionally
 * together with its entity.
 */
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.NutrientControl
{
	public interface IFormulaNutrientControlViewModel
	{
		Task InvalidateNutrientControl(bool invalidateEntity, Formula entity);
	}
}

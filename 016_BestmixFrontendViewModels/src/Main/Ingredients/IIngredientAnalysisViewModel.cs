/*
 * Declares the analysis part of an ingredient editor. It chooses which nutrients are shown through
 * a selection table, value types and view name. It also manages overlays through an overlay
 * manager, and their pending changes can be saved, reverted or refreshed per overlay type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
	public interface IIngredientAnalysisViewModel : IEditViewModelPart
	{
		IManageOverlaysData OverlayAnalysisManager { get; }
		IListObjectWithCodeDesc OverlayListObject { get; }
		bool HasPendingOverlayChanges { get; }
		/// <summary>
		/// Exposed as a Task property rather than a method, so callers can await the current set
		/// operation instead of starting a new one.
		/// </summary>
		Task SetAnalysisValueTask { get; }
		Task ApplyNutrientSelectionTable();
		Task UpdateAnalysisContext();

		ListNutrientSelectionTable NutrientSelectionTable { get; set; }
		List<BestmixIngredientNutrientValueType> SelectedNutrientTypeValues { get; }
		string NutrientViewName { get; set; }
		Task RefreshFilters();
		bool Initialized { get; }
		Task<bool> SaveCurrentOverlays(bool reasonForChangeAsked);
		void LockSiteAnalysisChanged(bool value);
		void LockCustomerAnalysisChanged(bool value);
		void RefreshOverlayAnalysis(BestmixOverlayType overlayType);
		Task RevertOverlayChanges();
		string OverlayTypeName { get; }
		Task RefreshCachedIngredientOverlays(BestmixOverlayType overlayType);
	}
}

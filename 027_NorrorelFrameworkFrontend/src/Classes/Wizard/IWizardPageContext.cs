/*
 * Everything a wizard page sees of its host: the current page and finisher, typed lookup of
 * registered pages, the enable states of the navigation buttons, and page registration. Pages are
 * found by view-model type, so GetPage, HasPage and the parameterless UnregisterPage all select by
 * T. RegisterPage, by contrast, places a page at an explicit index.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	public interface IWizardPageContext
	{
		IWizardPageViewModel CurrentPage { get; set; }
		IWizardPageViewModel Finisher { get; }

		T GetPage<T>() where T : class, IWizardPageViewModel;
		List<T> GetPages<T>() where T : class, IWizardPageViewModel;
		bool HasPage<T>() where T : class, IWizardPageViewModel;

		Task SyncPages(bool errorHandling = true);

		Task TriggerPendingChanges(IWizardPageViewModel page = null);

		Task ShowWarnings();
		Task HideWarnings();
		void UpdateProgressBar();
		bool IsDirty { get; }

		bool IsPreviousEnabled { get; set; }
		bool IsNextEnabled { get; set; }
		bool IsCancelEnabled { get; set; }
		bool IsFinishEnabled { get; set; }

		/// <summary>
		/// Takes a finisher so the Finish and GoToFinish captions can be read from that finisher.
		/// </summary>
		void RefreshFinishButtonText(IWizardFinisher finisher);

		Task<T> RegisterPage<T>(T page, int pageIndex) where T : class, IWizardPageViewModel;
		Task<T> UnregisterPage<T>() where T : class, IWizardPageViewModel;
		Task<T> UnregisterPage<T>(T vm) where T : class, IWizardPageViewModel;
		void RegisterFinisher(IWizardFinisher finisher = null);
		void RaiseCloseWizard();
	}
}

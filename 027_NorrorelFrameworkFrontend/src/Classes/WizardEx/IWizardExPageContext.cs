/*
 * Page-facing side of the extended wizard host: current page, finisher, type-based page lookup,
 * button enable states and registration. Compared with IWizardPageContext, it has no GetPages, no
 * instance-based UnregisterPage and no RefreshFinishButtonText. RegisterFinisher takes a finisher
 * with no default, and the interface adds IsFinishingFast and a settable CanFinish.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
	public interface IWizardExPageContext
	{
		IWizardExPageViewModel CurrentPage { get; set; }
		IWizardExPageViewModel Finisher { get; }

		T GetPage<T>() where T : class, IWizardExPageViewModel;
		bool HasPage<T>() where T : class, IWizardExPageViewModel;

		Task SyncPages(bool errorHandling = true);

		Task TriggerPendingChanges(IWizardExPageViewModel page = null);

		Task ShowWarnings();
		Task HideWarnings();
		void UpdateProgressBar();
		bool IsDirty { get; }
		bool IsFinishingFast { get; set; }

		bool IsPreviousEnabled { get; set; }
		bool IsNextEnabled { get; set; }
		bool IsCancelEnabled { get; set; }
		bool IsFinishEnabled { get; set; }
		bool CanFinish { get; set; }


		Task<T> RegisterPage<T>(T page, int pageIndex) where T : class, IWizardExPageViewModel;
		Task<T> UnregisterPage<T>() where T : class, IWizardExPageViewModel;
		void RegisterFinisher(IWizardExFinisher finisher);
		void RaiseCloseWizard();
	}
}

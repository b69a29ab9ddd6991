using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Caliburn.Micro;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	/// <summary>
	/// All wizards MUST contain a viewmodel derived from WizardScreenBase which implements this interface.
	/// This ViewModel MAY NOT be a singleton.
	/// </summary>
	public interface IWizardPageViewModel : INorrorelViewModel
	{
		/// <summary>
		/// The owning context is set when the page is registered. It may be null before that.
		/// </summary>
		IWizardPageContext Wizard { get; set; }
		IWaitCursor WaitCursor { get; }

		NorrorelTranslateToken Header { get; set; }

		/// <summary>
		/// This index should match the one used when the page was registered with the wizard.
		/// </summary>
		int PageIndex { get; set; }

		bool HasPrevious { get; set; }
		bool HasNext { get; set; }
		bool IsCurrentPage { get; set; }
		bool HasPendingChanges { get; set; }
		/// <summary>
		/// True for the page that also acts as the finisher, so finishing runs through this page.
		/// </summary>
		bool IsFinisher { get; set; }

		/// <summary>
		/// This function is being called whenever the NorrorelWizard framework state (UpdateState()) is being executed.  The methods carry out the state-based instructions.
		/// The methods are meant to be overridden.
		/// </summary>
		Task UpdateState();

		/// <summary>
		///     This function is being called whenever the NorrorelWizard framework state (UpdateState()) is being executed.  The methods carry out the state-based instructions.
		///     The methods are meant to be overridden. If the return value is false, an error message is being shown to the end user.
		/// </summary>
		Task<bool> EvaluatePage();

		/// <summary>
		/// Errors
		/// </summary>
		IList<NorrorelTranslateToken> Errors { get; }

		/// <summary>
		/// Warnings
		/// </summary>
		IList<NorrorelTranslateToken> Warnings { get; }

		/// <summary>
		/// Is executed before navigating from one page to another.  Is not executed when finishing the wizard.
		/// </summary>
		Task<bool> OnLeave(WizardPageDirection direction);

		/// <summary>
		/// Releases page state. Because these view models may not be singletons, an instance is not
		/// reused after cleanup.
		/// </summary>
		Task Cleanup();
	}
}

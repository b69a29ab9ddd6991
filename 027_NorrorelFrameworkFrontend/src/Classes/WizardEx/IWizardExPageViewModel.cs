using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Caliburn.Micro;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
	/// <summary>
	/// All wizards MUST contain a viewmodel derived from WizardScreenBase which implements this interface.
	/// This ViewModel MAY NOT be a singleton.
	/// </summary>
	public interface IWizardExPageViewModel : INorrorelViewModel
	{
		/// <summary>
		/// The owning context is assigned on registration.
		/// </summary>
		IWizardExPageContext Wizard { get; set; }
		IWaitCursor WaitCursor { get; }

		NorrorelTranslateToken Header { get; set; }

		int PageIndex { get; set; }

		bool HasPrevious { get; set; }
		bool HasNext { get; set; }
		bool IsCurrentPage { get; set; }
		bool HasPendingChanges { get; set; }
		/// <summary>
		/// True for the page that also acts as the finisher.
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
		Task<bool> OnLeave(WizardExPageDirection direction);

		/// <summary>
		/// Releases page state. Instances are not singletons and are not reused.
		/// </summary>
		Task Cleanup();

		/// <summary>
		/// Returning false from this page vetoes the fast-finish attempt.
		/// </summary>
		Task<bool> OnBeforeTryFinishFast();
	}
}

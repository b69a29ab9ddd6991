/*
 * Declares the whole contract of a wizard host. It extends the page-facing IWizardPageContext with
 * the page list, message display, button captions, plugins, window settings and close events, and
 * gets a display token through IHasDisplayToken. Its last six members match IWizardSettings member
 * for member.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.UserSettings.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{

	public interface IWizardContext : IWizardPageContext, IHasDisplayToken
	{
		IList<IWizardPage> Pages { get; }
		bool ShowUserMessages { get; set; }
		bool WarningsVisible { get; set; }
		/// <summary>
		/// The showErrors flag says whether errors are included when messages are shown.
		/// ShowUserMessages and WarningsVisible are settable, so callers can switch the display on
		/// and off.
		/// </summary>
		Task VisualizeUserMessages(bool showErrors);

		event EventHandler<WizardClosedEventArgs> WizardClosed;
		event EventHandler CloseWizard;


		NorrorelTranslateToken PreviousButtonText { get; }
		NorrorelTranslateToken NextButtonText { get; }
		NorrorelTranslateToken CancelButtonText { get; }
		NorrorelTranslateToken GoToFinishButtonText { get; }
		NorrorelTranslateToken FinishButtonText { get; }

		bool CanFinish { get; }

		bool HasPlugin { get; }
		List<IWizardPlugin> Plugins { get; }

		NorrorelImage Image { get; }
		WindowUserSetting WindowUserSetting { get; }
		/// <summary>
		/// IsProgressBarCollapsed is settable and sits next to a user-setting key, so the collapsed
		/// state can be kept in user settings.
		/// </summary>
		bool IsProgressBarCollapsed { get; set; }
		NorrorelUserSettingKey IsProgressBarCollapsedKey { get; }

		bool SinglePageWizard { get; }
		bool IsResizable { get; }
	}
}

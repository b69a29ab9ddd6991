/*
 * Host contract of the extended wizard. It parallels IWizardContext but uses the WizardEx page
 * types and adds a fast-finish path. OnBeforeTryFinishFast and CloseWizardOnSuccessFullFastFinish
 * belong to that path, together with the IsFinishingFast flag in the page context. Unlike
 * IWizardContext, it declares no CanFinish of its own; the page context declares it as settable.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.UserSettings.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.WizardEx
{

	public interface IWizardExContext : IWizardExPageContext, IHasDisplayToken
	{
		IList<IWizardExPage> Pages { get; }
		Task OnBeforeTryFinishFast();
		bool CloseWizardOnSuccessFullFastFinish { get; set; }
		bool ShowUserMessages { get; set; }
		bool WarningsVisible { get; set; }
		Task VisualizeUserMessages(bool showErrors);

		event EventHandler<WizardExClosedEventArgs> WizardClosed;
		event EventHandler CloseWizard;


		NorrorelTranslateToken PreviousButtonText { get; }
		NorrorelTranslateToken NextButtonText { get; }
		NorrorelTranslateToken CancelButtonText { get; }
		NorrorelTranslateToken GoToFinishButtonText { get; }
		NorrorelTranslateToken FinishButtonText { get; }

		bool HasPlugin { get; }
		List<IWizardExPlugin> Plugins { get; }

		NorrorelImage Image { get; }
		WindowUserSetting WindowUserSetting { get; }
		bool IsProgressBarCollapsed { get; set; }
		NorrorelUserSettingKey IsProgressBarCollapsedKey { get; }

		bool SinglePageWizard { get; }
		bool IsResizable { get; }
	}
}

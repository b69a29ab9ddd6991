/*
 * Menu item that opens a flyout view model. It can also carry a keyboard gesture and an extra
 * command, and it exposes an automation id. Every settable property skips redundant assignments
 * and raises PropertyChanged otherwise. AutomationId is computed on each read from the automation
 * token, the caption token or the dynamic token, and its setters notify it explicitly.
 */
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.Classes.Menu;

public class NorrorelMenuFlyoutButton : NorrorelMenuItem, IHasAutomationId
{
	private IFlyoutAware flyoutViewModel;
	private KeyGesture keyGesture;
	private ICommand extraCommand;
	private NorrorelTranslateToken automationToken;
	private List<NorrorelTranslateToken> automationTokenParams;

	/// <summary>
	/// The base constructor throws NorrorelException for a null token. An Empty token leaves Token
	/// null, so AutomationId then falls through to DynamicToken.
	/// </summary>
	public NorrorelMenuFlyoutButton(NorrorelTranslateToken token, NorrorelImage image) : base(token, image) { }

	public IFlyoutAware FlyoutViewModel
	{
		get => flyoutViewModel;
		set
		{
			// Assigning the same reference raises no notice, so repeated sets are cheap.
			if (Equals(flyoutViewModel, value)) return;
			flyoutViewModel = value;
			OnPropertyChanged(nameof(FlyoutViewModel));
		}
	}

	public KeyGesture KeyGesture
	{
		get => keyGesture;
		set
		{
			if (Equals(keyGesture, value)) return;
			keyGesture = value;
			OnPropertyChanged(nameof(KeyGesture));
		}
	}

	public ICommand ExtraCommand
	{
		get => extraCommand;
		set
		{
			if (Equals(extraCommand, value)) return;
			extraCommand = value;
			OnPropertyChanged(nameof(ExtraCommand));
		}
	}

	public NorrorelTranslateToken AutomationToken
	{
		get => automationToken;
		set
		{
			if (Equals(automationToken, value)) return;

			automationToken = value;
			OnPropertyChanged(nameof(AutomationId));
			OnPropertyChanged(nameof(AutomationToken));
		}
	}

	public List<NorrorelTranslateToken> AutomationTokenParams
	{
		get => automationTokenParams;
		set
		{
			// Comparison is by list reference, not contents. An in-place edit does not notify
			// listeners of AutomationId.
			if (Equals(automationTokenParams, value)) return;

			automationTokenParams = value;
			OnPropertyChanged(nameof(AutomationId));
			OnPropertyChanged(nameof(AutomationTokenParams));
		}
	}

	/// <summary>
	/// Every read may compile DynamicToken when neither AutomationToken nor Token is set, so
	/// frequent reads in that case repeat the compile.
	/// </summary>
	public string AutomationId => AutomationToken != null
		? AutomationIdHelper.GetAutomationIdForMenuButton(AutomationToken, AutomationTokenParams)
		: Token != null
			? AutomationIdHelper.GetAutomationIdForMenuButton(Token, AutomationTokenParams)
			: AutomationIdHelper.GetAutomationIdForMenuButton(DynamicToken?.Compile().Invoke(), AutomationTokenParams);
}

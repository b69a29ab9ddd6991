/*
 * Menu item that holds a filter dropdown context and an enabled flag, and works out an automation
 * id for UI automation. The base is given NullToken rather than a caption token. The automation
 * setters raise change notices for themselves and for the computed AutomationId, so bound views
 * re-read the id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.Classes.Menu;

public class NorrorelMenuCustomButton : NorrorelMenuItem, IHasAutomationId
{
	private bool isEnabled;
	private NorrorelTranslateToken automationToken;
	private List<NorrorelTranslateToken> automationTokenParams;

	public NorrorelFilterDropdownContext Filtercontext { get; }

	public bool IsEnabled
	{
		get => isEnabled;
		set
		{
			if (isEnabled == value) return;
			isEnabled = value;
			OnPropertyChanged(nameof(IsEnabled));
		}
	}

	/// <summary>
	/// Filtercontext is stored as given. The isEnabled value goes through the property setter, so
	/// passing false raises no notice because the field already defaults to false.
	/// </summary>
	public NorrorelMenuCustomButton(NorrorelFilterDropdownContext filtercontext, NorrorelImage image = null, bool isEnabled = true) : base(NorrorelTranslateToken.NullToken, image)
	{
		Filtercontext = filtercontext;
		IsEnabled = isEnabled;
	}

	public NorrorelTranslateToken AutomationToken
	{
		get => automationToken;
		set
		{
			if(Equals(automationToken, value)) return;
			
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
			// List equality is by reference here. Editing the current list in place raises
			// nothing, so assign a new list to refresh AutomationId.
			if (Equals(automationTokenParams, value)) return;

			automationTokenParams = value;
			OnPropertyChanged(nameof(AutomationId));
			OnPropertyChanged(nameof(AutomationTokenParams));
		}
	}

	/// <summary>
	/// Falls back in order: AutomationToken, then Token, then DynamicToken. DynamicToken is
	/// compiled and invoked on every read, and a null DynamicToken passes null to the helper.
	/// </summary>
	public string AutomationId => AutomationToken != null 
		? AutomationIdHelper.GetAutomationIdForMenuButton(AutomationToken, AutomationTokenParams) 
		: Token != null
			? AutomationIdHelper.GetAutomationIdForMenuButton(Token, AutomationTokenParams)
			: AutomationIdHelper.GetAutomationIdForMenuButton(DynamicToken?.Compile().Invoke(), AutomationTokenParams);
}

/*
 * Menu item that gathers commands into named groups, each with a header token and a list of
 * token–command pairs, and exposes an automation id. AddGroup is the path for filling Groups. It
 * copies the supplied items once and drops groups that turn out empty. Automation properties
 * notify both themselves and the derived AutomationId.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.Classes.Menu;

public class NorrorelMenuGroupedActionButton : NorrorelMenuItem, IHasAutomationId
{
	private NorrorelTranslateToken automationToken;
	private List<NorrorelTranslateToken> automationTokenParams;

	/// <summary>
	/// Get-only, but the list itself is mutable. Adding or removing groups raises no
	/// PropertyChanged.
	/// </summary>
	public List<NorrorelMenuGroupedActionButton.ButtonGroup> Groups { get; } = new List<NorrorelMenuGroupedActionButton.ButtonGroup>();

	public NorrorelMenuGroupedActionButton(NorrorelTranslateToken displayToken, NorrorelImage image = null) : base(displayToken, image)
	{
	}

	public void AddGroup(
		NorrorelTranslateToken header,
		string groupName,
		IEnumerable<(NorrorelTranslateToken Token, System.Windows.Input.ICommand Command)> items)
	{
		// Materialises the sequence once, so a lazy query is enumerated a single time. The group
		// owns this copy, not the caller's sequence.
		var itemList = items.ToList();
		if (!itemList.Any()) return; // skip empty groups
		// Header and groupName are stored unchecked, and duplicate group names are accepted.
		Groups.Add(new ButtonGroup(header, groupName, itemList));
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
			if (Equals(automationTokenParams, value)) return;

			automationTokenParams = value;
			OnPropertyChanged(nameof(AutomationId));
			OnPropertyChanged(nameof(AutomationTokenParams));
		}
	}

	/// <summary>
	/// Same precedence as the other menu buttons: explicit automation token, then Token, then the
	/// compiled DynamicToken result.
	/// </summary>
	public string AutomationId => AutomationToken != null
		? AutomationIdHelper.GetAutomationIdForMenuButton(AutomationToken, AutomationTokenParams)
		: Token != null
			? AutomationIdHelper.GetAutomationIdForMenuButton(Token, AutomationTokenParams)
			: AutomationIdHelper.GetAutomationIdForMenuButton(DynamicToken?.Compile().Invoke(), AutomationTokenParams);

	/// <summary>
	/// Immutable holder for one group. Items keeps the exact list passed in, so later edits to that
	/// list show through.
	/// </summary>
	public class ButtonGroup
	{
		public NorrorelTranslateToken Header { get; }

		public string GroupName { get; }

		public List<(NorrorelTranslateToken Token, System.Windows.Input.ICommand Command)> Items { get; }

		public ButtonGroup(
			NorrorelTranslateToken header,
			string groupName,
			List<(NorrorelTranslateToken Token, System.Windows.Input.ICommand Command)> items)
		{
			Header = header;
			GroupName = groupName;
			Items = items;
		}
	}
}

/*
 * Configures a DevExpress lookup editor from a menu item. The constructor copies the value and
 * display members, the bottom margin and the grid-context expression from the item, and it turns
 * on incremental filtering, auto-complete and an immediate popup. CreateEditor builds a
 * NorrorelLookUpEditControl with that bottom margin and binds its GridContext one-way to the
 * stored expression. On initialization, a "..." button wired to SelectFromListCommand is added to
 * the editor's buttons.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelLookUpEditSettings : LookUpEditSettings
{
	public static readonly DependencyProperty SelectFromListCommandProperty = DependencyProperty.Register("SelectFromListCommand", typeof(ICommand), typeof(NorrorelLookUpEditSettings), new PropertyMetadata(null));

	private readonly Expression<Func<INorrorelGridContext>> _gridContext;
	private readonly int _bottomMargin;

	public NorrorelLookUpEditSettings(NorrorelMenuLookupEdit menuItem)
	{
		NullText = "Type to open popup and filter...";
		IncrementalFiltering = true;
		ImmediatePopup = true;
		AutoComplete = true;
		ValueMember = menuItem.ValueMember;
		DisplayMember = menuItem.DisplayMember;
		IsPopupAutoWidth = true;
		_gridContext = menuItem.GridContext;
		_bottomMargin = menuItem.BottomMargin;
	}

	public override IBaseEdit CreateEditor(bool assignEditorSettings, IDefaultEditorViewInfo defaultViewInfo, EditorOptimizationMode optimizationMode)
	{
		NorrorelLookUpEditControl editor = new NorrorelLookUpEditControl() { Margin = new Thickness(0, 0, 0, _bottomMargin) };
		editor.BindTo(NorrorelLookUpEditControl.GridContextProperty, _gridContext, BindingMode.OneWay);

		return editor;
	}

	public ICommand SelectFromListCommand
	{
		get => (ICommand)GetValue(SelectFromListCommandProperty);
		set => SetValue(SelectFromListCommandProperty, value);
	}
	
	protected override void OnInitialized(EventArgs e)
	{
		base.OnInitialized(e);

		selectFromList.Content = "...";
		// The command value is copied once at this point. SelectFromListCommand must therefore be
		// set before initialization, because later assignments do not reach the button.
		selectFromList.Command = SelectFromListCommand;

		Buttons.Add(selectFromList);
	}

	/// <summary>
	/// The field initializer runs before the constructor, so the button already exists when
	/// OnInitialized runs.
	/// </summary>
	private readonly ButtonInfo selectFromList = new ButtonInfo();
}

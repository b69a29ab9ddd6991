/*
 * Builds ribbon buttons for a view model. Each button pairs a translated label and image with a
 * command made through the injected ICommandBuilder. CreateRibbonItems checks which capability
 * interfaces the view model implements and calls the matching Create*Button methods, so those
 * checks decide which buttons appear and in what order. Each Create*Button method wires an execute
 * action and an enablement check to the view model's own methods and Can* properties, adds a
 * keyboard shortcut, and passes the optional access expression and priority through to the button.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Ribbon;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.ViewModels.Builders
{
	public class ButtonBuilder : IButtonBuilder
	{
		/// <summary>
		/// Supplies every command; it is set once by the constructor and shared by all buttons this
		/// builder creates.
		/// </summary>
		private ICommandBuilder CommandBuilder { get; set; }

		public ButtonBuilder(ICommandBuilder commandBuilder)
		{
			this.CommandBuilder = commandBuilder;
		}

        /// <summary>
        /// Buttons are added in a fixed order: save and close, save, close, new, delete, edit,
        /// copy, refresh. A view model that implements several interfaces gets one button for each,
        /// and none of these calls passes an access expression or priority, so the defaults apply.
        /// </summary>
        public NorrorelRibbonItemCollection CreateRibbonItems(INorrorelViewModel vm)
        {
            NorrorelRibbonPage norrorelRibbonPage = new NorrorelRibbonPage(NorrorelTranslateToken.Ribbon_Page_Home);
            NorrorelRibbonGroup crudButtonGroup = new NorrorelRibbonGroup(NorrorelTranslateToken.Ribbon_Group_Actions);
            // ICannotCloseViaRibbon suppresses both buttons that would close the view, even when
            // the close capability is implemented.
            if ((vm is ICanSaveAndClose canSaveAndClose) && !(vm is ICannotCloseViaRibbon))
            {
                crudButtonGroup.Add(CreateSaveCloseButton(canSaveAndClose));
            }
            if (vm is ICanSave canSave)
            {
                crudButtonGroup.Add(CreateSaveButton(canSave));
            }
            if ((vm is ICanClose canClose) && !(vm is ICannotCloseViaRibbon))
            {
                // The close button is built from vm itself, because closing uses TryCloseAsync
                // from INorrorelViewModel rather than a member of ICanClose.
                crudButtonGroup.Add(CreateCloseButton(vm));
            }
            if (vm is ICanCreateNew canCreatöeNew)
            {
                crudButtonGroup.Add(CreateNewButton(canCreatöeNew));
            }
            if (vm is ICanDelete canDelete)
            {
                crudButtonGroup.Add(CreateDeleteButton(canDelete));
            }
            if (vm is ICanEdit canEdit)
            {
                crudButtonGroup.Add(CreateEditbutton(canEdit));
            }
            if (vm is ICanCopy copy)
            {
                crudButtonGroup.Add(CreateCopyButton(copy));
            }
            if (vm is ICanRefreshData refresh)
            {
                crudButtonGroup.Add(CreateRefreshButton(refresh));
            }

            NorrorelRibbonGroup windowButtonGroup = new NorrorelRibbonGroup(NorrorelTranslateToken.Ribbon_Group_Window);
            // Groups without items are left off the page, so a view model with no capability
            // interfaces yields a Home page with no groups.
            if (crudButtonGroup.Items.Any())
            {
                norrorelRibbonPage.Add(crudButtonGroup);
            }
            if (windowButtonGroup.Items.Any())
            {
                norrorelRibbonPage.Add(windowButtonGroup);
            }
            // The collection carries the view model's image alongside the single Home page.
            return new NorrorelRibbonItemCollection(norrorelRibbonPage)
            {
                Image = vm.Image
            };
        }

        public NorrorelMenuButton CreateRefreshButton(ICanRefreshData vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			// The enablement check reads vm.CanRefreshData each time the command asks, so the
			// button follows the view model's current state rather than a snapshot; F2 triggers it
			// with no modifier.
			ICommand command = CommandBuilder.CreateAsync(async delegate (object o)
			{
				await vm.RefreshData();
			}, (object o) => vm.CanRefreshData, Key.F2, ModifierKeys.None, true);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_Refresh, NorrorelImage.Refresh, command, hasAccess, priority);
		}

		public NorrorelMenuButton CreateCopyButton(ICanCopy vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			ICommand command = CommandBuilder.CreateAsync(async delegate (object o)
			{
				await vm.Copy();
			}, (object o) => vm.CanCopy, Key.C, ModifierKeys.Control, true);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_Copy, NorrorelImage.Copy, command, hasAccess, priority);
		}

		public NorrorelMenuButton CreateEditbutton(ICanEdit vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			// Plain Enter triggers edit, while CreateViewModeButton uses Ctrl+Enter, so the two
			// shortcuts differ on one view.
			ICommand command = CommandBuilder.CreateAsync(async delegate (object o)
			{
				await vm.Edit();
			}, (object o) => vm.CanEdit, Key.Enter, ModifierKeys.None, true);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_Edit, NorrorelImage.Edit, command, hasAccess, priority);
		}

		public NorrorelMenuButton CreateDeleteButton(ICanDelete vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			ICommand command = CommandBuilder.CreateAsync(async delegate (object o)
			{
				await vm.Delete();
			}, (object o) => vm.CanDelete, Key.Delete, ModifierKeys.None, true);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_Delete, NorrorelImage.Delete, command, hasAccess, priority);
		}

		/// <summary>
		/// possibleSubtypes decides the button's shape: null, empty or one entry gives a single
		/// button, and two or more give a dropdown.
		/// </summary>
		public NorrorelMenuButton CreateNewButton(ICanCreateNew vm, List<NorrorelDomainSubType> possibleSubtypes = null, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			if (possibleSubtypes.IsNullOrEmpty() || (possibleSubtypes.Count == 1))
			{
				// With exactly one subtype, that subtype is passed to CreateNew; for a null or
				// empty list, the call gets null.
				NorrorelDomainSubType subType = possibleSubtypes?.Count == 1 ? possibleSubtypes[0] : null;

                ICommand helpCommand = CommandBuilder.CreateAsync(async (o) =>
                {
                    await vm.CreateNew(subType);
                }, (o) => vm.CanCreateNew, Key.N, ModifierKeys.Control, true);
                return new NorrorelMenuButton(NorrorelTranslateToken.Button_CreateNew, NorrorelImage.CreateNew, helpCommand, hasAccess, priority);
			}
			// The dropdown's own command has no execute action, so only its children create
			// anything; its enablement still follows CanCreateNew.
			ICommand command = CommandBuilder.Create(null, (o) => vm.CanCreateNew);
			NorrorelMenuButton createButton = new NorrorelMenuButton(NorrorelTranslateToken.Button_CreateNew, NorrorelImage.CreateNew, command, hasAccess, priority)
			{
				Type = NorrorelMenuButton.ButtonType.Dropdown
			};
			// For example, three subtypes yield a dropdown with three child buttons, each labelled
			// and imaged from its own subtype.
			foreach (NorrorelDomainSubType norrorelDomainType in possibleSubtypes)
			{
				NorrorelDomainSubType subtype = norrorelDomainType;
                // Each child command captures its own subtype and, unlike the single-button form,
                // registers no keyboard shortcut.
                ICommand helpCommand2 = CommandBuilder.CreateAsync(async (o) =>
                {
                    await vm.CreateNew(subtype);
                }, (o) => vm.CanCreateNew);
                createButton.Add(new NorrorelMenuButton(subtype.TranslateToken, subtype.Image, helpCommand2, hasAccess, false));
			}
			return createButton;
		}

		public NorrorelMenuButton CreateSaveCloseButton(ICanSaveAndClose vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			// The save-and-close button is enabled by CanSave rather than a separate property, and
			// uses Ctrl+W.
			ICommand command = CommandBuilder.CreateAsync((o) => vm.SaveAndClose(), (o) => vm.CanSave, Key.W, ModifierKeys.Control);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_SaveAndClose, NorrorelImage.SaveAndClose, command, hasAccess, priority);
		}

		public NorrorelMenuButton CreateSaveOpenButton(ICanSaveAndClose vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			ICommand command = CommandBuilder.CreateAsync((o) => vm.SaveAndClose(), (o) => vm.CanSave, Key.W, ModifierKeys.Control);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_SaveAndOpen, NorrorelImage.SaveAndOpen, command, hasAccess, priority);
		}

		public NorrorelMenuButton CreateCloseButton(INorrorelViewModel vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			// Passes null as the enablement check, so unlike the other buttons its availability
			// does not follow a Can* property.
			ICommand command = CommandBuilder.CreateAsync((o) => vm.TryCloseAsync(), null, Key.F4, ModifierKeys.Control);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_Close, NorrorelImage.Close, command, hasAccess, priority);
		}

		public NorrorelMenuButton CreateSaveButton(ICanSave vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			ICommand command = CommandBuilder.CreateAsync((o) => vm.Save(), (o) => vm.CanSave, Key.S, ModifierKeys.Control);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_Save, NorrorelImage.Save, command, hasAccess, priority);
		}

		public NorrorelMenuButton CreateSaveAsButton(ICanSaveAs vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			// Save as uses F11 with no modifier, which leaves Ctrl+S to the plain save button.
			ICommand command = CommandBuilder.CreateAsync(async delegate (object o)
			{
				await vm.SaveAs();
			}, (object o) => vm.CanSaveAs, Key.F11, ModifierKeys.None);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_SaveAs, NorrorelImage.SaveAs, command, hasAccess, priority);
		}

		public NorrorelMenuButton CreateViewModeButton(ICanOpenViewMode vm, Expression<Func<bool>> hasAccess = null, int priority = 0)
		{
			Ensure.NotNull(vm, "vm != null");
			ICommand command = CommandBuilder.CreateAsync(async delegate (object o)
			{
				await vm.OpenViewMode();
			}, (object o) => vm.CanOpenViewMode, Key.Enter, ModifierKeys.Control);
			return new NorrorelMenuButton(NorrorelTranslateToken.Button_View, NorrorelImage.View, command, hasAccess, priority);
		}
	}
}

/*
 * Edits an origin/percentage split in a dialog, working on a clone of the caller's collection and
 * writing back only when confirmed. The grid binds an origin lookup column and a percentage column
 * to EditOriginValues. Origins are added through the plus flyout, which skips IDs already present,
 * and removed through the context menu or the Delete key after a Yes/No prompt. OK runs Confirm,
 * which rejects a non-empty set that is not 100 percent, drops empty entries, overwrites the
 * caller's collection in place, and then closes with true. Cancel does not write back and closes
 * with false.
 */
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    public class OriginValuesEditControlViewModel : ViewModelBase, ICanCancel, ICanConfirm, IDialog
    {
        public override NorrorelTranslateToken DisplayToken { get; }
        public override NorrorelImage Image => BestmixImage.Origin;

        private NorrorelMenuItemCollection _buttons;
        private NorrorelGridContext<OriginValue> _gridContext;
        /// <summary>
        /// Starts as an empty collection so the grid still has items when the original is empty and
        /// no clone is made.
        /// </summary>
        private OriginValueCollection _editOriginValues = new OriginValueCollection();

        /// <summary>
        /// This is the collection passed in by the caller, and Confirm overwrites its contents in
        /// place rather than replacing the reference.
        /// </summary>
        private OriginValueCollection _originalOriginValues;
        /// <summary>
        /// Set to true by a successful Confirm and by closing through OK; set to false by a failed
        /// validation and by Cancel.
        /// </summary>
        private bool _dialogResult;

        public List<DialogButton> DialogButtons { get; } = new();

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set => Set(ref _buttons, value);
        }

        public NorrorelGridContext<OriginValue> GridContext
        {
            get => _gridContext;
            set => Set(ref _gridContext, value);
        }

        public OriginValueCollection EditOriginValues
        {
            get => _editOriginValues;
            set => Set(ref _editOriginValues, value);
        }

        public OriginValueCollection OriginalOriginValues
        {
            get => _originalOriginValues;
            set => Set(ref _originalOriginValues, value);
        }

        public bool DialogResult
        {
            get => _dialogResult;
            set => Set(ref _dialogResult, value);
        }

        private bool _isResizable = true;

        public bool IsResizable
        {
            get => _isResizable;
            set => Set(ref _isResizable, value);
        }

        /// <summary>
        /// Assigned in the constructor to store the result and then close the view with
        /// TryCloseAsync.
        /// </summary>
        public Func<bool, Task> CloseDialog
        {
            get => _closeDialog;
            set => Set(ref _closeDialog, value);
        }

        private NorrorelImage _icon = BestmixImage.Origin;
        private Func<bool, Task> _closeDialog;

        public NorrorelImage Icon
        {
            get => _icon;
            set => Set(ref _icon, value);
        }

        public WindowUserSetting WindowUserSetting { get; }

        public override string AutomationId => AutomationIdHelper.GetAutomationIdForDialog(DisplayToken);

        public OriginValuesEditControlViewModel(NorrorelTranslateToken displayToken, OriginValueCollection originValues, bool valuesReadonly = false)
        {
            DisplayToken = displayToken;
            OriginalOriginValues = originValues;
            
            // Cloning happens only when there are entries; otherwise the empty collection from the
            // field initializer is kept.
            if (OriginalOriginValues.Any())
            {
                EditOriginValues = OriginalOriginValues.Clone();
            }
            
            // 800 by 600 is the default window size, used when no stored setting exists yet.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.Ingredient_OriginValuesEdit_Window, 800.0, 600.0);

            // The buttons are created before CloseDialog is assigned, which works because their
            // commands read CloseDialog only when clicked.
            DialogButtons.AddRange(CreateStandardButtons());

            CloseDialog = async b =>
            {
                DialogResult = b;
                await TryCloseAsync();
            };

            var gridContext = new NorrorelGridContext<OriginValue>();

            gridContext.AddSubEntityLookupEditFields<OriginValue, ListOrigin>(x => x.Origin);

            // The percentage column edits VisualValue with two decimals and is read-only when
            // valuesReadonly is set.
            gridContext.AddFieldNumeric(BestmixToken.Field_Percentage, x => x.VisualValue, !valuesReadonly, 2);

            // A lambda is used so the grid reads EditOriginValues at query time and sees the
            // collection even if the property is replaced.
            gridContext.DynamicItems = () => EditOriginValues;

            // The Delete key with no modifiers triggers removal, and the can-execute check returns
            // true, so RemoveOrigins itself checks whether anything is selected.
            var contextMenuItems = new NorrorelMenuItemCollection(
            [
                new NorrorelMenuButton(BestmixToken.Button_RemoveOrigins, NorrorelImage.Delete, 
                    CommandBuilder.Create(RemoveOrigins, null, Key.Delete, ModifierKeys.None), () => true)
            ]);
            
            gridContext.ContextMenuItems = contextMenuItems;
            
            GridContext = gridContext;
        }

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();

            // The plus button and its flyout are built when the view loads, not in the
            // constructor.
            Buttons = new NorrorelMenuItemCollection(
            [
                CreatePlusButton()
            ]);
        }

        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var selectControlVm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListOrigin>();

            // The selected entities from the flyout are forwarded to OriginsSelected, which adds
            // the new origins.
            selectControlVm.EntitiesSelected += async (_, args) => await OriginsSelected(args.Entities);

            return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddOrigin, selectControlVm);
        }

        private IList<DialogButton> CreateStandardButtons()
        {
            var result = new List<DialogButton>();

            // The dialog closes only when Confirm returns true, so a failed 100-percent check
            // leaves the dialog open for correction.
            var okCommand = CommandBuilder.CreateAsync(async _ =>
            {
                if (await Confirm())
                {
                    await CloseDialog(true);
                }
            },
            _ => CanConfirm);
            
            var okButton = new DialogButton(NorrorelTranslateToken.Ok, okCommand, ButtonColorStyle.Primary, false, true, true);
            
            result.Add(okButton);
            
            // Cancel runs the empty Cancel method and then closes with false, leaving the caller's
            // collection as it was before opening.
            var cancelCommand = CommandBuilder.Create(_ =>
            {
                Cancel();
                CloseDialog(false);
            },
            _ => CanCancel);
            
            var cancelButton = new DialogButton(NorrorelTranslateToken.Cancel, cancelCommand, ButtonColorStyle.Default, true, false, true);
            
            result.Add(cancelButton);

            return result;
        }

        private void RemoveOrigins()
        {
            // With no selection nothing happens; otherwise only an explicit Yes (true) removes the
            // selected rows, and No or a null result keeps them.
            if (!GridContext.SelectedItems.IsNullOrEmpty())
            {
                var result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveOrigins, BestmixToken.MsgBox_RemoveOriginsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);

                if (result == true)
                {
                    EditOriginValues.RemoveRange(GridContext.SelectedItems);
                }                
            }
        }
        
        private async Task OriginsSelected(IEnumerable<IListObject> origins)
        {
            await Task.CompletedTask;

            // The set starts with the existing IDs, and Add returns false for repeats, so
            // duplicates are skipped both against the grid and within one selection. For example,
            // existing {3} with selected [3, 5, 5] adds a single entry for 5, with only OriginId
            // set.
            var idsAlreadyUsed = new HashSet<int>(EditOriginValues.Select(v => v.OriginId));

            foreach (var origin in origins)
            {
                if (idsAlreadyUsed.Add(origin.Id))
                {
                    EditOriginValues.Add(new OriginValue
                    {
                        OriginId = origin.Id
                    });
                }
            }
        }
        
        public async Task<bool> Confirm()
        {
            await Task.CompletedTask;
            
            // An empty collection passes this check, so confirming with no origins clears the
            // caller's collection.
            if (EditOriginValues.Any() && !EditOriginValues.Is100Percent)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OriginValuesNot100Percent, BestmixToken.ErrMsg_OriginValuesNot100Percent_Title, MsgBoxButton.Ok, MsgBoxImage.Exclamation);
                
                DialogResult = false;
                
                return false;
            }

            // Entries are filtered into a new collection first, so OverwriteFrom replaces the
            // original's contents with only the non-empty values.
            var withoutEmpty = new OriginValueCollection(EditOriginValues.WithoutEmpty());
            
            OriginalOriginValues.OverwriteFrom(withoutEmpty);
            
            DialogResult = true;

            return true;
        }
        
        /// <summary>
        /// CanConfirm and CanCancel both return true, so both dialog buttons stay enabled.
        /// </summary>
        public bool CanConfirm => true;

        public void Cancel()
        {
        }

        public bool CanCancel => true;
    }
}

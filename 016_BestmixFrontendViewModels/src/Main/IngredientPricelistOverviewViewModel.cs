/*
 * Ingredient pricelist overview that opens new pricelists in edit tabs and adds a batch-processing
 * ribbon button. A customer-specific flag is raised by the customer-specific create command and
 * read by CreateNew. When the flag is not set, CreateNew sets the new entity's CustomerId foreign
 * key to -1, and it clears the flag after each creation. The current folder feeds the create
 * arguments, and features plus function permissions decide whether the batch button is visible.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.IngredientPricelists;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;


namespace Bestmix.Frontend.ViewModels.Main
{
    [UseViewFrom(typeof(OverviewViewModel<ListIngredientPricelist>))]
    public class IngredientPricelistOverviewViewModel : BestmixOverviewViewModel<ListIngredientPricelist>
    {
        private bool _isCustomerSpecific;

        /// <summary>
        /// The private setter keeps the flag under this class's control. Change notification fires
        /// only on an actual change, so repeated resets to false raise nothing.
        /// </summary>
        public bool IsCustomerSpecific
        {
            get
            {
                return _isCustomerSpecific;
            }
            private set
            {
                if (_isCustomerSpecific == value)
                {
                    return;
                }

                _isCustomerSpecific = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsCustomerSpecific)));
            }
        }

        /// <summary>
        /// The edit model is opened as a tab before its CreateNew runs, and the initial data is
        /// passed as API function arguments. Example: folder Id 7 and not customer-specific gives
        /// SetInitialFolder with 7, then SetForeignKey CustomerId -1. Folder Id -1 and
        /// customer-specific gives an empty array.
        /// </summary>
        public override async Task<IDomainObject?> CreateNew(NorrorelDomainSubType subtype)
        {
            IngredientPricelistEditViewModel createViewModel = new IngredientPricelistEditViewModel( IsCustomerSpecific, IsCustomerEnabled)
            {
                IsNewlyCreatedEntity = true
            };

            createViewModel.TabManager = TabManager;
            await TabManager.OpenTab(createViewModel, createViewModel.DomainType);

            int? currentFolder = CurrentFolder?.Id;

            // A folder id of -1 is handled like having no folder, so no initial-folder argument is
            // sent for it.
            if (currentFolder == -1)
            {
                currentFolder = null;
            }

            var args = new List<ApiFunctionWithArgument>();

            if (currentFolder != null)
            {
                args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder, new FunctionArgument().WithInt(currentFolder)));
            }

            if (!IsCustomerSpecific)
            {
                args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new() { String = "CustomerId", Int = -1 }));
            }

            await createViewModel.CreateNew(args.ToArray());

            // Clears the flag so that a later ordinary create is not treated as customer-specific;
            // whatever raised it affects only this creation.
            IsCustomerSpecific = false;

            return createViewModel.Entity;
        }

        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            var items = await base.CreateGroupedButtons();
            // The button goes into group 30 and can always execute. It is shown only when both the
            // batch-processing feature and the pricelist batch-processing function permission are
            // present, checked once when the buttons are built.
            items.AddToSpecificGroup(30,
                new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing, CommandBuilder.Create(BatchProcessing),
                        () => true)
                    .WithIsVisible(Permissions.HasFeature((NorrorelFeature)BestmixFeature.BatchProcessing) && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_BatchProcessing)));


            return items;
        }

        /// <summary>
        /// Raises the flag before the base command runs, so a CreateNew reached from it sees
        /// customer-specific mode.
        /// </summary>
        protected override async Task CreateNewCustomerSpecificCommand()
        {
            IsCustomerSpecific = true;
            await base.CreateNewCustomerSpecificCommand();
        }

        /// <summary>
        /// Warns and returns false when nothing is selected or when more than one list object is
        /// selected. It passes only with a selected item and at most one selected list object.
        /// </summary>
        private bool CheckSelected()
        {
            if (SelectedItem == null)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoIngredientPricelistSelected,
                    BestmixToken.MsgBox_TitleWarning, MsgBoxButton.OK, MsgBoxImage.Warning);
                return false;
            }

            if (GetSelectedListObjects().Count > 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MultipleIngredientPricelistsSelected,
                    BestmixToken.MsgBox_TitleWarning, MsgBoxButton.OK, MsgBoxImage.Warning);
                return false;
            }

            return true;
        }

        private void BatchProcessing()
        {
            // Only the selected items the user may update are passed to the batch dialog, together
            // with this overview as its owner.
            var dialog = new SelectBatchProcessingViewModel<ListIngredientPricelist>(GetSelectedItemsWithUpdatePermission(), this);
            DialogProvider.ShowDialog(dialog, this);
        }


    }
}

/*
 * Lets the user tick which alternative sets belong to a declaration set, then saves only what
 * changed. On initialization it loads every alternative set from the API into rows. It ticks the
 * rows whose ids appear in the declaration set's stored id collection, then builds a checkbox grid
 * over that same row collection. Confirm compares the ticked rows with the stored ids and asks for
 * confirmation when any set would be removed. It then sends the added and removed ids in one API
 * function call and runs the recreate callback.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.AlternativeSets;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// ViewModel for managing alternative sets within a declaration set.
    /// </summary>
    public class ManageAlternativeSetsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private DeclarationSet _parentEntity;
        private INorrorelGridContext _alternativeSetGridContext;
        /// <summary>
        /// Baseline ids taken from the parent at construction; Confirm diffs the grid's ticks
        /// against this snapshot, not against the parent's current state.
        /// </summary>
        private EntityIdBlobCollection _alternativeSetsWithinDeclarationSet;

        /// <summary>
        /// Gets or sets the parent declaration set entity.
        /// </summary>
        protected DeclarationSet ParentEntity
        {
            get => _parentEntity;
            set
            {
                if (Equals(_parentEntity, value))
                    return;

                _parentEntity = value;
                OnPropertyChanged(nameof(ParentEntity));
            }
        }

        /// <summary>
        /// Gets the action to recreate the declaration set view model.
        /// </summary>
        private Action RecreateAction { get; }

        /// <inheritdoc />
        public override NorrorelImage Image => BestmixImage.AlternativeSet;

        /// <inheritdoc />
        public override NorrorelTranslateToken DisplayToken { get; }

        /// <summary>
        /// Gets the grid context for displaying alternative sets.
        /// </summary>
        public INorrorelGridContext AlternativeSetGridContext
        {
            get => _alternativeSetGridContext;
            set
            {
                if (Equals(_alternativeSetGridContext, value))
                    return;

                _alternativeSetGridContext = value;
                OnPropertyChanged(nameof(AlternativeSetGridContext));
            }
        }

        /// <summary>
        /// Gets or sets the collection of alternative set IDs currently within the declaration set.
        /// </summary>
        private EntityIdBlobCollection AlternativeSetsWithinDeclarationSet
        {
            get => _alternativeSetsWithinDeclarationSet;
            set
            {
                if (Equals(_alternativeSetsWithinDeclarationSet, value))
                    return;

                _alternativeSetsWithinDeclarationSet = value;
                OnPropertyChanged(nameof(AlternativeSetsWithinDeclarationSet));
            }
        }

        /// <summary>
        /// Gets the observable collection of all alternative sets.
        /// </summary>
        private NorrorelObservableCollection<AlternativeSetRow> AllAlternativeSets { get; } = new NorrorelObservableCollection<AlternativeSetRow>();

        public ManageAlternativeSetsViewModel(DeclarationSet parentEntity, NorrorelTranslateToken displayToken, Action recreate)
        {
            ParentEntity = parentEntity;
            RecreateAction = recreate;
            // Captured once here, so later changes to the parent's collection are not reflected in
            // this dialog.
            AlternativeSetsWithinDeclarationSet = ParentEntity?.AvailableAlternativeSets;
            // The dialog's window setting is looked up under its own key, with 600 and 550 as the
            // default size.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.ManageAlternativeSets_Dialog, 600d, 550d);

            DisplayToken = displayToken;

            UseModernStyle = false;
        }

        /// <summary>
        /// Gets all alternative sets from the API and adds them to the AllAlternativeSets collection.
        /// </summary>
        public async Task GetAllAlternativeSets()
        {
            var allAlternativeSets = await ApiClient.GetListObjects<ListAlternativeSet>();
            // Rows are appended to the existing collection, so each call adds another set of rows
            // rather than replacing them.
            AllAlternativeSets.AddRange(allAlternativeSets.Select(x => new AlternativeSetRow(x)));
        }

        /// <inheritdoc />
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Loading must finish before marking and grid building, because both read the filled
            // row collection.
            await GetAllAlternativeSets();

            MarkAlternativeSetsAsChecked();
            BuildAlternativeSetsContext();
        }

        /// <summary>
        /// Builds the grid context for the alternative sets grid.
        /// </summary>
        public void BuildAlternativeSetsContext()
        {
            var ctx = new NorrorelGridContext<AlternativeSetRow>();

            // Ticking the header checkbox writes the same value to IsSelected on every grid item.
            ctx.AddFieldCheckBox(BestmixToken.Field_Available, x => x.IsSelected, true)
               .WithShowHeaderCheckBox(true)
               .WithHeaderCheckboxChanged(value =>
                   ctx.Items.ForEach(x => x.IsSelected = value)
               )
               .WithWidthInPixels(100);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
               .WithIsVisible(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder);

            // The grid shares the row objects that Confirm reads, so ticks made in the grid are
            // what Confirm sees.
            ctx.Items = AllAlternativeSets;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeclarationSet_Edit_AlternativeSets);

            AlternativeSetGridContext = ctx;
        }

        /// <summary>
        /// Marks all alternative sets that are currently within the declaration set as checked.
        /// </summary>
        public void MarkAlternativeSetsAsChecked()
        {
            foreach (var entity in AllAlternativeSets)
            {
                // Membership is decided by id only; rows whose id is not stored are left as they
                // are, not cleared.
                if (AlternativeSetsWithinDeclarationSet.EntityIds.Contains(entity.Id))
                    entity.IsSelected = true;
            }
        }

        /// <inheritdoc />
        public override async Task<bool> Confirm()
        {
            var addedAlternativeSets = new List<int>();
            var removedAlternativeSets = new List<int>();

            // Example: stored ids {1,2,3}, loaded rows 1 to 4, ticked rows {2,4}; the loops below
            // give added {4} and removed {1,3}.
            var updatedSelectedAlternativeSets = AllAlternativeSets.Where(x => x.IsSelected).ToList();

            //Identify all alternative sets that are selected in the grid but not currently in the
            //declaration set
            foreach (var alternativeSet in updatedSelectedAlternativeSets)
            {
                if (!AlternativeSetsWithinDeclarationSet.EntityIds.Any(x => x == alternativeSet.Id))
                    addedAlternativeSets.Add(alternativeSet.Id);
            }

            //Identify all alternative sets that are currently in the declaration set but not selected
            //in the grid
            foreach (var alternativeSet in AlternativeSetsWithinDeclarationSet.EntityIds)
            {
                // Stored ids with no loaded row are never counted as removed, so sets the list
                // call did not return stay attached.
                if (AllAlternativeSets.Select(x => x.Id).Contains(alternativeSet) &&
                    !updatedSelectedAlternativeSets.Any(x => x.Id == alternativeSet))
                    removedAlternativeSets.Add(alternativeSet);
            }

            // The warning appears only when something would be removed; pure additions go through
            // without a prompt.
            if (removedAlternativeSets.Any())
            {
                var result = DialogProvider.ShowMessageBox(
                                        this,
                                        BestmixToken.MsgBox_AlternativeSetsChanges_Default,
                                        BestmixToken.MsgBox_AlternativeSetsTitle,
                                        MsgBoxButton.OKCancel,
                                        MsgBoxImage.Warning);

                // Cancelling returns false before any API call, so nothing is saved.
                if (!result.Value)
                    return false;
            }
           
            // With no differences there is no API call and no recreate, but Confirm still returns
            // true.
            if (addedAlternativeSets.Any() || removedAlternativeSets.Any())
            {
                var arg = new AlternativeSetsArg(addedAlternativeSets, removedAlternativeSets);
                await ExecuteFunction(ApiFunction.SetAlternativeSetForDeclarationSet, ParentEntity, arg);
                
                // Runs only after the awaited function call has completed, so the rebuilt view
                // sees the saved state.
                RecreateAction();
            }

            return true;
        }
    }
}

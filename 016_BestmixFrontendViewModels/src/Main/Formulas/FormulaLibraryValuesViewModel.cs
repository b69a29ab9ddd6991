/*
 * Hosts the library values editor as one part of a formula edit screen. OnInitialized creates the
 * inner LibraryValuesViewModel from the current Entity, the grid key and the origin passed to the
 * constructor. It also loads the splitter setting, then awaits the inner model's Initialize. Once
 * created, the inner model is kept on later OnInitialized calls. OnAfterEntityRefresh hands the
 * refreshed Entity to it, and does nothing until it exists.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract class FormulaLibraryValuesViewModel<TFormula>
        : FormulaEditViewModelPartBase<TFormula> where TFormula : Formula, IHasLibraryValues
    {
        // Fields
        private readonly LibraryValuesViewModel.ViewModelOrigin _viewModelOrigin;
        /// <summary>
        /// Stays null until the first OnInitialized, which is how that method tells whether setup
        /// has already run.
        /// </summary>
        private LibraryValuesViewModel? _libraryValuesViewModel;
        private NorrorelUserSettingKey _libraryValuesGridCtxKey;
        private IControlUserSetting? _formulaLibraryValuesContentGridSplitter;

        // Properties
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Library;
        public LibraryValuesViewModel? LibraryValuesViewModel
        {
            get => _libraryValuesViewModel;
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same instance
                // again triggers no view updates.
                if (Equals(_libraryValuesViewModel, value))
                    return;

                _libraryValuesViewModel = value;
                OnPropertyChanged();
            }
        }

        public NorrorelUserSettingKey LibraryValuesGridCtxKey
        {
            get => _libraryValuesGridCtxKey;
            set
            {
                if (Equals(_libraryValuesGridCtxKey, value))
                    return;

                _libraryValuesGridCtxKey = value;
                OnPropertyChanged();
            }
        }

        public IControlUserSetting? FormulaLibraryValuesContentGridSplitter
        {
            get => _formulaLibraryValuesContentGridSplitter;
            set
            {
                if (Equals(_formulaLibraryValuesContentGridSplitter, value))
                    return;

                _formulaLibraryValuesContentGridSplitter = value;
                OnPropertyChanged();
            }
        }

        // Constructors
        public FormulaLibraryValuesViewModel(NorrorelUserSettingKey libraryValuesGridCtxKey, LibraryValuesViewModel.ViewModelOrigin viewModelOrigin)
        {
            // Set through the property rather than the field, so a change notification is raised
            // during construction.
            LibraryValuesGridCtxKey = libraryValuesGridCtxKey;
            _viewModelOrigin = viewModelOrigin;
        }

        // Methods
        public override async Task OnInitialized()
        {
            // Guards against building a second inner model and losing the state of the first when
            // OnInitialized runs again.
            if (LibraryValuesViewModel == null)
            {
                LibraryValuesViewModel = new(Entity, LibraryValuesGridCtxKey, _viewModelOrigin);
                FormulaLibraryValuesContentGridSplitter = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_FormulaLibraryValuesContentGridSplitter);

                // Awaited only after both properties are assigned, so the view can bind to the
                // inner model before its data has loaded.
                await LibraryValuesViewModel.Initialize();
            }
        }

        protected override Task OnAfterEntityRefresh()
        {
            // The inner model is given the current Entity here because the refresh may have
            // replaced the instance it was created with.
            if (LibraryValuesViewModel != null)
                return LibraryValuesViewModel.OnAfterEntityRefresh(Entity);

            return Task.CompletedTask;
        }
    }
}

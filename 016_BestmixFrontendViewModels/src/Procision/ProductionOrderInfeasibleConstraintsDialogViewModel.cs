/*
 * Shows a dialog that lists the infeasible constraints of formulas in a grid, with a single Close
 * button. The constructor stores the title, image, user setting key and a close callback. The rows
 * are set through ProductionOrderInfeasibleConstraintRows and are not passed to the constructor.
 * OnInitialized builds the button list and then the grid, which reads its rows through a delegate
 * on that property. When the dialog is deactivated with close set to true, the callback runs once
 * and is then cleared before the base deactivation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Procision
{
    public class ProductionOrderInfeasibleConstraintsDialogViewModel :
        DialogViewModelBase, ICanConfirm
    {
        /// <summary>
        /// Rows shown in the grid; the grid reads this property through DynamicItems instead of
        /// holding its own copy.
        /// </summary>
        private List<FormulaInfeasibleConstraintRow>
            _productionOrderInfeasibleConstraintRows;

        /// <summary>
        /// Action supplied by the caller, run when the dialog closes and then set to null.
        /// </summary>
        private Action _closeCallback;
        private List<DialogButton> _dialogButtons;
        private NorrorelGridContext<FormulaInfeasibleConstraintRow> _productionOrderInfeasibleConstraintsContext;

        private readonly NorrorelUserSettingKey _userSettingsKey;

        public List<FormulaInfeasibleConstraintRow>
            ProductionOrderInfeasibleConstraintRows
        {
            get => _productionOrderInfeasibleConstraintRows;
            set
            {
                if (Equals(
                        _productionOrderInfeasibleConstraintRows,
                        value))
                {
                    return;
                }

                _productionOrderInfeasibleConstraintRows = value;
                OnPropertyChanged(() =>
                    ProductionOrderInfeasibleConstraintRows);
            }
        }

        public Action CloseCallback
        {
            get => _closeCallback;
            // The setter is private, so the callback can only be replaced from inside this class,
            // for example when it is cleared after running.
            private set
            {
                if (Equals(_closeCallback, value))
                {
                    return;
                }

                _closeCallback = value;
                OnPropertyChanged(() => CloseCallback);
            }
        }

        public List<DialogButton> DialogButtons
        {
            get => _dialogButtons;
            set
            {
                if (Equals(_dialogButtons, value))
                {
                    return;
                }

                _dialogButtons = value;
                OnPropertyChanged(() => DialogButtons);
            }
        }

        public NorrorelGridContext<FormulaInfeasibleConstraintRow>
            ProductionOrderInfeasibleConstraintsContext
        {
            get => _productionOrderInfeasibleConstraintsContext;
            set
            {
                if (Equals(
                        _productionOrderInfeasibleConstraintsContext,
                        value))
                {
                    return;
                }

                _productionOrderInfeasibleConstraintsContext = value;
                OnPropertyChanged(() =>
                    ProductionOrderInfeasibleConstraintsContext);
            }
        }

        /// <summary>
        /// Image given to the constructor; Image returns it.
        /// </summary>
        public NorrorelImage DialogImage { get; }

        public override NorrorelTranslateToken DisplayToken { get; }

        public override NorrorelImage Image => DialogImage;

        public ProductionOrderInfeasibleConstraintsDialogViewModel(
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey userSettingsKey,
            NorrorelImage dialogImage,
            Action closeCallback)
        {
            _userSettingsKey = userSettingsKey;
            DisplayToken = displayToken;
            UseModernStyle = false;
            DialogImage = dialogImage;
            // This goes through the property setter, so it raises a change notification even
            // during construction.
            CloseCallback = closeCallback;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Buttons are created before the grid, after base initialization.
            DialogButtons = CreateButtons();
            ProductionOrderInfeasibleConstraintsContext =
                CreateProductionOrderMessagesContext();
        }

        private NorrorelGridContext<FormulaInfeasibleConstraintRow>
            CreateProductionOrderMessagesContext()
        {
            var applicationsSettings = new ApplicationSettings(ClientContext);

            var fieldGridContext =
                new NorrorelGridContext<FormulaInfeasibleConstraintRow>();
            // The first column shows the SubOptimal flag of each row as a check box.
            fieldGridContext.AddFieldCheckBox(
                BestmixToken.Field_SubOptimal,
                x => x.SubOptimal,
                true);

            // The Code and Description columns cast Formula to IListObjectWithCodeDesc, so each
            // row's Formula must implement that interface, or the cast throws InvalidCastException
            // when the cell value is read.
            fieldGridContext.AddFieldText(
                NorrorelTranslateToken.Field_Code,
                x => ((IListObjectWithCodeDesc)x.Formula).Code);

            fieldGridContext.AddFieldLabel(
                NorrorelTranslateToken.Field_Description,
                x => ((IListObjectWithCodeDesc)x.Formula).DescriptionText);

            fieldGridContext.AddFieldLabel(
                NorrorelTranslateToken.Field_ExtendedDescription,
                x => ((IListObjectWithCodeDesc)x.Formula).ExtendedDescriptionText).WithIsVisible(false);


            // The Site and Customer columns cast Formula to IHasSite and IHasCustomer and read the
            // description or its fallback text from the result.
            fieldGridContext.AddFieldLabel(
                BestmixToken.Field_Site,
                x => ((IHasSite)x.Formula).Site.DescriptionOrNoDescription);

            fieldGridContext.AddFieldLabel(
                BestmixToken.Field_Customer,
                x => ((IHasCustomer)x.Formula).Customer.DescriptionOrNoDescription);

            fieldGridContext.AddFieldNumericInt(
                NorrorelTranslateToken.Field_Version,
                x => x.Version);

            // Shows the translated text of the constraint token, followed by the detail text in
            // the next column.
            fieldGridContext.AddFieldLabel(
                BestmixToken.Field_Constraint,
                x => x.Constraint.TokenTranslatedValue);

            fieldGridContext.AddFieldLabel(
                BestmixToken.Field_ConstraintDetailInfo,
                x => x.ConstraintDetailInfo);
            
            // The delegate returns whatever list the property holds when it is called, so rows
            // assigned after initialization are the ones it returns.
            fieldGridContext.DynamicItems =
                () => ProductionOrderInfeasibleConstraintRows;
            
            // Column settings are loaded or created under the key given to the constructor.
            fieldGridContext.UserSettings = UserSettingsService.Controls
                .GetOrCreateUserSetting(_userSettingsKey);
            return fieldGridContext;
        }

        /// <summary>
        /// The dialog has one button, Close, which asks the dialog to close asynchronously.
        /// </summary>
        private List<DialogButton> CreateButtons()
        {
            return new List<DialogButton>()
            {
                new(
                    NorrorelTranslateToken.Button_Close,
                    CommandBuilder.CreateAsync(
                        _ => TryCloseAsync()))
            };
        }

        public override async Task OnDeactivated(bool close)
        {
            // The callback only runs on a real close, and clearing it afterwards stops a later
            // close from running it a second time.
            if (close)
            {
                CloseCallback?.Invoke();
                CloseCallback = null;
            }

            // Base deactivation runs after the callback has been handled.
            await base.OnDeactivated(close);
        }
    }
}

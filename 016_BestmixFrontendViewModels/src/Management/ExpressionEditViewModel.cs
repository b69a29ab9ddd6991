/*
 * Backs the editor for a single Expression record: it holds the expression text, runs the
 * validator on it and keeps the resulting error token, and can run the expression against a sample
 * code to show the result. Editing ExpressionText starts validation without waiting for it, while
 * saving and example generation wait for validation to finish. OnAfterEntityOpened installs the
 * ExpressionValidator that ValidateUserExpression calls, and OnInitialized builds the layout
 * setting and the example-code form. A help window is created on demand, reused while it stays
 * open, and closed together with the editor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// Meets tab validation through TabErrors and GetFieldsOnTab, which map each tab to the fields
    /// whose errors belong to it.
    /// </summary>
    public class ExpressionEditViewModel : EditViewModelBase<Expression>, IHasTabIndexValidation
    {
        #region Fields

        private IControlUserSetting _expressionLayoutUserSettings;
        private int _selectedTabIndex;

        /// <summary>
        /// Tab positions known to GetFieldsOnTab; any other index maps to no fields.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexExpression = 1;

        private string _exampleExpressionResult;
        private bool _expressionToggleFocus;
        /// <summary>
        /// Null when the last validation recorded no error on ExpressionText; a non-null value
        /// makes OnBeforeEntitySave refuse to save.
        /// </summary>
        private NorrorelTranslateToken _validateExpressionFailure;
        private NorrorelTranslateToken _generateExampleFailure;
        /// <summary>
        /// Null until help is first requested, and set back to null by the help window's close
        /// callback.
        /// </summary>
        private ExpressionHelpViewModel _expressionHelpViewModel;
        private NorrorelFormContext<Expression> _exampleFormContext;

        #endregion

        #region Properties

        public IControlUserSetting ExpressionLayoutUserSettings
        {
            get => _expressionLayoutUserSettings;
            private set
            {
                // Skips the change notification when the same setting is assigned again.
                if (Equals(_expressionLayoutUserSettings, value))
                {
                    return;
                }
                _expressionLayoutUserSettings = value;
                OnPropertyChanged(nameof(ExpressionLayoutUserSettings));
            }
        }

        /// <summary>
        /// Ten error flags, one per tab slot; the property is get-only, so the array is never
        /// replaced and only its elements can change.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                {
                    return;
                }
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public string ExpressionText
        {
            // Null when no entity is loaded.
            get => Entity?.ExpressionText;
            set
            {
                // Compares through the getter, so a null value with no entity loaded returns here.
                if (string.Equals(ExpressionText, value)) return;
                if (Entity != null)
                {
                    Entity.ExpressionText = value;
                    // The discard starts validation without awaiting it, so the notification below
                    // fires before ValidateExpressionFailure reflects the new text.
                    _ = ValidateUserExpression();
                }

                // Raised even when no entity is loaded and the value was not stored.
                OnPropertyChanged(nameof(ExpressionText));
            }
        }

        /// <summary>
        /// Example Code Result Expression
        /// </summary>
        public string ExampleExpressionResult
        {
            get => _exampleExpressionResult;
            set
            {
                if (string.Equals(_exampleExpressionResult, value)) return;
                _exampleExpressionResult = value;
                OnPropertyChanged(nameof(ExampleExpressionResult));
            }
        }

        public bool ExpressionToggleFocus
        {
            get => _expressionToggleFocus;
            set
            {
                if (_expressionToggleFocus == value)
                {
                    return;
                }

                _expressionToggleFocus = value;
                OnPropertyChanged(nameof(ExpressionToggleFocus));
            }
        }

        public NorrorelTranslateToken ValidateExpressionFailure
        {
            get => _validateExpressionFailure;
            set
            {
                if (Equals(_validateExpressionFailure, value))
                {
                    return;
                }

                _validateExpressionFailure = value;
                OnPropertyChanged(nameof(ValidateExpressionFailure));
            }
        }

        public NorrorelTranslateToken GenerateExampleFailure
        {
            get => _generateExampleFailure;
            set
            {
                if (Equals(_generateExampleFailure, value))
                {
                    return;
                }

                _generateExampleFailure = value;
                OnPropertyChanged(nameof(GenerateExampleFailure));
            }
        }

        public NorrorelFormContext<Expression> ExampleFormContext
        {
            get => _exampleFormContext;
            set
            {
                if (Equals(_exampleFormContext, value))
                {
                    return;
                }
                _exampleFormContext = value;
                OnPropertyChanged(nameof(ExampleFormContext));
            }
        }

        #endregion

        #region Framework override methods

        /// <summary>
        /// Called after View is attached to the ViewModel
        /// </summary>
        public override async Task OnInitialized()
        {
            // The base initialization completes before the layout setting and the example form are
            // created.
            await base.OnInitialized();
            // get user settings
            ExpressionLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Expression_Expressions_Layout);
            //create form context
            ExampleFormContext = CreateSettingsFormContext();
        }

        /// <summary>
        /// After Loading a record
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            // Replaced on every open, so the validator is bound to this view model before any
            // ValidateUserExpression call.
            await base.OnAfterEntityOpened();
            // configure validator for item
            Validator = new ExpressionValidator(this);
        }

        /// <summary>
        /// Before Saving record
        /// </summary>
        public override async Task<bool> OnBeforeEntitySave()
        {
            // Flipping the flag twice leaves its value unchanged but raises two change
            // notifications that a bound view can react to before validation runs.
            ExpressionToggleFocus = !ExpressionToggleFocus;
            ExpressionToggleFocus = !ExpressionToggleFocus;
            // Awaited here, unlike in the ExpressionText setter, so the failure check below sees
            // the result for the current text.
            await ValidateUserExpression();
            // A failure shows the message box and returns false without calling the base save
            // step.
            if (ValidateExpressionFailure != null)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_Invalid_Expression, NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                return false;
            }
            return await base.OnBeforeEntitySave();
        }

        /// <summary>
        /// Called after closing the VM
        /// </summary>
        public override async Task OnAfterEntityClosed()
        {
            await base.OnAfterEntityClosed();
            // The field is already null if the user closed the help window, because its close
            // callback clears it.
            if (_expressionHelpViewModel != null)
            {
                await _expressionHelpViewModel.TryCloseAsync();
            }
        }

        /// <summary>
        /// When creating the header form context, we call this item
        /// </summary>
        /// <param name="formContext"></param>
        /// <returns></returns>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Expression> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);
        }

        /// <summary>
        /// Get all the expressions on the passed tab
        /// </summary>
        /// <param name="tabIndex"></param>
        /// <returns></returns>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            // For example, tab 1 yields ["ExpressionText"], tab 0 yields the fields bound in the
            // header form, and tab 5 yields an empty list.
            switch (tabIndex)
            {
                case TabIndexGeneral:
                    return TabValidator.GetBoundFields(HeaderFormContext);
                case TabIndexExpression:
                    return new List<string>{nameof(Expression.ExpressionText)};
                default:
                    return new List<string>();
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Create the editing form context
        /// </summary>
        /// <returns></returns>
        private NorrorelFormContext<Expression> CreateSettingsFormContext()
        {
            var localFormContext = new NorrorelFormContext<Expression>();
            // Single text field for the sample code, at most 20 characters long.
            localFormContext.AddFieldText(BestmixToken.UILabel_ExampleCode, x => x.ExampleCode, Norrorel.Framework.Enums.DisplayWidth._300)
                .WithMaxLength(20);
            // The lambda reads Entity when it is invoked, not when it is created, so it returns
            // the record opened after OnInitialized built this form.
            localFormContext.DynamicEntity = () => Entity;
            return localFormContext;
        }

        public void HelpWithExpressions()
        {
            // Creating the window only when none is held keeps one help window per editor; after
            // it closes, the callback clears the field and the next request builds a new one.
            if (_expressionHelpViewModel == null)
            {
                _expressionHelpViewModel = new ExpressionHelpViewModel(() => _expressionHelpViewModel = null);
            }

            DialogProvider.ShowWindow(_expressionHelpViewModel, false);
        }

        public async Task GenerateExample()
        {
            // An empty sample code sets a failure token and skips both validation and the run.
            if (Entity.ExampleCode.IsNullOrEmpty())
            {
                GenerateExampleFailure = BestmixToken.Uilabel_NeedToFillInExampleCode;
                return;
            }
            // Clears any earlier failure before a new attempt.
            GenerateExampleFailure = null;
            // The wait cursor and busy indicator end when the block exits, including when the run
            // throws.
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // run validator first
                await ValidateUserExpression();
                // generate expression
                ExampleExpressionResult = await RoslynExpressionHelper.RunExpression(Entity.ExampleCode, Entity.ExpressionText);
            }
        }

        /// <summary>
        /// Execute validator
        /// </summary>
        /// <returns></returns>
        public async Task ValidateUserExpression()
        {
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // call validator
                await Validator.Validate(Entity, nameof(Expression.ExpressionText));
                // check for errors excplitly
                ValidateExpressionFailure = (NorrorelTranslateToken)Entity?.FieldErrors?.GetError(nameof(Expression.ExpressionText));
            }
        }
        #endregion
    }
}

/*
 * Wizard page for choosing the result parameter of a Parametrics. It keeps its own Parametrics
 * instance, filled from the shared one with OverwriteFrom on initialization and on activation when
 * changes are pending, and copies it back on every leave. Candidate parameters are those the
 * shared template marks ShowInResult, and the lookup narrows them further to table-typed
 * parameters. A selection flags shared state for refresh and pending changes. Activation clears a
 * selection outside the valid ids and then resets the pending flag. A ParametricsValidator
 * subscribed to the entity decides in EvaluatePage whether the page may continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation
{
    public class ParametricsResultParameterViewModel : WizardPageViewModelBase, IHasEntity<Parametrics>
    {
        /// <summary>
        /// Starts as a new Parametrics so it is non-null before OnInitialized copies the shared
        /// values into it.
        /// </summary>
        public Parametrics Entity { get => field;
            set {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Entity));
            }
        } = new Parametrics();
        IDomainObject IHasEntity.Entity => Entity;
        private readonly ISharedEvaluationParametrics _sharedState;
        /// <summary>
        /// Stays null until OnInitialized creates it; Cleanup disposes it.
        /// </summary>
        private IValidator _validator;

        private bool _isNewlyCreatedEntity;
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value)
                {
                    return;
                }

                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ResultParameter;

        private INorrorelFormContext _resultParameterFormContext;

        public INorrorelFormContext ResultParameterFormContext
        {
            get => _resultParameterFormContext;
            set
            {
                if (Equals(_resultParameterFormContext, value))
                {
                    return;
                }

                _resultParameterFormContext = value;
                OnPropertyChanged(nameof(ResultParameterFormContext));
            }
        }

        public ParametricsResultParameterViewModel(ISharedEvaluationParametrics sharedState)
        {
            // A null shared state is rejected, since initialization, activation and leaving all
            // use it.
            _sharedState = sharedState ?? throw new ArgumentNullException();
            Header = BestmixToken.UiLabel_ParametricsResultParameterTitle;
        }

        private IEnumerable<ListParameter> _parameters;
        /// <summary>
        /// A deferred query over the template's parameter selections that is filtered again on each
        /// enumeration.
        /// </summary>
        private IEnumerable<int> _validParameterIds;

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Populate local Entity with the shared state
            Entity.OverwriteFrom(_sharedState.Parametrics);

            _parameters = await ApiClient.GetListObjects<ListParameter>();

            // Only selections flagged ShowInResult supply candidate ids.
            _validParameterIds = _sharedState.Template.ParameterSelections
                .Where(x => x.ShowInResult)
                .Select(x => x.ParameterId);

            // Build the initial result-parameter Form Context using the updated Entity.
            ResultParameterFormContext = CreateResultParameterFormContext(() => Entity.ResultParameterUnitPostfix);

            // Created after the form is built and subscribed to the local Entity, not the shared
            // one.
            _validator = new ParametricsValidator(this);
            _validator.Subscribe(Entity, SubscriptionMode.OnChangeOfObjectOnly);
        }

        public NorrorelFormContext<Parametrics> CreateResultParameterFormContext(Expression<Func<NorrorelTranslateToken>> dynamicPostfixToken)
        {
            var formContext = new NorrorelFormContext<Parametrics>();
            // Both conditions must hold: a ShowInResult parameter whose data type is not Table is
            // not offered.
            var filter = new Norrorel.Framework.DynamicQueries.NorrorelFilter<ListParameter>(NorrorelBooleanOperator.AND,
                    [
                        new NorrorelFilter<ListParameter>(x => x.Id,  _validParameterIds, true),
                        new NorrorelFilter<ListParameter>(x => x.DataTypeName, NorrorelFilterOperator.EqualTo, NorrorelDataType.Table.Name)
                    ]);

            // Required lookup bound to ResultParameter, with all parameters as source and the
            // filter limiting the choices, and a postfix token read dynamically from the entity.
            formContext
                .AddFieldForeignKeyLookup(
                    this as IHasEntity,
                    this,
                    NorrorelTranslateToken.Field_Parameter,
                    x => x.ResultParameter,
                    () => _parameters,
                    () => filter,
                    ApiFunction.ParametricsSetParameter,
                    additionalOnSelectItemChanged: (parameter) =>
                    {
                        // Both flags tell pages that check them that the Parametrics changed and
                        // must be reloaded or refreshed.
                        _sharedState.ParametricsNeedsRefresh = true;
                        _sharedState.HasPendingChanges = true;

                        // If the Selected Parameter is not null, clear errors in error summary
                        if (parameter != null)
                        {
                            // Errors clear only for a real selection; clearing the lookup to null
                            // keeps the existing messages.
                            Errors.Clear();
                        }
                        return Task.FromResult(true);
                    }
                )
                .WithIsRequired(true)
                .WithDynamicPostfixToken(dynamicPostfixToken);
            formContext.DynamicEntity = () => Entity;

            return formContext;
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // The local copy is refreshed only when something changed; otherwise local edits are
            // kept.
            if (_sharedState.HasPendingChanges)
            {
                // Reset the local Entity to get updated property values from the shared business object
                Entity.OverwriteFrom(_sharedState.Parametrics);
            }

            // If the current selection is not valid for the NEW template, set to empty
            if (Entity.ResultParameterId != 0 && !_validParameterIds.Contains(Entity.ResultParameterId))
            {
                // A selection outside the valid set, for example id 12 when only 3 and 5 are
                // valid, is reset to 0, which the check above treats as no selection.
                await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument()
                {
                    String = "ResultParameterId",
                    Int = 0
                });
            }

            // Cleared after this page has consumed the changes, so pages that check the flag later
            // no longer see it.
            _sharedState.HasPendingChanges = false;
        }

        public override Task<bool> OnLeave(WizardPageDirection direction)
        {
            // Local edits reach shared state in every direction, including Back.
            _sharedState.Parametrics.OverwriteFrom(Entity);
            return base.OnLeave(direction);
        }

        public override async Task<bool> EvaluatePage()
        {
            // Short-circuits: validation runs only when the base check passes and initialization
            // has finished.
            var isReady = await base.EvaluatePage() && IsInitialized;

            if (isReady)
            {
                Errors.Clear();
                // Only ResultParameterId is validated, but any field error on the entity fails the
                // page.
                await _validator?.Validate(Entity, nameof(Parametrics.ResultParameterId));
                isReady = !Entity.FieldErrors.Any();

                if (!isReady)
                {
                    Errors.Add(BestmixToken.ErrMsg_ParametricsSelectResultParameter);
                }
            }

            return isReady;
        }

        /// <summary>
        /// Releases the validator created in OnInitialized after the base cleanup has run.
        /// </summary>
        public override async Task Cleanup()
        {
            await base.Cleanup();
            ((IDisposable)_validator)?.Dispose();
        }
    }
}

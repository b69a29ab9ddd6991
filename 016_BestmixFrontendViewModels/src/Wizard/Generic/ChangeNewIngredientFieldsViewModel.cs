/*
 * Hosts an IngredientIntermediateViewModel as a wizard page for editing a new ingredient's fields.
 * Both public constructors chain to a private one that stores the customer filter, form origin and
 * customer flags. The copy-context constructor defers choosing the ingredient until activation,
 * when it reads the context's TargetEntity. OnActivated rebuilds and initializes the intermediate
 * view model only while HasPendingChanges is set, then clears it. EvaluatePage validates through
 * that intermediate view model and reports one required-fields message whenever the ingredient has
 * any field errors.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    public class ChangeNewIngredientFieldsViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Set by the ingredient constructor, or replaced from the copy context on each activation
        /// when the page was opened from one.
        /// </summary>
        protected Ingredient Ingredient;

        private readonly NorrorelFilter<ListCustomer> _customerFilter;
        private readonly IngredientFormOrigin _formOrigin;
        private readonly CopyContext<Ingredient> _copyContext;
        /// <summary>
        /// True only via the copy-context constructor; in that case _copyContext is non-null and
        /// Ingredient stays unset until OnActivated.
        /// </summary>
        private readonly bool _isOpenedFromCopyContext;

        private bool _isCustomerSpecific;
        public bool IsCustomerSpecific
        {
            get => _isCustomerSpecific;
            set
            {
                if (_isCustomerSpecific == value)
                {
                    return;
                }

                _isCustomerSpecific = value;
                OnPropertyChanged(nameof(IsCustomerSpecific));
            }
        }

        /// <summary>
        /// Initialised from the isCustomerReadonly constructor argument and forwarded to the
        /// intermediate view model.
        /// </summary>
        private bool _isCustomerSelectedInFilter;
        public bool IsCustomerSelectedInFilter
        {
            get => _isCustomerSelectedInFilter;
            set
            {
                if (_isCustomerSelectedInFilter == value)
                {
                    return;
                }

                _isCustomerSelectedInFilter = value;
                OnPropertyChanged(nameof(IsCustomerSelectedInFilter));
            }
        }

        private IngredientIntermediateViewModel _ingredientIntermediate;
        public IngredientIntermediateViewModel IngredientIntermediate
        {
            get => _ingredientIntermediate;
            set
            {
                if (Equals(_ingredientIntermediate, value))
                {
                    return;
                }

                _ingredientIntermediate = value;
                OnPropertyChanged(nameof(IngredientIntermediate));
            }
        }

        private bool _isParametersVisible;
        public bool IsParametersVisible
        {
            get => _isParametersVisible;
            // Only OnActivated writes this, hiding the parameters during rebuild and then
            // mirroring the grid's ParameterGridVisible.
            private set
            {
                if (_isParametersVisible == value)
                {
                    return;
                }

                _isParametersVisible = value;
                OnPropertyChanged(nameof(IsParametersVisible));
            }
        }

        public ChangeNewIngredientFieldsViewModel(
            CopyContext<Ingredient> copyContext, NorrorelFilter<ListCustomer> customerFilter, IngredientFormOrigin formOrigin, bool isCustomerSpecific = false, bool isCustomerReadonly = false)
            : this(customerFilter, formOrigin, isCustomerSpecific, isCustomerReadonly)
        {
            _copyContext = copyContext;
            _isOpenedFromCopyContext = true;
        }

        public ChangeNewIngredientFieldsViewModel(
            Ingredient ingredient, NorrorelFilter<ListCustomer> customerFilter, IngredientFormOrigin formOrigin, bool isCustomerSpecific = false, bool isCustomerReadonly = false)
            : this(customerFilter, formOrigin, isCustomerSpecific, isCustomerReadonly)
        {
            Ingredient = ingredient;
        }

        /// <summary>
        /// The flags go through the property setters, so a true argument raises PropertyChanged,
        /// because the backing fields start false.
        /// </summary>
        private ChangeNewIngredientFieldsViewModel(
            NorrorelFilter<ListCustomer> customerFilter, IngredientFormOrigin formOrigin, bool isCustomerSpecific, bool isCustomerReadonly)
        {
            _customerFilter = customerFilter;
            _formOrigin = formOrigin;
            IsCustomerSpecific = isCustomerSpecific;
            IsCustomerSelectedInFilter = isCustomerReadonly;

            // DisplayToken is a get-only auto-property, so it can only be assigned here in the
            // constructor.
            DisplayToken = NorrorelDomainType.GetByType<Ingredient>().TranslateToken;
        }

        public override async Task OnActivated()
        {
            if (_isOpenedFromCopyContext)
            {
                // TargetEntity is read at every activation, so the page follows whatever entity
                // the context holds at that moment.
                Ingredient = _copyContext.TargetEntity;
            }

            if (Ingredient.IngredientTemplate == null)
            {
                throw new System.InvalidOperationException("IngredientTemplate should be set before IngredientIntermediate can be shown");
            }

            // Without pending changes the existing intermediate view model is kept, so returning
            // to the page preserves its state.
            if (HasPendingChanges)
            {
                IsParametersVisible = false;
                IngredientIntermediate = new IngredientIntermediateViewModel(Ingredient, _customerFilter, _formOrigin, IsCustomerSpecific, IsCustomerSelectedInFilter);
                // For the ingredient constructor _copyContext is null, so the null-conditional
                // yields null and the argument is false; it is true only for
                // CopyMethod.CopyToExisting.
                await IngredientIntermediate.Initialize(_copyContext?.CopyMethod == CopyMethod.CopyToExisting);

                IsParametersVisible = IngredientIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;
                // Cleared after rebuilding so the next activation reuses this instance.
                HasPendingChanges = false;
            }
        }

        public override async Task<bool> EvaluatePage()
        {
            // An uninitialized page fails evaluation without touching Errors or validating.
            if (IsInitialized)
            {
                // Clearing first stops messages from earlier evaluations from piling up.
                Errors.Clear();
                await IngredientIntermediate.Validate();

                // Validity is read from the ingredient's FieldErrors after Validate runs, not from
                // a return value.
                var isValid = !Ingredient.FieldErrors.Any();

                if (!isValid)
                {
                    Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
                }

                return isValid;
            }

            return false;
        }

        public override NorrorelTranslateToken DisplayToken { get; }
    }
}

/*
 * Wizard page in which the user picks an ingredient's template from the readable ingredient
 * templates. OnInitialized builds the form context, initialises the name-system unicity helper,
 * and then creates an ingredient validator with that rule, subscribed to the ingredient. Unlike
 * the formula page, an unknown template id is not zeroed locally but passed to the SetForeignKey
 * function, and no further filter narrows the choice. Each selection also runs the
 * IngredientSetTemplate API function before the wizard is signalled. EvaluatePage and Cleanup work
 * as on the formula page.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Caliburn.Micro;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.DomainTypes;
using Bestmix.Business.Validators;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    public class SelectIngredientTemplateViewModel : WizardPageViewModelBase, IHasEntity<Ingredient>
    {
        private IValidator _validator;
        private readonly Ingredient _ingredient;
        private readonly HashSet<string> _permissionVersionsForSecurityCheck;

        public INorrorelFormContext FormContext { get; private set; }

        public override NorrorelTranslateToken DisplayToken { get => BestmixToken.Field_Template; }

        private bool _isNewlyCreatedEntity = true;

        public SelectIngredientTemplateViewModel(Ingredient ingredient, HashSet<string> permissionVersionsForSecurityCheck)
        {
            _ingredient = ingredient;
            _permissionVersionsForSecurityCheck = permissionVersionsForSecurityCheck;
            Header = BestmixToken.SelectTemplate;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            this.FormContext = await CreateFormContext();

            // Init completes before the helper is given to the unicity rule, so the rule receives
            // an initialised helper.
            var nameSystemUnicityHelper = await new NameSystemUnicityHelper(SharedBusinessServices).Init();
            _validator = new IngredientValidator(this)
                .AddNameSystemsUnicityRule(nameSystemUnicityHelper);

            _validator.Subscribe(_ingredient);
        }

        /// <summary>
        /// Public and not virtual; because it may run an API function on the ingredient, calling it
        /// again can repeat that call.
        /// </summary>
        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var templates = await ApiClient.GetListObjects<ListIngredientTemplate>();

            templates = Permissions.FilterForGivenDomainTypeSecurityProperty(templates,
                            BestmixDomainType.Ingredient, nameof(_ingredient.TemplateId),
                              EntityPermission.Read, _permissionVersionsForSecurityCheck);


            // Lors de l'importation de materie premiere, les templates (ex: aliment, cereale, fourrage, aliment de la pharmacie, engrais) ne sont pas copiés si le groupe n'a pas la permission sur les templates.
            // cet appel copie le template si il est manquant en DB
            var templateIdSet = new HashSet<int>(templates.Select(t => t!.Id));
            // With readable ids {2, 4}, a TemplateId of 9 triggers the SetForeignKey call, while a
            // TemplateId of 4 skips it.
            if (!templateIdSet.Contains(_ingredient.TemplateId))
            {
                // The argument names the TemplateId property in String and passes a null Int.
                await ExecuteFunction(NorrorelApiFunction.SetForeignKey, _ingredient,
                        new FunctionArgument { String = nameof(_ingredient.TemplateId), Int = null });
            }

            var form = new NorrorelFormContext<Ingredient>();
            // Every permission-filtered template is offered, with no concentrate or sub type
            // filter.
            form.AddFieldForeignKeyLookup(this, this,
                BestmixToken.Field_Template,
                x => x.IngredientTemplate,
                templates, additionalOnSelectItemChanged: OnTemplateEdited);

            form.DynamicEntity = () => _ingredient;
            return form;
        }

        /// <summary>
        /// here, make sure reset validation ui as the template has changed
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private async Task OnTemplateEdited(ListIngredientTemplate? arg)
        {
            // Errors are kept when the selection is cleared.
            if (arg is not null)
                Errors.Clear();
            // Runs for a cleared selection too, passing a null id; the wizard is signalled only
            // after this call completes.
            await ApiClient.ExecuteFunction(ApiFunction.IngredientSetTemplate, _ingredient,
                new Bestmix.Domain.FunctionArguments.Ingredients.IngredientSetTemplateArg(arg?.Id, false));
            await Wizard.TriggerPendingChanges();
        }

        /// <summary>
        /// all mandatory  field initalized
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> EvaluatePage()
        {
            // Errors are rebuilt on each call; TemplateId validation runs only while the page is
            // active, while the template check below always runs.
            Errors.Clear();
            if (IsActive)
                await _validator.Validate(_ingredient, nameof(_ingredient.TemplateId));

            // A blocked or unreadable template counts as missing and yields the required-template
            // error.
            if (_ingredient.IngredientTemplate is null || _ingredient.IngredientTemplate.BlockedBySecurity || !_ingredient.IngredientTemplate.HasReadPermission)
                Errors.Add(BestmixToken.UILabel_TemplateIsRequired);

            return !Errors.Any();
        }

        public override Task Cleanup()
        {
            // Null-conditional because the validator exists only after OnInitialized.
            _validator?.Dispose();
            return base.Cleanup();
        }

        IDomainObject IHasEntity.Entity => _ingredient;

        Ingredient IHasEntity<Ingredient>.Entity => _ingredient;

        /// <summary>
        /// Raises PropertyChanged only on an actual change; it starts as true.
        /// </summary>
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value)
                    return;

                _isNewlyCreatedEntity = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNewlyCreatedEntity)));
            }
        }
    }
}

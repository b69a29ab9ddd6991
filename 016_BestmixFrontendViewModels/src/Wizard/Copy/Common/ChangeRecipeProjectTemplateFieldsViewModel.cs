/*
 * Builds the field-editing page for copying a recipe project template. The base header form is
 * extended with a read-only type field and a tall solver-options text field that has an
 * information dialog. The form is then bound lazily to the copy's target entity. The display token
 * comes from the source entity's mapped domain type, so the header label follows that type. No
 * validator is attached; OnInitialized only builds and publishes the form context.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    internal class ChangeRecipeProjectTemplateFieldsViewModel : CopyWizardFinisherPageViewModelBase<RecipeProjectTemplate>
    {
        private INorrorelFormContext _formContext;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            // Unlike the other copy pages, this setter is public. Assigning the instance already
            // held still raises no notification.
            set
            {
                if (Equals(_formContext, value))
                {
                    return;
                }
                _formContext = value;
                NotifyOfPropertyChange(() => FormContext);
            }
        }

        /// <summary>
        /// This is computed on every read from CopyContext.SourceEntity, so the source entity must
        /// already be set when the constructor builds Header.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => CopyContext.SourceEntity.GetMappedDomainType().TranslateToken;

        public ChangeRecipeProjectTemplateFieldsViewModel(CopyContext<RecipeProjectTemplate> copyContext): base(copyContext)
        {
            // The copy method picks the label: CopyToNew gives the new-entity label and
            // CopyToExisting the existing-entity label, both with the lowercased mapped-type
            // token. Any other method leaves Header null.
            Header = copyContext.CopyMethod == CopyMethod.CopyToNew ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken) : copyContext.CopyMethod == CopyMethod.CopyToExisting ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken) : null;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            FormContext = await CreateFormContext();
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var formContext = await new HeaderFormContextBuilder().CreateHeaderForm<RecipeProjectTemplate>(CopyContext, this, this);


            // The project type is shown as display text only. Being read-only with one-way
            // binding, the field never writes back to ProjectType.
            formContext.AddFieldText(
                NorrorelTranslateToken.Field_Type,
                x => x.ProjectType.DisplayValue,
                Norrorel.Framework.Enums.DisplayWidth.W300
            ).WithIsReadOnly(true)
            .WithIsOneWayBinding(true);

            // Solver options get a 600-wide, 100-pixel-high text field. Its information command
            // opens a dialog with the recipe project template image and the options' info title
            // and text tokens, with this view model passed as the last argument.
            formContext.AddFieldText(
                BestmixToken.Field_OptimizationSolverOptions,
                x => x.OptimizationSolverOptions,
                Norrorel.Framework.Enums.DisplayWidth.W600
            ).WithDisplayHeightInPixels(100)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand( BestmixImage.RecipeProjectTemplate,
                BestmixToken.Field_OptimizationSolverOptionsInfoTitle,
                BestmixToken.Field_OptimizationSolverOptionsInfo,
                this
            ));

            // The form is bound through a lambda so it always reads the current
            // CopyContext.TargetEntity.
            formContext.DynamicEntity = () => CopyContext.TargetEntity;

            return formContext;
        }
    }
}

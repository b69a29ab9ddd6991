/*
 * Lists recipe project templates and opens new or existing ones for editing in tabs. The overview
 * filter is the base filter joined with And to clauses that hide project types whose Multiblend
 * feature the user lacks. The "create new" button is a single command when at most one specific
 * project type is permitted, and otherwise a dropdown with one entry per permitted type. Each
 * entry calls CreateNewRecipeProjectTemplate, which builds the edit view model, opens its tab and
 * then asks it to create the entity with folder, subtype and project type settings.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Autofac;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common;
using Caliburn.Micro;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management.FormulaProjectTemplates
{
    [UseViewFrom(typeof(OverviewViewModel<ListRecipeProjectTemplate>))]
    public class RecipeProjectTemplateOverviewViewModel : BestmixOverviewViewModel<ListRecipeProjectTemplate>
    {
        /// <summary>
        /// Builds the edit view model synchronously and wraps it in a completed task; it is handed
        /// this overview's TabManager.
        /// </summary>
        protected override async Task<IEditViewModel> CreateEditViewModel(NorrorelDomainSubType subtype)
        {
            return await Task.FromResult(new RecipeProjectTemplateEditViewModel(subtype.Name)
            {
                TabManager = TabManager
            });
        }

        public async Task<IDomainObject> CreateNewRecipeProjectTemplate(BestmixFormulaProjectSpecificType subtype)
        {
            // Looks up the domain subtype that matches the chosen specific project type; its name
            // is also passed on as the subtype setting below.
            var domainSubType = BestmixFormulaProjectType.GetBySpecificType(subtype.Name);

            var vm = (RecipeProjectTemplateEditViewModel)await CreateEditViewModel(domainSubType);
            vm.IsNewlyCreatedEntity = true;

            // The tab is opened before CreateNew runs, so vm.Entity is read only after the entity
            // has been created.
            await TabManager.OpenTab(vm, BestmixDomainType.RecipeProjectTemplate);

            await vm.CreateNew(
                new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder,
                    new FunctionArgument().WithInt(this.CurrentFolder?.Id == -1 ? null : this.CurrentFolder?.Id)),
                new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainSubType,
                    new FunctionArgument().WithString(domainSubType.Name)),
                new ApiFunctionWithArgument(ApiFunction.SetProjectType,
                    new FunctionArgument().WithString(subtype.Name))
            );

            return vm.Entity;
        }

        protected override INorrorelFilter CreateOverviewFilter()
        {
            var filter = base.CreateOverviewFilter();

            var projectTypeFilter = new NorrorelFilter<ListRecipeProjectTemplate>();
            // Each missing feature adds one NotEqual clause on ProjectTypeName; with both features
            // the sub-filter adds no restriction.
            if (!Permissions.HasFeature(BestmixFeature.MultiblendGold))
            {
                projectTypeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.ProjectTypeName, NorrorelFilterOperator.NotEqual, BestmixFormulaProjectSpecificType.MultiblendProjectMultiSite.Name);
            }

            if (!Permissions.HasFeature(BestmixFeature.MultiblendPlatinum))
            {
                projectTypeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.ProjectTypeName, NorrorelFilterOperator.NotEqual, BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name);
            }

            // Joins the base filter and the project-type sub-filter with And, so a row must pass
            // both.
            return new NorrorelFilter<ListRecipeProjectTemplate>(NorrorelBooleanOperator.And, new INorrorelFilter[]
            {
                filter, projectTypeFilter
            });
        }

        protected override NorrorelMenuItem CreateNewButton()
        {
            return CreateCustomNewButton();
        }

        public NorrorelMenuButton CreateCustomNewButton()
        {
            var applicationSettings = new Bestmix.Domain.Helpers.ApplicationSettings(ClientContext);
            var list = BestmixFormulaProjectSpecificType.GetAllByPermissions(Permissions, applicationSettings);

            // A null, empty or one-entry list gives a plain button bound to Ctrl+N, which always
            // creates a MultiblendProjectBatch template.
            if (list.IsNullOrEmpty() || list.Count == 1)
            {
                return new NorrorelMenuButton(
                    NorrorelTranslateToken.Button_CreateNew,
                    NorrorelImage.CreateNew,
                    CommandBuilder.CreateAsync(async o => await CreateNewRecipeProjectTemplate(BestmixFormulaProjectSpecificType.MultiblendProjectBatch), _ => CanCreateNew, Key.N, ModifierKeys.Control), () => HasAccessCreate);
            }

            var button = new NorrorelMenuButton(
                NorrorelTranslateToken.Button_CreateNew,
                NorrorelImage.CreateNew,
                CommandBuilder.Create(null, _ => CanCreateNew),
                () => HasAccessCreate)
            {
                Type = NorrorelMenuButton.ButtonType.Dropdown
            };

            // Each lambda captures its own loop variable, so every entry creates the subtype it is
            // labelled with.
            foreach (var subtype in list)
            {
                button.Add(
                    new NorrorelMenuButton(
                        subtype.TranslateToken,
                        null,
                        CommandBuilder.CreateAsync(async o => await CreateNewRecipeProjectTemplate(subtype), _ => CanCreateNew),
                        () => HasAccessCreate, false)
                );
            }

            return button;
        }
    }
}

/*
 * Builds the General tab of a formula project edit screen as a part view model under a parent edit
 * view model. On initialization and after every entity refresh, it builds a new form context. The
 * form holds read-only customer, type, template and animal type fields, lookups for location and
 * animal group taken from the entity's customer, a report-customer lookup filled from the API, and
 * a memo field. Location and animal group changes go to API functions instead of being set on the
 * entity. Property settings and label width come from the parent, so building the form needs the
 * parent to be the matching FormulaProjectEditViewModel.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq.Expressions;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{


	public class FormulaProjectGeneralViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> : EditViewModelPartBase<TFormulaProject>, IFormulaProjectGeneralViewModel

		where TFormulaProject : FormulaProject, new()
		where TFormulaProjectTemplate : FormulaProjectTemplate, new()
		where TFormula : Formula, new()
		where TFormulaTemplate : Norrorel.Framework.DomainObjects.DomainObject, IHasParameterSelectionValues, IHasExtraInformationValues, IHasNutrientSelectionTableSelection, new()
		where TListFormula : class, IListFormula, new()

	{


		public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;




		private NorrorelFormContext<TFormulaProject> generalFormContext;
		public NorrorelFormContext<TFormulaProject> GeneralFormContext
		{
			get { return generalFormContext; }
			set
			{
				// Assigning the same context again returns early, so no extra PropertyChanged is
				// raised.
				if (Equals(generalFormContext, value)) return;
				generalFormContext = value;
				OnPropertyChanged(nameof(GeneralFormContext));
			}
		}

		public FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> FormulaProjectEditViewModel => (ParentViewModel as FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>);

		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			// The base initialization runs to completion before the form is built.
			await this.CreateAndSetGeneralFormContext();
		}


		protected override async Task OnAfterEntityRefresh()
		{
			await base.OnAfterEntityRefresh();
			await this.CreateAndSetGeneralFormContext();
			GeneralFormContext?.ApplyTemplateSettings(FormulaProjectEditViewModel.GetPropertySettings());
		}

		private async Task CreateAndSetGeneralFormContext()
		{
			// Each build creates a new context instead of changing the old one, so bound views get
			// a new instance through the setter.
			NorrorelFormContext<TFormulaProject> context = new NorrorelFormContext<TFormulaProject>();



			// The customer field is added only when CustomerId is not -1; any other value,
			// including 0, shows it.
			if (Entity.CustomerId != -1)
			{
				context.AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth.Medium).WithIsOneWayBinding().WithIsReadOnly(true).WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Customer);
			}

			// The locations are passed as a lambda, so the grid reads Entity.Customer.Locations
			// when it evaluates the source, not at this moment.
			var locationListGridContext = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(() => Entity.Customer.Locations);
			// Separate stored settings are fetched or created for the grid and for the lookup
			// window.
			locationListGridContext.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Project_Intermediate_LocationLookupGrid);
			locationListGridContext.UserSettingsForLookupEdit = this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Project_Intermediate_LocationLookup);
			// Location and animal group are shown only when the entity's customer has an Id above
			// zero. Entity.Customer is dereferenced here without a null check.
			context.AddFieldLookupedit(BestmixToken.Field_Location, x => x.LocationCode, locationListGridContext, DisplayWidth.Medium, SetLocation).WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Location).WithIsVisible(Entity.Customer.Id > 0);

			var animalGroupListGridContext = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(() => Entity.Customer.AnimalGroups);
			animalGroupListGridContext.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Project_Intermediate_AnimalGroupLookupGrid);
			animalGroupListGridContext.UserSettingsForLookupEdit = this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Project_Intermediate_AnimalGroupLookup);


			context.AddFieldLookupedit(BestmixToken.Field_AnimalGroup, x => x.AnimalGroupCode, animalGroupListGridContext, DisplayWidth.Medium, SetAnimalGroup).WithKey(FormFieldKeys.FormulaProjectFormFieldKey.AnimalGroup).WithIsVisible(Entity.Customer.Id > 0);



			// The type is shown as translated text reached through DomainSubType, bound one way
			// and read-only, so it is never written back.
			context.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.Medium).WithIsOneWayBinding().WithIsReadOnly(true).WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Type);
			context.AddFieldText(BestmixToken.Field_Template, x => x.FormulaProjectTemplate, DisplayWidth.Medium).WithIsOneWayBinding().WithIsReadOnly(true).WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Template);
			context.AddFieldText(BestmixToken.UILabel_UseNutrientSelectionOfAnimalType, x => x.AnimalType, DisplayWidth.Medium).WithIsOneWayBinding().WithIsReadOnly(true).WithKey(FormFieldKeys.FormulaProjectFormFieldKey.AnimalType);



			// The customer list is fetched again on every build, which means on initialization and
			// after each refresh.
			var listCustomer = await this.ApiClient.GetListObjects<ListCustomer>(null, false);

			context.AddFieldForeignKeyLookup(
				this,
				this,
				BestmixToken.Field_ReportCustomer,
				x => x.ReportCustomer,
				listCustomer)
				.WithKey(FormFieldKeys.FormulaProjectFormFieldKey.ReportCustomer);

			// DisplayHeightInPixels is set on the field returned by WithKey, which gives the memo
			// a 200-pixel box.
			context.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.Large)
				.WithKey(FormFieldKeys.FormulaProjectFormFieldKey.Memo)
				.DisplayHeightInPixels = 200;

			// A lambda is used so the form always reads the current Entity, even after it is
			// replaced.
			context.DynamicEntity = () => Entity;

			context.ApplyTemplateSettings(FormulaProjectEditViewModel.GetPropertySettings());
			context.LabelWidth = FormulaProjectEditViewModel.HeaderLabelWidth;
			// The context is assigned last, so listeners only get it after it is fully configured.
			GeneralFormContext = context;
		}


		public async Task SetLocation(object arg)
		{
			// No call is made without an entity or when the code is unchanged. For example,
			// LocationCode "A" and arg "A" return early. A null arg matches a null code.
			if (Entity is null || Entity.LocationCode == arg?.ToString())
			{
				return;
			}
			// A null arg becomes a null string in the function argument.
			var argument = new FunctionArgument().WithString(arg?.ToString());
			await this.ExecuteFunction(ApiFunction.SetLocation, Entity, argument);
		}

		public async Task SetAnimalGroup(object arg)
		{
			// Same guard as SetLocation: no API call when there is no entity or the animal group
			// code already matches.
			if (Entity is null || Entity.AnimalGroupCode == arg?.ToString())
			{
				return;
			}
			var argument = new FunctionArgument().WithString(arg?.ToString());
			await this.ExecuteFunction(ApiFunction.SetAnimalGroup, Entity, argument);
		}


		public override List<string> GetFieldsForValidation()
		{
			// Validation covers fields bound in both the parent's header form and this form. The
			// cast throws if the parent does not implement IHasHeaderFormContext.
			return GetBoundFields(((IHasHeaderFormContext)ParentViewModel).HeaderFormContext, GeneralFormContext);
		}

	}


}

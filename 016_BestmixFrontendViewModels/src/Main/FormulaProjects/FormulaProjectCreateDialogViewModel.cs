/*
 * Runs a dialog that creates a new formula project on the server, lets the user fill it in, and
 * then either saves it or closes it again. CreateNew must run before anything else. It creates the
 * entity through chained API arguments, applies template data when the entity has a template, and
 * sets a default batch weight. It then builds the intermediate view model and loads window, grid
 * and layout settings per template, and creates the buttons last. Save validates through the
 * intermediate view model, then initializes and saves the project. It also sets the flag that
 * stops CanClose from closing the server entity.
 */
using System.IO;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
	/// <summary>
	/// TFormulaProject chooses the project type that is created. It also chooses the image, the
	/// display text and the setting category, through NorrorelDomainType.GetByType.
	/// </summary>
	public class FormulaProjectCreateDialogViewModel<TFormulaProject, TTemplate> : ViewModelBase, IHasEntity<TFormulaProject>, ICanSaveAndClose, IEntityCreateDialogViewModel<TFormulaProject>
		where TFormulaProject : FormulaProject, new() where TTemplate : IListFormulaProjectTemplate, new()

	{
		private bool _keepEntityOpenAfterclose;

		public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNew.WithParams(
			NorrorelDomainType.GetByType<TFormulaProject>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

		public override NorrorelImage Image => typeof(TFormulaProject).Is<RationProject>() ? BestmixImage.RationProject : BestmixImage.RecipeProject;

		private NorrorelMenuItemCollection _buttons;

		public NorrorelMenuItemCollection Buttons
		{
			get => _buttons;
			set
			{
				if (Equals(_buttons, value)) return;
				_buttons = value;
				OnPropertyChanged(nameof(Buttons));
			}
		}

		public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

		private FormulaProjectIntermediateViewModel<TFormulaProject> _formulaProjectIntermediate;

		public FormulaProjectIntermediateViewModel<TFormulaProject> FormulaProjectIntermediate
		{
			get => _formulaProjectIntermediate;
			set
			{
				if (Equals(_formulaProjectIntermediate, value)) return;
				_formulaProjectIntermediate = value;
				OnPropertyChanged(nameof(FormulaProjectIntermediate));
			}
		}

		private TFormulaProject _entity;

		public TFormulaProject Entity
		{
			get => _entity;
			set
			{
				if (Equals(_entity, value)) return;
				_entity = value;
				// DisplayToken, the validation properties and TemplateTypedId are all read from
				// Entity, so each one is raised again when the entity is replaced.
				OnPropertyChanged(nameof(DisplayToken));
				OnPropertyChanged(nameof(HasValidationErrors));
				OnPropertyChanged(nameof(ValidationErrors));
				OnPropertyChanged(nameof(TemplateTypedId));
				OnPropertyChanged(nameof(Entity));
			}
		}

		IDomainObject IHasEntity.Entity => Entity;

		private bool _isNewlyCreatedEntity;

		public bool IsNewlyCreatedEntity
		{
			get => _isNewlyCreatedEntity;
			set
			{
				if (_isNewlyCreatedEntity == value) return;
				_isNewlyCreatedEntity = value;
				OnPropertyChanged(nameof(IsNewlyCreatedEntity));
			}
		}

		public override void NotifyValidation()
		{
			// Refresh raises change notifications for the bindings, so HasValidationErrors and
			// ValidationErrors are read again from the entity.
			Refresh();
		}

		public override bool HasValidationErrors => Entity?.IsValid != true;
		public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

		private WindowUserSetting _windowUserSetting;

		public WindowUserSetting WindowUserSetting
		{
			get => _windowUserSetting;
			set
			{
				if (Equals(_windowUserSetting, value)) return;
				_windowUserSetting = value;
				OnPropertyChanged(nameof(WindowUserSetting));
			}
		}

		private IControlUserSetting _createNewGridUserSettings;

		public IControlUserSetting CreateNewGridUserSettings
		{
			get => _createNewGridUserSettings;
			set
			{
				if (Equals(_createNewGridUserSettings, value)) return;
				_createNewGridUserSettings = value;
				OnPropertyChanged(nameof(CreateNewGridUserSettings));
			}
		}

		private IControlUserSetting _layoutUserSetting;

		public IControlUserSetting LayoutUserSetting
		{
			get => _layoutUserSetting;
			set
			{
				if (Equals(_layoutUserSetting, value)) return;
				_layoutUserSetting = value;
				OnPropertyChanged(nameof(LayoutUserSetting));
			}
		}

		protected NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TFormulaProject>();

		protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

		protected NorrorelUserSettingCategory UserSettingCategory => DomainType.UserSettingCategory;

		public FormulaProjectCreateDialogViewModel()
		{
			// A dialog built this way is always creating a new entity, never editing an existing
			// one.
			IsNewlyCreatedEntity = true;
		}

		private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
		{
			// Settings are keyed per template, for example
			// "Project_Create_Dialog_12_RecipeProjectTemplate", so each template keeps its own
			// layout. Without a template on the entity the plain key is used.
			if (TemplateTypedId == null) return userSettingKey;
			return NorrorelUserSettingKey.GetOrCreateKey(UserSettingCategory,
				$"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
		}

		private NorrorelMenuItemCollection CreateButtons()
		{
			var menu = new NorrorelMenuItemCollection();

			// The delegates passed to both buttons always return true.
			menu.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, 10));
			menu.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));

			return menu;
		}

		public async Task CreateNew(NorrorelDomainSubType type, int? templateId, int? folderId, bool isCustomerSpecific, bool isCustomerReadonly)
		{
			// A folder id of -1 is taken as no folder. For example, -1 becomes null, so the
			// FolderId foreign key is sent empty.
			if (folderId == -1) folderId = null;

			// When type is null, type?.Name passes a null string to SetDomainSubType.
			var setType = new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainSubType,
				new FunctionArgument().WithString(type?.Name));
			var setFolder = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
				new FunctionArgument { String = nameof(FormulaProject.FolderId), Int = folderId });
			var setTemplateId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
				new FunctionArgument { String = nameof(Bestmix.Domain.DomainObjectInterfaces.IHasFormulaProjectTemplate.ProjectTemplateId), Int = templateId });

			// The setters are gathered into one collection and composed into a chained argument,
			// so Create applies them all in a single call.
			var setArguments = new ApiFunctionWithArgumentCollection(setType, setFolder, setTemplateId);
			// Standard Daten
			if (!isCustomerSpecific)
			{
				// Only projects that are not customer-specific get CustomerId set to -1.
				// Customer-specific projects do not send this setter at all.
				var setCustomerId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
					new FunctionArgument { String = nameof(FormulaProject.CustomerId), Int = -1 });
				setArguments.Add(setCustomerId);
			}
			
			// Assigning Entity here raises the notifications from its setter, so the title and
			// validation state update once the server returns the new project.
			Entity = await ApiClient.Create<TFormulaProject>(setArguments.ComposeChainedFunctionArgument());

			// Template steps run only when the new entity points to a template. They copy the
			// template data and arrange parameter values by template, all in one chain executed on
			// Entity.
			if (Entity.GetTemplateTypedId() != null)
			{
				var chainedFunction = this.ChainFunction(ApiFunction.CopyTemplateDataInNewProject)
					.ChainFunction(ApiFunction.ArrangeParameterValuesByTemplate);
				// Recipe projects also get their project type set to batch project. Ration
				// projects skip this step.
				if (Entity is RecipeProject)
				{
					chainedFunction.ChainFunction(ApiFunction.SetProjectType, new FunctionArgument()
						.WithString(BestmixFormulaProjectSpecificType.BatchProject.Name));
				}
				await chainedFunction.Execute(Entity);
			}
			// The default batch weight is set for every project, with or without a template, and
			// after any template data has been copied.
			await ExecuteFunction(ApiFunction.ProjectSetDefaultBatchWeight, Entity, new FunctionArgument());

			// The intermediate view model is built only after the template steps, so it wraps the
			// entity with its data filled in. Initialize is awaited before ParameterGridVisible is
			// read below.
			FormulaProjectIntermediate = new FormulaProjectIntermediateViewModel<TFormulaProject>(Entity, isCustomerSpecific, isCustomerReadonly);
			await FormulaProjectIntermediate.Initialize();

			// Window and grid settings go through GetOrCreateUserTemplateKey. If no setting is
			// stored yet, the window setting is created with 800 and 400 as its size values.
			WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(GetOrCreateUserTemplateKey(UserSettingKey.Project_Create_Dialog), 800, 400);
			CreateNewGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.Project_Create_DialogGrid));

			// The layout setting is loaded only when the parameter grid is visible. Otherwise
			// LayoutUserSetting stays null.
			if (FormulaProjectIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible)
			{
				LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Create_Dialog_LayoutControl));
			}

			// The buttons are assigned last, after the entity and settings exist.
			Buttons = CreateButtons();
		}

		public override async Task<bool> CanClose()
		{
			// CanClose closes the server-side entity unless Save has set the keep-open flag. It
			// always returns true, so closing is never blocked.
			if (!_keepEntityOpenAfterclose)
			{
				await ApiClient.Close(Entity);
			}

			return true;
		}

		public async Task<bool> Save()
		{
			// Validate runs first so that HasValidationErrors reflects the user's latest input
			// before the decision is made.
			await FormulaProjectIntermediate.Validate();
			if (HasValidationErrors)
			{
				ShowSaveFailedMessage(Entity);
				return false;
			}

			// The flag is set once validation passes, before the project is initialized and saved.
			_keepEntityOpenAfterclose = true;

			await ExecuteFunction(ApiFunction.InitializeProject, Entity);
			try
			{
				// A result that reports no success returns false, and SaveAndClose then leaves the
				// dialog open.
				var result = await ExecuteFunction(NorrorelApiFunction.Save, Entity);
				return result.Success;
			}
			catch (Norrorel.Framework.Exceptions.NorrorelException e) when (e.Code == NorrorelExceptionCode.Security)
			{
				// A security error gets its own message about lacking create rights on the
				// template, instead of the generic failure box below.
				DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.SaveNoCreateRightsOnTemplate, NorrorelExceptionCode.Security.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Error);
				return false;
			}
			catch (System.Exception ex)
			{
				// Any other exception shows its message text under the save-failed title, and the
				// dialog stays open.
				DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
				return false;
			}
		}

		public bool CanSave => true;

		public async Task SaveAndClose()
		{
			// The dialog closes only after a save that returned true.
			if (await Save())
			{
				await TryCloseAsync(true);
			}
		}
	}
}

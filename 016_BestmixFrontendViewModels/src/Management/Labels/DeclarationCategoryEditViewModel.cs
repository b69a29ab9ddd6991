/*
 * Edits one declaration category inside a declaration set, opened from the parent set's editor.
 * When the entity opens, it builds a form with code, multilingual descriptions, folder, type,
 * flags, threshold and threshold action. New and existing categories get different bindings,
 * read-only states and change handlers. Initialization restores alternative-set overlay ids from a
 * user setting kept per parent set. Save-and-close adds the category to the parent set through an
 * API function, refreshes the parent's category list and then closes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

[UseViewFrom(typeof(DeclarationSetSubEntityEditViewModel<>))]
public class DeclarationCategoryEditViewModel : DeclarationSetSubEntityEditViewModel<DeclarationCategory>
{
	/// <summary>
	/// An existing category shows a busy token until its entity is loaded, then its code and its
	/// description with custom format tags stripped. A new category shows the create label, or the
	/// busy token if that label is null.
	/// </summary>
	public override NorrorelTranslateToken DisplayToken
	{
		get
		{
			if (!IsNewlyCreatedEntity)
			{
				if (Entity == null)
				{
					return NorrorelTranslateToken.BusyLoading;
				}
				return BestmixToken.UILabel_DeclarationSetSubEntityInfo.WithParams(new object[]
				{
					Entity.Code,
					RichTextParser.WithoutCustomFormatTags(Entity.DescriptionOrNoDescription)
				});
			}
			return BestmixToken.UILabel_CreateNewDeclarationCategory ?? NorrorelTranslateToken.BusyLoading;
		}
	}

	/// <summary>
	/// Bolds code and cleaned description, e.g. code "A1" and description "Milk" give "&lt;b&gt;A1
	/// - Milk&lt;/b&gt;".
	/// </summary>
	protected override string DetailLine => string.Empty + "<b>" + Entity.Code + " - " + RichTextParser.WithoutCustomFormatTags(Entity.DescriptionOrNoDescription) + "</b>";

	protected override NorrorelApiFunction ActionForConfirm => ApiFunction.UpdateDeclarationCategoryInDeclarationSet;

	public DeclarationCategoryEditViewModel(DeclarationSetEditViewModel parentViewModel)
		: base(parentViewModel)
	{
	}

	public async override Task OnInitialized()
	{
		await base.OnInitialized();
		// The key combines the literal "DeclarationCategories" with the parent set's id, so each
		// set keeps its own stored overlay list.
		var userSettingKey = Bestmix.Domain.NorrorelEnums.UserSettingKey.GetDeclarationSetAvailableAlternativeSetsFilterKey("DeclarationCategories", ((DomainObject)ParentViewModel.Entity).Id);
		string value = base.UserSettingsService.Data.GetValueForKey(((NorrorelEnum)userSettingKey).Name);
		// The stored value is a JSON list of ints; a null result is skipped by the
		// null-conditional call below.
		List<int> list = value.FromJson<List<int>>((JsonSerializerSettings)null);
		list?.ForEach(delegate(int x)
		{
			// Ids already present are skipped, so repeated ids in the setting or existing overlays
			// do not create duplicate entries.
			if (!base.Entity.AlternativeSetOverlays.Any(y => y.Id == x))
			{
				base.Entity.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue
				{
					Id = x
				});
			}
		});
	}

	private async Task<NorrorelFormContext<DeclarationCategory>> CreateFormContext()
	{
		var formContext = new NorrorelFormContext<DeclarationCategory>(this)
		{
			DynamicEntity = () => Entity
		};

		// The code is bound one way and, for a new category, only once; existing categories show
		// it read-only and change it through the edit-button dialog.
		var codeField = formContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code, DisplayWidth.FixWidth150, null, null);
		codeField.IsOneWayBinding = true;
		codeField.IsOneTimeBinding = IsNewlyCreatedEntity;
		codeField.IsReadOnly = !IsNewlyCreatedEntity;
		codeField.BindingDelayInMilliseconds = 500;
		codeField.OnFieldUserEditing = async code =>
		{
			// A null entity also counts as not new here, so the handler does nothing unless a new
			// entity exists.
			if (((DomainObject)Entity)?.IsNotNew ?? true)
			{
				return;
			}
			using (new BusyIndicator(this))
			{
				if (IsNewlyCreatedEntity)
				{
					// The typed code is applied through the SetCode API function, then validation
					// is re-run so code errors show at once.
					await ((ICanExecuteApiFunction)NorrorelApplication.CurrentApplication.ApiClient).ExecuteFunction(NorrorelApiFunction.SetCode, (IDomainObject)Entity, new FunctionArgument().WithString(code));
				}
				NotifyValidation();
			}
		};
		// The command can only execute when the user has update permission on the entity.
		codeField.EditButtonDialogCommand = ViewModelBase.Builders?.CommandBuilder.Create(() =>
		{
			// New categories use the generic change-code dialog with this view model; existing
			// ones use the sub-entity dialog, which receives the entity and the parent view model.
			ChangeCodeDialogViewModel<DeclarationCategory> dialog = IsNewlyCreatedEntity
				? new ChangeCodeDialogViewModel<DeclarationCategory>(this)
				: new ChangeCodeDeclarationSubEntityDialogViewModel<DeclarationCategory>(Entity, ParentViewModel);
			dialog.Entity = Entity;
			ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog);
		}, () => ClientContext.Permissions.HasDataPermission((IDomainObject)Entity, EntityPermission.Update, false, null, true), Key.None, ModifierKeys.None, true);
		codeField.EditButtonIsEnabled = true;
		// The button is always enabled, but whether it shows depends on AllowChangeCode.
		codeField.EditButtonIsVisible = base.AllowChangeCode;

		// One information text, two translated labels joined by a newline, serves both description
		// fields as dialog content and as footer text.
		NorrorelTranslateToken informationToken = NorrorelTranslateToken.FromText(new[]
		{
			BestmixToken.UILabel_HighlightAllergenModal.TokenTranslatedValue + "\n" + BestmixToken.UiLabel_FixedText_Info.TokenTranslatedValue
		});
		ICommand descriptionInformationCommand = FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(new object[1] { NorrorelTranslateToken.Field_Description }), informationToken, this);
		ICommand pluralDescriptionInformationCommand = FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(new object[1] { BestmixToken.Field_PluralDescription }), informationToken, this);

		formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, DisplayWidth.FixWidth300, null, null)
			.WithInformationTokenDialogCommand(descriptionInformationCommand)
			.WithFooterText((string)informationToken)
			.WithApplyRichTextStyle(NorrorelTextStyle.Bold)
			.WithAllowRichTextFormat(true);
		formContext.AddFieldMultiLanguage(BestmixToken.Field_PluralDescription, x => x.PluralDescription, DisplayWidth.FixWidth300, null, null)
			.WithInformationTokenDialogCommand(pluralDescriptionInformationCommand)
			.WithFooterText((string)informationToken)
			.WithApplyRichTextStyle(NorrorelTextStyle.Bold)
			.WithAllowRichTextFormat(true);

		// Folders are fetched, kept only if they belong to the declaration category domain type
		// and sorted by display value; the filter below applies the same restriction to the
		// lookup.
		IList<ListFolder> folders = (from x in await ApiClient.GetListObjects<ListFolder>(null, false)
			where x.DomainTypeName == ((NorrorelEnum)BestmixDomainType.DeclarationCategory).Name
			select x).OrderBy((ListFolder x) => x.DisplayValue).ToList();
		var folderFilter = new NorrorelFilter<ListFolder>();
		folderFilter.AddFilterField(NorrorelBooleanOperator.None, x => x.DomainTypeName, NorrorelFilterOperator.IsEqualTo, ((NorrorelEnum)BestmixDomainType.DeclarationCategory).Name, NorrorelFilterFieldParenthesisMode.None);
		// Existing categories route folder changes through FolderChanged instead of an API
		// function and must have a folder; new ones use the lookup's default handling.
		if (IsNewlyCreatedEntity)
		{
			formContext.AddFieldForeignKeyLookup<DeclarationCategory, ListFolder>(this, this, NorrorelTranslateToken.Field_Folder, x => x.Folder, folders, folderFilter, null, null);
		}
		else
		{
			formContext.AddFieldForeignKeyLookup<DeclarationCategory, ListFolder>(this, this, NorrorelTranslateToken.Field_Folder, x => x.Folder, folders, folderFilter, NorrorelApiFunction.Nothing, base.FolderChanged)
				.WithIsRequired(true);
		}

		// The type can only be chosen while the category is new; a change is sent through
		// SetTypeForDeclarationCategory.
		formContext.AddFieldEnumLookup(this, NorrorelTranslateToken.Field_Type, x => x.TypeName, NorrorelEnum.GetAll<DeclarationCategoryType>(), ApiFunction.SetTypeForDeclarationCategory, null)
			.WithDynamicIsEnabled(() => IsNewlyCreatedEntity);
		formContext.AddFieldCheckBox(BestmixToken.Field_PrintValue, x => x.PrintValue, null, null);
		formContext.AddFieldCheckBox(BestmixToken.Field_Remove, x => x.Remove, null, null);
		if (Permissions.HasFeature(BestmixFeature.ShowHidden))
		{
			formContext.AddFieldCheckBox(BestmixToken.Field_FullAllergenHighlight, x => x.FullAllergenHighlight, null, null);
		}
		// Decimals come from the recipe composition decimals user setting, falling back to 4 when
		// it is missing.
		var thresholdField = formContext.AddFieldNumeric(BestmixToken.Field_ThresholdPercent, x => x.Threshold, DisplayWidth.FixWidth150, null, OnThresholdEditing)
			.WithNumberOfDecimals(base.UserSettingsService.Data.GetValueForKey(((NorrorelEnum)Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals).Name)?.FromJson<int>((JsonSerializerSettings)null) ?? 4);
		thresholdField.BindingDelayInMilliseconds = 500;
		// The action field is enabled and required only while a threshold is set; new categories
		// send changes through an API function, existing ones update the entity locally through
		// ActionForThresholdChanged.
		if (IsNewlyCreatedEntity)
		{
			formContext.AddFieldEnumLookup(this, BestmixToken.Field_ActionForThreshold, x => x.ActionForThresholdName, NorrorelEnum.GetAll<DeclarationCategoryActionForThreshold>(), ApiFunction.SetActionForThresholdForDeclarationCategory, null)
				.WithDynamicIsEnabled(() => IsThresholdNotNull)
				.WithDynamicIsRequired(() => IsThresholdNotNull);
		}
		else
		{
			formContext.AddFieldEnumLookup(this, BestmixToken.Field_ActionForThreshold, x => x.ActionForThresholdName, NorrorelEnum.GetAll<DeclarationCategoryActionForThreshold>(), NorrorelApiFunction.Nothing, ActionForThresholdChanged)
				.WithDynamicIsEnabled(() => IsThresholdNotNull)
				.WithDynamicIsRequired(() => IsThresholdNotNull);
		}
		// Focus starts on the code for a new category, since that is typed first, and on the
		// description otherwise.
		formContext.SetDefaultFocus(IsNewlyCreatedEntity ? (Expression<Func<DeclarationCategory, object>>)(x => x.Code) : x => x.Description);
		return formContext;
	}

	protected Task ActionForThresholdChanged(DeclarationCategoryActionForThreshold arg)
	{
		// A null selection clears the action name.
		Entity.ActionForThresholdName = ((NorrorelEnum)arg)?.Name;
		return Task.CompletedTask;
	}

	public async override Task SaveAndClose()
	{
		using (ClosingTracker.BeginClosing())
		{
			// A failed save leaves the dialog open and skips the add call.
			if (!(await Save()))
			{
				return;
			}
			KeepEntityOpenAfterClose = true;
			// The category is sent as JSON to be added to the parent set, and the parent's list is
			// refreshed so it shows the result.
			await ((ICanExecuteApiFunction)base.ApiClient).ExecuteFunction(ApiFunction.AddDeclarationCategoryInDeclarationSet, ParentEntity, new FunctionArgument().WithJsonObject(Entity));
			ParentViewModel.RefreshDeclarationCategories();
			// When hosted in a wrapper, the wrapper is closed instead of this view model.
			if (base.WrapperParent != null)
			{
				await base.WrapperParent.TryCloseAsync(true);
			}
			else
			{
				await TryCloseAsync(true, false);
			}
		}
	}

	public async override Task OnAfterEntityOpened()
	{
		await base.OnAfterEntityOpened();
		// The flag is set before the form is built so the threshold action field starts with the
		// right enabled and required state.
		IsThresholdNotNull = Entity.Threshold.HasValue;
		base.FormContext = await CreateFormContext();
	}

	protected override void CreateWindowAndDockUserSettings()
	{
		base.CreateWindowAndDockUserSettings();
		// The dialog window defaults to 700 by 450.
		base.WindowUserSetting = base.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(Bestmix.Domain.NorrorelEnums.UserSettingKey.CreateDeclarationCategory_Dialog, 700.0, 450.0);
	}

	/// <summary>
	/// Keeps the action in step with the threshold: entering e.g. 5 with no action set picks
	/// NoSplit, an existing action is kept, and clearing the threshold clears the action.
	/// </summary>
	private Task OnThresholdEditing(double? threshold)
	{
		IsThresholdNotNull = threshold.HasValue;
		if (threshold.HasValue)
		{
			if (Entity.ActionForThresholdName == null)
			{
				Entity.ActionForThresholdName = ((NorrorelEnum)DeclarationCategoryActionForThreshold.NoSplit).Name;
			}
		}
		else
		{
			Entity.ActionForThresholdName = null;
		}
		return Task.CompletedTask;
	}

	protected override void RefreshSubEntities()
	{
		// Sub-entity refreshes go to the parent's category list.
		ParentViewModel.RefreshDeclarationCategories();
	}
}

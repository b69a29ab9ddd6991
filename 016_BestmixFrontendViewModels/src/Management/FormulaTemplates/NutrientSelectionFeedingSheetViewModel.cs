/*
 * Shows the nutrient selections held on a ration template in a grid and lets the user add or
 * remove them through API functions. The static Build method creates the instance and takes the
 * template from the parent view model's entity. It then creates the add button and the grid, in
 * that order. Adding goes through a searchable nutrient flyout and sends the chosen ids with the
 * parent's entity. Removing asks for confirmation through the parent's dialog provider and sends
 * each selected row's nutrient id together with its constraint name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management.FormulaTemplates;

/// <summary>
/// The parent must expose both the entity and the update-access flag. This view model keeps neither
/// of its own: it reads the template from the parent and gates removal on the parent's
/// HasAccessUpdate.
/// </summary>
public class NutrientSelectionFeedingSheetViewModel<TParentViewModel> : ViewModelBase where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
{
	private RationTemplate entity;

	private NorrorelMenuItemCollection buttons;

	private NorrorelGridContext<NutrientSelectionFeedingSheetValue> nutrientSelectionGridContext;

	private readonly TParentViewModel _parentViewModel;

	private readonly NorrorelUserSettingKey _userSettingKey;

	public RationTemplate Entity
	{
		get
		{
			return entity;
		}
		set
		{
			if (!object.Equals(entity, value))
			{
				entity = value;
				OnPropertyChanged("Entity");
			}
		}
	}

	public NorrorelMenuItemCollection Buttons
	{
		get
		{
			return buttons;
		}
		set
		{
			if (!object.Equals(buttons, value))
			{
				buttons = value;
				OnPropertyChanged("Buttons");
			}
		}
	}

	public NorrorelGridContext<NutrientSelectionFeedingSheetValue> NutrientSelectionGridContext
	{
		get
		{
			return nutrientSelectionGridContext;
		}
		private set
		{
			if (!object.Equals(nutrientSelectionGridContext, value))
			{
				nutrientSelectionGridContext = value;
				OnPropertyChanged("NutrientSelectionGridContext");
			}
		}
	}

	/// <summary>
	/// The constructor is private, so instances come only from here. The button and grid are built
	/// after the constructor has already set Entity from the parent.
	/// </summary>
	public static NutrientSelectionFeedingSheetViewModel<TParentViewModel> Build(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
	{
		NutrientSelectionFeedingSheetViewModel<TParentViewModel> nutrientSelectionFeedingSheetViewModel = new NutrientSelectionFeedingSheetViewModel<TParentViewModel>(viewModel, userSettingKey);
		nutrientSelectionFeedingSheetViewModel.CreateSelectNutrientsForm();
		nutrientSelectionFeedingSheetViewModel.CreateNutrientSelectionGridContext();
		return nutrientSelectionFeedingSheetViewModel;
	}

	public override async Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
	{
		return await base.HandlePendingChanges(confirmAction, denyAction);
	}

	private NutrientSelectionFeedingSheetViewModel(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
	{
		_parentViewModel = viewModel;
		_userSettingKey = userSettingKey;
		// The parent's entity is cast to RationTemplate and cached as Entity, which is what the
		// grid's item source reads.
		Entity = ((IHasEntity)_parentViewModel).Entity.Cast<RationTemplate>();
	}

	private void CreateSelectNutrientsForm()
	{
		Buttons = new NorrorelMenuItemCollection { CreatePlusButton() };
	}

	private NorrorelMenuFlyoutButton CreatePlusButton()
	{
		NorrorelTranslateToken uiLabel_AddNutrient = BestmixToken.UiLabel_AddNutrient;
		ISelectModelsFromSearchableFlyoutViewModel handler = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();
		// The flyout gets a new NorrorelFilter<ListNutrient> with nothing configured on it here.
		handler.Filter = new NorrorelFilter<ListNutrient>();
		handler.EntitiesSelected += async delegate(object sender, EntitiesSelectedEventArgs args)
		{
			// Only the ids of the chosen nutrients are sent. The call passes the parent's current
			// entity, not the cached Entity, and runs through this view model's own
			// ExecuteFunction.
			await ExecuteFunction(ApiFunction.AddNutrientSelectionToNutrientSelectionFeedingSheetCollection, ((IHasEntity)_parentViewModel).Entity, new FunctionArgument().WithIntList(args.Entities.Select((IListObject x) => x.Id)));
		};
		return NorrorelPlusButtonBuilder.Create(uiLabel_AddNutrient, handler);
	}

	private void CreateNutrientSelectionGridContext()
	{
		NorrorelGridContext<NutrientSelectionFeedingSheetValue> norrorelGridContext = new NorrorelGridContext<NutrientSelectionFeedingSheetValue>();
		norrorelGridContext.AddSubEntityLookupEditFields((NutrientSelectionFeedingSheetValue x) => x.Nutrient, null, isSortable: true);
		norrorelGridContext.AddFieldCheckBox(BestmixToken.Field_ShowInFeedingSheet, (NutrientSelectionFeedingSheetValue x) => x.Show).WithIsSortable(isSortable: false);
		norrorelGridContext.AddFieldEnumLookup(BestmixToken.Field_FeedingSheetNutrientConstraint, (NutrientSelectionFeedingSheetValue x) => x.BestmixFeedingSheetNutrientConstraint, BestmixFeedingSheetNutrientConstraint.GetAll());
		// DynamicItems is a delegate, so the grid reads NutrientSelectionFeedingSheet from
		// whatever Entity holds at the moment the delegate runs.
		norrorelGridContext.DynamicItems = () => Entity.NutrientSelectionFeedingSheet;
		// Grid settings are stored and looked up under the key passed to Build, so each caller can
		// keep its own layout.
		norrorelGridContext.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKey);
		// The remove entry is also bound to the Delete key. It is offered only while the parent
		// reports update access.
		norrorelGridContext.ContextMenuItems = new NorrorelMenuItemCollection
		{
			new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, base.CommandBuilder.CreateAsync(async delegate ()
			{
				await RemoveNutrientSelections();
			}, null, Key.Delete), () => _parentViewModel.HasAccessUpdate)
		};
		NutrientSelectionGridContext = norrorelGridContext;
	}

	private async Task RemoveNutrientSelections()
	{
		IEnumerable<NutrientSelectionFeedingSheetValue> items = NutrientSelectionGridContext?.SelectedItems;
		// Because of the short-circuit, no dialog appears when nothing is selected. Removal goes
		// ahead only when the message box returns true, that is, when the user answers Yes.
		if (!items.IsNullOrEmpty() && _parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel, BestmixToken.MsgBox_RemoveSelectedNutrients, BestmixToken.MsgBox_RemoveSelectedNutrientsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
		{
			// Both lists are projected from the same selected sequence, so position i in the id
			// list and position i in the constraint-name list describe the same row. Unlike
			// adding, this call goes through the parent's ExecuteFunction.
			await _parentViewModel.ExecuteFunction(ApiFunction.RemoveNutrientSelectionFromNutrientSelectionFeedingSheetCollection, ((IHasEntity)_parentViewModel).Entity, new FunctionArgument().WithIntList(items.Select((NutrientSelectionFeedingSheetValue row) => row.NutrientId)).WithStringList(items.Select((NutrientSelectionFeedingSheetValue row) => row.BestmixFeedingSheetNutrientConstraintName)));
			// The selection is reset only after the awaited removal call has returned.
			NutrientSelectionGridContext.ResetSelectedItem();
		}
	}
}

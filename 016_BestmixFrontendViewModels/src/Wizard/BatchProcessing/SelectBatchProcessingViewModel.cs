/*
 * Dialog view model for a two-step batch-processing wizard over list type TList. It shows a title
 * naming the entity and a button bar picked by the entity's domain-type name. The constructor sets
 * up the window, resets to the first step and builds a BatchProcessingPerfWizardHelper around
 * itself and the selection. Only then does it build the title and buttons, because every
 * non-default button branch goes through that helper. SetSubTypeSelection switches between the
 * first question and a second-step question, and GoToPrevious returns to the first step and
 * rebuilds the buttons.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Domain.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
	/// <summary>
	/// TList is used only to resolve its domain type, which picks both the title and the buttons.
	/// </summary>
	public class SelectBatchProcessingViewModel<TList>
		: ButtonBarDialogViewModelBase
		where TList : class, IListObject, new()
	{
		private readonly BatchProcessingPerfWizardHelper _wizardHelper;

		private NorrorelTranslateToken displayTokenOverride;
		public override NorrorelTranslateToken DisplayToken => DisplayTokenOverride;
		public NorrorelTranslateToken DisplayTokenOverride
		{
			get => displayTokenOverride;
			set
			{
				// Assigning an equal token returns early, so bindings get no change notifications.
				if (Equals(displayTokenOverride, value))
				{
					return;
				}

				displayTokenOverride = value;
				// DisplayToken has no field of its own and reads this property, so both names are
				// raised to refresh bindings to either one.
				OnPropertyChanged(nameof(DisplayToken));
				OnPropertyChanged(nameof(DisplayTokenOverride));
			}
		}

		private bool isSecondPartOfWizard;
		public bool IsSecondPartOfWizard
		{
			get => isSecondPartOfWizard;
			set
			{
				if (isSecondPartOfWizard == value)
				{
					return;
				}

				isSecondPartOfWizard = value;
				OnPropertyChanged(nameof(IsSecondPartOfWizard));
			}
		}

		private NorrorelTranslateToken batchProcessingWizardQuestion = BestmixToken.UILabel_WhatTypeBatchProcessingToPerform;
		public NorrorelTranslateToken BatchProcessingWizardQuestion
		{
			get => batchProcessingWizardQuestion;
			set
			{
				if (Equals(batchProcessingWizardQuestion, value))
				{
					return;
				}

				batchProcessingWizardQuestion = value;
				OnPropertyChanged(nameof(BatchProcessingWizardQuestion));
			}
		}

		private bool backIsEnabled;
		public bool BackIsEnabled
		{
			get => backIsEnabled;
			set
			{
				if (backIsEnabled == value)
				{
					return;
				}

				backIsEnabled = value;
				OnPropertyChanged(nameof(BackIsEnabled));
			}
		}

		public NorrorelImage ArrowBackButton => NorrorelImage.MoveLeft;

		public ICommand GoToPreviousCommand => CommandBuilder.CreateAsync(GoToPrevious, null);

		public SelectBatchProcessingViewModel(
			IList<IListObject> selectedItems,
			ViewModelBase wizardOwner,
			IList<int>? selectedItemIdsForResetOverlays = null,
			Norrorel.Framework.ApiInterfaces.IQueuedBackendClient? queuedBackendClient = null,
			int? selectedFolderId = null)
		{
			// Loads or creates the saved window setting under the BatchProcessing key, with 400
			// and 200 as the defaults.
			WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.BatchProcessing, 400d, 200d);
			Icon = BestmixImage.BatchProcessing;

			// This runs before the helper exists. It clears IsSecondPartOfWizard, and the question
			// already equals the first-step token from its initializer, so that setter returns
			// early.
			SetSubTypeSelection(EBatchProcessingSubType.None);

			// The helper receives this view model along with the selection, the owner and the
			// optional ids, client and folder.
			_wizardHelper = new(this, selectedItems, wizardOwner, selectedItemIdsForResetOverlays, queuedBackendClient, selectedFolderId);

			DisplayTokenOverride = CreateDisplayToken();
			// This must follow the helper assignment: calling CreateButtons earlier would reach a
			// null _wizardHelper for any known type name.
			Buttons = CreateButtons();
		}

		public void SetSubTypeSelection(EBatchProcessingSubType subType)
		{
			// None returns to the first step, while the three composition or cost subtypes mark
			// the second step. Any other value throws, leaving earlier state unchanged.
			switch (subType)
			{
				case EBatchProcessingSubType.None:
					IsSecondPartOfWizard = false;
					BatchProcessingWizardQuestion = BestmixToken.UILabel_WhatTypeBatchProcessingToPerform;
					break;
				case EBatchProcessingSubType.ChangeRationComposition:
				// ChangeRecipeComposition shares the composition question with ChangeRationComposition.
				case EBatchProcessingSubType.ChangeRecipeComposition:
					IsSecondPartOfWizard = true;
					BatchProcessingWizardQuestion = BestmixToken.UILabel_WhatToChangeInComposition;
					break;
				case EBatchProcessingSubType.ChangeRecipeCostConstraints:
					IsSecondPartOfWizard = true;
					BatchProcessingWizardQuestion = BestmixToken.UILabel_WhatToChangeInCostConstraints;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(subType), subType, null);
			}
		}

		protected NorrorelTranslateToken CreateDisplayToken()
		{
			// The title defaults to TList's plural token, lower-cased as the parameter of the
			// batch-processing label.
			var displayToken = BestmixToken.UILabel_BatchProcessingForEntity.WithParamsToLower(NorrorelDomainType.GetByType<TList>().TranslateTokenPlural);

			// When TList's domain type is named Nutrient or Parameter, the plural is taken from
			// the BestmixDomainType entry instead of the one resolved for TList.
			if (NorrorelDomainType.GetByType<TList>().Name == nameof(BestmixDomainType.Nutrient))
			{
				displayToken = BestmixToken.UILabel_BatchProcessingForEntity.WithParamsToLower(BestmixDomainType.Nutrient.TranslateTokenPlural);
			}
			else if (NorrorelDomainType.GetByType<TList>().Name == nameof(BestmixDomainType.Parameter))
			{
				displayToken = BestmixToken.UILabel_BatchProcessingForEntity.WithParamsToLower(BestmixDomainType.Parameter.TranslateTokenPlural);
			}

			return displayToken;
		}

		protected NorrorelMenuItemCollection CreateButtons()
		{
			// Buttons are chosen by comparing the type's Name string. Nutrient and Parameter reuse
			// the unit-system buttons with their own name, UnitSystem passes null, and an unlisted
			// name yields an empty collection.
			var menuItems = NorrorelDomainType.GetByType<TList>().Name switch
			{
				nameof(BestmixDomainType.Recipe) => _wizardHelper.GetRecipeBatchProcessingButtons(),
				nameof(BestmixDomainType.Ration) => _wizardHelper.GetRationBatchProcessingButtons(),
				nameof(BestmixDomainType.Customer) => _wizardHelper.GetCustomerBatchProcessingButtons(),
				nameof(BestmixDomainType.Ingredient) => _wizardHelper.GetIngredientBatchProcessingButtons(),
				nameof(BestmixDomainType.IngredientPricelist) => _wizardHelper.GetIngredientPricelistBatchProcessingButtons(),
				nameof(BestmixDomainType.UnitSystem) => _wizardHelper.GetUnitSystemBatchProcessingButtons(null),
				nameof(BestmixDomainType.Nutrient) => _wizardHelper.GetUnitSystemBatchProcessingButtons(nameof(BestmixDomainType.Nutrient)),
				nameof(BestmixDomainType.Parameter) => _wizardHelper.GetUnitSystemBatchProcessingButtons(nameof(BestmixDomainType.Parameter)),
				nameof(BestmixDomainType.Lot) => _wizardHelper.GetLotBatchProcessingButtons(),
				nameof(BestmixDomainType.SecurityRole) => _wizardHelper.GetSecurityRoleBatchProcessingButtons(),
				nameof(BestmixDomainType.Sample) => _wizardHelper.GetSampleBatchProcessingButtons(),
				nameof(BestmixDomainType.ProductionOrder) => _wizardHelper.GetProductionOrderBatchProcessingButtons(),
				nameof(BestmixDomainType.Product) => _wizardHelper.GetProductsBatchProcessingButtons(),
				_ => new NorrorelMenuItemCollection(),
			};

			return menuItems;
		}

		private async Task GoToPrevious()
		{
			// Resetting to None before rebuilding restores the first-step question, and Refresh
			// then updates the dialog.
			SetSubTypeSelection(EBatchProcessingSubType.None);
			Buttons = CreateButtons();
			Refresh();
			// Awaiting the completed task only satisfies the async signature, so the method
			// finishes synchronously.
			await Task.CompletedTask;
		}
	}
}

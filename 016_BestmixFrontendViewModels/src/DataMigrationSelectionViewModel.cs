/*
 * Builds the selection page of a data-migration wizard. It chooses which migration items to offer
 * from the migration type and the application type picked on the settings page, and lays them out
 * as checkboxes in two form contexts. Migration settings are read from a per-user JSON setting
 * when the selection is built and written back in Cleanup. OnInitialized always builds the
 * selection, and OnActivated rebuilds it only when the settings page's application type has
 * changed. EvaluatePage passes only when settings exist and at least one item in either list is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

namespace Bestmix.Frontend.ViewModels
{
	namespace DataMigration
	{
		public class DataMigrationSelectionViewModel : WizardPageViewModelBase
		{
			#region fields

			// Felder/Properties
			private NorrorelFormContext<DataMigrationSelectionViewModel> _basisImportContext;
			private NorrorelFormContext<DataMigrationSelectionViewModel> _additionalImportContext;
			/// <summary>
			/// Basis items come first in DataMigrationItems, so their count is the offset used for
			/// the additional items' checkbox bindings.
			/// </summary>
			private IList<IDataMigrationItem> _basisDataMigrationItems = new List<IDataMigrationItem>();
			private IList<IDataMigrationItem> _additionalDataMigrationItems = new List<IDataMigrationItem>();
			/// <summary>
			/// Set once in the constructor; in the feed branch it decides whether the dimension and
			/// recipe-dimension items are offered.
			/// </summary>
			private readonly bool _isDimensionMigrationPossible;
			public readonly BestmixMigrationType MigrationType;
			/// <summary>
			/// Application type name seen at the last build; while it is null, OnActivated does not
			/// rebuild.
			/// </summary>
			private string _applicationTypeName;

			/// <summary>
			/// One settings instance is passed into many item constructors, so edits made through
			/// those items land in the object that Cleanup saves; each rebuild replaces it.
			/// </summary>
			private GeneralDataMigrationSettings _dataMigrationSettings;

			#endregion

			#region properties/events

			// Selection-Context

			public DataMigrationSelectionViewModel(BestmixMigrationType migrationType, bool isDimensionMigrationPossible)
			{
				// Read-only fields lassen sich im Konstruktor zuweisen.
				_isDimensionMigrationPossible = isDimensionMigrationPossible;
				MigrationType = migrationType;
			}

			public NorrorelFormContext<DataMigrationSelectionViewModel> BasisImportContext
			{
				get { return _basisImportContext; }
				private set
				{
					if (Equals(_basisImportContext, value)) return;
					_basisImportContext = value;
					OnPropertyChanged(nameof(BasisImportContext));
				}
			}

			public NorrorelFormContext<DataMigrationSelectionViewModel> AdditionalImportContext
			{
				get { return _additionalImportContext; }
				private set
				{
					if (Equals(_additionalImportContext, value)) return;
					_additionalImportContext = value;
					OnPropertyChanged(nameof(AdditionalImportContext));
				}
			}

			public IList<IDataMigrationItem> DataMigrationItems
			{
				// Returns a new list on every read, basis items then additional items, so adding
				// to the result changes nothing. Checkbox bindings index into it: with 4 basis
				// items, index 6 is additional item 2.
				get { return this.BasisDataMigrationItems.Concat(this.AdditionalDataMigrationItems).ToList(); }
			}

			private IList<IDataMigrationItem> BasisDataMigrationItems
			{
				get { return _basisDataMigrationItems; }
				set
				{
					if (Equals(_basisDataMigrationItems, value)) return;
					_basisDataMigrationItems = value;
					// The combined list is derived from this one, so its change is raised as well.
					OnPropertyChanged(nameof(DataMigrationItems));
					OnPropertyChanged(nameof(BasisDataMigrationItems));
				}
			}

			private IList<IDataMigrationItem> AdditionalDataMigrationItems
			{
				get { return _additionalDataMigrationItems; }
				set
				{
					if (Equals(_additionalDataMigrationItems, value)) return;
					_additionalDataMigrationItems = value;
					OnPropertyChanged(nameof(DataMigrationItems));
					OnPropertyChanged(nameof(AdditionalDataMigrationItems));
				}
			}

			#endregion


			#region Methoden

			public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Selections;


			private NorrorelUserSettingKey UserTemplateKey()
            {
                // The key name is the selection-settings key name with the migration type name
                // appended, so each migration type keeps its own saved settings.
                return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Import, UserSettingKey.DataMigration_SelectionSettings.Name + MigrationType.Name);
            }

			public GeneralDataMigrationSettings DataMigrationSettings
			{
				get { return this._dataMigrationSettings; }
				set
				{
					if (Equals(_dataMigrationSettings, value)) return;
					_dataMigrationSettings = value;
					OnPropertyChanged(nameof(DataMigrationSettings));
				}
			}

			public override Task Cleanup()
			{
				// Stores the current settings as JSON under the per-type key; the next
				// InitializeSelectionsContext reads them back.
				UserSettingsService.Data.SetValueForKey(UserTemplateKey().Name,this.DataMigrationSettings.ToJson(),false);
				return Task.CompletedTask;
			}

			public override Task UpdateState()
			{
				return base.UpdateState();
			}

			public override async Task OnActivated()
			{
				var settingsViewModel = this.Wizard.GetPage<DataMigrationSettingsViewModel>();
				// A rebuild needs an earlier build and a different application type on the
				// settings page. The options page's initialization is then run again after the new
				// items exist.
				if (this._applicationTypeName != null && this._applicationTypeName != settingsViewModel.ApplicationTypeName)
				{
					InitializeSelectionsContext();
					await this.Wizard.GetPage<DataMigrationOptionsViewModel>().OnInitialized();
				}

				// Clears the settings page's pending-changes flag on every activation, after any
				// rebuild.
				settingsViewModel.HasPendingChanges = false;
				await base.OnActivated();
			}

			public override async Task OnInitialized()
			{
				// The base initialization runs before the selection is built.
				await base.OnInitialized();
				this.InitializeSelectionsContext();
			}

			public void InitializeSelectionsContext()
			{

				var settings = UserSettingsService.Data.GetValueForKey(UserTemplateKey().Name);
				// If no value is stored, fresh default settings are used.
				this.DataMigrationSettings = settings?.FromJson<GeneralDataMigrationSettings>() ?? new GeneralDataMigrationSettings();
				

				var settingsViewModel = this.Wizard.GetPage<DataMigrationSettingsViewModel>();
				this._applicationTypeName = settingsViewModel.ApplicationTypeName;

				// The stored application type is overwritten with the one currently chosen on the
				// settings page.
				DataMigrationSettings.ApplicationTypeName = settingsViewModel.ApplicationTypeName;

				// Clamps the stored value: 8 becomes 5, while 5 or less is kept.
				if (DataMigrationSettings.ParallelBatches > 5)
				{
					DataMigrationSettings.ParallelBatches = 5; // 5 ist das Maximum an Parallel-Batches und bei neuen Kunden und Konfigurationen immer korrekt
				}

				// Only two combinations are handled. Any other combination leaves both item lists
				// as they are, which means empty on the first build, so the basis context then
				// holds only its title.
				if (this.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name && this._applicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFeed.Name)
				{
					this.BasisDataMigrationItems = new List<IDataMigrationItem>()
					{
						new DataLanguageDataMigrationItem(),
						new FolderDataMigrationItem(DataMigrationSettings),
						new UnitDataMigrationItem(DataMigrationSettings),
						new UserDataMigrationItem(),
					};
					this.AdditionalDataMigrationItems = new List<IDataMigrationItem>()
					{
						new AnalysisMethodDataMigrationItem(),
						new NutrientDataMigrationItem(),			
						new LibraryDataMigrationItem(DataMigrationSettings),
						new LayoutComponentDataMigrationItem(),
						new ParameterDataMigrationItem(DataMigrationSettings)
					};



					// These application settings decide whether article, recipe-version and
					// dimension-related items are offered.
					var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
					if (applicationSettings.UseArticles)
                    {
						AdditionalDataMigrationItems.Add(new ArticleDataMigrationItem());
                    }

					// The order of the additional items is the order of their checkboxes and of
					// their indices in DataMigrationItems.
					AdditionalDataMigrationItems.AddRange(new List<IDataMigrationItem>()
					{
						new CustomerDataMigrationItem(),
						new UnitSystemDataMigrationItem(),
						new SiteDataMigrationItem(false),
						new SiteDataMigrationItem(true),
						new CoefficientDataMigrationItem(),
						new CoefficientSetDataMigrationItem(),
						new AnimalTypeDataMigrationItem(false),
						new NutrientSelectionTableDataMigrationItem(DataMigrationSettings),
						new NutrientSetDataMigrationItem(DataMigrationSettings),
						new IngredientDataMigrationItem(DataMigrationSettings),
						new IngredientSiteOverlayDataMigrationItem(DataMigrationSettings),
						new IngredientCustomerOverlayDataMigrationItem(DataMigrationSettings),
						new AnimalTypeDataMigrationItem(true),
						new IngredientProductionPropertyDataMigrationItem(DataMigrationSettings),
						new NameSystemDataMigrationItem(),
						new DeclarationSetDataMigrationItem(DataMigrationSettings),
						new DeclarationCategoryDataMigrationItem(),
						new DeclarationIngredientDataMigrationItem(),
						new DeclarationIngredientAssignmentDataMigrationItem(DataMigrationSettings),
						new ExternalConstraintDataMigrationItem(),
						new IngredientPricelistDataMigrationItem(DataMigrationSettings),
						new IngredientPricelistSiteOverlayDataMigrationItem(DataMigrationSettings),
						new IngredientPricelistCustomerOverlayDataMigrationItem(DataMigrationSettings),
						new EquationDataMigrationItem(DataMigrationSettings)
					});

					// Dimension items are offered only when the constructor flag allows it.
					if (this._isDimensionMigrationPossible)
						AdditionalDataMigrationItems.Add(new DimensionDataMigrationItem());

					// The recipe item appears several times with different flag arguments, and
					// each instance gets its own checkbox. The fourth argument of the first one
					// follows UseRecipeVersions.
					AdditionalDataMigrationItems.AddRange(new List<IDataMigrationItem>()
					{
						new RecipeDataMigrationItem(DataMigrationSettings, false, false, applicationSettings.UseRecipeVersions,false),
						new RecipeProductionPropertyDataMigrationItem(DataMigrationSettings),
						new RecipePricelistDataMigrationItem(),
						new ProductMasterDataMigrationItem(DataMigrationSettings),
						new ProductDataMigrationItem(DataMigrationSettings),
						new RecipeDataMigrationItem(DataMigrationSettings, true, false,false,false),
						new RecipeDataMigrationItem(DataMigrationSettings, false, true,false,false)
					});

					if (this._isDimensionMigrationPossible)

						AdditionalDataMigrationItems.Add(new RecipeDimensionDataMigrationItem());

					// A further recipe item with its last two flags set is offered only when
					// recipe versions are in use.
					if (applicationSettings.UseRecipeVersions)
					{
						AdditionalDataMigrationItems.Add(new RecipeDataMigrationItem(DataMigrationSettings, false, false,true,true));
					}

					AdditionalDataMigrationItems.AddRange(new List<IDataMigrationItem>()
					{
						new SelectionDataMigrationItem(),
						new LabelDefinitionDataMigrationItem(),
						new LabelDefinitionSettingsDataMigrationItem(),
						new RationDataMigrationItem(DataMigrationSettings),
					});
				}
				else if (this.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name && this._applicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name)
				{
					// The food branch offers the same basis items as the feed branch; only the
					// additional items differ.
					this.BasisDataMigrationItems = new List<IDataMigrationItem>()
					{
						new DataLanguageDataMigrationItem(),
						new FolderDataMigrationItem(DataMigrationSettings),
						new UnitDataMigrationItem(DataMigrationSettings),
						new UserDataMigrationItem()
					};
					this.AdditionalDataMigrationItems = new List<IDataMigrationItem>()
					{
						new LayoutComponentDataMigrationItem(),
						new AnalysisMethodDataMigrationItem(),
						new NutrientDataMigrationItem(),
						new AllergenDataMigrationItem(),
						new ClaimDataMigrationItem(),					
						new LibraryDataMigrationItem(DataMigrationSettings),
						new ParameterDataMigrationItem(DataMigrationSettings),

					};



					var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
					if (applicationSettings.UseArticles)
					{
						AdditionalDataMigrationItems.Add(new ArticleDataMigrationItem());
					}
				
				AdditionalDataMigrationItems.AddRange(new List<IDataMigrationItem>()
				{
					new CustomerDataMigrationItem(),
					new SiteDataMigrationItem(false),
					new AnimalTypeDataMigrationItem(false),
					new NutrientSelectionTableDataMigrationItem(DataMigrationSettings),
					new NutrientSetDataMigrationItem(DataMigrationSettings),
					new OriginDataMigrationItem(DataMigrationSettings),
					new MeasureDataMigrationItem(),
					new NutrientLossTableDataMigrationItem(DataMigrationSettings),
					new IngredientDataMigrationItem(DataMigrationSettings),
					new IngredientSiteOverlayDataMigrationItem(DataMigrationSettings),
					new IngredientProductionPropertyDataMigrationItem(DataMigrationSettings)
				});

					// The packaging material item depends on EnablePackaging.
					if (applicationSettings.EnablePackaging)
					{
						AdditionalDataMigrationItems.Add(new PackagingMaterialDataMigrationItem());
					}

					AdditionalDataMigrationItems.AddRange(new List<IDataMigrationItem>()
					{
						new AlternativeSetDataMigrationItem(),
						new DeclarationSetDataMigrationItem(DataMigrationSettings),
						new DeclarationCategoryDataMigrationItem(),
						new DeclarationIngredientDataMigrationItem(),
						new DeclarationIngredientAssignmentDataMigrationItem(DataMigrationSettings),
						new IngredientPricelistDataMigrationItem(DataMigrationSettings),
						new IngredientPricelistSiteOverlayDataMigrationItem(DataMigrationSettings),
						new NutrientReferenceTableDataMigrationItem(),
						new ServingDataMigrationItem(),
						new EquationDataMigrationItem(DataMigrationSettings)
					});

					
					// In the food branch, the recipe and selection items are offered only when
					// recipe versions are in use.
					if (applicationSettings.UseRecipeVersions)
					{
						AdditionalDataMigrationItems.AddRange(new List<IDataMigrationItem>()
						{
							new RecipeDataMigrationItem(DataMigrationSettings, false, false,false,false),
							new SelectionDataMigrationItem(),

						});
					}
				}

				var basisImportContext = new NorrorelFormContext<DataMigrationSelectionViewModel>()
				{
					Entity = this,
					LabelWidth = 300
				};

				// Every item is initialized with the migration type before any field reads its
				// Description or flags.
				this.BasisDataMigrationItems.ForEach(x => x.Initialize(this.MigrationType));
				this.AdditionalDataMigrationItems.ForEach(x => x.Initialize(this.MigrationType));

				// Allgemeines
				basisImportContext.AddFieldTitle(NorrorelTranslateToken.NullToken);
				// Ends up as the number of basis items and is used as the offset when binding the
				// additional checkboxes.
				var lastAdpIndex = 0;
				foreach (var (dataMigrationItem, index) in this.BasisDataMigrationItems.Select((dataMigrationItem, index) => (dataMigrationItem, index)))
                {
					var lastIndex = index;
					var item = dataMigrationItem;
					// The binding goes through the combined list at the captured position, not
					// through the item itself.
					var field = basisImportContext.AddFieldCheckBox(item.Description, x => x.DataMigrationItems[lastIndex].IsSelected);
					// The information text is shown unless the item runs both in batches and in
					// parallel.
					if (!item.RunInBatches || !item.RunInParallel) // nur anzeigen wenn es StandardDaten oder MasterMix ist. Bei Ingredient Migration startet man ein Tool, was sich den Status merkt
					{
						field.WithInformationToken(item.ExtendedDescription);
					}
					lastAdpIndex++;
				}
				// Assigned once all fields exist, so the view gets a complete context in a single
				// change notification.
				BasisImportContext = basisImportContext;

				var additionalImportContext = new NorrorelFormContext<DataMigrationSelectionViewModel>()
				{
					Entity = this,
					LabelWidth = 300
				};
				foreach (var (dataMigrationItem, index) in this.AdditionalDataMigrationItems.Select((dataMigrationItem, index) => (dataMigrationItem, index)))
				{
					// Shifts by the basis count: with 4 basis items, additional index 0 binds to
					// DataMigrationItems[4].
					var lastIndex = index + lastAdpIndex;
					var item = dataMigrationItem;
					// The field's visibility follows ShowCheckBox; a hidden field still keeps its
					// slot and binding index.
					var field = additionalImportContext.AddFieldCheckBox(item.Description, x => x.DataMigrationItems[lastIndex].IsSelected).WithIsVisible(item.ShowCheckBox);
					if(!item.RunInBatches  || !item.RunInParallel)	// nur anzeigen wenn es StandardDaten oder MasterMix ist. Bei Ingredient Migration startet man ein Tool, was sich den Status merkt
						field.WithInformationToken(item.ExtendedDescription);
				}
				// As with the basis context, it is published only after all fields are added.
				AdditionalImportContext = additionalImportContext;
			}
			
			#endregion

			#region interface impl

			public override async Task<bool> EvaluatePage()
            {
                // Without settings the page fails before the base evaluation runs.
                if (DataMigrationSettings == null)
                    return false;

				if (!await base.EvaluatePage())
                    return false;

				// Clears errors from earlier evaluations so the check below decides the result
				// alone.
				Errors.Clear();
				// Looks at both lists through the combined property, so one selected item in
				// either section is enough.
				if (!this.DataMigrationItems.Any(x => x.IsSelected))
				{
					Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneAction);
                }

				// The page passes only if no error was added.
				return !this.Errors.Any();
			}

			#endregion
		}
	}
}

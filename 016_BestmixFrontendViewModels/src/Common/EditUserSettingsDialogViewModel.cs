/*
 * Holds the state and visibility rules of a dialog for viewing and editing user settings, which
 * the user can confirm or cancel. Menu-entry flags and a few objects sit in backing fields behind
 * setters that raise a change notification only when the value really changes. Most section-level
 * visibility properties are not stored: each read asks Permissions, the client context or the
 * session permission set again, so no change is ever raised for them. A static constructor starts
 * loading languages in the background once per type, before any instance is built. Two working
 * datasets, Wds and WdsEdit, are kept side by side, and replacing WdsEdit also asks bindings to
 * re-read CanConfirm.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Business.Validators;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.DomainObjects.Common;
using Bestmix.Domain.Dtos;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Bestmix.Frontend.ViewModels.Management;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Frontend.ViewModels.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Common
{
	public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
	{
		/// <summary>
		/// Holds the validator for working datasets; it is declared here but never assigned or read
		/// in this class body.
		/// </summary>
		private WorkingDataSetValidator _workingDataSetValidator;
		/// <summary>
		/// Backing field for RefetchAllCache; it starts false, and only code inside this class can
		/// change it because the setter is private.
		/// </summary>
		private bool _refetchAllCache;
		private IUserSetting _gridLayoutUserSettings;
		private IControlUserSetting _generalLayoutUserSetting;
		private NorrorelNavigationItemCollection _navigationItems;
		/// <summary>
		/// Backing fields for the left-hand menu flags. Each starts false, so an entry stays hidden
		/// until code in this class sets its property to true.
		/// </summary>
		private bool _generalVisible;
		private bool _recipeVisible;
		private bool _rationVisible;
		private bool _ingredientVisible;
		private bool _productVisible;
		private bool _rationProjectVisible;
		private bool _procisionVisible;
		private bool _sampleVisible;
		private bool _profileVisible;
		private bool _aboutVisible;
		private bool _recipeSwingOptionsVisible;
		/// <summary>
		/// Two working datasets held side by side under the "Compare working-datasets" region;
		/// WdsEdit differs from Wds only in also notifying CanConfirm when it is replaced.
		/// </summary>
		private WorkingDataSet _wds;
		private WorkingDataSet _wdsEdit;

		#region Refetch all cache
		/// <summary>
		/// Raises a change notification only on a real change, so setting true twice notifies once.
		/// </summary>
		public bool RefetchAllCache
		{
			get { return _refetchAllCache; }
			// A private setter means outside callers can read the flag but never set it.
			private set
			{
				if (_refetchAllCache == value)  return;
				_refetchAllCache = value;
				OnPropertyChanged(nameof(RefetchAllCache));
			}
		}
		#endregion Refetch all cache

		#region Tab managers
		/// <summary>
		/// Get-only, so the list reference can only be assigned during construction; items can
		/// still be added to or removed from the list itself afterwards.
		/// </summary>
		public List<ITabManager> TabManagers { get;}
		#endregion Tab managers

		#region DisplayToken
		/// <summary>
		/// Fixed translation token for the dialog title, the same for every instance.
		/// </summary>
		public override NorrorelTranslateToken DisplayToken
		{
			get
			{
				return BestmixToken.UiLabel_UserSettings;
			}
		}
		#endregion DisplayToken

		#region Image
		/// <summary>
		/// Fixed image for the dialog, the same for every instance.
		/// </summary>
		public override NorrorelImage Image
		{
			get
			{
				return NorrorelImage.User;
			}
		}
		#endregion Image

		#region Static stuff
		/// <summary>
		/// Runs once, before the first instance is created or any static member is used, so the
		/// language load starts as early as possible and is shared by all dialogs.
		/// </summary>
		static EditUserSettingsDialogViewModel()
		{
			// Task.Run with a Func<Task> starts GetAllLanguages on the thread pool and returns a
			// task that completes only when the inner task completes. An exception thrown by the
			// load is stored in that task, not thrown from the type initializer, so it shows up
			// where GetAllLanguagesTask is awaited.
			GetAllLanguagesTask = Task.Run(new Func<Task>(GetAllLanguages));
		}
		#endregion Static stuff

		#region UI element visibility

		#region Left hand menu
		/// <summary>
		/// UserSetting grid settings.
		/// </summary>
		public IUserSetting GridLayoutUserSettings
		{
			get { return _gridLayoutUserSettings; }
			set
			{
				// The static object.Equals handles null on either side: null to null returns
				// early, and null to non-null assigns and notifies without calling a method on
				// null.
				if (Equals(_gridLayoutUserSettings, value)) return;
				_gridLayoutUserSettings = value;
				OnPropertyChanged(nameof(GridLayoutUserSettings));
			}
		}

		/// <summary>
		/// UserSetting settings.
		/// </summary>
		public IControlUserSetting GeneralLayoutUserSetting
		{
			get { return _generalLayoutUserSetting; }
			set
			{
				if (Equals(_generalLayoutUserSetting, value)) return;
				_generalLayoutUserSetting = value;
				OnPropertyChanged(nameof(GeneralLayoutUserSetting));
			}
		}

		/// <summary>
		/// UserSetting form navigation-items.
		/// </summary>
		public NorrorelNavigationItemCollection NavigationItems
		{
			get { return _navigationItems; }
			set
			{
				if (Equals(_navigationItems, value)) return;
				_navigationItems = value;
				OnPropertyChanged(nameof(NavigationItems));
			}
		}

		/// <summary>
		/// Defines if general settings menu entry should be visible.
		/// </summary>
		public bool GeneralVisible
		{
			get { return _generalVisible; }
			private set
			{
				// Same guard pattern as the other flags: an unchanged bool returns at once, so
				// bindings see no redundant change event.
				if (_generalVisible == value) return;
				_generalVisible = value;
				OnPropertyChanged(nameof(GeneralVisible));
			}
		}

		/// <summary>
		/// Defines if recipe settings menu entry should be visible.
		/// </summary>
		public bool RecipeVisible
		{
			get { return _recipeVisible; }
			private set
			{
				if (_recipeVisible == value) return;
				_recipeVisible = value;
				OnPropertyChanged(nameof(RecipeVisible));
			}
		}

		/// <summary>
		/// Defines if ration settings menu entry should be visible.
		/// </summary>
		public bool RationVisible
		{
			get { return _rationVisible; }
			private set
			{
				if (_rationVisible == value) return;
				_rationVisible = value;
				OnPropertyChanged(nameof(RationVisible));
			}
		}

		/// <summary>
		/// Defines if ingredient settings menu entry should be visible.
		/// </summary>
		public bool IngredientVisible
		{
			get { return _ingredientVisible; }
			private set
			{
				if (_ingredientVisible == value) return;
				_ingredientVisible = value;
				OnPropertyChanged(nameof(IngredientVisible));
			}
		}

		/// <summary>
		/// Defines if product settings menu entry should be visible.
		/// </summary>
		public bool ProductVisible
		{
			get { return _productVisible; }
			private set
			{
				if (_productVisible == value) return;
				_productVisible = value;
				OnPropertyChanged(nameof(ProductVisible));
			}
		}

		/// <summary>
		/// Defines if ration project settings menu entry should be visible.
		/// </summary>
		public bool RationProjectVisible
		{
			get { return _rationProjectVisible; }
			private set
			{
				if (_rationProjectVisible == value) return;
				_rationProjectVisible = value;
				OnPropertyChanged(nameof(RationProjectVisible));
			}
		}

		/// <summary>
		/// Defines if procision settings menu entry should be visible.
		/// </summary>
		public bool ProcisionVisible
		{
			get { return _procisionVisible; }
			private set
			{
				if (_procisionVisible == value) return;
				_procisionVisible = value;
				OnPropertyChanged(nameof(ProcisionVisible));
			}
		}

		/// <summary>
		/// Defines if sample settings menu entry should be visible.
		/// </summary>
		public bool SampleVisible
		{
			get { return _sampleVisible; }
			private set
			{
				if (_sampleVisible == value) return;
				_sampleVisible = value;
				OnPropertyChanged(nameof(SampleVisible));
			}
		}

		/// <summary>
		/// Defines if profile settings menu entry should be visible.
		/// </summary>
		public bool ProfileVisible
		{
			get { return _profileVisible; }
			private set
			{
				if (_profileVisible == value) return;
				_profileVisible = value;
				OnPropertyChanged(nameof(ProfileVisible));
			}
		}

		/// <summary>
		/// Defines if about settings menu entry should be visible.
		/// </summary>
		public bool AboutVisible
		{
			get { return _aboutVisible; }
			private set
			{
				if (_aboutVisible == value) return;
				_aboutVisible = value;
				OnPropertyChanged(nameof(AboutVisible));
			}
		}
		#endregion Left hand menu

		#region General
		#region Equations
		/// <summary>
		/// Defines if equation settings are visible.
		/// </summary>
		public bool EquationVisible
		{
			// BestmixFeature.UseEquations is converted to NorrorelFeature by its numeric value, so
			// the framework can check a feature that is defined in the domain enum. This result
			// gates every section's equations visibility below.
			get { return Permissions.HasFeature((NorrorelFeature)BestmixFeature.UseEquations, false); }
		}
		#endregion Equations

		#region System
		/// <summary>
		/// Defines if general settings should be visible.
		/// </summary>
		public bool GeneralSettingsVisible
		{
			// Computed on each read and not cached, so a change in permissions takes effect on the
			// next read. No change notification is raised, though, so bound views update only when
			// they re-read the property.
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_GeneralSettings, false); }
		}
		#endregion System

		#region Language
		/// <summary>
		/// Defines if general language settings should be visible.
		/// </summary>
		public bool GeneralLanguageVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_Language, false); }
		}
		#endregion Language

		#region Working dataset
		/// <summary>
		/// Defines if working dataset should be visible.
		/// </summary>
		public bool GeneralWorkingDatasetVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_WorkingDataset, false); }
		}
		#endregion Working dataset

		#region Decimal settings
		/// <summary>
		/// Defines if decimal settings should be visible.
		/// </summary>
		public bool GeneralDecimalSettingsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_DecimalSettings, false); }
		}
		#endregion Decimal settings

		#region Saving options for ingredient price lists
		/// <summary>
		/// Defines if saving options for ingredient price lists should be visible.
		/// </summary>
		public bool GeneralSavingOptionsForIngredientPricesVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_SavingOptionsForIngredientPriceLists, false); }
		}
		#endregion Saving options for ingredient price lists

		#region Saving options for constraints
		/// <summary>
		/// Defines if saving options for constraints should be visible.
		/// </summary>
		public bool GeneralSavingOptionsForConstraintsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_SavingOptionsForConstraints, false); }
		}
		#endregion Saving options for constraints

		#region Color settings
		/// <summary>
		/// Defines if color settings should be visible.
		/// </summary>
		public bool GeneralColorSettingsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_ColorSettings, false); }
		}
		#endregion Color settings

		#region Hidden messages settings
		/// <summary>
		/// Defines if hidden messages settings should be visible.
		/// </summary>
		public bool GeneralHiddenMessagesSettingsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_HiddenMessagesSettings, false); }
		}
		#endregion Hidden messages settings
		#endregion General

		#region Recipe
		#region Composition analysis settings
		/// <summary>
		/// Defines if composition analysis settings should be visible.
		/// </summary>
		public bool RecipeViewParametersCompositionAnalysisVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_ViewParametersCompositionAnalysis, false); }
		}
		#endregion Composition analysis settings

		#region Default constraint type for composition
		/// <summary>
		/// Defines if default constraint type for composition should be visible.
		/// </summary>
		public bool RecipeDefaultConstraintTypeForCompositionVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_DefaultConstraintTypeWhenAddingMaterialsInTheComposition, false); }
		}
		#endregion Default constraint type for composition

		#region Equations
		/// <summary>
		/// Defines if equations should be visible.
		/// </summary>
		public bool RecipeEquationsVisible
		{
			// && short-circuits, so when the equations feature is off the function permission is
			// never checked. For example, feature off and permission granted gives false; feature
			// on and permission granted gives true.
			get { return EquationVisible && Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_Equations, false); }
		}
		#endregion Equations

		#region Push/Pull
		/// <summary>
		/// Unlike the other recipe entries, this property only needs the push/pull function
		/// permission.
		/// </summary>
		public bool RecipePushPullFrameworkIsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_PushPullFramework, false); }
		}
		#endregion Push/Pull
		#endregion Recipe

		#region Ration
		#region Composition analysis settings
		/// <summary>
		/// Defines if composition analysis settings should be visible.
		/// </summary>
		public bool RationViewParametersCompositionAnalysisVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_ViewParametersCompositionAnalysis, false); }
		}
		#endregion Composition analysis settings

		#region Default constraint type for composition
		/// <summary>
		/// Defines if default constraint type for composition should be visible.
		/// </summary>
		public bool RationDefaultConstraintTypeForCompositionVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_DefaultConstraintTypeWhenAddingMaterialsInTheComposition, false); }
		}
		#endregion Default constraint type for composition

		#region Equations
		/// <summary>
		/// Defines if equations should be visible.
		/// </summary>
		public bool RationEquationsVisible
		{
			// Like the recipe version, this needs both the equations feature and the
			// ration-specific permission.
			get { return EquationVisible && Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_Equations, false); }
		}
		#endregion Equations
		#endregion Ration

		#region Ingredient
		#region Analysis values
		/// <summary>
		/// Defines if analysis values should be visible.
		/// </summary>
		public bool IngredientAnalysisValuesVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ingredient_AnalysisValues, false); }
		}
		#endregion Analysis values

		#region Save as ingredient
		/// <summary>
		/// Defines if save as ingredient is visible.
		/// </summary>
		public bool IngredientSaveAsIngredientVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ingredient_SaveAsIngredient, false); }
		}
		#endregion Save as ingredient

		#region Equations
		/// <summary>
		/// Defines if equations should be visible.
		/// </summary>
		public bool IngredientEquationsVisible
		{
			// Ingredient equations need both the equations feature and this ingredient permission.
			get { return EquationVisible && Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ingredient_Equations, false); }
		}
		#endregion Equations

		#region Site availability filter
		/// <summary>
		/// Defines if site availability filter should be visible.
		/// </summary>
		public bool IngredientSiteAvailabilityFilterVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ingredient_IngredientFilter, false); }
		}
		#endregion Site availability filter
		#endregion Ingredient

		#region Product
		#region Default composition toggle view
		/// <summary>
		/// Defines if the default composition toggle view is visible.
		/// </summary>
		public bool ProductDefaultCompositionToggleViewVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Product_ViewParametersCompositionAnalysis, false); }
		}
		#endregion Default composition toggle view

		#region Tags FormContext
		/// <summary>
		/// Defines if the tags FormContext is visible.
		/// </summary>
		public bool ProductTagFormContextIsVisible
		{
			// This comes from application settings rather than a user permission. A new
			// ApplicationSettings is built from ClientContext, cast to INorrorelContext, on each
			// read, so the current UseTags value is always returned.
			get { return new ApplicationSettings((INorrorelContext)ClientContext).UseTags; }
		}
		#endregion Tags FormContext
		#endregion Product

		#region Ration project
		#region Equations
		/// <summary>
		/// Defines if equations should be visible.
		/// </summary>
		public bool RationProjectEquationsVisible
		{
			// Ration-project equations follow the same two-part rule: the equations feature and
			// the matching permission.
			get { return EquationVisible && Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_RationProject_Equations, false); }
		}
		#endregion Equations
		#endregion Ration project

		#region Procision
		#region Default composition toggle view
		/// <summary>
		/// Defines if the default composition toggle view should be visible.
		/// </summary>
		public bool ProcisionDefaultCompositionToggleViewVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Procision_ViewParametersCompositionAnalysis, false); }
		}
		#endregion Default composition toggle view

		#region Default constraint type for added PO materials
		/// <summary>
		/// Defines if the default constraint type for added PO materials should be visible.
		/// </summary>
		public bool ProcisionDefaultConstraintTypeForAddedPOMaterialsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Procision_DefaultConstraintTypeForAddedPOMaterials, false); }
		}
		#endregion Default constraint type for added PO materials
		#endregion Procision

		#region Sample
		#region Analysis values
		/// <summary>
		/// Defines if analysis values should be visible.
		/// </summary>
		public bool SampleAnalysisValuesVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Sample_AnalysisValues, false); }
		}
		#endregion Analysis values
		#endregion Sample

		#region Profile
		/// <summary>
		/// Defines if user settings profile is visible.
		/// </summary>
		public bool UserSettingsProfileVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_UserSettingsProfile, false); }
		}
		#endregion Profile

		#region Features
		/// <summary>
		/// Defines if ration-feature is visible.
		/// </summary>
		public bool RationFeatureVisible
		{
			// BestmixFeature.Feed is converted to NorrorelFeature by value, in the same way as
			// UseEquations above.
			get { return Permissions.HasFeature((NorrorelFeature)BestmixFeature.Feed, false); }
		}
		#endregion Features

		#region Snapshot
		/// <summary>
		/// Defines if recipe snapshot permissions are visible.
		/// </summary>
		public bool RecipeSnapshotVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_Snapshot, false); }
		}/// <summary>
		/// Defines if recipe swing permissions are visible.
		/// </summary>
		public bool RecipeSwingVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_SwingSettings, false); }
		}
		/// <summary>
		/// Defines if recipe swing options are visible.
		/// </summary>
		public bool RecipeSwingOptionsVisible
		{
			// Unlike RecipeSwingVisible, which is computed from a permission, this flag is stored
			// and only changes when code in this class sets it.
			get { return _recipeSwingOptionsVisible; }
			private set
			{
				if (_recipeSwingOptionsVisible == value)return;
				_recipeSwingOptionsVisible = value;
				OnPropertyChanged(nameof(RecipeSwingOptionsVisible));
			}
		}

		/// <summary>
		/// Defines if ration snapshot permissions are visible.
		/// </summary>
		public bool RationSnapshotVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_Snapshot, false); }
		}
		#endregion Snapshot

		#region CN/CP/S
		/// <summary>
		/// Defines if CN/CP/S is visible.
		/// </summary>
		public bool RationCNCPSVisible
		{
			// Both checks must pass: the function permission, and the CN/CP/S model name appearing
			// in the session's ModelsPermittedBySubscription. Because of short-circuiting, the
			// subscription list is read only when the permission is granted.
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_CNCPS, false) && SharedBusinessServices.Context.Session.PermissionSet.ModelsPermittedBySubscription.Contains(NorrorelModel.CNCPS.Name); }
		}
		#endregion CN/CP/S
		#endregion UI element visibility

		#region Compare working-datasets
		public WorkingDataSet Wds
		{
			get { return _wds; }
			set
			{
				// Static Equals treats two null datasets as equal and compares non-null ones with
				// the dataset type's Equals, so an equal but separate instance raises no
				// notification.
				if (Equals(_wds, value)) return;
				_wds = value;
				OnPropertyChanged(nameof(Wds));
			}
		}
		/// <summary>
		/// Setting this property is what tells bindings to re-check whether the dialog can be
		/// confirmed.
		/// </summary>
		public WorkingDataSet WdsEdit
		{
			get { return _wdsEdit; }
			set
			{
				if (Equals(_wdsEdit, value)) return;
				_wdsEdit = value;
				// CanConfirm is notified before WdsEdit, so anything bound to the confirm state
				// re-reads it whenever the edited dataset is replaced.
				OnPropertyChanged(nameof(CanConfirm));
				OnPropertyChanged(nameof(WdsEdit));
			}
		}
		#endregion Compare working-datasets

		/// <summary>
		/// Local settings are held as a pair, like Wds and WdsEdit: a plain instance and an Edit
		/// instance.
		/// </summary>
		private LocalSettings _localSettings;
		private LocalSettings _localSettingsEdit;

		/// <summary>
		/// Currently selected UI language and data language; both are kept separately from the two
		/// language form contexts declared below.
		/// </summary>
		private UiLanguage _currentUiLanguage;

		private ListDataLanguage _currentDataLanguage;

		/// <summary>
		/// Plain flags for the general section; they have no properties or notifications in this
		/// class body.
		/// </summary>
		private bool _areDetailsScreenOpen;
		private bool _areIngredientOverviewActive;
		private bool _closeEntityAfterPP;
		/// <summary>
		/// Form contexts for the general sections, typed by the framework interface rather than a
		/// concrete view model.
		/// </summary>
		private INorrorelFormContext _uiLanguageFormContext;
		private INorrorelFormContext _languageFormContext;
		private INorrorelFormContext _workingDatasetForm;
		private INorrorelFormContext _decimalSettingsFormContext;
		/// <summary>
		/// Decimal counts for each area. As int fields they start at 0 until assigned.
		/// </summary>
		private int _recipeCompositionDecimals;
		private int _rationCompositionDecimals;
		private int _multiblendConsumptionDecimals;
		private int _productionOrderCompositionDecimals;
		private int _pricesDecimals;
		private int _coefficientValuesDecimals;
		/// <summary>
		/// Form contexts for the ingredient price-list saving options and the constraint saving
		/// options. Their choices are held in _priceSaving and _constraintSaving.
		/// </summary>
		private INorrorelFormContext _optionsForIngredientPriceListsContext;

		private INorrorelFormContext _optionsForConstraintsContext;
		private INorrorelFormContext _defaultCompositionToggleContext;

		/// <summary>
		/// Saving modes as domain enum values, one each for prices, constraints and swing.
		/// </summary>
		private BestmixPriceSaving _priceSaving;

		private BestmixConstraintSaving _constraintSaving;

		private BestmixSwingSaving _swingSaving;

		/// <summary>
		/// Flags for reusing and saving the previous solution, plus the items-per-level flag.
		/// </summary>
		private bool _alwaysSetPreviousSolution;

		private bool _alwaysSavePreviousSolution;

		private bool _itemsPerLevel;

		/// <summary>
		/// A color settings form bound to this view model, with the grid and tree-grid colors it
		/// edits in the fields below.
		/// </summary>
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _colorSettingsFormContext;

		/// <summary>
		/// Colors for grid cells whose values equal a constraint, its minimum or its maximum, and
		/// for even and alternate tree-grid level rows.
		/// </summary>
		private NorrorelColor _gridColorConstraintsValueEqual;

		private NorrorelColor _gridColorMinConstraintsValueEqual;
		private NorrorelColor _gridColorMaxConstraintsValueEqual;
		private NorrorelColor _treeGridColorLevelHighlightEvenRow;
		private NorrorelColor _treeGridColorLevelHighlightAlternateRow;

		private NorrorelColor _gridColorHighLightedValue;

		/// <summary>
		/// A grid context and an observable collection over the same HiddenMessageRow type, so the
		/// collection can hold the rows the grid context shows.
		/// </summary>
		private NorrorelGridContext<HiddenMessageRow> _hiddenMessagesSettingsGridContext;
		private NorrorelObservableCollection<HiddenMessageRow> _hiddenMessages;
		/// <summary>
		/// Most section forms are NorrorelFormContext&lt;EditUserSettingsDialogViewModel&gt;, which
		/// means their fields bind directly to properties of this view model.
		/// </summary>
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _generalFormContext;
		/// <summary>
		/// Holds the composition toggle view for recipes; ration and product keep their own
		/// separate instances below.
		/// </summary>
		private HasCompositionToggleView _recipeCompositionToggleView;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _recipeDefaultConstraintTypeForm;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _recipeEquationsForm;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _recipePushPullFrameworkForm;
		/// <summary>
		/// This is the only form typed to WorkingDataSet rather than this view model, so its fields
		/// bind to a working dataset object and not to dialog properties.
		/// </summary>
		private NorrorelFormContext<WorkingDataSet> _recipeSwingSettingsForm;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _recipeTakeSnapshotAutomaticallyForm;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _rationTakeSnapshotAutomaticallyForm;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _rationCNCPSForm;
		private HasCompositionToggleView _rationCompositionToggleView;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _rationDefaultConstraintTypeForm;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _rationEquationsForm;
		private HasCompositionToggleView _productCompositionToggleView;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _productTagFormContext;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _ingredientShowAnalysisValueForm;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> _ingredientSaveAsIngredientForm;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> dnkq;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> dnkr;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> dnks;
		private HasCompositionToggleView dnkt;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> dnku;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> dnkv;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> dnkw;
		private int? dnkx;
		private string dnky;
		private NorrorelFormContext<EditUserSettingsDialogViewModel> dnkz;
		private UserSettingsProfileRestoreViewModel dnla;
		private NorrorelTranslateToken dnlb;
		/// <summary>
		/// Recipe options: sub-recipe change display and save modes, default constraint type names,
		/// automatic equation runs, value icons, swing field visibility and automatic snapshots.
		/// </summary>
		private bool _recipeShowChangedSubRecipes;
		private bool _allowSaveSubRecipesManual;
		private bool _allowSaveSubRecipesFixed;
		/// <summary>
		/// Default constraint types are kept as names (string), split into absolute and percentual,
		/// and not as objects.
		/// </summary>
		private string _recipeAbsoluteDefaultConstraintTypeName;
		private string _recipePercentualDefaultConstraintTypeName;
		private bool _recipeAutomaticRunEvaluationEquation;
		private bool _recipeAutomaticRunFinancialEquation;
		private bool _recipeShowLocalValueIcons;
		private bool _recipeShowFrameworkValueIcons;
		private bool _recipeShowFrameworkOverwrittenIcons;
		private bool _recipeSwingPeriodVisible;
		private bool _recipeSwingBasedOnVisible;
		private bool _recipeTakeSnapshoptAutomatically;
		/// <summary>
		/// For rations the absolute default constraint type has two names, one for basis and one
		/// for concentrate, plus one percentual name.
		/// </summary>
		private string _rationAbsoluteDefaultConstraintTypeBasisName;
		private string _rationAbsoluteDefaultConstraintTypeConcentrateName;
		private string _rationPercentualDefaultConstraintTypeName;
		private bool _rationAutomaticRunEvaluationEquation;
		private bool _rationAutomaticRunFinancialEquation;
		private bool _rationTakeSnapshoptAutomatically;
		/// <summary>
		/// Ration CN/CP/S license text, followed by the ingredient analysis-value and site-specific
		/// saving options.
		/// </summary>
		private string _cNCPSLicense;
		private string _ingredientShowAnalysisValuesName;
		private bool _saveAnalysisSiteSpecific;
		private bool _savePricesSiteSpecific;
		/// <summary>
		/// Equation options: always execute, show an intermediate screen, and an optional
		/// alternative equation.
		/// </summary>
		private bool _equationsAlwaysExcecute;
		private bool _showIntermediateScreen;
		/// <summary>
		/// The equation is kept both as a nullable id and as a ListEquation object. A null id lets
		/// the field hold no equation at all.
		/// </summary>
		private int? _alternativeEquationId;
		private ListEquation _listEquation;
		private bool _applySiteAvailabilityFilter;
		private bool _useNameSystems;
		/// <summary>
		/// The product tag folder is stored both as a nullable id and as a ListFolder object, in
		/// the same way as the alternative equation.
		/// </summary>
		private int? _productTagFolderId;
		private ListFolder _productTagFolder;
		/// <summary>
		/// Per-area options for ration projects, procision and samples; each area keeps its own
		/// fields.
		/// </summary>
		private bool _rationProjectAutomaticRunEquation;
		private string _procisionDefaultConstraintTypeName;
		private bool _procisionTakeSnapshotAutomatically;
		/// <summary>
		/// Sample analysis values are kept by name as a string, in the same way as the ingredient
		/// analysis values.
		/// </summary>
		private string _sampleShowAnalysisValuesName;
	}
}

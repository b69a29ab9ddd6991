/*
 * Backs the edit screen for a CommunicationRoute entity. It exposes computed flags that the view
 * binds to for showing, enabling and requiring fields, builds form contexts for the settings and
 * cross-reference tabs, and builds plus-button menus and grids for the product-condition and
 * selection lists. OnInitialized picks the start tab and creates ApplicationSettings, which the
 * form builders and ShowPackaging dereference. OnAfterEntityOpened then copies product/label flags
 * from Entity, fills separator defaults, builds the forms and grids, and creates the validator.
 * Field callbacks write the choice into Entity, clear values that no longer apply, and re-announce
 * every derived flag that reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Globalization;
using System.Linq.Expressions;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;

using Bestmix.Business.Validators;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.TranslateTokens;

using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;

using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

namespace Bestmix.Frontend.ViewModels.Management
{
	/// <summary>
	/// Edit view model for a CommunicationRoute. IHasTabIndexValidation is served by TabErrors and
	/// GetFieldsOnTab, which map a tab index to the field names bound on that tab.
	/// </summary>
	public class CommunicationRouteEditViewModel : EditViewModelBase<CommunicationRoute>, IHasTabIndexValidation
	{
		#region Private fields

		/// <summary>
		/// Mirrors the entity's ExportConsolidatedComposition checkbox. Setting it through its
		/// property also announces ShowRoundConsolidatedComposition, which the entity value alone
		/// would not trigger. It is seeded while the settings form is built and updated by the
		/// checkbox callback.
		/// </summary>
		private bool isExportConsolidatedCompositionChecked;
		/// <summary>
		/// Mirror of Entity.Analysis. It is seeded in OnAfterEntityOpened and updated by
		/// AnalysisChanged; ShowAnimalTypeField and the nutrient-table fields read it.
		/// </summary>
		private bool isAnalysisChecked;
		/// <summary>
		/// True while at least one cross-reference table id is set. It enables the
		/// OnlyExportWithReferences checkbox.
		/// </summary>
		private bool relationTableSelected;
		/// <summary>
		/// Enables the split-into-dosing-places checkbox. Csv layouts turn it off.
		/// </summary>
		private bool _isSplitOptionAvailable;
		/// <summary>
		/// Created from ClientContext in OnInitialized. The form builders read UseArticles,
		/// CustomExportProductMode and EnablePackaging from it.
		/// </summary>
		private ApplicationSettings _applicationSettings;
		/// <summary>
		/// Copied from Entity.HasProductFields. CreateSettingsFormContext reads it only while
		/// building, to decide whether the whole product-settings block exists.
		/// </summary>
		private bool hasProductFields;
		/// <summary>
		/// Copied from Entity.HasLabelFields. It gates the label-settings block in the same
		/// build-time way.
		/// </summary>
		private bool hasLabelFields;
		/// <summary>
		/// Mirror of Entity.Composition. Many Show flags and visibility lambdas depend on it, so
		/// its setter fans out notifications.
		/// </summary>
		private bool isCompositionChecked;
		private bool isMaterialPricesChecked;
		private bool isAllergensChecked;
		private bool isClaimsChecked;
		/// <summary>
		/// Replaced by a new instance on every CreateSettingsFormContext call, including each
		/// file-layout change.
		/// </summary>
		private INorrorelFormContext settingsFormContext;
		private INorrorelFormContext crossReferencesFormContext;
		/// <summary>
		/// One menu per product-condition or selection list. Each holds a single add button, or
		/// nothing if the builder returned null.
		/// </summary>
		private NorrorelMenuItemCollection sitePlusButton;
		private NorrorelMenuItemCollection customerPlusButton;
		private NorrorelMenuItemCollection recipeFolderPlusButton;
		private NorrorelMenuItemCollection productFolderPlusButton;
		private NorrorelMenuItemCollection animalTypePlusButton;
		private NorrorelMenuItemCollection labelDefinitionsPlusButton;
		private NorrorelMenuItemCollection languagesPlusButton;
		private NorrorelMenuItemCollection ingredientParametersPlusButton;
		private NorrorelMenuItemCollection productParametersPlusButton;
		/// <summary>
		/// Grid contexts listing the ids already in each list, each with a remove command in its
		/// context menu.
		/// </summary>
		private INorrorelGridContext siteGridContext;
		private INorrorelGridContext customerGridContext;
		private INorrorelGridContext recipeFolderGridContext;
		private INorrorelGridContext productFolderGridContext;
		private INorrorelGridContext animalTypeGridContext;
		private INorrorelGridContext labelDefinitionsGridContext;
		private INorrorelGridContext languagesGridContext;
		private INorrorelGridContext ingredientParametersGridContext;
		private INorrorelGridContext productParametersGridContext;
		/// <summary>
		/// Help text for the export-file info dialog. It is rebuilt in CreateSettingsFormContext,
		/// with or without the %ArticleCode% placeholder depending on
		/// ApplicationSettings.UseArticles.
		/// </summary>
		private NorrorelTranslateToken token;

		#endregion

		#region Public properties

		/// <summary>
		/// One error flag per tab index. The constants below name indexes 0 to 4, and
		/// GetFieldsOnTab uses the same numbering.
		/// </summary>
		public bool[] TabErrors { get; } = new bool[10];
		/// <summary>
		/// These indexes drive the start tab chosen in OnInitialized and the switch in
		/// GetFieldsOnTab, so they must match the view's tab order.
		/// </summary>
		private const int TabIndexGeneral = 0;
		private const int TabIndexSettings = 1;
		private const int TabIndexProductConditions = 2;
		private const int TabIndexSelections = 3;
		private const int TabIndexCrossReferences = 4;
		/// <summary>
		/// Tab visibility is a function-permission check made on every read. Nothing is cached, so
		/// a permission change shows on the next binding refresh.
		/// </summary>
		public bool IsProductConditionsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.CommunicationRoute_TabProductConditions, false); }
		}
		public bool IsSelectionsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.CommunicationRoute_TabSelections, false); }
		}
		public bool IsSettingsVisible
		{
			get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.CommunicationRoute_TabSettings, false); }
		}
		/// <summary>
		/// Requires the permission and a route subtype other than Labels. With Entity null the
		/// null-conditional yields null, which differs from the Labels name, so only the permission
		/// decides.
		/// </summary>
		public bool IsCrossReferencesVisible
		{
			get
			{
				if (Permissions.HasFunctionPermission(BestmixFunctionPermission.CommunicationRoute_CrossReferences, false))
				{
					return Entity?.DomainSubTypeName != BestmixCommunicationRouteType.Labels.Name;
				}

				return false;
			}
		}

		/// <summary>
		/// A file target exists only when the layout is neither PublicAPI nor a connect layout.
		/// These layout flags dereference Entity without a null check, so they must not be read
		/// before an entity is loaded.
		/// </summary>
		public bool HasSaveToFile => !IsPublicApiFileLayoutTypeChosen && !IsBestmixConnectFileLayoutTypeChosen;
		public bool IsPublicApiFileLayoutTypeChosen => Entity.FileLayoutName == BestmixImportExportFileLayoutType.PublicAPI.Name;
		public bool NotPublicApiFileLayoutType => !IsPublicApiFileLayoutTypeChosen;
		public bool IsBestmixConnectFileLayoutTypeChosen => BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(Entity.FileLayoutName);
		/// <summary>
		/// Only the JSON, XF1 and XML layouts may append. The settings form shows the full action
		/// list when this is true and an overwrite-only list otherwise.
		/// </summary>
		public bool AppendIsAllowed
		{
			get
			{
				return Entity.FileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name ||
					Entity.FileLayoutName == BestmixImportExportFileLayoutType.XF1.Name ||
					Entity.FileLayoutName == BestmixImportExportFileLayoutType.BestmixXML.Name;
			}
		}
		/// <summary>
		/// Example: Csv gives AppendIsAllowed false and HasSaveToFile true, so only the
		/// overwrite-only action lookup is visible. PublicAPI makes both false, so no action lookup
		/// shows at all.
		/// </summary>
		public bool AppendIsNotAllowed => !AppendIsAllowed && HasSaveToFile;
		/// <summary>
		/// Hidden for the two Ascii layouts and XF1. SetFileLayoutName additionally clears
		/// Entity.MaterialPrices when switching to either Ascii layout; for XF1 the checkbox is
		/// only hidden.
		/// </summary>
		public bool ShowMaterialPrices
		{
			get
			{
				return Entity.FileLayoutName != BestmixImportExportFileLayoutType.Ascii.Name &&
					Entity.FileLayoutName != BestmixImportExportFileLayoutType.BestmixConnectAscii.Name &&
					Entity.FileLayoutName != BestmixImportExportFileLayoutType.XF1.Name;
			}
		}
		/// <summary>
		/// Hidden only for XF1. The checkbox it governs is added only when
		/// ApplicationSettings.CustomExportProductMode is not Default.
		/// </summary>
		public bool ShowCustomImportExportProductMode => Entity.FileLayoutName != BestmixImportExportFileLayoutType.XF1.Name;
		/// <summary>
		/// Only JSON, PublicAPI and connect layouts support rounding the consolidated composition.
		/// SetFileLayoutName uses this flag to clear RoundConsolidatedComposition.
		/// </summary>
		public bool HasFileLayoutForRoundingComposition
		{
			get
			{
				return Entity.FileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name ||
					Entity.FileLayoutName == BestmixImportExportFileLayoutType.PublicAPI.Name ||
					Entity.FileLayoutName == BestmixImportExportFileLayoutType.BestmixConnect.Name;
			}
		}
		/// <summary>
		/// Needs all three inputs. Both checkbox mirrors and SetFileLayoutName re-announce it,
		/// because any of them can flip the result.
		/// </summary>
		public bool ShowRoundConsolidatedComposition => IsCompositionChecked && HasFileLayoutForRoundingComposition && IsExportConsolidatedCompositionChecked;
		/// <summary>
		/// Each of these Show flags combines a layout test with a checkbox mirror. Whenever either
		/// input changes, the flag must be re-announced, which is why the checkbox setters and
		/// SetFileLayoutName list them among their notifications.
		/// </summary>
		public bool ShowIncludeRejectedMaterials => IsCompositionChecked && (IsJSONLayout || IsPublicApiFileLayoutTypeChosen);
		public bool ShowAllergenProperties => IsJSONOrXMLFoodOrPublicAPILayout && IsAllergensChecked;
		public bool ShowClaimProperties => IsJSONOrXMLFoodLayout && IsClaimsChecked;
		public bool ShowConsolidateOnArticle => IsJSONLayout && IsCompositionChecked;
		public bool ShowUseConsolidatedComposition => IsXMLLayout && IsCompositionChecked;
		public bool ShowExportListIngredients => IsJSONLayout && HasProductFields;
		/// <summary>
		/// ApplicationSettings is dereferenced directly, so this flag must not be read before
		/// OnInitialized assigns it. The ApplicationSettings setter re-announces it.
		/// </summary>
		public bool ShowPackaging => (IsJSONLayout || IsPublicApiFileLayoutTypeChosen) && ApplicationSettings.EnablePackaging;
		/// <summary>
		/// The result is HasProductFields only when composition is checked and the layout is JSON
		/// or connect; otherwise it is false. Example: composition on, JSON layout and product
		/// fields present gives true. The same settings with an XML layout give false.
		/// </summary>
		public bool ShowExportConsolidatedComposition
		{
			get
			{
				if (IsCompositionChecked)
				{
					if (IsJSONLayout || Entity.FileLayoutName == BestmixImportExportFileLayoutType.BestmixConnect.Name)
					{
						return HasProductFields;
					}
					else
					{
						return false;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// The private setter notifies only on a real change. It announces the dependent
		/// ShowRoundConsolidatedComposition before its own name.
		/// </summary>
		public bool IsExportConsolidatedCompositionChecked
		{
			get { return isExportConsolidatedCompositionChecked; }
			private set
			{
				if (isExportConsolidatedCompositionChecked != value)
				{
					isExportConsolidatedCompositionChecked = value;
					OnPropertyChanged(() => ShowRoundConsolidatedComposition);
					OnPropertyChanged(() => IsExportConsolidatedCompositionChecked);
				}
			}
		}

		/// <summary>
		/// Changing analysis also re-announces ShowAnimalTypeField, whose result depends on it.
		/// </summary>
		public bool IsAnalysisChecked
		{
			get { return isAnalysisChecked; }
			private set
			{
				if (isAnalysisChecked != value)
				{
					isAnalysisChecked = value;
					OnPropertyChanged(() => ShowAnimalTypeField);
					OnPropertyChanged(() => IsAnalysisChecked);
				}
			}
		}

		/// <summary>
		/// Both conditions must hold: analysis checked and the nutrient selection type set to
		/// UseAnimalType. Null Entity or settings give false. SetNutrientSelectionTypeName
		/// re-announces it after changing the type.
		/// </summary>
		public bool ShowAnimalTypeField => IsAnalysisChecked && Entity?.CommunicationRouteSettings?.NutrientSelectionTypeName == BestmixNutrientSelectionType.UseAnimalType.Name;

		/// <summary>
		/// Set from the twelve cross-reference ids in OnAfterEntityOpened, then recomputed by
		/// RelationTableChanged on every table choice.
		/// </summary>
		public bool RelationTableSelected
		{
			get { return relationTableSelected; }
			private set
			{
				if (relationTableSelected != value)
				{
					relationTableSelected = value;
					OnPropertyChanged(() => RelationTableSelected);
				}
			}
		}

		/// <summary>
		/// The view binds the split checkbox's enabled state to this; its visibility uses
		/// IsSplitDosingVisible instead.
		/// </summary>
		public bool IsSplitOptionAvailable
		{
			get { return _isSplitOptionAvailable; }
			private set
			{
				if (_isSplitOptionAvailable != value)
				{
					_isSplitOptionAvailable = value;
					OnPropertyChanged(() => IsSplitOptionAvailable);
				}
			}
		}

		/// <summary>
		/// The export file and action fields are required only when product fields exist and the
		/// layout is not PublicAPI.
		/// </summary>
		public bool IsSettingsExportFileAndActionRequired => !IsPublicApiFileLayoutTypeChosen && HasProductFields;

		/// <summary>
		/// Assigned once in OnInitialized. The setter announces ShowPackaging because that flag
		/// reads EnablePackaging from here.
		/// </summary>
		public ApplicationSettings ApplicationSettings
		{
			get { return _applicationSettings; }
			private set
			{
				if (!Equals(_applicationSettings, value))
				{
					_applicationSettings = value;
					OnPropertyChanged(() => ShowPackaging);
					OnPropertyChanged(() => ApplicationSettings);
				}
			}
		}

		/// <summary>
		/// The public setter announces the three flags that combine this with layout tests. The
		/// settings form block itself is only re-evaluated when CreateSettingsFormContext runs
		/// again.
		/// </summary>
		public bool HasProductFields
		{
			get
			{
				return hasProductFields;
			}
			set
			{
				if (hasProductFields != value)
				{
					hasProductFields = value;
					OnPropertyChanged(() => ShowExportListIngredients);
					OnPropertyChanged(() => ShowExportConsolidatedComposition);
					OnPropertyChanged(() => IsSettingsExportFileAndActionRequired);
					OnPropertyChanged(() => HasProductFields);
				}
			}
		}
		/// <summary>
		/// Read when the settings form is built to decide whether the label block is added.
		/// Changing it later does not add or remove that block by itself.
		/// </summary>
		public bool HasLabelFields
		{
			get { return hasLabelFields; }
			set
			{
				if (hasLabelFields != value)
				{
					hasLabelFields = value;
					OnPropertyChanged(() => HasLabelFields);
				}
			}
		}

		/// <summary>
		/// Guiding text for the label conditions. It is filled with the plural names of label
		/// definitions and labels, lowercased.
		/// </summary>
		public NorrorelTranslateToken LabelGuidingText => BestmixToken.UILabel_CommunicationsRoutes_LabelConditions.WithParamsToLower(BestmixDomainType.LabelDefinition.TranslateTokenPlural, BestmixDomainType.Label.TranslateTokenPlural);

		/// <summary>
		/// Every label layout except connect writes to a file. The endpoint-code field is shown
		/// exactly in the complementary case.
		/// </summary>
		public bool IsLabelExportFileAvailable => Entity.LabelLayoutName != BestmixFileLayoutType.BestmixConnect.Name;
		public bool IsLabelEndpointCodeAvailable => !IsLabelExportFileAvailable;
		/// <summary>
		/// Only the XML label layout may append. Other non-connect layouts get the overwrite-only
		/// action lookup.
		/// </summary>
		public bool LabelExportCanBeAppended => Entity.LabelLayoutName == BestmixFileLayoutType.XML.Name;
		public bool LabelExportCanOnlyBeOverwritten => !LabelExportCanBeAppended && IsLabelExportFileAvailable;

		/// <summary>
		/// Replaced rather than mutated when the settings form is rebuilt. The change notification
		/// lets the view rebind to the new context.
		/// </summary>
		public INorrorelFormContext SettingsFormContext
		{
			get { return settingsFormContext; }
			private set
			{
				if (!Equals(settingsFormContext, value))
				{
					settingsFormContext = value;
					OnPropertyChanged(() => SettingsFormContext);
				}
			}
		}

		public INorrorelFormContext CrossReferencesFormContext
		{
			get { return crossReferencesFormContext; }
			private set
			{
				if (!Equals(crossReferencesFormContext, value))
				{
					crossReferencesFormContext = value;
					OnPropertyChanged(() => CrossReferencesFormContext);
				}
			}
		}

		/// <summary>
		/// Captions for the product-condition and selection sections, resolved on each read.
		/// </summary>
		public NorrorelTranslateToken SitesTranslateToken => BestmixDomainType.Site.TranslateTokenPlural;
		public NorrorelTranslateToken CustomersTranslateToken => BestmixDomainType.Customer.TranslateTokenPlural;
		public NorrorelTranslateToken RecipeFoldersTranslateToken => BestmixToken.UiLabel_Equation_RecipeFolders;
		public NorrorelTranslateToken ProductFoldersTranslateToken => BestmixToken.UILabel_ProductFolders;
		public NorrorelTranslateToken AnimalTypesTranslateToken => BestmixDomainType.AnimalType.TranslateTokenPlural;
		public NorrorelTranslateToken IngredientParametersTranslateToken => BestmixToken.UILabel_IngredientParameters;
		public NorrorelTranslateToken ProductParametersTranslateToken => BestmixToken.UILabel_ProductParameters;
		public NorrorelTranslateToken LabelDefinitionTranslateToken => BestmixDomainType.LabelDefinition.TranslateTokenPlural;
		public NorrorelTranslateToken LanguagesTranslateToken => BestmixToken.Field_Languages;

		/// <summary>
		/// Public setters let the view model assign these menus during
		/// CreateProductConditionsFormContext. Each setter notifies only when a different instance
		/// is assigned.
		/// </summary>
		public NorrorelMenuItemCollection SitePlusButton
		{
			get { return sitePlusButton; }
			set
			{
				if (!Equals(sitePlusButton, value))
				{
					sitePlusButton = value;
					OnPropertyChanged(() => SitePlusButton);
				}
			}
		}

		public NorrorelMenuItemCollection CustomerPlusButton
		{
			get { return customerPlusButton; }
			set
			{
				if (!Equals(customerPlusButton, value))
				{
					customerPlusButton = value;
					OnPropertyChanged(() => CustomerPlusButton);
				}
			}
		}

		public NorrorelMenuItemCollection RecipeFolderPlusButton
		{
			get { return recipeFolderPlusButton; }
			set
			{
				if (!Equals(recipeFolderPlusButton, value))
				{
					recipeFolderPlusButton = value;
					OnPropertyChanged(() => RecipeFolderPlusButton);
				}
			}
		}

		public NorrorelMenuItemCollection ProductFolderPlusButton
		{
			get { return productFolderPlusButton; }
			set
			{
				if (!Equals(productFolderPlusButton, value))
				{
					productFolderPlusButton = value;
					OnPropertyChanged(() => ProductFolderPlusButton);
				}
			}
		}

		public NorrorelMenuItemCollection AnimalTypePlusButton
		{
			get { return animalTypePlusButton; }
			set
			{
				if (!Equals(animalTypePlusButton, value))
				{
					animalTypePlusButton = value;
					OnPropertyChanged(() => AnimalTypePlusButton);
				}
			}
		}

		public NorrorelMenuItemCollection LabelDefinitionsPlusButton
		{
			get { return labelDefinitionsPlusButton; }
			set
			{
				if (!Equals(labelDefinitionsPlusButton, value))
				{
					labelDefinitionsPlusButton = value;
					OnPropertyChanged(() => LabelDefinitionsPlusButton);
				}
			}
		}

		public NorrorelMenuItemCollection LanguagesPlusButton
		{
			get { return languagesPlusButton; }
			set
			{
				if (!Equals(languagesPlusButton, value))
				{
					languagesPlusButton = value;
					OnPropertyChanged(() => LanguagesPlusButton);
				}
			}
		}

		public NorrorelMenuItemCollection IngredientParametersPlusButton
		{
			get { return ingredientParametersPlusButton; }
			set
			{
				if (!Equals(ingredientParametersPlusButton, value))
				{
					ingredientParametersPlusButton = value;
					OnPropertyChanged(() => IngredientParametersPlusButton);
				}
			}
		}

		public NorrorelMenuItemCollection ProductParametersPlusButton
		{
			get { return productParametersPlusButton; }
			set
			{
				if (!Equals(productParametersPlusButton, value))
				{
					productParametersPlusButton = value;
					OnPropertyChanged(() => ProductParametersPlusButton);
				}
			}
		}

		/// <summary>
		/// Grid contexts are assigned by the Create*FormContext methods. Their setters raise change
		/// notifications only when a different instance is assigned.
		/// </summary>
		public INorrorelGridContext SiteGridContext
		{
			get { return siteGridContext; }
			private set
			{
				if (!Equals(siteGridContext, value))
				{
					siteGridContext = value;
					OnPropertyChanged(() => SiteGridContext);
				}
			}
		}

		public INorrorelGridContext CustomerGridContext
		{
			get { return customerGridContext; }
			private set
			{
				if (!Equals(customerGridContext, value))
				{
					customerGridContext = value;
					OnPropertyChanged(() => CustomerGridContext);
				}
			}
		}

		public INorrorelGridContext RecipeFolderGridContext
		{
			get { return recipeFolderGridContext; }
			private set
			{
				if (!Equals(recipeFolderGridContext, value))
				{
					recipeFolderGridContext = value;
					OnPropertyChanged(() => RecipeFolderGridContext);
				}
			}
		}

		public INorrorelGridContext ProductFolderGridContext
		{
			get { return productFolderGridContext; }
			private set
			{
				if (!Equals(productFolderGridContext, value))
				{
					productFolderGridContext = value;
					OnPropertyChanged(() => ProductFolderGridContext);
				}
			}
		}

		public INorrorelGridContext AnimalTypeGridContext
		{
			get { return animalTypeGridContext; }
			private set
			{
				if (!Equals(animalTypeGridContext, value))
				{
					animalTypeGridContext = value;
					OnPropertyChanged(() => AnimalTypeGridContext);
				}
			}
		}

		public INorrorelGridContext LabelDefinitionsGridContext
		{
			get { return labelDefinitionsGridContext; }
			private set
			{
				if (!Equals(labelDefinitionsGridContext, value))
				{
					labelDefinitionsGridContext = value;
					OnPropertyChanged(() => LabelDefinitionsGridContext);
				}
			}
		}

		public INorrorelGridContext LanguagesGridContext
		{
			get { return languagesGridContext; }
			private set
			{
				if (!Equals(languagesGridContext, value))
				{
					languagesGridContext = value;
					OnPropertyChanged(() => LanguagesGridContext);
				}
			}
		}

		public INorrorelGridContext IngredientParametersGridContext
		{
			get { return ingredientParametersGridContext; }
			private set
			{
				if (!Equals(ingredientParametersGridContext, value))
				{
					ingredientParametersGridContext = value;
					OnPropertyChanged(() => IngredientParametersGridContext);
				}
			}
		}

		public INorrorelGridContext ProductParametersGridContext
		{
			get { return productParametersGridContext; }
			private set
			{
				if (!Equals(productParametersGridContext, value))
				{
					productParametersGridContext = value;
					OnPropertyChanged(() => ProductParametersGridContext);
				}
			}
		}

		/// <summary>
		/// Null while Entity, ProductConditions or Selections is null. CreateGridContext receives
		/// lambdas that read ListObjects from these, so they need a loaded entity by the time the
		/// grid evaluates them.
		/// </summary>
		public EntityIdBlobCollection SiteObjectCollection => Entity?.ProductConditions?.Sites;
		public EntityIdBlobCollection CustomerObjectCollection => Entity?.ProductConditions?.Customers;
		public EntityIdBlobCollection RecipeFolderObjectCollection => Entity?.ProductConditions?.RecipeFolders;
		public EntityIdBlobCollection ProductFolderObjectCollection => Entity?.ProductConditions?.ProductFolders;
		public EntityIdBlobCollection AnimalTypeObjectCollection => Entity?.ProductConditions?.AnimalTypes;
		public EntityIdBlobCollection LabelDefinitionsObjectCollection => Entity?.ProductConditions?.LabelDefinitions;
		public EntityIdBlobCollection LanguagesObjectCollection => Entity?.ProductConditions?.Languages;
		/// <summary>
		/// Selection lists live under Entity.Selections, not ProductConditions. Both lists hold
		/// parameters and are told apart only by selection type.
		/// </summary>
		public EntityIdBlobCollection IngredientParametersObjectCollection => Entity?.Selections?.IngredientParameters;
		public EntityIdBlobCollection ProductParametersObjectCollection => Entity?.Selections?.ProductParameters;

		/// <summary>
		/// Composition gates most of the composition-related fields. A change re-announces all
		/// seven dependent flags before its own name.
		/// </summary>
		public bool IsCompositionChecked
		{
			get { return isCompositionChecked; }
			private set
			{
				if (isCompositionChecked != value)
				{
					isCompositionChecked = value;
					OnPropertyChanged(() => ShowRoundConsolidatedComposition);
					OnPropertyChanged(() => ShowIncludeRejectedMaterials);
					OnPropertyChanged(() => ShowConsolidateOnArticle);
					OnPropertyChanged(() => ShowUseConsolidatedComposition);
					OnPropertyChanged(() => ShowExportConsolidatedComposition);
					OnPropertyChanged(() => IsSplitDosingVisible);
					OnPropertyChanged(() => IsExportRoundedBatchVisible);
					OnPropertyChanged(() => IsCompositionChecked);
				}
			}
		}

		/// <summary>
		/// Controls visibility of the price-decimals field. No other flag depends on it.
		/// </summary>
		public bool IsMaterialPricesChecked
		{
			get { return isMaterialPricesChecked; }
			private set
			{
				if (isMaterialPricesChecked != value)
				{
					isMaterialPricesChecked = value;
					OnPropertyChanged(() => IsMaterialPricesChecked);
				}
			}
		}

		/// <summary>
		/// Together with the layout, decides whether the allergen selection table is shown and
		/// required.
		/// </summary>
		public bool IsAllergensChecked
		{
			get { return isAllergensChecked; }
			private set
			{
				if (isAllergensChecked != value)
				{
					isAllergensChecked = value;
					OnPropertyChanged(() => ShowAllergenProperties);
					OnPropertyChanged(() => IsAllergensChecked);
				}
			}
		}

		/// <summary>
		/// Together with the JSON or XML-food layout test, decides whether the claim selection
		/// table is shown and required.
		/// </summary>
		public bool IsClaimsChecked
		{
			get { return isClaimsChecked; }
			private set
			{
				if (isClaimsChecked != value)
				{
					isClaimsChecked = value;
					OnPropertyChanged(() => ShowClaimProperties);
					OnPropertyChanged(() => IsClaimsChecked);
				}
			}
		}

		/// <summary>
		/// Single-layout tests against Entity.FileLayoutName. SetFileLayoutName re-announces these
		/// after writing the new name.
		/// </summary>
		public bool IsCSVLayout => Entity.FileLayoutName == BestmixImportExportFileLayoutType.Csv.Name;
		public bool IsJSONLayout => Entity.FileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;
		public bool IsXMLLayout => Entity.FileLayoutName == BestmixImportExportFileLayoutType.BestmixXML.Name;
		public bool IsXMLFoodLayout => Entity.FileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLFood.Name;
		public bool IsDATLayout => Entity.FileLayoutName == BestmixImportExportFileLayoutType.Dat.Name;
		public bool IsXf1Layout => Entity.FileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;
		/// <summary>
		/// Allergens are offered for JSON, XML-food and PublicAPI. Claims use the narrower
		/// IsJSONOrXMLFoodLayout, which leaves out PublicAPI.
		/// </summary>
		public bool IsJSONOrXMLFoodOrPublicAPILayout => IsPublicApiFileLayoutTypeChosen || IsJSONOrXMLFoodLayout;
		public bool IsJSONOrXMLFoodLayout => IsJSONLayout || IsXMLFoodLayout;
		/// <summary>
		/// Example: composition on with the JSON layout gives visible. The same with Csv, Dat or
		/// XF1 gives hidden. Whether the box can be ticked is decided separately by
		/// IsSplitOptionAvailable.
		/// </summary>
		public bool IsSplitDosingVisible => IsCompositionChecked && !IsCSVLayout && !IsDATLayout && !IsXf1Layout;
		/// <summary>
		/// Rounded-batch export exists only for XF1 with composition on. SetFileLayoutName clears
		/// the entity value for every other layout.
		/// </summary>
		public bool IsExportRoundedBatchVisible => IsXf1Layout && IsCompositionChecked;

		/// <summary>
		/// Holds the selected tab index. OnInitialized writes it using the TabIndex constants.
		/// </summary>
		private int _selectedTabIndex;

		public int SelectedTabIndex
		{
			get => _selectedTabIndex;
			set
			{
				if (_selectedTabIndex != value)
				{
					_selectedTabIndex = value;
					OnPropertyChanged(() => SelectedTabIndex);
				}
			}
		}

		/// <summary>
		/// A newly created route opens on the General tab; an existing one opens on
		/// ProductConditions. ApplicationSettings is created here because ShowPackaging and both
		/// form builders dereference it.
		/// </summary>
		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			SelectedTabIndex = IsNewlyCreatedEntity ? TabIndexGeneral : TabIndexProductConditions;

			ApplicationSettings = new ApplicationSettings(ClientContext);
		}

		/// <summary>
		/// The order matters. The product/label flags must be copied before
		/// CreateSettingsFormContext branches on them. Separator defaults must be filled before the
		/// lookups bind. The validator is created only after the forms exist.
		/// </summary>
		public override async Task OnAfterEntityOpened()
		{
			await base.OnAfterEntityOpened();
			await base.OnInitialized();

			HasProductFields = Entity.HasProductFields;
			HasLabelFields = Entity.HasLabelFields;

			// Fills any null delimiter, decimal sign or thousand separator from the current
			// culture. The CSV lookups then open with a value.
			SetCurrentDelimiterSeparatorSign();

			// create context for the settings formcontext
			await CreateSettingsFormContext();
			// When the cross-references tab is hidden, no context is built for it.
			if (IsCrossReferencesVisible)
			{
				await CreateCrossReferencesFormContext();
			}

			// Product conditions and selections get their grids and plus buttons after the
			// settings form is built.
			await CreateProductConditionsFormContext();
			await CreateSelectionsFormContext();

			// The analysis mirror is seeded here, after the settings form. The next statement
			// derives RelationTableSelected from the twelve cross-reference ids, so
			// OnlyExportWithReferences starts enabled only if at least one is set.
			IsAnalysisChecked = Entity.Analysis;

			// relation tables are defined
			RelationTableSelected = Entity.ProductMasterCrossReferenceTableId != null || Entity.CustomerCrossReferenceTableId != null || Entity.NutrientCrossReferenceTableId != null ||
				Entity.ParameterCrossReferenceTableId != null || Entity.UnitCrossReferenceTableId != null || Entity.SiteCrossReferenceTableId != null ||
				Entity.LanguageCrossReferenceTableId != null || Entity.IngredientPricelistCrossReferenceTableId != null || Entity.IngredientCrossReferenceTableId != null ||
				Entity.AnimalTypeCrossReferenceTableId != null || Entity.AllergenCrossReferenceTableId != null || Entity.CommunicationRouteSettings.ClaimCrossReferenceTableId != null;

			// The validator receives this view model, so it can read the flags and contexts built
			// above.
			Validator = new CommunicationRouteValidator(this);
			// Example: product fields present with a Csv layout gives false, so the split checkbox
			// is disabled. SetFileLayoutName later sets it to true for any non-Csv layout,
			// whatever HasProductFields holds.
			IsSplitOptionAvailable = HasProductFields && Entity.FileLayoutName != BestmixImportExportFileLayoutType.Csv.Name;
		}

		/// <summary>
		/// Adds a read-only Type field showing the translated route subtype after the base header
		/// fields.
		/// </summary>
		public override async Task CustomizeHeaderFormContext(NorrorelFormContext<CommunicationRoute> formContext)
		{
			await base.CustomizeHeaderFormContext(formContext);

			formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.Percent50)
				.WithIsReadOnly(true);
		}

		#endregion

		#region Private methods

		/// <summary>
		///		Creates gridcontext with a delete button
		/// </summary>
		/// <param name="collectionAsDynamic">The collection of items currently in the source</param>
		/// <param name="domainType">Business object enum</param>
		/// <param name="selectionType">Source enum type</param>
		private async Task<INorrorelGridContext> CreateGridContext(Expression<Func<System.Collections.IEnumerable>> collectionAsDynamic, NorrorelDomainType domainType, CommunicationRouteSelectionType selectionType)
		{
			// Builds a grid over the ids in an EntityIdBlobCollection. The collection is passed as
			// an expression rather than a value, and the list-object type comes from the domain
			// type.
			var gridContext = CommonGridContexts.CreateGridContextForEntityIdBlobCollection(collectionAsDynamic, domainType.ListObjectType);

			// Menu caption is the remove-entities text with the domain type's translated name,
			// lowercased for the UI language.
			var contextMenuItemText = BestmixToken.Button_RemoveEntities.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
			// The command captures gridContext, so SelectedItems is read when the command runs,
			// not when it is built. Removal is sent with the selection type, so lists sharing a
			// domain type stay separate. The Delete key with no modifier is bound to it.
			var removeCommand = CommandBuilder.CreateAsync(async (o) => await EntityIdBlobCollectionHelper.RemoveFromCollectionWithEnum(this, domainType, ApiFunction.RemoveSelectionsFromCommunicationRoute, gridContext.SelectedItems, selectionType),
				null, Key.Delete, ModifierKeys.None, true);

			gridContext.ContextMenuItems = new NorrorelMenuItemCollection(
			[
				new NorrorelMenuButton(contextMenuItemText, NorrorelImage.Delete, removeCommand, () => HasAccessRead)
			]);

			// Rows the user may not see because of security are hidden from the grid.
			gridContext.HideEntitiesBlockedBySecurity = true;
			// No other awaits precede this; the returned task is already complete.
			return await Task.FromResult(gridContext);
		}

		/// <summary>
		/// Builds a searchable flyout source for TList with an optional filter. Choosing entities
		/// sends AddSelectionsToCommunicationRoute with their ids and the selection type. The
		/// result is a menu holding the button, or an empty menu when the builder returns null.
		/// </summary>
		private NorrorelMenuItemCollection CreatePlusButton<TList>(NorrorelDomainType domainType, CommunicationRouteSelectionType selectionType, INorrorelFilter filter = null)
			where TList : class, IListObject
		{
			// Button caption is the add text with the domain type's translated name, lowercased
			// for the UI language.
			var addButtonName = BestmixToken.UILabel_Add.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
			var source = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<TList>();
			source.Filter = filter;

			// Each selection sends one API call carrying every chosen id, tagged with the
			// selection type that tells the server which list to extend.
			source.EntitiesSelected += async (sender, args) =>
			{
				await ExecuteFunction(ApiFunction.AddSelectionsToCommunicationRoute, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)).WithEnum(selectionType));
			};

			var button = NorrorelPlusButtonBuilder.Create(addButtonName, source);

			var collection = new NorrorelMenuItemCollection();

			// A null button leaves the collection empty, so the view gets an empty menu instead of
			// null.
			if (button != null)
				collection.Add(button);

			return collection;
		}

		/// <summary>
		/// Creates the form view model for selecting product fields and raw materials
		/// </summary>
		private async Task CreateProductConditionsFormContext()
		{
			// sites block

			var siteCheckFilter = new NorrorelFilter<ListSite>();
			// Keeps only sites whose Id is not -1 in the flyout. The customer block below applies
			// the same filter.
			siteCheckFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Id, NorrorelFilterOperator.NotEqualTo, -1);
			SitePlusButton = CreatePlusButton<ListSite>(BestmixDomainType.Site, CommunicationRouteSelectionType.Site, siteCheckFilter);
			// The grid lists the sites already chosen. Its remove command uses the same Site
			// selection type as the plus button.
			SiteGridContext = await CreateGridContext(() => SiteObjectCollection.ListObjects, BestmixDomainType.Site, CommunicationRouteSelectionType.Site);

			// customers block

			var customerCheckFilter = new NorrorelFilter<ListCustomer>();
			customerCheckFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Id, NorrorelFilterOperator.NotEqualTo, -1);
			CustomerPlusButton = CreatePlusButton<ListCustomer>(BestmixDomainType.Customer, CommunicationRouteSelectionType.Customer, customerCheckFilter);
			CustomerGridContext = await CreateGridContext(() => CustomerObjectCollection.ListObjects, BestmixDomainType.Customer, CommunicationRouteSelectionType.Customer);

			// recipe folder block

			var recipeFolderApiFilter = new ApiFilter();
			// Loads folders whose DomainTypeName is Recipe. The permission helper keeps those
			// where the user holds Create under folder security, and the id filter then offers
			// only those. Example: five recipe folders with Create on two gives a flyout of two.
			recipeFolderApiFilter.Add("DomainTypeName", BestmixDomainType.Recipe.Name);
			var recipeFolders = await ApiClient.GetListObjects<ListFolder>(recipeFolderApiFilter, false);
			var recipeFolderIds = ClientContext.Permissions.FilterFoldersForGivenDomainTypeFolderSecurityProperty<ListFolder>(recipeFolders, BestmixDomainType.Recipe, EntityPermission.Create, ApiClient.ListObjectCache).Select(x => x.Id).ToList();
			var recipeFolderFilter = new NorrorelFilter<ListFolder>(x => x.Id, recipeFolderIds, false);
			// Both folder blocks use the Folder domain type for captions. Only the RecipeFolder or
			// ProductFolder selection type keeps additions and removals in separate lists.
			RecipeFolderPlusButton = CreatePlusButton<ListFolder>(BestmixDomainType.Folder, CommunicationRouteSelectionType.RecipeFolder, recipeFolderFilter);
			RecipeFolderGridContext = await CreateGridContext(() => RecipeFolderObjectCollection.ListObjects, BestmixDomainType.Folder, CommunicationRouteSelectionType.RecipeFolder);

			// product folder block

			var productFolderApiFilter = new ApiFilter();
			// Same scheme as the recipe folders, but for folders of the ProductMaster domain type.
			productFolderApiFilter.Add("DomainTypeName", BestmixDomainType.ProductMaster.Name);
			var productFolders = await ApiClient.GetListObjects<ListFolder>(productFolderApiFilter, false);
			var productFolderIds = ClientContext.Permissions.FilterFoldersForGivenDomainTypeFolderSecurityProperty<ListFolder>(productFolders, BestmixDomainType.ProductMaster, EntityPermission.Create, ApiClient.ListObjectCache).Select(x => x.Id).ToList();
			var productFolderFilter = new NorrorelFilter<ListFolder>(x => x.Id, productFolderIds, false);
			ProductFolderPlusButton = CreatePlusButton<ListFolder>(BestmixDomainType.Folder, CommunicationRouteSelectionType.ProductFolder, productFolderFilter);
			ProductFolderGridContext = await CreateGridContext(() => ProductFolderObjectCollection.ListObjects, BestmixDomainType.Folder, CommunicationRouteSelectionType.ProductFolder);

			// animal type block

			AnimalTypePlusButton = CreatePlusButton<ListAnimalType>(BestmixDomainType.AnimalType, CommunicationRouteSelectionType.AnimalType);
			// Animal types, label definitions and languages get no filter, so the flyout offers
			// every item it lists.
			AnimalTypeGridContext = await CreateGridContext(() => AnimalTypeObjectCollection.ListObjects, BestmixDomainType.AnimalType, CommunicationRouteSelectionType.AnimalType);

			// label definitions block

			LabelDefinitionsPlusButton = CreatePlusButton<ListLabelDefinition>(BestmixDomainType.LabelDefinition, CommunicationRouteSelectionType.LabelDefinition);
			// Label definitions use the LabelDefinition selection type for both adding and
			// removing.
			LabelDefinitionsGridContext = await CreateGridContext(() => LabelDefinitionsObjectCollection.ListObjects, BestmixDomainType.LabelDefinition, CommunicationRouteSelectionType.LabelDefinition);

			// languages block

			LanguagesPlusButton = CreatePlusButton<ListDataLanguage>(BestmixDomainType.DataLanguage, CommunicationRouteSelectionType.Languages);
			// Languages use the DataLanguage domain type with the Languages selection type.
			LanguagesGridContext = await CreateGridContext(() => LanguagesObjectCollection.ListObjects, BestmixDomainType.DataLanguage, CommunicationRouteSelectionType.Languages);
		}

		/// <summary>
		/// Creates the form view model for selecting selections
		/// </summary>
		private async Task CreateSelectionsFormContext()
		{
			// ingredient parameter block

			IngredientParametersPlusButton = CreatePlusButton<ListParameter>(BestmixDomainType.Parameter,
				CommunicationRouteSelectionType.IngredientParameter);
			// Ingredient and product parameters share the Parameter domain type and ListParameter.
			// The IngredientParameter or ProductParameter selection type is what routes each to
			// its own list.
			IngredientParametersGridContext = await CreateGridContext(() => IngredientParametersObjectCollection.ListObjects, BestmixDomainType.Parameter,
				CommunicationRouteSelectionType.IngredientParameter);

			// product parameter block

			ProductParametersPlusButton = CreatePlusButton<ListParameter>(BestmixDomainType.Parameter,
				CommunicationRouteSelectionType.ProductParameter);
			// The product-parameter grid removes with the ProductParameter selection type,
			// matching its plus button.
			ProductParametersGridContext = await CreateGridContext(() => ProductParametersObjectCollection.ListObjects, BestmixDomainType.Parameter,
				CommunicationRouteSelectionType.ProductParameter);
		}

		/// <summary>
		/// Creates the form view model for settings
		/// </summary>
		private async Task CreateSettingsFormContext()
		{
			// The five list fetches are started together without awaiting. Each is awaited just
			// before its field is added, so the requests overlap with building the form.
			var getAllUnitSystemsTask = ApiClient.GetListObjects<ListUnitSystem>();
			var getAllNutrientSelectionTablesTask = ApiClient.GetListObjects<ListNutrientSelectionTable>();
			var getAllAnimalTypesTask = ApiClient.GetListObjects<ListAnimalType>();
			var getAllAllergenSelectionTablesTask = ApiClient.GetListObjects<ListAllergenSelectionTable>();
			var getAllClaimSelectionTablesTask = ApiClient.GetListObjects<ListClaimSelectionTable>();

			// A fresh context is built on every call. SetFileLayoutName calls this method after
			// each layout change, so the product block's fields are rebuilt and the checkbox
			// mirrors re-seeded from Entity.
			var ctx = new NorrorelFormContext<CommunicationRoute>();

			// if the communication route has a contained domain type we add fields for Export file/actions settings

			if (HasProductFields)
			{
				// Section header for the product settings block.
				ctx.AddFieldLabel(BestmixToken.UiLabel_ProductSettings);

				// The layout list depends on the route subtype. ProductsAndLabels routes get their
				// own list; all others get the products list.
				var allDomainLayouts = Entity.DomainSubTypeName == BestmixCommunicationRouteType.ProductsAndLabels.Name
					? BestmixImportExportFileLayoutType.GetFileLayoutsForProductsAndLabelsCommunicationRoute()
					: BestmixImportExportFileLayoutType.GetFileLayoutsForProductsCommunicationRoute();

				// Feature checks trim the list. XML-food needs Food; XML needs Feed or Petfood.
				// Example: a user with only Food keeps XML-food and loses XML.
				if (!Permissions.HasFeature(BestmixFeature.Food))
				{
					allDomainLayouts.Remove(BestmixImportExportFileLayoutType.BestmixXMLFood);
				}

				if (!Permissions.HasFeature(BestmixFeature.Feed) && !Permissions.HasFeature(BestmixFeature.Petfood))
				{
					allDomainLayouts.Remove(BestmixImportExportFileLayoutType.BestmixXML);
				}

				// Picking a layout runs SetFileLayoutName. That method clears values that no
				// longer apply and then rebuilds this whole context.
				ctx.AddFieldEnumLookup(BestmixToken.UiLabel_FileLayout, x => x.FileLayoutName, allDomainLayouts, SetFileLayoutName, DisplayWidth.Percent50)
					.WithIsRequired(true)
					.WithIndentation(25);

				// The delimiter, decimal sign and thousand separator lookups show only for Csv.
				// Each writes its name into Entity through its own setter.
				ctx.AddFieldEnumLookup(BestmixToken.Field_Delimiter, x => x.DelimiterName, BestmixDelimiter.GetAll(), async arg => await SetDelimiterName(arg), DisplayWidth.Percent25)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsCSVLayout);

				ctx.AddFieldEnumLookup(BestmixToken.Field_DecimalSign, x => x.DecimalSignName, BestmixDecimalSign.GetOnlyDecimalSigns(), async arg => await SetDecimalSignName(arg), DisplayWidth.Percent25)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsCSVLayout);

				ctx.AddFieldEnumLookup(BestmixToken.Field_ThousandSeparator, x => x.ThousandSeparatorName, BestmixDecimalSign.GetAll(), async arg => await SetThousandSeparatorName(arg), DisplayWidth.Percent25)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsCSVLayout);

				// With articles enabled the help text also lists %ArticleCode%; otherwise the
				// placeholder lists are identical.
				if (ApplicationSettings.UseArticles)
				{
					token = BestmixToken.UiLabel_DynamicPlaceholders.WithParams("\n" +
						"\t%Date%\n" +
						"\t%Time%\n" +
						"\t%Code%\n" +
						"\t%Description%\n" +
						"\t%CustomerCode%\n" +
						"\t%SiteCode%\n" +
						"\t%Version%\n" +
						"\t%Name%\n" +
						"\t%ArticleCode%\n" +
						"\t%WindowsUser%\n" +
						"\t%LanguageCode%");
				}
				else
				{
					token = BestmixToken.UiLabel_DynamicPlaceholders.WithParams("\n" +
						"\t%Date%\n" +
						"\t%Time%\n" +
						"\t%Code%\n" +
						"\t%Description%\n" +
						"\t%CustomerCode%\n" +
						"\t%SiteCode%\n" +
						"\t%Version%\n" +
						"\t%Name%\n" +
						"\t%WindowsUser%\n" +
						"\t%LanguageCode%");
				}

				// Opens an information dialog showing the placeholder help next to the export-file
				// field.
				var infoDialogCommand = FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.CommunicationRoute, BestmixToken.UiLabel_ExportFileInfoTitle, token, this);

				// Required only when product fields exist and the layout is not PublicAPI. Visible
				// only when HasSaveToFile is true.
				ctx.AddFieldFileEdit(BestmixToken.UiLabel_ExportFile, BestmixToken.UiLabel_SelectExportFile, x => x.ExportFilePath, DisplayWidth.Percent100)
					.WithDynamicIsRequired(() => IsSettingsExportFileAndActionRequired)
					.WithDynamicIsVisible(() => HasSaveToFile)
					.WithInformationTokenDialogCommand(infoDialogCommand)
					.WithIndentation(25);

				// Two lookups bind the same FileAction. Their visibility flags never both hold, so
				// at most one is visible: the full list when appending is allowed, overwrite-only
				// otherwise.
				ctx.AddFieldEnumLookup(BestmixToken.UiLabel_Action, x => x.FileAction.Name, BestmixFileActionType.GetAll(), async arg => await SetFileActionName(arg), DisplayWidth.Percent50)
					.WithDynamicIsRequired(() => IsSettingsExportFileAndActionRequired)
					.WithDynamicIsVisible(() => AppendIsAllowed)
					.WithIndentation(25);

				// The overwrite-only variant offers a single choice, so the action cannot be set
				// to append for these layouts.
				ctx.AddFieldEnumLookup(BestmixToken.UiLabel_Action, x => x.FileAction.Name, new List<BestmixFileActionType> { BestmixFileActionType.Overwrite }, async arg => await SetFileActionName(arg), DisplayWidth.Percent50)
					.WithDynamicIsRequired(() => IsSettingsExportFileAndActionRequired)
					.WithDynamicIsVisible(() => AppendIsNotAllowed)
					.WithIndentation(25);

				// Marked required but shown only for connect layouts. SetFileLayoutName clears
				// EndpointCode on both entering and leaving those layouts.
				ctx.AddFieldText(BestmixToken.Field_EndpointCode, x => x.EndpointCode, DisplayWidth.Percent100)
					.WithIsRequired(true)
					.WithIndentation(25)
					.WithDynamicIsVisible(() => IsBestmixConnectFileLayoutTypeChosen);

				// The data-language list is awaited in place rather than started with the other
				// fetches.
				var getAllDataLanguagesTask = await ApiClient.GetListObjects<ListDataLanguage>();

				// Shown and required only for XF1. SetFileLayoutName fills DataLanguageId from the
				// working data set when XF1 is chosen and clears it otherwise.
				ctx.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Field_Language, x => x.DataLanguage, getAllDataLanguagesTask, filter: new NorrorelFilter<ListDataLanguage>(), overridefunctionToExecute: NorrorelApiFunction.SetForeignKey)
					.WithDynamicIsVisible(() => IsXf1Layout)
					.WithDynamicIsRequired(() => IsXf1Layout)
					.WithIndentation(25);

				// The unit system is always required in the product block.
				var unitSystemList = await getAllUnitSystemsTask;

				ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_UnitSystem, x => x.UnitSystem, unitSystemList, filter: new NorrorelFilter<ListUnitSystem>(), overridefunctionToExecute: NorrorelApiFunction.SetForeignKey)
					.WithIsRequired(true)
					.WithIndentation(25);

				// Hidden for PublicAPI, which uses NotPublicApiFileLayoutType.
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_SendSubProductsAsSeparateItems, x => x.SendSubProducts)
					.WithIndentation(25)
					.WithDynamicIsVisible(() => NotPublicApiFileLayoutType);

				// The mirror is seeded just before its checkbox, so the dependent fields'
				// visibility lambdas are correct on first render. CompositionChecked also clears
				// ExportConsolidatedComposition on each toggle.
				IsCompositionChecked = Entity.Composition;
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_Composition, x => x.Composition, CompositionChecked)
					.WithIndentation(25);

				// Decimals for the composition, shown only while composition is checked.
				ctx.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimals, x => x.NumberOfDecimals, DisplayWidth.Percent50)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsCompositionChecked);

				// Visibility and enabled state come from different flags. On Csv the box can be
				// visible but disabled.
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_SplitIntoDosingPlaces, x => x.SplitIntoDosingPlaces)
					.WithIndentation(50)
					.WithDynamicIsEnabled(() => IsSplitOptionAvailable)
					.WithDynamicIsVisible(() => IsSplitDosingVisible);

				// Defaults the sort order to Percentage when none is stored, so the lookup opens
				// with a value. This assumes ProductConditions is not null.
				Entity.ProductConditions.OrderCompositionName ??= BestmixOrderCompositionType.Percentage.Name;

				ctx.AddFieldEnumLookup(BestmixToken.UiLabel_SortingOrder, x => x.ProductConditions.OrderCompositionName, BestmixOrderCompositionType.GetAll(), async arg => await SetOrderCompositionName(arg), DisplayWidth.Percent50)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsCompositionChecked);
				// Shown only for XF1 with composition. Other layouts have the value cleared by
				// SetFileLayoutName.
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_ExportRoundedBatch, x => x.CommunicationRouteSettings.ExportRoundedBatch)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsExportRoundedBatchVisible);

				// The mirror is seeded from the settings blob before its checkbox. After a layout
				// change this picks up the value SetFileLayoutName just assigned.
				IsExportConsolidatedCompositionChecked = Entity.CommunicationRouteSettings.ExportConsolidatedComposition;
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_ExportConsolidatedComposition, x => x.CommunicationRouteSettings.ExportConsolidatedComposition, ExportConsolidatedCompositionChecked)
					.WithIndentation(50)
					.WithDynamicIsVisible(() =>	ShowExportConsolidatedComposition);

				// Indented under export consolidated composition. Unchecking the parent clears it
				// through ExportConsolidatedCompositionChecked.
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_RoundConsolidatedComposition, x => x.RoundConsolidatedComposition)
					.WithIndentation(75)
					.WithDynamicIsVisible(() => ShowRoundConsolidatedComposition);

				// Offered only with composition on a JSON or PublicAPI layout. SetFileLayoutName
				// clears it when the flag is false.
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_IncludeRejectedMaterials, x => x.CommunicationRouteSettings.IncludeRejectedMaterials)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => ShowIncludeRejectedMaterials);

				// JSON-only option with an information dialog. SetFileLayoutName clears it for
				// every other layout.
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_ConsolidateMaterialsOnArticle, x => x.ConsolidateOnArticle)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => ShowConsolidateOnArticle)
					.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.CommunicationRoute,
						BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_ConsolidateMaterialsOnArticle.TokenTranslatedValue),
						BestmixToken.UiLabel_ConsolidateMaterialsOnArticleInfo,
						this));

				// Shown for the XML layout with composition checked.
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_UseConsolidatedComposition, x => x.CommunicationRouteSettings.UseConsolidatedComposition)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => ShowUseConsolidatedComposition);

				// The checkbox callback updates the mirror and the entity, then pushes a
				// working-copy update.
				ctx.AddFieldCheckBox(BestmixToken.UILabel_Analysis, x => x.Analysis, AnalysisChanged)
					.WithIndentation(25);

				// Users without full function or full data permission see only nutrient tables
				// whose UserId is their own or null. Example: user 7 with tables owned by 7, 9 and
				// nobody sees the 7 and null ones.
				var relationTables = await getAllNutrientSelectionTablesTask;
				var relationTableFilter = new NorrorelFilter<ListNutrientSelectionTable>();

				if (!ClientContext.Permissions.HasFullFunctionPermission && !ClientContext.Permissions.HasFullDataPermission)
				{
					// Uses LoggedInAsUserId while impersonating and LoggedInUserId otherwise.
					var userId = ClientContext.Session.IsRunningInImpersonationMode ? ClientContext.Session.LoggedInAsUserId : ClientContext.Session.LoggedInUserId;
					relationTableFilter.AddFilterOrFields(x => x.UserId, new int?[] { userId, null }, false, true);
				}

				// The read-permission condition is ANDed for every user, including those with full
				// permissions.
				relationTableFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);

				// The nutrient table is visible and required only while analysis is checked.
				ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_NutrientSelectionTable, x => x.NutrientSelectionTable, relationTables, filter: relationTableFilter, overridefunctionToExecute: NorrorelApiFunction.SetForeignKey)
					.WithDynamicIsRequired(() => IsAnalysisChecked)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsAnalysisChecked);

				// Choosing UseGeneral clears the animal type through SetNutrientSelectionTypeName.
				ctx.AddFieldEnumLookup(BestmixToken.Field_NutrientSelection, x => x.CommunicationRouteSettings.NutrientSelectionTypeName, BestmixNutrientSelectionType.GetAll(), SetNutrientSelectionTypeName, DisplayWidth.Percent50)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsAnalysisChecked);

				// Indented under the nutrient selection. Shown only when analysis is on and
				// UseAnimalType is selected.
				var animalTypes = await getAllAnimalTypesTask;

				ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_AnimalType, x => x.AnimalType, animalTypes)
					.WithIndentation(75)
					.WithDynamicIsVisible(() => ShowAnimalTypeField);

				// Allergens are offered for JSON, XML-food and PublicAPI. The allergen table below
				// also needs the box ticked.
				IsAllergensChecked = Entity.Allergen;
				ctx.AddFieldCheckBox(BestmixToken.Field_Allergens, x => x.Allergen, AllergensChecked)
					.WithIndentation(25)
					.WithDynamicIsVisible(() => IsJSONOrXMLFoodOrPublicAPILayout);

				// Only allergen tables the user may read are offered.
				var allergenRelationTables = await getAllAllergenSelectionTablesTask;
				var allergenRelationTableFilter = new NorrorelFilter<ListAllergenSelectionTable>();
				allergenRelationTableFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);

				// Visible and required only when ShowAllergenProperties holds.
				ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_AllergenSelectionTable, x => x.AllergenSelectionTable, allergenRelationTables, filter: allergenRelationTableFilter, overridefunctionToExecute: NorrorelApiFunction.SetForeignKey)
					.WithDynamicIsRequired(() => ShowAllergenProperties)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => ShowAllergenProperties);

				// Claims live in CommunicationRouteSettings, not on the entity itself.
				IsClaimsChecked = Entity.CommunicationRouteSettings.Claims;
				ctx.AddFieldCheckBox(BestmixDomainType.Claim.TranslateTokenPlural, x => x.CommunicationRouteSettings.Claims, ClaimsChecked)
					.WithIndentation(25)
					.WithDynamicIsVisible(() => IsJSONOrXMLFoodLayout);

				var claimSelectionTables = await getAllClaimSelectionTablesTask;
				var claimSelectionTableFilter = new NorrorelFilter<ListClaimSelectionTable>();
				claimSelectionTableFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);

				// The claim table sits in the settings blob. The default foreign-key call is
				// suppressed, and the choice is written through SetSettingsForeignKey as
				// "ClaimSelectionTableId".
				ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ClaimSelectionTable, x => x.CommunicationRouteSettings.ClaimSelectionTable, claimSelectionTables, filter: claimSelectionTableFilter,
						overridefunctionToExecute: NorrorelApiFunction.Nothing, additionalOnSelectItemChanged: (o) => SetSettingsForeignKey(o, "ClaimSelectionTableId"))
					.WithDynamicIsRequired(() => ShowClaimProperties)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => ShowClaimProperties);

				// Mirror seeded before the checkbox so the price-decimals field starts with the
				// right visibility.
				IsMaterialPricesChecked = Entity.MaterialPrices;
				ctx.AddFieldCheckBox(BestmixToken.UILabel_MaterialPrices, x => x.MaterialPrices, MaterialPricesChecked)
					.WithIndentation(25)
					.WithDynamicIsVisible(() => ShowMaterialPrices);

				// Price decimals are a separate value from the composition decimals above.
				ctx.AddFieldNumericInt(BestmixToken.Report_NumberOfDecimals, x => x.NumberOfPriceDecimals, DisplayWidth.Percent50)
					.WithIndentation(50)
					.WithDynamicIsVisible(() => IsMaterialPricesChecked);

				// This checkbox exists only when the application's custom export product mode is
				// not Default.
				if (ApplicationSettings.CustomExportProductMode != BestmixCustomExportProductMode.Default)
				{
					ctx.AddFieldCheckBox(BestmixToken.UiLabel_CustomExportProductMode, x => x.ProductConditions.CustomExportProductMode)
					.WithDynamicIsVisible(() => ShowCustomImportExportProductMode)
					.WithIndentation(25);
				}

				// Shown for JSON with product fields.
				ctx.AddFieldCheckBox(BestmixToken.UiLabel_ExportListIngredients, x => x.CommunicationRouteSettings.ExportListIngredients)
					.WithDynamicIsVisible(() => ShowExportListIngredients)
					.WithIndentation(25);

				// Shown for JSON or PublicAPI when packaging is enabled in the application
				// settings.
				ctx.AddFieldCheckBox(BestmixToken.Field_Packaging, x => x.CommunicationRouteSettings.Packaging)
					.WithDynamicIsVisible(() => ShowPackaging)
					.WithIndentation(25);
			}

			// The label block is independent of the product block; a route may have both, either
			// or neither.
			if (HasLabelFields)
			{
				var headerToken = BestmixToken.UiLabel_LabelSettings.WithParams(BestmixDomainType.Label.TranslateToken);
				ctx.AddFieldLabel(headerToken);

				// Picking a label layout runs SetLabelFileLayoutName, which only clears values and
				// re-announces flags. Unlike the product layout, it does not rebuild the form.
				var allLayouts = BestmixFileLayoutType.GetLabelLayouts();
				ctx.AddFieldEnumLookup(BestmixToken.UiLabel_LabelLayout.WithParams(BestmixDomainType.Label.TranslateToken), x => x.LabelLayoutName, allLayouts, SetLabelFileLayoutName, DisplayWidth.Percent50)
					.WithIsRequired(true)
					.WithIndentation(25);

				// Label files use a longer placeholder list built by GetReplacementToken.
				var dynamicPlaceholderToken = GetReplacementToken();
				var infoDialogCommand = FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.CommunicationRoute, BestmixToken.UiLabel_ExportFileInfoTitle, dynamicPlaceholderToken, this);

				var labelEditLabel = BestmixToken.UiLabel_LabelExportFile.WithParams(BestmixDomainType.Label.TranslateToken);
				// Required while Entity.HasLabelFields is true. Visible for every label layout
				// except connect.
				ctx.AddFieldFileEdit(labelEditLabel, BestmixToken.UiLabel_SelectExportFile, x => x.ExportLabelFilePath, DisplayWidth.Percent100)
					.WithDynamicIsRequired(() => Entity.HasLabelFields)
					.WithDynamicIsVisible(() => IsLabelExportFileAvailable)
					.WithInformationTokenDialogCommand(infoDialogCommand)
					.WithIndentation(25);

				// Marked required but shown only for the connect label layout.
				ctx.AddFieldText(BestmixToken.Field_EndpointCode, x => x.LabelEndpointCode, DisplayWidth.Percent100)
					.WithIsRequired(true)
					.WithIndentation(25)
					.WithDynamicIsVisible(() => IsLabelEndpointCodeAvailable);

				// Same two-lookup scheme as the product action: the full list for XML,
				// overwrite-only for other non-connect layouts.
				var actionToken = BestmixToken.UiLabel_LabelAction.WithParams(BestmixDomainType.Label.TranslateToken);
				ctx.AddFieldEnumLookup(actionToken, x => x.LabelActionName, BestmixFileActionType.GetAll(), async arg => await SetLabelFileActionName(arg), DisplayWidth.Percent50)
					.WithDynamicIsRequired(() => Entity.HasLabelFields)
					.WithDynamicIsVisible(() => LabelExportCanBeAppended)
					.WithIndentation(25);

				ctx.AddFieldEnumLookup(actionToken, x => x.LabelActionName, new List<BestmixFileActionType>() { BestmixFileActionType.Overwrite }, async arg => await SetLabelFileActionName(arg), DisplayWidth.Percent50)
					.WithDynamicIsRequired(() => Entity.HasLabelFields)
					.WithDynamicIsVisible(() => LabelExportCanOnlyBeOverwritten)
					.WithIndentation(25);
			}

			// The entity is attached after all fields are added. The context is then published, so
			// the view receives it complete.
			ctx.Entity = Entity;
			SettingsFormContext = ctx;
			// An already-completed task; it adds no wait.
			await Task.FromResult(true);
		}

		#region Form behaviors

		/// <summary>
		/// Toggling composition either way clears ExportConsolidatedComposition on the entity.
		/// </summary>
		private Task CompositionChecked(bool value)
		{
			IsCompositionChecked = value;
			Entity.CommunicationRouteSettings.ExportConsolidatedComposition = false;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Unchecking clears RoundConsolidatedComposition, which only makes sense under a
		/// consolidated export.
		/// </summary>
		private Task ExportConsolidatedCompositionChecked(bool value)
		{
			IsExportConsolidatedCompositionChecked = value;
			if (!value)
			{
				Entity.RoundConsolidatedComposition = false;
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Only updates the mirror, which the price-decimals visibility reads.
		/// </summary>
		private Task MaterialPricesChecked(bool value)
		{
			IsMaterialPricesChecked = value;
			return Task.CompletedTask;
		}

		private Task AllergensChecked(bool value)
		{
			IsAllergensChecked = value;
			return Task.CompletedTask;
		}

		private Task ClaimsChecked(bool value)
		{
			IsClaimsChecked = value;
			return Task.CompletedTask;
		}

		#endregion

		/// <summary>
		/// Builds the placeholder help for label export files. The alias is ProductSpecification or
		/// Label depending on the permission. Example: with Label the list includes %LabelCode% and
		/// %LabelVersion%.
		/// </summary>
		private NorrorelTranslateToken GetReplacementToken()
		{
			var tokenAlias = Permissions.IsProductSpecification() ? "ProductSpecification" : "Label";
			return BestmixToken.UiLabel_DynamicPlaceholders.WithParams($"\n" +
				$"\t%Date%\n" +
				$"\t%Time%\n" +
				$"\t%WindowsUser%\n" +
				$"\t%Name%\n" +
				$"\t%CustomerCode%\n" +
				$"\t%CustomerDescription%\n" +
				$"\t%SiteCode%\n" +
				$"\t%SiteDescription%\n" +
				$"\t%ProductCode%\n" +
				$"\t%ProductDescription%\n" +
				$"\t%ProductExtendedDescription%\n" +
				$"\t%ProductVersion%\n" +
				$"\t%{tokenAlias}Code%\n" +
				$"\t%{tokenAlias}Description%\n" +
				$"\t%{tokenAlias}ExtendedDescription%\n" +
				$"\t%{tokenAlias}SiteCode%\n" +
				$"\t%{tokenAlias}SiteDescription%\n" +
				$"\t%{tokenAlias}CustomerCode%\n" +
				$"\t%{tokenAlias}CustomerDescription%\n" +
				$"\t%{tokenAlias}LanguageCode%\n" +
				$"\t%{tokenAlias}DefinitionCode%\n" +
				$"\t%{tokenAlias}Version%\n" +
				$"\t%{tokenAlias}CreationDate%\n" +
				$"\t%{tokenAlias}CreationTime%");
		}

		/// <summary>
		/// Pushes the current entity as the working copy; the argument is not read.
		/// </summary>
		private async Task ExportFileChanged(string arg)
		{
			await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
		}

		/// <summary>
		/// Updates the mirror first so ShowAnimalTypeField is re-announced, then the entity, then
		/// sends the working copy.
		/// </summary>
		private async Task AnalysisChanged(bool arg)
		{
			IsAnalysisChecked = arg;
			Entity.Analysis = arg;
			await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
		}

		/// <summary>
		/// These setters share a pattern: write the chosen name into Entity, then return the
		/// matching type so the lookup can display it.
		/// </summary>
		private async Task<BestmixFileActionType> SetFileActionName(string arg)
		{
			Entity.FileActionName = arg;
			return await Task.FromResult(BestmixFileActionType.GetByName(arg));
		}

		/// <summary>
		/// The sort order is stored under ProductConditions.
		/// </summary>
		private async Task<BestmixOrderCompositionType> SetOrderCompositionName(string arg)
		{
			Entity.ProductConditions.OrderCompositionName = arg;
			return await Task.FromResult(BestmixOrderCompositionType.GetByName(arg));
		}

		/// <summary>
		/// The label action has its own property, separate from FileActionName.
		/// </summary>
		private async Task<BestmixFileActionType> SetLabelFileActionName(string arg)
		{
			Entity.LabelActionName = arg;
			return await Task.FromResult(BestmixFileActionType.GetByName(arg));
		}

		/// <summary>
		/// The delimiter name is written directly to the entity; its type is looked up by name for
		/// display.
		/// </summary>
		private async Task<BestmixDelimiter> SetDelimiterName(string arg)
		{
			Entity.DelimiterName = arg;
			return await Task.FromResult(BestmixDelimiter.GetByName(arg));
		}

		/// <summary>
		/// The decimal sign is written directly to the entity; its type is looked up by name for
		/// display.
		/// </summary>
		private async Task<BestmixDecimalSign> SetDecimalSignName(string arg)
		{
			Entity.DecimalSignName = arg;
			return await Task.FromResult(BestmixDecimalSign.GetByName(arg));
		}

		/// <summary>
		/// The thousand separator reuses the BestmixDecimalSign type for its values.
		/// </summary>
		private async Task<BestmixDecimalSign> SetThousandSeparatorName(string arg)
		{
			Entity.ThousandSeparatorName = arg;
			return await Task.FromResult(BestmixDecimalSign.GetByName(arg));
		}

		/// <summary>
		/// Choosing UseGeneral clears AnimalTypeId through SetForeignKey with a null id.
		/// ShowAnimalTypeField is then re-announced, since it depends on the chosen type.
		/// </summary>
		private async Task<BestmixNutrientSelectionType> SetNutrientSelectionTypeName(string arg)
		{
			Entity.CommunicationRouteSettings.NutrientSelectionTypeName = arg;
			if (arg == BestmixNutrientSelectionType.UseGeneral.Name)
			{
				await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(null).WithString("AnimalTypeId"));
			}
			NotifyOfPropertyChange(() => ShowAnimalTypeField);
			return BestmixNutrientSelectionType.GetByName(arg);
		}

		/// <summary>
		/// Applies a new product file layout. It clears or resets values the new layout does not
		/// support, sets the XF1 data language, writes the layout name, re-announces every
		/// layout-dependent flag and rebuilds the settings form.
		/// </summary>
		private async Task<BestmixImportExportFileLayoutType> SetFileLayoutName(string arg)
		{
			// Moving to PublicAPI or a connect layout clears the export path, action and endpoint
			// code.
			if (arg == BestmixImportExportFileLayoutType.PublicAPI.Name || BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(arg))
			{
				Entity.ExportFilePath = null;
				Entity.FileActionName = null;
				Entity.EndpointCode = null;
			}
			else
			{
				// These checks run before Entity.FileLayoutName is overwritten at the end, so the
				// last two test the layout being left. Example: PublicAPI to JSON skips the first
				// test, but the second sets Overwrite.
				if (arg != BestmixImportExportFileLayoutType.BestmixJSON.Name)
				{
					Entity.FileActionName = BestmixFileActionType.Overwrite.Name;
				}
				if (Entity.FileLayoutName == BestmixImportExportFileLayoutType.PublicAPI.Name)
				{
					Entity.FileActionName = BestmixFileActionType.Overwrite.Name;
				}
				if (BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(Entity.FileLayoutName))
				{
					Entity.EndpointCode = null;
					Entity.FileActionName = BestmixFileActionType.Overwrite.Name;
				}
			}

			// Csv disables the split option and clears the entity value. Any other layout
			// re-enables it.
			if (arg == BestmixImportExportFileLayoutType.Csv.Name)
			{
				IsSplitOptionAvailable = false;
				Entity.SplitIntoDosingPlaces = false;
			}
			else
			{
				IsSplitOptionAvailable = true;
			}

			// Both Ascii layouts drop material prices.
			if (Entity.MaterialPrices)
			{
				if (arg == BestmixImportExportFileLayoutType.Ascii.Name || arg == BestmixImportExportFileLayoutType.BestmixConnectAscii.Name)
				{
					Entity.MaterialPrices = false;
				}
			}

			// Clears rounding of the consolidated composition when
			// HasFileLayoutForRoundingComposition is false.
			if (Entity.RoundConsolidatedComposition && !HasFileLayoutForRoundingComposition)
			{
				Entity.RoundConsolidatedComposition = false;
			}

			// Consolidation on article survives only when the new layout is JSON.
			if (Entity.ConsolidateOnArticle && arg != BestmixImportExportFileLayoutType.BestmixJSON.Name)
			{
				Entity.ConsolidateOnArticle = false;
			}

			// Clears IncludeRejectedMaterials when ShowIncludeRejectedMaterials is false.
			if (!ShowIncludeRejectedMaterials)
			{
				Entity.CommunicationRouteSettings.IncludeRejectedMaterials = false;
			}

			// xf1 specific - set xf1 sent language
			int? currentDataLanguageId;
			// XF1 takes its language from a new WorkingDataSet. Every other layout gets null and
			// has ExportRoundedBatch cleared.
			if (arg == BestmixImportExportFileLayoutType.XF1.Name)
			{
				WorkingDataSet workingDataSet = new WorkingDataSet(ClientContext);
				currentDataLanguageId = workingDataSet.DataLanguageId;
			}
			else
			{
				currentDataLanguageId = null;
				Entity.CommunicationRouteSettings.ExportRoundedBatch = false;
			}

			// The foreign key is written only when it changes. Example: XF1 with language 3
			// switched to Csv sends null. Csv switched to Dat, both null, sends nothing.
			if (currentDataLanguageId != Entity.DataLanguageId)
			{
				await ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(currentDataLanguageId).WithString("DataLanguageId"));
			}

			// True for every layout except XML-food, whatever the composition setting. The rebuilt
			// form then seeds its mirror from this value.
			Entity.CommunicationRouteSettings.ExportConsolidatedComposition = arg != BestmixImportExportFileLayoutType.BestmixXMLFood.Name;
			// Written only after the checks above. Everything earlier that reads
			// Entity.FileLayoutName still sees the previous layout.
			Entity.FileLayoutName = arg;

			// Each flag below reads the layout name, so the view only updates once they are
			// re-announced.
			NotifyOfPropertyChange(() => IsPublicApiFileLayoutTypeChosen);
			NotifyOfPropertyChange(() => IsBestmixConnectFileLayoutTypeChosen);
			NotifyOfPropertyChange(() => HasSaveToFile);
			NotifyOfPropertyChange(() => AppendIsAllowed);
			NotifyOfPropertyChange(() => AppendIsNotAllowed);
			NotifyOfPropertyChange(() => IsCSVLayout);
			NotifyOfPropertyChange(() => IsJSONLayout);
			NotifyOfPropertyChange(() => IsDATLayout);
			NotifyOfPropertyChange(() => IsXf1Layout);
			NotifyOfPropertyChange(() => IsSplitDosingVisible);
			NotifyOfPropertyChange(() => ShowMaterialPrices);
			NotifyOfPropertyChange(() => ShowAllergenProperties);
			NotifyOfPropertyChange(() => IsJSONOrXMLFoodOrPublicAPILayout);
			NotifyOfPropertyChange(() => IsXMLFoodLayout);
			NotifyOfPropertyChange(() => ShowRoundConsolidatedComposition);
			NotifyOfPropertyChange(() => ShowConsolidateOnArticle);
			NotifyOfPropertyChange(() => ShowUseConsolidatedComposition);
			NotifyOfPropertyChange(() => NotPublicApiFileLayoutType);
			NotifyOfPropertyChange(() => ShowExportListIngredients);
			NotifyOfPropertyChange(() => ShowIncludeRejectedMaterials);

			// Rebuilding re-seeds the checkbox mirrors from the adjusted entity and replaces
			// SettingsFormContext.
			await CreateSettingsFormContext();

			// Returns the layout type so the lookup shows the new choice.
			return await Task.FromResult(BestmixImportExportFileLayoutType.GetByName(arg));
		}

		/// <summary>
		/// Connect label layouts clear the file path and action. Other layouts clear the endpoint
		/// code and force Overwrite. Only notifications follow; the form is not rebuilt.
		/// </summary>
		private Task<BestmixFileLayoutType> SetLabelFileLayoutName(string arg)
		{
			Entity.LabelLayoutName = arg;
			if (arg == BestmixFileLayoutType.BestmixConnect.Name)
			{
				Entity.ExportLabelFilePath = null;
				Entity.LabelActionName = null;
			}
			else
			{
				Entity.LabelEndpointCode = null;
				Entity.LabelActionName = BestmixFileActionType.Overwrite.Name;
			}

			NotifyOfPropertyChange(() => IsLabelExportFileAvailable);
			NotifyOfPropertyChange(() => IsLabelEndpointCodeAvailable);
			NotifyOfPropertyChange(() => LabelExportCanBeAppended);
			NotifyOfPropertyChange(() => LabelExportCanOnlyBeOverwritten);

			return Task.FromResult(BestmixFileLayoutType.GetByName(arg));
		}

		/// <summary>
		/// Assigns the current delimiter based on the language settings of the client
		/// </summary>
		private void SetCurrentDelimiterSeparatorSign()
		{
			// `??=` fills only null values. Delimiter, decimal sign and thousand separator come
			// from the current culture's list, decimal and group separators. A value already
			// stored is never replaced by the culture.
			var defaultSelected = Entity.DelimiterName ??= BestmixDelimiter.ConvertDelimiter(CultureInfo.CurrentCulture.TextInfo.ListSeparator).Name;

			defaultSelected = Entity.DecimalSignName ??= BestmixDecimalSign.ConvertDecimalSign(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Name;

#pragma warning disable MA0074
			// A stored decimal sign named "None" is replaced by Period.
			if (Entity.DecimalSignName == "None")
			{
				Entity.DecimalSignName = BestmixDecimalSign.Period.Name;
			}
#pragma warning restore MA0074

			// The thousand separator is converted from the culture's group separator with the
			// decimal-sign converter.
			defaultSelected = Entity.ThousandSeparatorName ??= BestmixDecimalSign.ConvertDecimalSign(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator).Name;
		}

		/// <summary>
		/// Writes a foreign key inside the settings blob, addressed by property name. A null
		/// listObject sends a null id, which clears it.
		/// </summary>
		public async Task SetSettingsForeignKey(ListObject listObject, string propertyName)
		{
			await ExecuteFunction(ApiFunction.SetCommunicationRouteSettingsBlobForeignKey, Entity, new FunctionArgument().WithString(propertyName).WithInt(listObject?.Id));
		}

		#region Cross references tab members

		/// <summary>
		/// Each type field picks either a cross-reference table or an expression. Other type
		/// values, such as Article, make both flags false, so neither sub-field shows.
		/// </summary>
		public bool IsProductCrossReferenceSelected => Entity.ProductCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
		public bool IsIngredientCrossReferenceSelected => Entity.IngredientCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
		public bool IsAnimalTypeCrossReferenceSelected => Entity.AnimalTypeCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
		public bool IsNutrientCrossReferenceSelected => Entity.NutrientCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
		public bool IsParameterCrossReferenceSelected => Entity.ParameterCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
		public bool IsSiteCrossReferenceSelected => Entity.SiteCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
		public bool IsProductExpressionSelected => Entity.ProductCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
		public bool IsIngredientExpressionSelected => Entity.IngredientCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
		public bool IsAnimalTypeExpressionSelected => Entity.AnimalTypeCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
		public bool IsNutrientExpressionSelected => Entity.NutrientCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
		public bool IsParameterExpressionSelected => Entity.ParameterCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
		public bool IsSiteExpressionSelected => Entity.SiteCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;

		#endregion

		#region Cross references tab methods

		/// <summary>
		/// Create the crossreference context which is used for displaying comboboxed data in the cross references tab
		/// </summary>
		private async Task CreateCrossReferencesFormContext()
		{
			// Tables and expressions are fetched once and shared by every lookup. Table lookups
			// are filtered by DomainSubTypeName to their own kind; expression lookups are not
			// filtered.
			var ctx = new NorrorelFormContext<CommunicationRoute>();
			var allRelationTables = await ApiClient.GetListObjects<ListCrossReferenceTable>();
			var allExpressions = await ApiClient.GetListObjects<ListExpression>();

			// Enabled only while RelationTableSelected is true. RelationTableChanged unticks it
			// when the last table is removed.
			ctx.AddFieldCheckBox(BestmixToken.UiLabel_OnlyExportWithCrossReferences, x => x.OnlyExportWithReferences)
				.WithDynamicIsEnabled(() => RelationTableSelected);

			// Article is offered as a product cross-reference type only when articles are in use.
			var productTypes = BestmixCrossReferenceType.GetProductTypes();
			if (!ApplicationSettings.UseArticles)
			{
				productTypes.Remove(BestmixCrossReferenceType.Article);
			}

			// The nameof strings passed here must match the case labels in SetCrossReferenceType,
			// or a type change would do nothing.
			ctx.AddFieldEnumLookup(BestmixToken.Field_Product, x => x.ProductCrossReferenceTypeName, productTypes, (o) => SetCrossReferenceType(o, nameof(Entity.ProductCrossReferenceTypeName)), DisplayWidth.Percent50)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Image, BestmixToken.Tooltip_ProductCrossReference_Title, BestmixToken.Tooltip_ProductCrossReference, this));


			// Each table choice also runs RelationTableChanged with the matching Id property name.
			// That call recomputes RelationTableSelected and writes the key.
			var crossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.ProductMasterCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.CrossReferenceTable.TranslateToken, x => x.ProductMasterCrossReferenceTable, allRelationTables, filter: crossRefTableFilter, 
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.ProductMasterCrossReferenceTableId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsProductCrossReferenceSelected);

			// Expression choices go through ExpressionChanged, which only writes the key.
			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.Expression.TranslateToken, x => x.ProductMasterExpression, allExpressions,
				additionalOnSelectItemChanged: (o) => ExpressionChanged(o, nameof(Entity.ProductMasterExpressionId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsProductExpressionSelected);

			// Customers have no type selector, so their table lookup is always visible.
			var customerCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.CustomerCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Customer, x => x.CustomerCrossReferenceTable, allRelationTables, filter: customerCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.CustomerCrossReferenceTableId)));

			// Sites get the default type list without the Article removal.
			ctx.AddFieldEnumLookup(BestmixToken.Field_Site, x => x.SiteCrossReferenceTypeName, BestmixCrossReferenceType.GetDefaultTypes(), (o) => SetCrossReferenceType(o, nameof(Entity.SiteCrossReferenceTypeName)), DisplayWidth.Percent50);

			var siteCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.SiteCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.CrossReferenceTable.TranslateToken, x => x.SiteCrossReferenceTable, allRelationTables, filter: siteCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.SiteCrossReferenceTableId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsSiteCrossReferenceSelected);

			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.Expression.TranslateToken, x => x.SiteExpression, allExpressions,
				additionalOnSelectItemChanged: (o) => ExpressionChanged(o, nameof(Entity.SiteExpressionId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsSiteExpressionSelected);

			ctx.AddFieldEnumLookup(BestmixToken.Field_AnimalType, x => x.AnimalTypeCrossReferenceTypeName, BestmixCrossReferenceType.GetDefaultTypes(), (o) => SetCrossReferenceType(o, nameof(Entity.AnimalTypeCrossReferenceTypeName)), DisplayWidth.Percent50);

			var animalTypeCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.AnimalTypeCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.CrossReferenceTable.TranslateToken, x => x.AnimalTypeCrossReferenceTable, allRelationTables, filter: animalTypeCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.AnimalTypeCrossReferenceTableId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsAnimalTypeCrossReferenceSelected);

			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.Expression.TranslateToken, x => x.AnimalTypeExpression, allExpressions,
				additionalOnSelectItemChanged: (o) => ExpressionChanged(o, nameof(Entity.AnimalTypeExpressionId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsAnimalTypeExpressionSelected);

			// Offers only IngredientPricelistCrossReferenceTable tables to the ingredient
			// price-list field.
			var ingredientCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.IngredientPricelistCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_IngredientPricelist, x => x.IngredientPricelistCrossReferenceTable, allRelationTables, filter: ingredientCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.IngredientPricelistCrossReferenceTableId)));
			
			// As with products, Article is dropped when articles are not used.
			var ingredientTypes = BestmixCrossReferenceType.GetIngredientTypes();
			if (!ApplicationSettings.UseArticles)
			{
				ingredientTypes.Remove(BestmixCrossReferenceType.Article);
			}
			ctx.AddFieldEnumLookup(BestmixToken.Field_Ingredient, x => x.IngredientCrossReferenceTypeName, ingredientTypes, (o) => SetCrossReferenceType(o, nameof(Entity.IngredientCrossReferenceTypeName)), DisplayWidth.Percent50)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Image, BestmixToken.Tooltip_IngredientCrossReference_Title, BestmixToken.Tooltip_IngredientCrossReference, this));

			// Offers only IngredientCrossReferenceTable tables, matching the
			// IngredientCrossReferenceTable field it feeds.
			var ingredientPricelistCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.CrossReferenceTable.TranslateToken, x => x.IngredientCrossReferenceTable, allRelationTables, filter: ingredientPricelistCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.IngredientCrossReferenceTableId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsIngredientCrossReferenceSelected);

			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.Expression.TranslateToken, x => x.IngredientExpression, allExpressions,
				additionalOnSelectItemChanged: (o) => ExpressionChanged(o, nameof(Entity.IngredientExpressionId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsIngredientExpressionSelected);

			// Dosing-place tables have no type selector, so this lookup is always visible.
			var dosingPlaceCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.DosingPlaceCrossReferenceTable.Name);
			// Choosing a dosing-place table writes through its own key, DosingPlaceCrossReferenceTableId.
			ctx.AddFieldForeignKeyLookup(this, this, BestmixDomainType.DosingPlace.TranslateToken, x => x.DosingPlaceCrossReferenceTable, allRelationTables, filter: dosingPlaceCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.DosingPlaceCrossReferenceTableId)));

			// The nutrient type selector follows the same table-or-expression pattern as sites and
			// animal types.
			ctx.AddFieldEnumLookup(BestmixToken.Field_Nutrient, x => x.NutrientCrossReferenceTypeName, BestmixCrossReferenceType.GetDefaultTypes(), (o) => SetCrossReferenceType(o, nameof(Entity.NutrientCrossReferenceTypeName)), DisplayWidth.Percent50);

			var nutrientCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.NutrientCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.CrossReferenceTable.TranslateToken, x => x.NutrientCrossReferenceTable, allRelationTables, filter: nutrientCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.NutrientCrossReferenceTableId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsNutrientCrossReferenceSelected);

			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.Expression.TranslateToken, x => x.NutrientExpression, allExpressions,
				additionalOnSelectItemChanged: (o) => ExpressionChanged(o, nameof(Entity.NutrientExpressionId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsNutrientExpressionSelected);

			// Language and unit tables have no type selector and are always visible.
			var languageCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.DataLanguageCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Field_Language, x => x.LanguageCrossReferenceTable, allRelationTables, filter: languageCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.LanguageCrossReferenceTableId)));

			var unitCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.UnitCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Unit, x => x.UnitCrossReferenceTable, allRelationTables, filter: unitCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.UnitCrossReferenceTableId)));

			// The parameter type selector follows the same table-or-expression pattern.
			ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Parameter, x => x.ParameterCrossReferenceTypeName, BestmixCrossReferenceType.GetDefaultTypes(), (o) => SetCrossReferenceType(o, nameof(Entity.ParameterCrossReferenceTypeName)), DisplayWidth.Percent50);

			var parameterCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.ParameterCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.CrossReferenceTable.TranslateToken, x => x.ParameterCrossReferenceTable, allRelationTables, filter: parameterCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.ParameterCrossReferenceTableId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsParameterCrossReferenceSelected);

			ctx.AddFieldForeignKeyLookup(this, this, BestmixCrossReferenceType.Expression.TranslateToken, x => x.ParameterExpression, allExpressions,
				additionalOnSelectItemChanged: (o) => ExpressionChanged(o, nameof(Entity.ParameterExpressionId)))
				.WithIndentation(25)
				.WithDynamicIsVisible(() => IsParameterExpressionSelected);

			// The allergen table is always visible and counts toward RelationTableSelected.
			var allergenCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.AllergenCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Allergens, x => x.AllergenCrossReferenceTable, allRelationTables, filter: allergenCrossRefTableFilter,
				additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.AllergenCrossReferenceTableId)));

			// The claim table is stored in the settings blob. The default call is suppressed, and
			// the true flag routes the write through SetSettingsForeignKey. nameof yields
			// "ClaimCrossReferenceTableId", the last identifier only.
			var claimCrossRefTableFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, BestmixCrossReferenceTableType.ClaimCrossReferenceTable.Name);
			ctx.AddFieldForeignKeyLookup(this, this, BestmixDomainType.Claim.TranslateTokenPlural, x => x.CommunicationRouteSettings.ClaimCrossReferenceTable, allRelationTables, filter: claimCrossRefTableFilter,
				overridefunctionToExecute: NorrorelApiFunction.Nothing, additionalOnSelectItemChanged: (o) => RelationTableChanged(o, nameof(Entity.CommunicationRouteSettings.ClaimCrossReferenceTableId), true));

			// The entity is attached once all lookups exist.
			ctx.Entity = Entity;

			CrossReferencesFormContext = ctx;
			// An already-completed task; it adds no wait.
			await Task.CompletedTask;
		}

		/// <summary>
		///		Called when the cross reference type for products, ingredients etc is changed
		///		Clears the relation table or expression that no longer applies
		/// </summary>
		private async Task SetCrossReferenceType(string value, string property)
		{
			// Without an entity there is nothing to update.
			if (Entity == null)
			{
				return;
			}

			// For each kind, the new type is written and then the table is cleared unless the type
			// is CrossReferenceTable, and the expression cleared unless it is Expression. Example:
			// product switched to Expression clears the table but keeps the expression; a default
			// type clears both. Unknown names fall through without any change.
			switch (property)
			{
				case "ProductCrossReferenceTypeName":
					Entity.ProductCrossReferenceTypeName = value;

					if (value != BestmixCrossReferenceType.CrossReferenceTable.Name)
					{
						// Clearing through RelationTableChanged also recomputes
						// RelationTableSelected, which may untick OnlyExportWithReferences.
						await RelationTableChanged(null, "ProductMasterCrossReferenceTableId");
					}

					if (value != BestmixCrossReferenceType.Expression.Name)
					{
						await ExpressionChanged(null, "ProductMasterExpressionId");
					}
					// Both flags are re-announced so the view swaps which sub-field is visible.
					NotifyOfPropertyChange("IsProductCrossReferenceSelected");
					NotifyOfPropertyChange("IsProductExpressionSelected");
					break;
				case "IngredientCrossReferenceTypeName":
					Entity.IngredientCrossReferenceTypeName = value;

					if (value != BestmixCrossReferenceType.CrossReferenceTable.Name)
					{
						await RelationTableChanged(null, "IngredientCrossReferenceTableId");
					}

					if (value != BestmixCrossReferenceType.Expression.Name)
					{
						await ExpressionChanged(null, "IngredientExpressionId");
					}
					NotifyOfPropertyChange("IsIngredientCrossReferenceSelected");
					NotifyOfPropertyChange("IsIngredientExpressionSelected");
					break;
				case "AnimalTypeCrossReferenceTypeName":
					Entity.AnimalTypeCrossReferenceTypeName = value;

					if (value != BestmixCrossReferenceType.CrossReferenceTable.Name)
					{
						await RelationTableChanged(null, "AnimalTypeCrossReferenceTableId");
					}

					if (value != BestmixCrossReferenceType.Expression.Name)
					{
						await ExpressionChanged(null, "AnimalTypeExpressionId");
					}
					NotifyOfPropertyChange("IsAnimalTypeCrossReferenceSelected");
					NotifyOfPropertyChange("IsAnimalTypeExpressionSelected");
					break;
				case "NutrientCrossReferenceTypeName":
					Entity.NutrientCrossReferenceTypeName = value;

					if (value != BestmixCrossReferenceType.CrossReferenceTable.Name)
					{
						await RelationTableChanged(null, "NutrientCrossReferenceTableId");
					}

					if (value != BestmixCrossReferenceType.Expression.Name)
					{
						await ExpressionChanged(null, "NutrientExpressionId");
					}
					NotifyOfPropertyChange("IsNutrientCrossReferenceSelected");
					NotifyOfPropertyChange("IsNutrientExpressionSelected");
					break;
				case "ParameterCrossReferenceTypeName":
					Entity.ParameterCrossReferenceTypeName = value;

					if (value != BestmixCrossReferenceType.CrossReferenceTable.Name)
					{
						await RelationTableChanged(null, "ParameterCrossReferenceTableId");
					}

					if (value != BestmixCrossReferenceType.Expression.Name)
					{
						await ExpressionChanged(null, "ParameterExpressionId");
					}
					NotifyOfPropertyChange("IsParameterCrossReferenceSelected");
					NotifyOfPropertyChange("IsParameterExpressionSelected");
					break;
				case "SiteCrossReferenceTypeName":
					Entity.SiteCrossReferenceTypeName = value;

					if (value != BestmixCrossReferenceType.CrossReferenceTable.Name)
					{
						await RelationTableChanged(null, "SiteCrossReferenceTableId");
					}

					if (value != BestmixCrossReferenceType.Expression.Name)
					{
						await ExpressionChanged(null, "SiteExpressionId");
					}
					NotifyOfPropertyChange("IsSiteCrossReferenceSelected");
					NotifyOfPropertyChange("IsSiteExpressionSelected");
					break;
			}
		}

		/// <summary>
		///		Called when the comboboxes for product xref, customer xref etc are changed
		///		Sets the database reference to the correct relation table
		/// </summary>
		private async Task RelationTableChanged(ListObject listObject, string propertyName, bool isCommunicationRouteSettings = false)
		{
			// The id named by propertyName is left out because the entity still holds its old
			// value until the key is written below. Example: only the product table set, then
			// cleared, gives false. OnlyExportWithReferences is then unticked.
			RelationTableSelected = listObject != null ||
				(Entity.ProductMasterCrossReferenceTableId != null && propertyName != nameof(Entity.ProductMasterCrossReferenceTableId)) ||
				(Entity.LanguageCrossReferenceTableId != null && propertyName != nameof(Entity.LanguageCrossReferenceTableId)) ||
				(Entity.IngredientPricelistCrossReferenceTableId != null && propertyName != nameof(Entity.IngredientPricelistCrossReferenceTableId)) ||
				(Entity.IngredientCrossReferenceTableId != null && propertyName != nameof(Entity.IngredientCrossReferenceTableId)) ||
				(Entity.SiteCrossReferenceTableId != null && propertyName != nameof(Entity.SiteCrossReferenceTableId)) ||
				(Entity.CustomerCrossReferenceTableId != null && propertyName != nameof(Entity.CustomerCrossReferenceTableId)) ||
				(Entity.AnimalTypeCrossReferenceTableId != null && propertyName != nameof(Entity.AnimalTypeCrossReferenceTableId)) ||
				(Entity.NutrientCrossReferenceTableId != null && propertyName != nameof(Entity.NutrientCrossReferenceTableId)) ||
				(Entity.ParameterCrossReferenceTableId != null && propertyName != nameof(Entity.ParameterCrossReferenceTableId)) ||
				(Entity.UnitCrossReferenceTableId != null && propertyName != nameof(Entity.UnitCrossReferenceTableId)) ||
				(Entity.AllergenCrossReferenceTableId != null && propertyName != nameof(Entity.AllergenCrossReferenceTableId)) ||
				(Entity.CommunicationRouteSettings.ClaimCrossReferenceTableId != null && propertyName != nameof(Entity.CommunicationRouteSettings.ClaimCrossReferenceTableId));
			// The only-with-references option cannot stay ticked once no table remains.
			if (!RelationTableSelected)
			{
				Entity.OnlyExportWithReferences = false;
			}

			// Settings-blob keys go through SetSettingsForeignKey; entity keys go through
			// SetForeignKey.
			if (isCommunicationRouteSettings)
			{
				await SetSettingsForeignKey(listObject, propertyName);
			}
			else
			{
				await ExecuteFunction(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = propertyName, Int = listObject?.Id });
			}
		}

		/// <summary>
		///		Called when the comboboxes for product expression, ingredient expression etc are changed
		///		Sets the database reference to the correct expression
		/// </summary>
		private async Task ExpressionChanged(ListObject listObject, string propertyName)
		{
			// A null listObject sends a null id, which clears the expression key.
			await ExecuteFunction(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = propertyName, Int = listObject?.Id });
		}

		#endregion

		#endregion

		/// <summary>
		/// Returns the bound field names for the General, Settings and CrossReferences tabs.
		/// ProductConditions, Selections and any other index yield an empty list, since their
		/// content is grids, not form fields.
		/// </summary>
		public List<string> GetFieldsOnTab(int tabIndex)
		{
			switch (tabIndex)
			{
				//General
				case TabIndexGeneral:
					return TabValidator.GetBoundFields(HeaderFormContext);
				//Settings
				case TabIndexSettings:
					return TabValidator.GetBoundFields(SettingsFormContext);
				//CrossReferences
				case TabIndexCrossReferences:
					return TabValidator.GetBoundFields(CrossReferencesFormContext);
				//no form fields are part of this tab
				default:
					return new List<string>();
			}
		}
	}
}

/*
 * Builds the import section of a menu for an owning view model and stores what the import wizards
 * need: the owner, a shared import/export state, optional callbacks and a tab manager. The
 * constructors settle these once, and the service properties look up the current application
 * services on every access. GetImportButtons puts each import button in its own group and links it
 * to an async command that opens the matching wizard. Feature flags and an application setting
 * decide whether some groups are added at all, while function permissions only set whether a
 * button is visible.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using DevExpress.Xpf.Bars;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Newtonsoft.Json;
using System.Text.Json;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using static Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission;

namespace Bestmix.Frontend.ViewModels.Helpers;

public partial class ImportExportWizardHelper
{
	private const int SendProductChunkSize = 50;
	private const int TimeOutMinutes = 30;
	private const int TimeOutForSavingInSeconds = 60;
	/// <summary>
	/// Optional callbacks passed in by the caller; either stays null when not supplied.
	/// </summary>
	private Func<Task>? _onAfterImportExportHandler;
	private Func<Task>? _actionBeforeWizardStart;
	/// <summary>
	/// When the shorter constructor is used, this is a new SharedImportExport of its own, so only
	/// helpers built with the same instance share state.
	/// </summary>
	private readonly ISharedImportExport _sharedState;
	private readonly ApplicationSettings _appSettings;
	private readonly ViewModelBase _ownerViewModel;
	private Configuration _defaultConfiguration = null!;
	private readonly ITabManager _providedTabManager = null!;

	/// <summary>
	/// These service properties are read from static application objects on each access, not
	/// captured, so they always reflect whatever services are current when they are read.
	/// </summary>
	private IDialogProvider DialogProvider
		=> ViewModelBase.ApplicationServices.DialogProvider;

	private ICommandBuilder CommandBuilder
		=> ViewModelBase.Builders.CommandBuilder;

	private INorrorelApiClient ApiClient
		=> NorrorelApplication.CurrentApplication.ApiClient;

	private INorrorelClientContext ClientContext
		=> ViewModelBase.ApplicationServices.ClientContext;
	/// <summary>
	/// Falls back to PermissionSet.Unauthorized when the client context has no permission set, so
	/// the permission checks below run against that set instead of a null reference.
	/// </summary>
	private PermissionSet Permissions => ClientContext.Permissions ?? PermissionSet.Unauthorized;
	private IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;

	/// <summary>
	/// True only when the recipe price list feature is enabled and the user also holds the export
	/// function permission; if either is missing the result is false.
	/// </summary>
	public bool HasAccessExportRecipePriceLists =>
	 Permissions.HasFeature((NorrorelFeature)BestmixFeature.RecipePricelist)
	 && Permissions.HasFunctionPermission(RecipeFunction_ExportRecipePriceLists);

	/// <summary>
	/// Chains to the main constructor, supplying a fresh SharedImportExport.
	/// </summary>
	public ImportExportWizardHelper(ViewModelBase ownerViewModel, Func<Task>? onAfterImportExportHandler = null, Func<Task>? actionBeforeWizardStart = null, ITabManager? tabManager = null) : this(ownerViewModel, new SharedImportExport(), onAfterImportExportHandler, actionBeforeWizardStart, tabManager)
	{
	}

	public ImportExportWizardHelper(ViewModelBase ownerViewModel, ISharedImportExport sharedImportExport, Func<Task>? onAfterImportExportHandler = null, Func<Task>? actionBeforeWizardStart = null, ITabManager? tabManager = null)
	{
		_ownerViewModel = ownerViewModel;
		_sharedState = sharedImportExport;
		// Built once from the client context here; UseCompendiumRules is later read from this
		// instance, so setting changes made after construction are not seen by GetImportButtons.
		_appSettings = new ApplicationSettings(ClientContext);
		_onAfterImportExportHandler = onAfterImportExportHandler;
		_actionBeforeWizardStart = actionBeforeWizardStart;
		// An explicit tab manager takes precedence; otherwise the owner's TabManager at
		// construction time is used.
		_providedTabManager = tabManager ?? ownerViewModel.TabManager;
	}

	/// <summary>
	/// Visibility values are computed as booleans when this method runs, not re-evaluated later, so
	/// the collection must be rebuilt to reflect permission changes. Every button's can-execute
	/// delegate returns true, so a visible button is always enabled.
	/// </summary>
	public NorrorelMenuItemCollection GetImportButtons()
	{
		var groupCollection = new NorrorelMenuItemCollection();

		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.UiLabel_Ingredients, BestmixImage.ImportIngredients, CommandBuilder.CreateAsync(ShowImportIngredientsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(IngredientFunction_ImportIngredients))
		});

		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.UiLabel_IngredientPrices, BestmixImage.ImportIngredientPriceLists, CommandBuilder.CreateAsync(ShowImportIngredientPricelistsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(IngredientPricelist_ImportIngredientPrices))
		});

		// Report definitions need both the import function permission and the ManageReports
		// feature; with either missing the button is present but hidden.
		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.Navigation_ReportDefinitions, BestmixImage.ImportReportDefinitions, CommandBuilder.CreateAsync(ShowImportReportDefinitionWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(ReportDefinitionFunction_ImportReportDefinitions) && Permissions.HasFeature((NorrorelFeature)BestmixFeature.ManageReports))
		});

		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.Navigation_Samples, BestmixImage.ImportSample, CommandBuilder.CreateAsync(ShowImportSamplesWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(Sample_ImportSamples))
		});

		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.Navigation_StockLists, BestmixImage.ImportStockList, CommandBuilder.CreateAsync(ShowImportStockListWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(StockList_ImportStockLists ))
		});

		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.Navigation_ForecastLists, BestmixImage.ImportForecastList, CommandBuilder.CreateAsync(ShowImportForecastListWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(ForecastList_ImportForecastLists ))
		});

		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.Navigation_CoefficientSets, BestmixImage.ImportCoefficientSets, CommandBuilder.CreateAsync(ShowImportCoefficientSetWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(CoefficientSetFunction_ImportCoefficientSets))
		});


		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.Navigation_Recipes, BestmixImage.ImportRecipe, CommandBuilder.CreateAsync(ShowImportRecipesWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(RecipeFunction_ImportRecipes))
		});

		groupCollection.Add(new NorrorelMenuItem[]
		{
			new NorrorelMenuButton(BestmixToken.Navigation_Contracts, BestmixImage.ImportContract, CommandBuilder.CreateAsync(ShowImportContractsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(ContractFunction_ImportContracts))
		});

		// Feature gates like this one leave the groups out entirely, whereas a missing function
		// permission only hides a button that is still in the collection. For example, without
		// Procision the lot and production order groups do not exist; with Procision but without
		// Lot_ImportLots the lot group exists with a hidden button.
		if (Permissions.HasFeature((NorrorelFeature)BestmixFeature.Procision))
		{
			groupCollection.Add(new NorrorelMenuItem[]
			{
				new NorrorelMenuButton(BestmixToken.Navigation_Lots, BestmixImage.ImportLot, CommandBuilder.CreateAsync(ShowImportLotWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(Lot_ImportLots))
			});

			groupCollection.Add(new NorrorelMenuItem[]
			{
				new NorrorelMenuButton(BestmixToken.Navigation_ProductionOrders, BestmixImage.ImportProductionOrder, CommandBuilder.CreateAsync(ShowImportProductionOrderWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(ProductionOrder_ImportProductionOrder))
			});
		}

		// Equations are only offered when the ManageEquations feature is enabled.
		if (Permissions.HasFeature((NorrorelFeature)BestmixFeature.ManageEquations))
		{
			groupCollection.Add(new NorrorelMenuItem[]
			{
				new NorrorelMenuButton(BestmixToken.UiLabel_Equations, BestmixImage.ImportEquations, CommandBuilder.CreateAsync(ShowImportEquationWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(EquationFunction_ImportEquations))
			});
		}

		if (Permissions.HasFeature((NorrorelFeature)BestmixFeature.ManageProducts))
		{
			groupCollection.Add(new NorrorelMenuItem[]
			{
				new NorrorelMenuButton(BestmixToken.Navigation_Products, BestmixImage.ImportProduct, CommandBuilder.CreateAsync(ShowImportProductsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(ProductFunction_ImportProducts))
			});
		}

		// Both the Feed and ManageTemplates features are required; if either is missing, no ration
		// template group is added.
		if (Permissions.HasFeature((NorrorelFeature)BestmixFeature.Feed) && Permissions.HasFeature((NorrorelFeature)BestmixFeature.ManageTemplates))
		{
			groupCollection.Add(new NorrorelMenuItem[]
			{
				new NorrorelMenuButton(BestmixToken.Navigation_RationTemplates, BestmixImage.ImportRationTemplate, CommandBuilder.CreateAsync(ShowImportRationTemplatesWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(RationTemplateFunction_ImportRationTemplates))
			});
		}

		// Translations have no feature gate; the button's visibility depends only on the
		// translation import permission.
		groupCollection.Add(new NorrorelMenuItem[]
		 {
			new NorrorelMenuButton(BestmixToken.UiLabel_Translations, BestmixImage.ImportTranslations, CommandBuilder.CreateAsync(ShowImportTranslationWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(DataLanguageFunction_ImportTranslations))
		 });

		// Gated by an application setting instead of a feature flag, read from the settings
		// created in the constructor.
		if (_appSettings.UseCompendiumRules)
		{
			// The label uses the compendium rule domain type's plural translate token instead of a
			// fixed UI label token.
			groupCollection.Add(new NorrorelMenuItem[]
			{
			new NorrorelMenuButton(BestmixDomainType.CompendiumRule.TranslateTokenPlural, BestmixImage.ImportCompendiumRule, CommandBuilder.CreateAsync(ShowImportCompendiumRulesWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(CompendiumRuleFunction_ImportCompendiumRules))
			});
		}

		// The order of Add calls decides the order of the groups, with the optional groups slotted
		// in between the fixed ones.
		return groupCollection;
	}
}

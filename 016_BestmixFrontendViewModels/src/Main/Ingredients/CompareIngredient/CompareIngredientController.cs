/*
 * Opens one ingredient or ingredient overlay at a time through the API client and exposes its
 * analysis values, so another ingredient's values can be copied onto it. Open chooses what to load
 * from a CompareIngredientSelections: the ingredient itself, or a site or customer overlay, which
 * is created if it does not yet exist and the user may create it. It reuses the loaded entity when
 * the selections still point at it, and closes the previous one otherwise. SaveValuesToCopy then
 * writes values onto that entity: it checks permission, may ask a reason for change, sends the
 * values, recalculates overlays, may run an equation, and saves. Open must have loaded an entity
 * before GetAnalysisBase, GetValuesToCopy or SaveValuesToCopy are called, because they all read
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients.CompareIngredient
{
    public class CompareIngredientController
    {
        private readonly INorrorelApiClient _apiClient;
        private readonly PermissionSet _permissions;
        private readonly IUserSettingsService _userSettingsService;
        private readonly ApplicationSettings _applicationSettings;
        private readonly IDialogProvider _dialogProvider;
        /// <summary>
        /// View model that owns every dialog and message box this controller shows.
        /// </summary>
        private readonly ViewModelBase _dialogOwner;
        /// <summary>
        /// The loaded ingredient or overlay, or null when nothing is loaded; Open sets it and Close
        /// clears it.
        /// </summary>
        private DomainObject _entity;

        public CompareIngredientController(
            INorrorelApiClient apiClient,
            PermissionSet permissions,
            IUserSettingsService userSettingsService,
            ApplicationSettings applicationSettings,
            IDialogProvider dialogProvider,
            ViewModelBase dialogOwner)
        {
            _apiClient = apiClient;
            _permissions = permissions;
            _userSettingsService = userSettingsService;
            _applicationSettings = applicationSettings;
            _dialogProvider = dialogProvider;
            _dialogOwner = dialogOwner;
        }

        /// <summary>
        /// Returns null when there is no ingredient id, when the option matches none of the three
        /// branches, or when an overlay is missing and cannot be created; in that last case _entity
        /// is also null.
        /// </summary>
        public async Task<AnalysisValueCollection> Open(CompareIngredientSelections selections)
        {
            if (EntityIsOpen(selections))
            {
                return GetAnalysis(_entity);
            }

            // Reached only when the selections point elsewhere, so the old entity is released
            // before a new one replaces the field.
            if (_entity != null)
            {
                await Close();
            }

            if (!selections.IngredientId.HasValue)
            {
                return null;
            }

            if (selections.OverlayOptionName == CompareIngredientOverlayOption.General.Name)
            {
                var ingredient = await _apiClient.Open<Ingredient>(selections.IngredientId.Value);
                _entity = ingredient;
                return GetAnalysis(_entity);
            }
            else if (SiteIsSelected(selections))
            {
                // The customer id keeps its default of -1, so the overlay is keyed by ingredient
                // and site only.
                var siteOverlay = await CreateOrOpenOverlay<IngredientSiteOverlay>(selections.IngredientId.Value, selections.Site.Id);
                _entity = siteOverlay;
                return _entity == null ? null : GetAnalysis(_entity);
            }
            else if (CustomerIsSelected(selections))
            {
                // -1 is passed as the site id, so a customer overlay is keyed by ingredient and
                // customer with no site.
                var customerOverlay = await CreateOrOpenOverlay<IngredientCustomerOverlay>(selections.IngredientId.Value, -1, selections.Customer.Id);
                _entity = customerOverlay;
                return _entity == null ? null : GetAnalysis(_entity);
            }

            return null;
        }

        /// <summary>
        /// Does nothing when nothing is loaded; clearing the field afterwards keeps a later Open
        /// from closing the same entity again.
        /// </summary>
        public async Task Close()
        {
            if (_entity == null)
            {
                return;
            }

            await _apiClient.Close(_entity);
            _entity = null;
        }

        public BestmixAnalysisBase GetAnalysisBase()
        {
            // Needs a loaded entity that implements IHasAnalysis.
            var entity = (IHasAnalysis)_entity;
            return entity.AnalysisBase;
        }

        /// <summary>
        /// Only quantitative nutrients are included, keyed by nutrient id. The base's name picks
        /// the on-product or dry-matter display value. A nutrient missing from the analysis maps to
        /// null. A nutrient id repeated in the list makes ToDictionary throw. Example: nutrient 12
        /// showing 3.5 on product and 4.0 on dry matter, copied with OnProduct, gives {12: 3.5}.
        /// </summary>
        public Dictionary<int, double?> GetValuesToCopy(BestmixAnalysisBase analysisBaseToCopy, List<ListNutrient> selectedNutrients)
        {
            var analysis = GetAnalysis(_entity);
            return selectedNutrients.Where(x => x.IsQuantitative).ToDictionary(
                x => x.Id,
                x =>
                {
                    var analysisValue = analysis.GetByNutrientId(x.Id);
                    return analysisBaseToCopy.Name == BestmixAnalysisBase.OnProduct.Name
                        ? analysisValue?.DisplayValueOnProduct.Value
                        : analysisValue?.DisplayValueOnDryMatter.Value;
                });
        }

        /// <summary>
        /// Without update permission, only a message is shown. Cancelling the reason dialog stops
        /// before anything is sent. The entity is saved only after the values are set, overlay
        /// values are recalculated and any equation has run, so the save includes all of these
        /// results.
        /// </summary>
        public async Task SaveValuesToCopy(Dictionary<int, double?> nutrientValuesToCopy, BestmixAnalysisBase analysisBaseToCopy, AuditTrailReasonForChange reasonForChange, string nutrientViewName, ListNutrientSelectionTable selectedNutrientSelectionTable)
        {
            if (!_permissions.HasDataPermission(_entity, EntityPermission.Update))
            {
                _dialogProvider.ShowMessageBox(_dialogOwner, BestmixToken.ErrMsg_CompareAnalysisSufficientDataPermission);
                return;
            }

            // The reason is asked only when both audit-trail settings are on.
            if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
            {
                var dialogSucceeded = await _dialogProvider.ShowDialog(new ReasonForChangeViewModel(reasonForChange), _dialogOwner);
                if (!dialogSucceeded)
                {
                    return;
                }

                // The reason is set on the entity before the API calls and the save that follow.
                SetReasonForChange(_entity, reasonForChange.ReasonForChange);
            }

            // The function receives the analysis base as an enum first, then the dictionary as
            // JSON.
            var func = new FunctionArgument()
                .WithEnum(analysisBaseToCopy)
                .WithJsonObject(nutrientValuesToCopy);
            await _apiClient.ExecuteFunction(ApiFunction.SetAnalysisValues, _entity, func);

            if (_entity is IOverlay)
            {
                // Dit is nodig omdat we hierboven net de overlay hebben opgeslagen / aangemaakt. 
                await _apiClient.ExecuteFunction(ApiFunction.CalculateIngredientOverlayValues, _entity);
            }

            // ExecuteEquation may return without doing anything; the save below runs either way.
            await ExecuteEquation(nutrientViewName, selectedNutrientSelectionTable);
            await _apiClient.Save(_entity);
        }

        /// <summary>
        /// Returns null only when no overlay exists for the key and the user lacks create
        /// permission. A temporary overlay supplies the domain key, the domain type and the object
        /// for the permission check. Note that the parameters come in site-then-customer order.
        /// </summary>
        private async Task<IngredientOverlay> CreateOrOpenOverlay<TOverlay>(int ingredientId, int siteId, int customerId = -1) where TOverlay : IngredientOverlay, new()
        {
            var dummyIngredientOverlay = new TOverlay
            {
                IngredientId = ingredientId,
                CustomerId = customerId,
                SiteId = siteId,
            };
            var domainKey = new NorrorelDomainKey(dummyIngredientOverlay);
            var domainType = dummyIngredientOverlay.GetMappedDomainType();
            // A fresh empty overlay is the target of the lookup; the key and type name travel in
            // the argument.
            var funcResult = await _apiClient.ExecuteFunction(
                ApiFunction.GetIngredientOverlayIdByDomainKey,
                new TOverlay(),
                new FunctionArgument()
                    .WithJsonObject(domainKey)
                    .WithString(domainType.Name));

            // A null id means the server found no overlay for this key.
            var ingredientOverlayId = funcResult.Result.Json.FromJson<int?>();
            if (!ingredientOverlayId.HasValue)
            {
                if (!_permissions.HasDataPermission(dummyIngredientOverlay, EntityPermission.Create))
                {
                    return null;
                }

                // This constructor takes the customer id before the site id, unlike this method's
                // parameters.
                var ingredientOverlay = new SiteCustomerOverlayValueArg(ingredientId, customerId, siteId);
                var function = new ApiFunctionWithArgumentCollection(
                        new ApiFunctionWithArgument(
                            ApiFunction.InitializeIngredientOverlay,
                            ingredientOverlay))
                    .ComposeChainedFunctionArgument();

                // The new overlay is created with an InitializeIngredientOverlay call chained to
                // it.
                return await _apiClient.Create<TOverlay>(function);
            }
            else
            {
                return await _apiClient.Open<TOverlay>(ingredientOverlayId.Value);
            }
        }

        /// <summary>
        /// True only when the option, the entity's type, the ingredient id and, for overlays, the
        /// site or customer id all match. Example: with a site overlay for ingredient 7 and site 3
        /// loaded, selecting site 4 for ingredient 7 returns false, so Open loads a new overlay.
        /// </summary>
        private bool EntityIsOpen(CompareIngredientSelections selections)
        {
            if (selections.OverlayOptionName == CompareIngredientOverlayOption.General.Name
                && _entity is Ingredient ingredient
                && selections.IngredientId == ingredient.Id)
            {
                return true;
            }

            if (SiteIsSelected(selections)
                && _entity is IngredientSiteOverlay overlay
                && selections.IngredientId == overlay.IngredientId)
            {
                return selections.Site.Id == overlay.SiteId;
            }

            if (CustomerIsSelected(selections)
                && _entity is IngredientCustomerOverlay customerOverlay
                && selections.IngredientId == customerOverlay.IngredientId
                && selections.Customer.Id == customerOverlay.CustomerId)
            {
                return selections.Customer.Id == customerOverlay.CustomerId;
            }

            return false;
        }

        /// <summary>
        /// The gates run in this order: the UseEquations feature, the always-execute user setting
        /// (false when unset), an equation either on the entity or as an alternative id in user
        /// settings, and a security check on the entity's equation. If the intermediate-screen
        /// setting is on, a simulated run is shown first; the real run happens in every case. A
        /// NorrorelException is passed to the handler and not rethrown, so the caller still saves.
        /// </summary>
        private async Task ExecuteEquation(string nutrientViewName, ListNutrientSelectionTable selectedNutrientSelectionTable)
        {
            // This cast happens before any gate, so the loaded entity must implement IHasEquation.
            var hasEquation = (IHasEquation)_entity;
            if (!_permissions.HasFeature(BestmixFeature.UseEquations))
            {
                return;
            }

            var userSettingEquationExecuteAlways = ((IUserSettingsVault)_userSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() ?? false;
            if (!userSettingEquationExecuteAlways)
            {
                return;
            }

            var alternativeEquationId = ((IUserSettingsVault)_userSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name).FromJson<int?>();
            if (!hasEquation.EquationId.HasValue
                && !alternativeEquationId.HasValue)
            {
                // No equation on the entity and none in settings: show a dialog the user can hide,
                // then stop.
                _dialogProvider.ShowHideableDialog(
                    _dialogOwner,
                    BestmixDomainType.Ingredient.TranslateToken,
                    BestmixToken.MsgBox_NoEquationRun,
                    BestmixToken.MsgBox_NoEquationTitle);
                return;
            }

            var equation = hasEquation.Equation;
            // A null equation passes here; this happens when only the alternative id is set.
            if (equation != null && equation.BlockedBySecurity)
            {
                return;
            }

            try
            {
                var userSettingEquationShowIntermediateScreen = ((IUserSettingsVault)_userSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsShowIntermediateScreen.Name).FromJson<bool?>() ?? false;
                if (userSettingEquationShowIntermediateScreen)
                {
                    // A simulated run; its JSON result fills the preview dialog.
                    var funcResultSim = await ExecuteEquationApiFunction(alternativeEquationId, true);
                    var wrapperSim = funcResultSim.Result.Json.FromJson<IngredientEquationResultWrapper>();
                    // When set, the alternative equation from the list cache is used for the
                    // title; otherwise the entity's own equation is used.
                    var equationSim = alternativeEquationId.HasValue
                        ? _apiClient.ListObjectCache.Get<ListEquation>(alternativeEquationId.Value)
                        : hasEquation.Equation;

                    var dialogTitle = BestmixToken.UiLabel_CalculatedResultWithEquationForIngredient
                        .WithParams(equationSim.Code, equationSim.DescriptionOrNoDescription, _entity.DisplayValue);
                    var vm = new IngredientEquationOverlayResultDialogViewModel((IHasAnalysis)_entity, wrapperSim, selectedNutrientSelectionTable, nutrientViewName, false, dialogTitle);
                    // The dialog result is ignored; the real run below happens however the dialog
                    // closes.
                    await _dialogProvider.ShowDialog(vm, _dialogOwner);
                }

                await ExecuteEquationApiFunction(alternativeEquationId, false);
            }
            catch (Norrorel.Framework.Exceptions.NorrorelException adException)
            {
                Norrorel.Framework.Exceptions.ExceptionHandler.Handle(adException);
            }
        }

        /// <summary>
        /// Sends the simulation flag first and then the alternative equation id, which may be null.
        /// </summary>
        private async Task<FunctionResponse> ExecuteEquationApiFunction(int? alternativeEquationId, bool simulation)
        {
            return await _apiClient.ExecuteFunction(
                ApiFunction.ExecuteEquation,
                _entity,
                new FunctionArgument()
                    .WithBool(simulation)
                    .WithInt(alternativeEquationId));
        }

        /// <summary>
        /// True for the site option with a chosen site whose id is not -1; -1 is the marker for no
        /// site.
        /// </summary>
        private static bool SiteIsSelected(CompareIngredientSelections selections)
        {
            return selections.OverlayOptionName == CompareIngredientOverlayOption.SiteOverlay.Name
                && selections != null
                && selections.Site != null
                && selections.Site.Id != -1;
        }

        /// <summary>
        /// True for the customer option with a chosen customer whose id is not -1.
        /// </summary>
        private static bool CustomerIsSelected(CompareIngredientSelections selections)
        {
            return selections.OverlayOptionName == CompareIngredientOverlayOption.CustomerOverlay.Name
                && selections != null
                && selections.Customer != null
                && selections.Customer.Id != -1;
        }

        /// <summary>
        /// An overlay gives the analysis of its last OverlayAnalysisValues entry, or null if it has
        /// no entries. Any type other than an ingredient or overlay throws.
        /// </summary>
        private static AnalysisValueCollection GetAnalysis(IDomainObject entity)
        {
            return entity switch
            {
                Ingredient ingredient => ingredient.Analysis,
                IngredientOverlay ingredientOverlay => ingredientOverlay.OverlayAnalysisValues.LastOrDefault()?.Analysis,
                _ => throw new ArgumentOutOfRangeException(nameof(entity), entity, null)
            };
        }

        /// <summary>
        /// Only ingredients and overlays are accepted; any other type throws.
        /// </summary>
        private static void SetReasonForChange(IDomainObject entity, string reasonForChange)
        {
            switch (entity)
            {
                case Ingredient ingredient:
                    ingredient.ReasonForChange = reasonForChange;
                    break;

                case IngredientOverlay ingredientOverlay:
                    ingredientOverlay.ReasonForChange = reasonForChange;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(entity), entity, null);
            }
        }
    }
}

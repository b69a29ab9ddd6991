/*
 * Drives the material view of the claim control window: a grid of consolidated composition rows
 * beside a grid of the entity's claim values. Selecting a composition row runs SelectMaterial. It
 * finds that material's claim control results in the list passed in, attaches each result to the
 * matching claim value row, and refreshes the claims grid. UpdateEntity rebuilds both grid
 * contexts for a new entity and keeps their dynamic rows, filters and sequencer. Invalidate takes
 * new results and applies them at once when the view is active. Otherwise _reloadData holds them
 * back until OnActivated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ClaimControl;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Microsoft.VisualStudio.Services.Common;
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ClaimControl
{
    public class FormulaClaimControlConsCompMaterialViewModel : ViewModelBase
    {
        #region private fields

        /// <summary>
        /// Per-material claim control results, matched by IngredientId against the selected row's
        /// MaterialId and replaced by Invalidate. When null, SelectMaterial only updates the header
        /// and refreshes the claims grid.
        /// </summary>
        private List<ClaimControlConsCompClaimValue> _claimControlValues;
        /// <summary>
        /// Row handed in from the composition tab. Because it is readonly, every rebuilt
        /// composition context, including one built by UpdateEntity, re-selects this same row.
        /// </summary>
        private readonly ConsolidatedCompositionRow _selectedItem;
        /// <summary>
        /// True while results exist that the grids have not shown yet: set at construction and by
        /// Invalidate on an inactive view, and cleared at the start of ReloadData.
        /// </summary>
        private bool _reloadData;
        private readonly int _compositionDecimals;
        private readonly ApplicationSettings _applicationSettings;
        private RecipeBase _entity;
        private NorrorelTranslateToken _claimsHeader;
        private NorrorelGridContext<ConsolidatedCompositionRow> _consolidatedCompositionContext;
        private NorrorelGridContext<ClaimValue> _claimsContext;
        private ControlUserSetting _layoutControlUserSetting;
        #endregion

        #region public fields

        public RecipeBase Entity
        {
            get => _entity;
            private set
            {
                if (object.Equals(_entity, value)) return;

                _entity = value;
                OnPropertyChanged(nameof(Entity));
            }
        }

        public NorrorelTranslateToken ClaimsHeader
        {
            get => _claimsHeader;
            private set
            {
                if (Equals(_claimsHeader, value)) return;

                _claimsHeader = value;
                OnPropertyChanged(nameof(ClaimsHeader));
            }
        }

        public NorrorelGridContext<ConsolidatedCompositionRow> ConsolidatedCompositionContext
        {
            get => _consolidatedCompositionContext;
            private set
            {
                if (Equals(_consolidatedCompositionContext, value)) return;

                _consolidatedCompositionContext = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionContext));
            }
        }

        public NorrorelGridContext<ClaimValue> ClaimsContext
        {
            get => _claimsContext;
            private set
            {
                if (Equals(_claimsContext, value)) return;

                _claimsContext = value;
                OnPropertyChanged(nameof(ClaimsContext));
            }
        }

        public ControlUserSetting LayoutControlUserSetting
        {
            get => _layoutControlUserSetting;
            set
            {
                if (Equals(_layoutControlUserSetting, value)) return;

                _layoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }

        #endregion




        #region Constructors

        /// <summary>
        /// Order matters here. _applicationSettings, _claimControlValues, _selectedItem and
        /// _compositionDecimals are read while the two contexts are built, so they are assigned
        /// first. The claims context must exist before any selection change reaches SelectMaterial.
        /// _reloadData is set last so the first activation loads the claims.
        /// </summary>
        public FormulaClaimControlConsCompMaterialViewModel(
            RecipeBase entity,
            FormulaClaimControlConsolidatedCompositionTabData consolidatedCompositionTabData,
            List<ClaimControlConsCompClaimValue> claimControlValues,
            int compositionDecimals)
        {
            Entity = entity;
            _applicationSettings = new ApplicationSettings(ClientContext);
            // The key is built from the entity's mapped domain type category, so each category
            // keeps its own layout setting.
            var userSettingsKey = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_ClaimControlConsolidatedComposition_MaterialView_Layout.Name);
            this.LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(userSettingsKey);
            _claimControlValues = claimControlValues;
            _selectedItem = consolidatedCompositionTabData.SelectedConsolidatedCompositionRow;
            _compositionDecimals = compositionDecimals;
            CreateConsolidatedCompositionContext(consolidatedCompositionTabData.DynamicConsolidatedCompositionRows, consolidatedCompositionTabData.DynamicConsolidatedCompositionFilter);
            CreateClaimsContext(consolidatedCompositionTabData.DynamicClaimsFilter, consolidatedCompositionTabData.DynamicClaimsSequencer);
            _reloadData = true;
        }

        #endregion

        #region Overrides

        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_reloadData) await ReloadData();
        }
        #endregion

        #region public methods

        /// <summary>
        /// The old contexts' dynamic rows, filters and sequencer are read before the contexts are
        /// replaced, so the new grids keep the same sources. Claim results are not reapplied here.
        /// A caller follows with Invalidate to do that.
        /// </summary>
        public void UpdateEntity(RecipeBase entity)
        {
            Entity = entity;
            var dynamicRows = ConsolidatedCompositionContext?.DynamicItems;
            var dynamicFilter = ConsolidatedCompositionContext?.DynamicFixedFilter;
            CreateConsolidatedCompositionContext(dynamicRows, dynamicFilter);
            var claimsDynamicFilter = ClaimsContext?.DynamicFixedFilter;
            var dynamicSequencer = ClaimsContext?.DynamicSequencer;
            CreateClaimsContext(claimsDynamicFilter, dynamicSequencer);
        }


        /// <summary>
        /// Deferring on an inactive view avoids compiling and walking the grids until the view is
        /// shown again.
        /// </summary>
        public async Task Invalidate(List<ClaimControlConsCompClaimValue> claimControlValues)
        {
            _claimControlValues = claimControlValues;

            if (IsActive)
                await ReloadData();
            else
                _reloadData = true;
        }

        /// <summary>
        /// The flag is cleared first, so a later OnActivated does not reload again unless
        /// Invalidate sets it once more.
        /// </summary>
        public async Task ReloadData()
        {
            _reloadData = false;
            var consolidatedCompositionRow = ConsolidatedCompositionContext?.SelectedItem;

            // With no current selection, the first row of the dynamic rows becomes the selected
            // item. If there are no rows, or the rows expression is null, the row stays null and
            // SelectMaterial changes nothing.
            if (consolidatedCompositionRow == null && ConsolidatedCompositionContext != null)
            {
                var dynamicRows = ConsolidatedCompositionContext.DynamicItems;
                // The expression is compiled and invoked each time, so the first row reflects the
                // data at this moment.
                consolidatedCompositionRow = dynamicRows?.Compile().Invoke().FirstOrDefault();
                ConsolidatedCompositionContext.SelectedItem = consolidatedCompositionRow;
            }

            await SelectMaterial(consolidatedCompositionRow);
            ConsolidatedCompositionContext?.RefreshData();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Builds a fresh grid context and assigns it only after it is fully set up, so bindings
        /// see a single property change.
        /// </summary>
        private void CreateConsolidatedCompositionContext(Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> dynamicRows, Expression<Func<INorrorelFilter>> dynamicFilter)
        {
            var consolidatedCompositionContext = new NorrorelGridContext<ConsolidatedCompositionRow>();
            consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
            consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);

            // The status column is added only when the application settings enable statuses.
            if (_applicationSettings.UseStatuses)
            {
                consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status);
            }

            var workingDataSet = new WorkingDataSet(ClientContext);
            // An empty unit text is used when there is no unit system or no composition unit.
            var totalWeightsUnit = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(totalWeightsUnit), x => x.VisualAmountAbsolute, numberOfDecimals: _compositionDecimals);
            // Entity must be a Formula at this point, because the cast is required to read the
            // display type. When the override is OnBatchWeight, the percentage column is labelled
            // as batch.
            var isBatchView = ((Formula)Entity).CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
            consolidatedCompositionContext.AddFieldNumeric(isBatchView ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.VisualAmountPercentage, numberOfDecimals: _compositionDecimals);
            // Absolute and percentage compositions store separate grid layouts.
            var gridUserSetting = ((Formula)Entity).HasAbsoluteComposition ? UserSettingKey.Formula_ClaimControlConsolidatedComposition_MaterialView_AbsoluteCompositionGrid : UserSettingKey.Formula_ClaimControlConsolidatedComposition_MaterialView_PercentageCompositionGrid;
            consolidatedCompositionContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(gridUserSetting);
            consolidatedCompositionContext.DynamicItems = dynamicRows;
            consolidatedCompositionContext.DynamicFixedFilter = dynamicFilter;
            // Hooking selection here makes each row the user picks drive the claims grid through
            // SelectMaterial.
            consolidatedCompositionContext.SelectedItemChanged = SelectMaterial;
            consolidatedCompositionContext.SelectedItems.Clear();

            // The selection is cleared and then the original row is re-added, so a rebuilt grid
            // never carries a stale multi-selection.
            if (_selectedItem != null)
            {
                consolidatedCompositionContext.SelectedItems.Add(_selectedItem);
                consolidatedCompositionContext.SelectedItem = _selectedItem;
            }

            ConsolidatedCompositionContext = consolidatedCompositionContext;
        }

        /// <summary>
        /// Sets the header to "Code - Description" of the selected ingredient. If no entry matches
        /// the material, an empty claims list is used, so every claim value row gets a null
        /// ClaimControlClaimValue and no earlier material's results remain. For example, if the
        /// results hold claims A and B and the grid shows A, B and C, then C gets null.
        /// ToDictionary throws if one material's results hold a ClaimId twice.
        /// </summary>
        private Task SelectMaterial(ConsolidatedCompositionRow arg)
        {
            if (arg != null)
            {
                ClaimsHeader = NorrorelTranslateToken.FromText($"{arg.Ingredient.Code} - {arg.Ingredient.DescriptionOrNoDescription}");

                if (_claimControlValues != null)
                {
                    var claimControlClaimValues = _claimControlValues.FirstOrDefault(x => x.IngredientId == arg.MaterialId);

                    if (claimControlClaimValues == null)
                    {
                        claimControlClaimValues = new ClaimControlConsCompClaimValue
                        {
                            Claims = new List<ClaimControlClaimValue>()
                        };
                    }

                    var claimControlClaimValuesDic = claimControlClaimValues.Claims.ToDictionary(x => x.ClaimId);

                    // The compiled DynamicItems yields the entity's own ClaimValues, so the
                    // assignment below changes those objects directly.
                    foreach (var claimValue in ClaimsContext.DynamicItems.Compile()())
                    {
                        claimControlClaimValuesDic.TryGetValue(claimValue.ClaimId, out var claimControlClaimValue);
                        claimValue.ClaimControlClaimValue = claimControlClaimValue;
                    }
                }

                ClaimsContext.RefreshData();
            }

            return Task.CompletedTask;
        }




        /// <summary>
        /// Unlike the composition context, DynamicItems is not passed in. It is a lambda that reads
        /// Entity on each call, so after UpdateEntity it already points at the new entity's claim
        /// values.
        /// </summary>
        private void CreateClaimsContext(Expression<Func<INorrorelFilter>> dynamicClaimsFilter, Expression<Func<INorrorelSequencer>> dynamicClaimsSequencer)
        {
            var claimsContext = new NorrorelGridContext<ClaimValue>();
            claimsContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Claim.Code);
            claimsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Claim.DescriptionText);
            claimsContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Claim.ExtendedDescriptionText).WithIsVisible(false);
            // The calculated status column shows the translated text of the token.
            claimsContext.AddFieldLabel(BestmixToken.Field_CalculatedStatus, x => x.DisplayCalculatedStatus.TranslateToken.TokenTranslatedValue);

            if (_applicationSettings.UseStatuses)
            {
                claimsContext.AddFieldLabel(BestmixToken.Field_Status, x => x.ClaimControlClaimValue.Status);
            }

            claimsContext.DynamicItems = () => Entity.ClaimValues;
            claimsContext.DynamicSequencer = dynamicClaimsSequencer;
            claimsContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_ClaimControlConsolidatedComposition_MaterialView_ClaimsGrid);
            claimsContext.DynamicFixedFilter = dynamicClaimsFilter;

            ClaimsContext = claimsContext;
        }
        #endregion
    }
}

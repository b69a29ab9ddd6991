/*
 * Edits a contract's Use, minimum and maximum constraints in two grids: a single-row grid for the
 * global site and a grid with rows for the non-system sites, switching between them as the site
 * folder navigation changes. Setup runs once per opened entity, either from OnInitialized or from
 * OnAfterEntityOpen, and loads a working data set, the site list and a unit converter before
 * building the rows and both grid contexts. Each grid cell edit calls SetConstraintValue, which
 * writes the displayed value and its base-unit conversion into the entity's constraint collection,
 * creating the constraint on the first edit. CurrentFolderChanged chooses which context
 * ConstraintsContext exposes and sets the site folder filter.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.Contracts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Contracts
{
    public sealed class ContractConstraintsViewModel : EditViewModelPartBase<Contract>
    {
        /// <summary>
        /// SiteId of the global constraint row; the global constraint is found by this id together
        /// with a null dimension.
        /// </summary>
        private const int GlobalSiteId = -1;

        /// <summary>
        /// Folder id that CurrentFolderChanged treats like no folder, switching to the global site
        /// grid.
        /// </summary>
        private const int GlobalSiteFolderFilterId = -2;

        /// <summary>
        /// Folder id that CurrentFolderChanged treats as every folder, filtering by the id list it
        /// is given.
        /// </summary>
        private const int AllSiteFoldersFilterId = -1;

        /// <summary>
        /// Set once the view is built so OnAfterEntityOpen does not build it again, and cleared on
        /// close so the next opened entity gets fresh rows.
        /// </summary>
        private bool _isInitialized;

        private WorkingDataSet _workingDataSet;

        private IList<ListSite> _sites;

        private Business.Helpers.UnitConverter.UnitConverter _unitConverter;

        private NorrorelGridContext<ContractConstraintRow> _globalSiteConstraintsContext;

        private NorrorelGridContext<ContractConstraintRow> _siteFolderConstraintsContext;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Constraints;

        public ContractEditViewModel ContractEditViewModel => ParentViewModel as ContractEditViewModel;

        public SiteFolderNavigationWithGlobalSiteViewModel SiteFolderNavigation { get => field; private set { if (Equals(field, value)) { return; } field = value; OnPropertyChanged(); } }

        public IControlUserSetting ConstraintsGridUserSettings { get => field; private set { if (Equals(field, value)) { return; } field = value; OnPropertyChanged(); } }

        public NorrorelObservableCollection<ContractConstraintRow> GlobalSiteConstraintRows { get => field; private set { if (Equals(field, value)) { return; } field = value; OnPropertyChanged(); } }

        public NorrorelObservableCollection<ContractConstraintRow> SiteFolderConstraintRows { get => field; private set { if (Equals(field, value)) { return; } field = value; OnPropertyChanged(); } }

        public NorrorelGridContext<ContractConstraintRow> ConstraintsContext { get => field; private set { if (Equals(field, value)) { return; } field = value; OnPropertyChanged(); } }

        /// <summary>
        /// True while the site folder grid is active; CurrentFolderChanged reads it to swap
        /// ConstraintsContext only when switching from the global grid.
        /// </summary>
        public bool IsSiteFolderSelected { get => field; set { if (field == value) { return; } field = value; OnPropertyChanged(); } }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Set before the view is built so that an OnAfterEntityOpen during or after this call
            // returns early.
            _isInitialized = true;

            await InitializeConstraintsView();
        }

        protected override async Task OnAfterEntityOpen()
        {
            // When already initialized, even the base handler is skipped.
            if (_isInitialized)
            {
                return;
            }

            await base.OnAfterEntityOpen();
            await InitializeConstraintsView();
        }

        protected override async Task OnBeforeEntityClose()
        {
            await base.OnBeforeEntityClose();
            _isInitialized = false;
        }

        private async Task InitializeConstraintsView()
        {
            // Order matters: the row query needs _sites, and SetConstraintValue later needs
            // _unitConverter and _workingDataSet for its weight unit.
            _workingDataSet = new WorkingDataSet(this.ClientContext);
            _sites = await this.ApiClient.GetListObjects<ListSite>();
            _unitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(this.SharedBusinessServices));

            SiteFolderNavigation = new SiteFolderNavigationWithGlobalSiteViewModel(_sites, CurrentFolderChanged);

            // The starting grid follows the navigation's initial selection, before any folder
            // change callback has fired.
            IsSiteFolderSelected = !SiteFolderNavigation.IsGlobalSiteSelected;

            this.InitializeConstraintsGrids();
        }

        private void InitializeConstraintsGrids()
        {
            InitializeConstraintRows();

            ConstraintsGridUserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Contract_Edit_ConstraintsGrid);

            CreateAndSetGlobalSiteConstraintsContext();
            CreateAndSetSiteFolderConstraintsContext();

            // Must run after both contexts exist, or ConstraintsContext would be set to null.
            ConstraintsContext = IsSiteFolderSelected ? _siteFolderConstraintsContext : _globalSiteConstraintsContext;
        }

        private void InitializeConstraintRows()
        {
            // Looks up the site -1 constraint with no dimension; there is no existing constraint
            // for a newly created contract.
            var globalSiteConstraint = this.Entity.ContractConstraints.Find(GlobalSiteId, null);

            // The global grid always holds exactly one row; a fresh row is not added to the entity
            // until a cell in it is edited.
            GlobalSiteConstraintRows = new NorrorelObservableCollection<ContractConstraintRow>
            {
                globalSiteConstraint != null ? new ContractConstraintRow(globalSiteConstraint) : new ContractConstraintRow { SiteId = GlobalSiteId }
            };

            // Left join of non-system site ids with the constraints that have no dimension. For
            // sites 5 and 7 and a stored constraint only for 7, site 5 gets an empty row with
            // SiteId 5 and site 7 gets a row copied from its constraint. Constraints that have a
            // dimension never appear here.
            SiteFolderConstraintRows = new NorrorelObservableCollection<ContractConstraintRow>(from site in _sites.Where(x => !x.SystemSite).Select(x => x.Id)
                                                                                            join constraint in this.Entity.ContractConstraints.Where(x => !x.DimensionId.HasValue) on site equals constraint.SiteId into joined
                                                                                            from constraint in joined.DefaultIfEmpty()
                                                                                            select new { SiteId = site, Constraint = constraint } into x
                                                                                            select (x.Constraint == null ? new ContractConstraintRow { SiteId = x.SiteId } : new ContractConstraintRow(x.Constraint)));
        }

        private void CreateAndSetGlobalSiteConstraintsContext()
        {
            var ctx = new NorrorelGridContext<ContractConstraintRow>();

            AddConstraintFields(ctx);

            // The lambda reads the property on each call, so a later replacement of
            // GlobalSiteConstraintRows is picked up by the grid.
            ctx.DynamicItems = () => GlobalSiteConstraintRows;
            ctx.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey("ContractConstraintRow_GlobalSite_Grid"));

            _globalSiteConstraintsContext = ctx;
        }

        private void CreateAndSetSiteFolderConstraintsContext()
        {
            var ctx = new NorrorelGridContext<ContractConstraintRow>();
            // Only this grid shows site columns, and the fixed filters set in CurrentFolderChanged
            // read Site.FolderId on these rows.
            ctx.AddSubEntityOverviewFields(x => x.Site);
            AddConstraintFields(ctx);

            ctx.DynamicItems = () => SiteFolderConstraintRows;
            ctx.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey("ContractConstraintRow_SiteFolder_Grid"));

            _siteFolderConstraintsContext = ctx;
        }

        private void AddConstraintFields(NorrorelGridContext<ContractConstraintRow> ctx)
        {
            // Each edit callback passes the property name so SetConstraintValue knows which field
            // changed.
            ctx.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, x => SetConstraintValue(nameof(ContractConstraintRow.Use), x), false);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, x => x.NumberOfDecimals, x => SetConstraintValue(nameof(ContractConstraintRow.VisualMinimum), x));
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, x => x.NumberOfDecimals, x => SetConstraintValue(nameof(ContractConstraintRow.VisualMaximum), x));
        }

        private Task SetConstraintValue(string fieldName, RowCellValue fieldValue)
        {
            var siteConstraintRow = (ContractConstraintRow)fieldValue.CurrentRow;
            // Rows and constraints are matched by the pair of site id and dimension id.
            var constraint = this.Entity.ContractConstraints.Find(siteConstraintRow.SiteId, siteConstraintRow.DimensionId);

            // On the first edit the whole row is copied into a new constraint, including the
            // fields not just edited, and the field switch below is skipped.
            if (constraint == null)
            {
                constraint = new ContractConstraint(siteConstraintRow.SiteId, siteConstraintRow.DimensionId)
                {
                    Use = siteConstraintRow.Use,
                    VisualMinimum = siteConstraintRow.VisualMinimum,
                    VisualMaximum = siteConstraintRow.VisualMaximum,
                    Minimum = _unitConverter.ConvertValueFromUnitToBase(siteConstraintRow.VisualMinimum, _workingDataSet.ConsumptionWeightUnitId),
                    Maximum = _unitConverter.ConvertValueFromUnitToBase(siteConstraintRow.VisualMaximum, _workingDataSet.ConsumptionWeightUnitId)
                };

                this.Entity.ContractConstraints.Add(constraint);

                return Task.CompletedTask;
            }

            // For an existing constraint only the edited field is copied; Use has no base-unit
            // counterpart to update.
            switch (fieldName)
            {
                case nameof(ContractConstraintRow.Use):
                    {
                        constraint.Use = siteConstraintRow.Use;
                        break;
                    }
                case nameof(ContractConstraintRow.VisualMinimum):
                    {
                        constraint.VisualMinimum = siteConstraintRow.VisualMinimum;
                        constraint.Minimum = _unitConverter.ConvertValueFromUnitToBase(siteConstraintRow.VisualMinimum, _workingDataSet.ConsumptionWeightUnitId);
                        break;
                    }
                case nameof(ContractConstraintRow.VisualMaximum):
                    {
                        constraint.VisualMaximum = siteConstraintRow.VisualMaximum;
                        constraint.Maximum = _unitConverter.ConvertValueFromUnitToBase(siteConstraintRow.VisualMaximum, _workingDataSet.ConsumptionWeightUnitId);
                        break;
                    }
                default:
                    {
                        // Reached only if a field is added to AddConstraintFields with a name not
                        // handled here.
                        throw new System.ArgumentOutOfRangeException(nameof(fieldName), fieldName, "Unknown field");
                    }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by the navigation view model whenever the chosen folder changes; siteFolderIds is
        /// only used for the all-folders selection.
        /// </summary>
        private void CurrentFolderChanged(NorrorelTranslateToken token, IFolder siteFolder, IEnumerable<int> siteFolderIds)
        {
            int? siteFolderId = siteFolder?.Id;

            switch (siteFolderId)
            {
                // No folder or the global pseudo-folder shows the global grid and leaves the site
                // folder filter unchanged.
                case null:
                case GlobalSiteFolderFilterId:
                    {
                        IsSiteFolderSelected = false;
                        ConstraintsContext = _globalSiteConstraintsContext;
                        return;
                    }
                case AllSiteFoldersFilterId:
                    {
                        // All folders: rows are kept when their site's folder is in the given id
                        // list.
                        _siteFolderConstraintsContext.FixedFilter = new NorrorelFilter<ContractConstraintRow>(x => x.Site.FolderId, siteFolderIds);
                        break;
                    }
                default:
                    {
                        // A single folder: only rows whose site belongs to that folder are shown.
                        _siteFolderConstraintsContext.FixedFilter = new NorrorelFilter<ContractConstraintRow>(x => x.Site.FolderId, new[] { siteFolder.Id });
                        break;
                    }
            }

            // The filter was already set on the existing context object, so the context is swapped
            // only when switching from the global grid.
            if (!IsSiteFolderSelected)
            {
                IsSiteFolderSelected = true;
                ConstraintsContext = _siteFolderConstraintsContext;
            }
        }
    }
}

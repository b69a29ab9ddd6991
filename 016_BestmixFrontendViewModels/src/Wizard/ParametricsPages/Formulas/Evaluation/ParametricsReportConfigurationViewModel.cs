/*
 * Wizard page where the user picks a report configuration for the Parametrics held in shared
 * state. On initialization it loads every ListConfiguration and keeps the ids of those that meet
 * three conditions: the item report configuration type, the report definition domain type, and a
 * second domain type equal to the one given to the constructor. It then builds a form with a
 * required lookup limited to those ids. Choosing an item sets the shared HasPendingChanges flag,
 * and the page rebuilds its form on activation while that flag is set. Leaving with Next fetches
 * the chosen Configuration, narrows its second object collection to the constructor's entity id
 * and stores it in shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation
{
    public class ParametricsReportConfigurationViewModel : WizardPageViewModelBase, IHasEntity<Parametrics>
    {
        /// <summary>
        /// Read from the shared state on each access; this page keeps no Parametrics of its own, so
        /// the form edits the shared object.
        /// </summary>
        public Parametrics Entity => _sharedState.Parametrics;
        IDomainObject IHasEntity.Entity => Entity;
        private readonly ISharedEvaluationParametrics _sharedState;

        private bool _isNewlyCreatedEntity;
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value)
                {
                    return;
                }

                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_ReportConfiguration;

        /// <summary>
        /// Bound form for the lookup; it is replaced as a whole on each rebuild, and the setter
        /// raises a change only for a different instance.
        /// </summary>
        private INorrorelFormContext _reportConfigurationFormContext;

        public INorrorelFormContext ReportConfigurationFormContext
        {
            get => _reportConfigurationFormContext;
            set
            {
                if (Equals(_reportConfigurationFormContext, value))
                {
                    return;
                }

                _reportConfigurationFormContext = value;
                OnPropertyChanged(nameof(ReportConfigurationFormContext));
            }
        }

        private NorrorelDomainType _entityDomainType;

        /// <summary>
        /// Matched against each configuration's DomainType2Name when the valid ids are enumerated.
        /// </summary>
        private NorrorelDomainType EntityDomainType
        {
            get => _entityDomainType;
            set
            {
                if (Equals(_entityDomainType, value))
                {
                    return;
                }

                _entityDomainType = value;
                OnPropertyChanged(nameof(EntityDomainType));
            }
        }

        /// <summary>
        /// Becomes the only id in the report configuration's second object collection when the user
        /// moves Next.
        /// </summary>
        private int _entityId;

        public ParametricsReportConfigurationViewModel(ISharedEvaluationParametrics sharedState, NorrorelDomainType entityDomainType, int entityId)
        {
            // A null shared state is rejected at construction, since every member reads or writes
            // it.
            _sharedState = sharedState ?? throw new ArgumentNullException();
            Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
            EntityDomainType = entityDomainType;
            _entityId = entityId;


        }

        private IEnumerable<ListConfiguration> _reportConfigurations;
        /// <summary>
        /// A deferred LINQ query, so the filters run on each enumeration and read EntityDomainType
        /// at that moment.
        /// </summary>
        private IEnumerable<int> _validReportConfigurationIds;

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Kept unfiltered because the lookup uses the full list as its item source and
            // restricts the selectable items through the id filter.
            _reportConfigurations = await ApiClient.GetListObjects<ListConfiguration>();

            // _reportConfigurations is unfiltered, hence filter out invalid configurations using Linq.
            _validReportConfigurationIds = _reportConfigurations
                .Where(x => x.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name)
                .Where(x => x.DomainTypeName == BestmixDomainType.ReportDefinition.Name)
                .Where(x => x.DomainType2Name == EntityDomainType.Name)
                .Select(x => x.Id);

            // Built only after the id query is assigned, because the filter takes
            // _validReportConfigurationIds when the form is created.
            ReportConfigurationFormContext = CreateReportConfigurationFormContext();
        }

        public override Task OnActivated()
        {
            // Another page or this lookup flagged changes, so the form is rebuilt; the flag is
            // left set here.
            if (_sharedState.HasPendingChanges)
            {
                ReportConfigurationFormContext = CreateReportConfigurationFormContext();
            }

            return base.OnActivated();
        }

        public NorrorelFormContext<Parametrics> CreateReportConfigurationFormContext()
        {
            var formContext = new NorrorelFormContext<Parametrics>();
            // A single AND condition keeps only configurations whose Id is in the valid set.
            var filter =
                new Norrorel.Framework.DynamicQueries.NorrorelFilter<ListConfiguration>(
                    Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.AND,
                    [
                        new Norrorel.Framework.DynamicQueries.NorrorelFilter<ListConfiguration>(x => x.Id, _validReportConfigurationIds, true)
                    ]);

            // Required lookup writes ReportConfiguration on the entity, offering all
            // configurations narrowed by the filter.
            formContext
                .AddFieldForeignKeyLookup(
                    this as IHasEntity,
                    this,
                    BestmixToken.Field_ReportConfiguration,
                    x => x.ReportConfiguration,
                    () => _reportConfigurations,
                    () => filter,
                    additionalOnSelectItemChanged: o =>
                    {
                        // Any selection change marks shared state pending so pages that check the
                        // flag reload on activation.
                        _sharedState.HasPendingChanges = true;
                        return Task.FromResult(true);
                    }
                )
                .WithIsRequired(true);
            // The lambda returns Entity on each call, so the form follows the shared Parametrics.
            formContext.DynamicEntity = () => Entity;

            return formContext;
        }

        public override async Task<bool> EvaluatePage()
        {
            Errors.Clear();
            // The only check is that an id is set: a null id adds the select-report-configuration
            // error and returns false.
            bool canContinue = Entity.ReportConfigurationId != null;
            if (!canContinue)
            {
                Errors.Add(BestmixToken.ErrMsg_ParametricsSelectReportConfiguration);
            }

            await Task.CompletedTask;
            return canContinue;
        }

        public override async Task<bool> OnLeave(WizardPageDirection direction)
        {
            // Get the report's Configuration before leaving, so the Ids can be stored directly in the new Configuration (when needed)
            if (direction == WizardPageDirection.Next)
            {
                // Fetch is skipped when nothing is selected or shared state already holds that
                // configuration; with shared id 7, choosing 7 skips, choosing 9 fetches 9.
                if (Entity.ReportConfigurationId != null &&
                    _sharedState.Configuration?.Id != Entity.ReportConfigurationId)
                {
                    var reportConfiguration =
                        await ApiClient.Get<Configuration>(Entity.ReportConfigurationId.Value);
                    // Clear then Add leaves exactly one id, _entityId, in the collection.
                    reportConfiguration.Selections.ObjectCollection2.EntityIds.Clear();
                    reportConfiguration.Selections.ObjectCollection2.EntityIds.Add(_entityId);
                    _sharedState.Configuration = reportConfiguration;
                }
            }
            // Every direction ends in the base decision on whether leaving is allowed.
            return await base.OnLeave(direction);


        }
    }
}

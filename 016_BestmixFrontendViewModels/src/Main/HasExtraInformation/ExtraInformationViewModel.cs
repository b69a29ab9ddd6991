/*
 * Builds the "info on top" values for an entity. Initialize checks permission, stores the entity
 * and its extra-information source, and then fills two collections through the subclass's
 * GetExtraInformation. It calls it once without additional values and, when the source reports
 * additional items, once with them. Subclasses can build parameter values through
 * GetParameterInformationTypedValues, which creates editable items through the shared helper and
 * fills them from the entity's parameter values. RefreshData re-syncs those parameter items later,
 * while Clear and OnDeactivated reset state so Initialize can run again.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.HasExtraInformation;

public abstract class ExtraInformationViewModel<TEntity> :
    EditViewModelPartBase<TEntity>, IExtraInformationViewModel
    where TEntity : class, IDomainObject, IHasParameterValues
{
    protected readonly ApplicationSettings AppSettings;
    protected readonly WorkingDataSet Wds;

    private bool _initialized;
    private IHasExtraInformationValues _hasExtraInformationValues;
    private bool _hasAdditionalItems;
    private bool _showReferenceValues;
    private readonly ParameterExtraInformationTypedValueHelper _parameterExtraInformationTypedValueHelper;

    /// <summary>
    /// Initialize calls this once with false for the base list and, when additional items exist,
    /// again with true for the full list, so it may run twice per call.
    /// </summary>
    protected abstract IEnumerable<ITypedValue> GetExtraInformation(bool includeAdditional);

    public bool Initialized
    {
        get => _initialized;
        private set
        {
            if (_initialized == value)
                return;

            _initialized = value;
            OnPropertyChanged(nameof(Initialized));
        }
    }

    public IHasExtraInformationValues HasExtraInformationValues
    {
        get => _hasExtraInformationValues;
        private set
        {
            if (Equals(_hasExtraInformationValues, value))
                return;

            _hasExtraInformationValues = value;
            OnPropertyChanged(nameof(HasExtraInformationValues));
        }
    }

    public bool HasAdditionalItems
    {
        get => _hasAdditionalItems;
        private set
        {
            if (_hasAdditionalItems == value)
                return;

            _hasAdditionalItems = value;
            OnPropertyChanged(nameof(HasAdditionalItems));
        }
    }

    public NorrorelObservableCollection<ExtraInformationTypedValue> InfoOnTopCollection { get; }

    public NorrorelObservableCollection<ExtraInformationTypedValue> AllInfoOnTopCollection { get; }

    public bool ShowReferenceValues
    {
        get => _showReferenceValues;
        set
        {
            if (_showReferenceValues == value)
                return;

            _showReferenceValues = value;
            OnPropertyChanged(nameof(ShowReferenceValues));
        }
    }

    protected bool UsedInProject { get; }

    protected ExtraInformationViewModel(
        bool usedInProject)
    {
        AppSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        UsedInProject = usedInProject;
        Wds = new WorkingDataSet(ClientContext);
        _parameterExtraInformationTypedValueHelper = new ParameterExtraInformationTypedValueHelper(SharedBusinessServices);

        // Both collections are created only here and afterwards only cleared and refilled, so
        // bindings to them stay attached across repeated Initialize calls.
        InfoOnTopCollection = [];
        AllInfoOnTopCollection = [];
    }

    public override object GetView(object context = null)
    {
        return null;
    }

    public void Initialize(TEntity entity, IHasExtraInformationValues hasExtraInformationValues, bool initializeCollectionsBeforeExtraInfo = false, bool showReferenceValues = false)
    {
        // A null entity or source returns before Clear, so the previous entity, source and
        // collections stay as they were.
        if (entity == null || hasExtraInformationValues == null)
            return;

        Clear();

        // Update permission is checked only when the part is used in a project; if the check
        // returns false, entity and source are reset and the collections stay empty after the
        // Clear above.
        if (UsedInProject && !Permissions.HasDataPermission(entity, EntityPermission.Update, throwExceptionIfNoPermission: true))
        {
            Entity = null;
            HasExtraInformationValues = null;
            return;
        }

        Entity = entity;
        HasExtraInformationValues = hasExtraInformationValues;

        // Read once so the same value decides both fills and the final HasAdditionalItems.
        var hasAdditionalItems = HasExtraInformationValues.HasAdditionalExtraInformation;
        // The flag only decides whether the subclass hook runs after or before the collections are
        // filled, for hooks whose work GetExtraInformation must or must not see.
        if (initializeCollectionsBeforeExtraInfo)
        {
            InfoOnTopCollection.AddRange(GetExtraInformation(false));

            if (hasAdditionalItems)
            {
                AllInfoOnTopCollection.AddRange(GetExtraInformation(true));
            }

            InitializeExtraInformationOnEntity();
        }
        else
        {
            InitializeExtraInformationOnEntity();

            InfoOnTopCollection.AddRange(GetExtraInformation(false));

            if (hasAdditionalItems)
            {
                AllInfoOnTopCollection.AddRange(GetExtraInformation(true));
            }
        }

        // Set only after the collections are filled, so listeners see complete lists;
        // HasAdditionalItems is stored last and is what the next Clear checks.
        Initialized = true;
        ShowReferenceValues = showReferenceValues;
        HasAdditionalItems = hasAdditionalItems;
    }

    public virtual void RefreshData()
    {
        // Entity is dereferenced without a null check, so this needs a successful Initialize
        // first; only parameter-based items are updated, other typed values keep their values.
        _parameterExtraInformationTypedValueHelper.UpdateValues(InfoOnTopCollection.OfType<ParameterExtraInformationTypedValue>(), Entity.ParameterValues);
        if (HasAdditionalItems)
        {
            _parameterExtraInformationTypedValueHelper.UpdateValues(AllInfoOnTopCollection.OfType<ParameterExtraInformationTypedValue>(), Entity.ParameterValues);
        }
    }

    public override async Task OnDeactivated(bool close)
    {
        if (close)
        {
            // Entity and source are dropped only on close, so a deactivation without closing keeps
            // them for reactivation.
            Entity = null;
            HasExtraInformationValues = null;
        }

        await base.OnDeactivated(close);
    }

    protected virtual void InitializeExtraInformationOnEntity()
    {
    }

    protected IEnumerable<TypedValueWithSequence> GetParameterInformationTypedValues(bool includeAdditional)
    {
        // Parameters without read permission are filtered out before any typed value is built.
        var extraParameterInformationValues = HasExtraInformationValues.ExtraParameterInformationValues.Where(x => x.Parameter.HasReadPermission).ToList();

        var (parameterInfoExtraInformation, allParameterInfoExtraInformation) =
            _parameterExtraInformationTypedValueHelper.GetTypedValues(extraParameterInformationValues, HasExtraInformationValues);

        // Editable items are created for both lists and then filled from the entity's current
        // parameter values.
        _parameterExtraInformationTypedValueHelper.CreateEditableExtraInformation<TEntity>(Entity, parameterInfoExtraInformation, this);
        _parameterExtraInformationTypedValueHelper.CreateEditableExtraInformation<TEntity>(Entity, allParameterInfoExtraInformation, this);

        _parameterExtraInformationTypedValueHelper.UpdateValues(parameterInfoExtraInformation, Entity.ParameterValues);
        _parameterExtraInformationTypedValueHelper.UpdateValues(allParameterInfoExtraInformation, Entity.ParameterValues);

        // Editable parts of the base list are registered for disposal when the part closes.
        parameterInfoExtraInformation.ForEach(x =>
        {
            if (x.EditableExtraInformation != null)
            {
                DisposeOnClose(x.EditableExtraInformation);
            }
        });

        // DisplaySequence is converted with Convert.ToInt32 so the caller gets an integer sequence
        // next to each value.
        return (includeAdditional
                ? allParameterInfoExtraInformation
                : parameterInfoExtraInformation)
            .Select(x => new TypedValueWithSequence(x, Convert.ToInt32(x.DisplaySequence)));
    }

    public void Clear()
    {
        InfoOnTopCollection.Clear();

        // The full collection is cleared only when the previous Initialize found additional items,
        // the only case in which it was filled.
        if (HasAdditionalItems)
        {
            AllInfoOnTopCollection.Clear();
        }

        Initialized = false;
    }
}

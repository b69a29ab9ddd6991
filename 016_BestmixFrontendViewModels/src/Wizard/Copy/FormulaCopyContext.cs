/*
 * Copy context for formulas that takes its settings from a CopyArg: the copy method,
 * selective-copy flag and custom copy type go to the base. At construction it clones the target
 * into BackupEntity and reads a customer override and a concentrate recipe Id from the entity
 * being copied from. Selection items and a refresh flag are kept as notifying properties for the
 * wizard pages.
 */
using Norrorel.Framework.DomainObjectInterfaces;
namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

public class FormulaCopyContext<TDomainObject> : CopyContext<TDomainObject> where TDomainObject : class, IDomainObject
{
    public FormulaCopyContext(Norrorel.Framework.ListObjects.IListObject sourceEntity, TDomainObject targetEntity, Norrorel.Framework.DomainObjectInterfaces.ICopyArgument copyArgument, Dtos.Copy.CopyArg arg)
        : base(sourceEntity, targetEntity, copyArgument, arg.CopyMethod, isSelectiveCopy: arg.IsSelectiveCopy, customCopyType: arg.CustomCopyType)
    {
        // The clone is taken at construction, before any wizard page edits the target, so it holds
        // the target's starting state.
        BackupEntity = Norrorel.Framework.Cloning.NorrorelCloner.Clone(targetEntity);
        // Stays null when FromEntity is null or does not implement IHasCustomer.
        OverrideCustomerId = (arg.FromEntity as Domain.DomainObjectInterfaces.IHasCustomer)?.CustomerId;
        // Set only when FromEntity is a Ration; for any other type it stays null.
        NotAllowedConcentrateRecipeId = (arg.FromEntity as Domain.DomainObjects.Formulas.Ration)?.ConcentrateRecipeId;
    }

    private List<Domain.Dtos.Copy.FormulaSelectionItem> _formulaSelectionItems = new List<Domain.Dtos.Copy.FormulaSelectionItem>();

    public List<Domain.Dtos.Copy.FormulaSelectionItem> FormulaSelectionItems
    {
        get { return _formulaSelectionItems; }
        set
        {
            // Reference comparison: changing items in the current list raises no notification.
            if (Equals(_formulaSelectionItems, value)) return;
            _formulaSelectionItems = value;
            OnPropertyChanged();
        }
    }

    private bool _refreshTargetEntity;

    public bool RefreshTargetEntity
    {
        get { return _refreshTargetEntity; }
        set
        {
            if (_refreshTargetEntity == value) return;
            _refreshTargetEntity = value;
            OnPropertyChanged();
        }
    }

    private int? _notAllowedConcentrateRecipeId;

    public int? NotAllowedConcentrateRecipeId
    {
        get { return _notAllowedConcentrateRecipeId; }
        set
        {
            // Nullable comparison, so setting null over null, or 5 over 5, raises no notification.
            if (_notAllowedConcentrateRecipeId == value) return;
            _notAllowedConcentrateRecipeId = value;
            OnPropertyChanged();
        }
    }

}

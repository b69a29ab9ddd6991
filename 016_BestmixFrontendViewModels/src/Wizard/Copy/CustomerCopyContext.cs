/*
 * Copy context that adds a list of selection values, whose item type must derive from
 * OverwritableObject, to the base context and raises change notification when that list is
 * replaced.
 */
using Norrorel.Framework.DomainObjectInterfaces;
namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

public class CustomerCopyContext<TDomainObject, TSelectionValue> : CopyContext<TDomainObject> where TDomainObject : class, IDomainObject where TSelectionValue : Norrorel.Framework.Core.OverwritableObject
{
    private List<TSelectionValue> _selectionValues = new List<TSelectionValue>();

    public CustomerCopyContext(Norrorel.Framework.ListObjects.IListObject sourceEntity, TDomainObject targetEntity, Norrorel.Framework.DomainObjectInterfaces.ICopyArgument copyIngredientArgument, CopyMethod copyMethod)
        : base(sourceEntity, targetEntity, copyIngredientArgument, copyMethod)
    {
    }

    public List<TSelectionValue> SelectionValues
    {
        get { return _selectionValues; }
        set
        {
            // Lists are compared by reference, so changing items inside the current list raises no
            // notification; only assigning a different list does.
            if (Equals(_selectionValues, value)) return;
            _selectionValues = value;
            OnPropertyChanged();
        }
    }
}

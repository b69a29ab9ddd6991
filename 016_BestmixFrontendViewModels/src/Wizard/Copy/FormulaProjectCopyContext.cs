/*
 * Copy context for a formula project that carries a dictionary of formulas keyed by int and two
 * notifying flags, one for a customer change and one for a parameter value change. TFormula must
 * derive from Formula and have a parameterless constructor. The constructor only forwards its
 * arguments to the base.
 */
using Norrorel.Framework.DomainObjectInterfaces;
namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

public class FormulaProjectCopyContext<TDomainObject, TFormula> : CopyContext<TDomainObject>
    where TDomainObject : class, IDomainObject
    where TFormula : Domain.DomainObjects.Formulas.Formula, new()
{
    public FormulaProjectCopyContext(Norrorel.Framework.ListObjects.IListObject sourceEntity, TDomainObject targetEntity, Norrorel.Framework.DomainObjectInterfaces.ICopyArgument copyIngredientArgument, CopyMethod copyMethod)
    : base(sourceEntity, targetEntity, copyIngredientArgument, copyMethod)
    {
    }

    private Dictionary<int, TFormula> _formulas = new Dictionary<int, TFormula>();

    public Dictionary<int, TFormula> Formulas
    {
        get { return _formulas; }
        set
        {
            // The dictionary is compared by reference, so adding or removing entries in the
            // current one raises no notification.
            if (Equals(_formulas, value)) return;
            _formulas = value;
            OnPropertyChanged();
        }
    }

    private bool _customerHasChanged;

    public bool CustomerHasChanged
    {
        get { return _customerHasChanged; }
        set
        {
            // Each flag raises notification only when its value actually flips.
            if (_customerHasChanged == value) return;
            _customerHasChanged = value;
            OnPropertyChanged();
        }
    }

    private bool _parameterValueChanged;

    public bool ParameterValueChanged
    {
        get { return _parameterValueChanged; }
        set
        {
            if (_parameterValueChanged == value) return;
            _parameterValueChanged = value;
            OnPropertyChanged();
        }
    }
}

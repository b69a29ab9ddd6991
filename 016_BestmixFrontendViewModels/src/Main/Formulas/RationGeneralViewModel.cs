/*
 * Ration form of the general tab, rendered with the FormulaGeneralViewModel<> view.
 * SetMainCustomer stores a customer, and GetMainCustomerForRation hands it back to the base class,
 * returning null until a customer is set.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaGeneralViewModel<>))]
public class RationGeneralViewModel : FormulaGeneralViewModel<Ration>
{
    private Customer? _mainCustomer;

    /// <summary>
    /// The base constructor's second argument is always null for rations.
    /// </summary>
    public RationGeneralViewModel(FormulaOpenedFrom formulaOpenedFrom)
        : base(formulaOpenedFrom, null)
    {
    }

    public void SetMainCustomer(Customer? mainCustomer)
    {
        _mainCustomer = mainCustomer;
    }

    protected override Customer? GetMainCustomerForRation()
    {
        return _mainCustomer;
    }
}

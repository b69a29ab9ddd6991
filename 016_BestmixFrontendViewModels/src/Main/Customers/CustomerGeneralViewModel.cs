/*
 * Names the general tab of a customer editor. For validation it collects the fields bound in the
 * parent's header form context, so the parent view model must implement IHasHeaderFormContext or
 * the cast throws.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

public class CustomerGeneralViewModel: EditViewModelPartBase<Customer>
{
    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;
    
    public override List<string> GetFieldsForValidation()
    {
        return GetBoundFields(((IHasHeaderFormContext)ParentViewModel).HeaderFormContext); // ParentViewModel?.Entity is the projection, which is not what we want here
    }
}

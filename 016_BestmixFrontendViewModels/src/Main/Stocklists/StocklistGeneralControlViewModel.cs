/*
 * Provides the General tab of the stocklist editor by reusing the header form context passed in by
 * the edit view model, so the tab shows that same form. It also surfaces the entity's field
 * errors, which are null while no entity is loaded.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Main.Stocklists;

public class StocklistGeneralControlViewModel : EditViewModelPartBase<Stocklist>, IHasFieldErrors
{
    private readonly StocklistViewModelHelper _viewModelHelper;
    
    public StocklistGeneralControlViewModel(NorrorelFormContext<Stocklist> formContext,
        StocklistViewModelHelper viewModelHelper)
    {
        _viewModelHelper = viewModelHelper;
        HeaderFormContext = formContext;
    }


    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.General;

    public NorrorelFormContext<Stocklist> HeaderFormContext { get; }

    public NorrorelFieldErrors? FieldErrors => Entity?.FieldErrors;
}

/*
 * Loads the data the configuration edit view model needs, fetching product master templates,
 * statuses, ingredient price lists and configurations from their own list services.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Caliburn.Micro;
using RelayCommand = Norrorel.Framework.Frontend.WpfControls.Helpers.RelayCommand;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Each service call is awaited before the next one starts, so the four requests run one after
    /// another rather than in parallel.
    /// </summary>
    public override async Task LoadAsync()
    {
        NorrorelFormContext<Configuration> defaultmasterForm = DefaultForm;

        IList<ListProductMasterTemplate> productMasterTemplateList = await _productMasterTemplateListService.GetAllOrderedByName();
        // Statuses come ordered by priority and configurations by id, while templates and price
        // lists are ordered by name.
        IList<ListStatus> statusList = await _statusListService.GetAllOrderedByPriority();
        IList<ListIngredientPricelist> priceListList = await _priceListService.GetAllOrderedByName();
        IList<ListConfiguration> configurationList = await _configurationListService.GetAllOrderedById();
    }
}

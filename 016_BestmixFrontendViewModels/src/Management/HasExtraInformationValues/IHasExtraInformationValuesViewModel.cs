using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues
{
    /// <summary>
    /// Extra information values tab of the template edit screens.
    /// </summary>
    public interface IHasExtraInformationValuesViewModel : IEditViewModelPart
    {
    }
}

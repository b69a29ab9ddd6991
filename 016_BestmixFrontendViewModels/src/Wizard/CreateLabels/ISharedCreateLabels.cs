using Bestmix.Frontend.ViewModels.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateLabels;

public interface ISharedCreateLabels : ICommonCreateProductOrLabels
{
    /// <summary>
    /// Producten kan mailen.
    /// </summary>
    bool CanSendProductCommunications { get; set; }

    /// <summary>
    /// Labeltype.
    /// </summary>
    CreateLabelType CreateLabelType { get; set; }
}

/*
 * Dialog showing a preview of a label definition, with a fixed title and the label image. The
 * definition is held in a property that notifies the view when it changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class RecipeLabelPreviewViewModel : DialogViewModelBase
{
    #region Private Members
    private LabelDefinition previewLabel;
    #endregion

    #region Public Properties
    public override NorrorelImage Image => BestmixImage.Label;

    public LabelDefinition PreviewLabel
    {
        get => previewLabel;
        set
        {
            // The static Equals also handles nulls, so assigning the same or an equal definition
            // raises no notification.
            if (Equals(previewLabel, value))
            {
                return;
            }

            previewLabel = value;
            OnPropertyChanged(nameof(PreviewLabel));
        }
    }
    #endregion

    #region Constructors
    public RecipeLabelPreviewViewModel(LabelDefinition previewLabel)
    {
        DialogTitle = BestmixToken.UILabel_RecipeLabelPreview;
        UseModernStyle = false;

        // This goes through the setter, so a null argument leaves the field null and raises no
        // change event.
        PreviewLabel = previewLabel;
    }
    #endregion
}

/*
 * Renders a conditional-text label component as an HTML string. The constructor hands the
 * component's print settings and an optional override style to the base class, and
 * BuildLabelString returns one of three results: nothing, a translated not-supported message, or
 * the component's multi-language content. That content can be reduced to plain text and restyled,
 * then aligned when the component is rendered alone.
 */
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Reporting.Labeling.Builders.Html;

public class LabelHtmlBuilderConditionalText : LabelHtmlBuilderBase
{
    private readonly LayoutComponentConditionalTextData _layoutComponentConditionalTextData;
    private readonly LayoutSettingsConditionalText _layoutSettingsConditionalText;

    public LabelHtmlBuilderConditionalText(
        LayoutComponentConditionalTextData layoutComponentConditionalTextData,
        LayoutSettingsConditionalText layoutSettingsConditionalText,
        LabelStyle overrideStyle = null)
        : base(layoutComponentConditionalTextData.PrintSettings, overrideStyle)
    {
        _layoutComponentConditionalTextData = layoutComponentConditionalTextData;
        _layoutSettingsConditionalText = layoutSettingsConditionalText;
    }

    public override string BuildLabelString(bool soloComponent = true)
    {
        // The shared Builder is cleared first so text from an earlier call does not leak into this
        // result.
        Builder.Clear();

        // A hidden component returns an empty string with no alignment wrapper.
        if (!_layoutComponentConditionalTextData.ShowText)
            return string.Empty;

        if (_layoutComponentConditionalTextData.NotImplemented)
        {
            // The not-supported message returns before styling and alignment are applied.
            Builder.AddHtml(BestmixToken.UiLabel_TheQDContainsClausesOrConditionsWhichAreNotSupported.TokenTranslatedValue);
            return Builder.ToString();
        }

        Builder.AddHtml(CreateConcatMultiLanguageFromTextDictionary(_layoutComponentConditionalTextData.Content, AllLanguageIds, true, true));
        var stringResult = Builder.ToString();

        // When the font comes from the label definition and an override style exists, the markup
        // is stripped so the override style replaces the content's own formatting.
        if (_layoutSettingsConditionalText.UseFontFromName == LayoutComponentUseFontFrom.LabelDefinition.Name
            && OverrideStyle is not null)
        {
            stringResult = HtmlHelper.GetTextFromHtml(stringResult);
            stringResult = stringResult.ApplyStyle(OverrideStyle);
        }

        // With no override style, a null alignment is passed.
        if (soloComponent)
            stringResult = stringResult.ApplyAlignment(OverrideStyle?.Alignment);

        return stringResult;
    }
}

/*
 * Turns a text layout component's multi-language content into an HTML string using the base
 * class's Builder. It can swap the markup for the override style and, for a component rendered on
 * its own, adds pre tags and alignment.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Reporting.Labeling.Builders.Html;

public class LabelHtmlBuilderText : LabelHtmlBuilderBase
{

    private readonly LayoutComponentTextData _layoutComponentTextData;
    private readonly LayoutSettingsText _layoutSettingsText;

    public LabelHtmlBuilderText(
        LayoutComponentTextData layoutComponentTextData,
        LayoutSettingsText layoutSettingsText,
         LabelStyle overrideStyle=null ) : base(layoutComponentTextData.PrintSettings, overrideStyle)
    {
    
        _layoutComponentTextData = layoutComponentTextData;
        _layoutSettingsText = layoutSettingsText;

    }

    public override string BuildLabelString(bool soloComponent=true)
    {
        // Builder is cleared first so output from an earlier call on this instance is not
        // included.
        Builder.Clear();
        Builder.AddHtml(CreateConcatMultiLanguageFromTextDictionary(_layoutComponentTextData.Content, AllLanguageIds, true, true));
        string text = Builder.ToString();

        // With fonts taken from the label definition and an override style present, the HTML is
        // reduced to plain text so only the override style's formatting remains.
        if (_layoutSettingsText.UseFontFromName == LayoutComponentUseFontFrom.LabelDefinition.Name
            && OverrideStyle != null)
        {
            text = HtmlHelper.GetTextFromHtml(text);
            text = text.ApplyStyle(OverrideStyle);
        }

        // Pre tags are added before alignment, so the alignment wrapper ends up outside the pre
        // element.
        if(soloComponent)
            text = text.ApplyPreTags();

        if (soloComponent)
            text = text.ApplyAlignment(OverrideStyle?.Alignment);



        return text;
    }

}

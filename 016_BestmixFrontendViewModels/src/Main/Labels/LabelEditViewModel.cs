/*
 * Shows a saved label as a read-only record: once the entity opens, it builds a form of its
 * properties, rebuilds a label definition for the visual preview and supplies XML for a separate
 * preview tab. OnInitialized forces view mode and selects the preview tab. OnAfterEntityOpened
 * then fills EditFormContext, PreviewLabel and PreviewXml in that order, and derives
 * XmlPreviewIsVisible from the XML. The property setters raise a change notification only when the
 * value really changes, so the bound view refreshes once per real update.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Helpers;
using Bestmix.Reporting.Labeling.Builders;
using System.Xml.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Labels;

public class LabelEditViewModel : EditViewModelBase<Label>
{
    const int TAB_INDEX_GENERAL = 0;
    const int TAB_INDEX_PREVIEW = 1;
    const int TAB_INDEX_XML_PREVIEW = 2;
    private int _SelectedTabIndex;
    private NorrorelFormContext<Label> _EditFormContext;
    private bool _XmlPreviewIsVisible;
    private LabelDefinition _PreviewLabel;
    private string _PreviewXml;

    public int SelectedTabIndex
    {
        get => _SelectedTabIndex;
        set
        {
            if (_SelectedTabIndex == value) return;

            _SelectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    public NorrorelFormContext<Label> EditFormContext
    {
        get => _EditFormContext;
        set
        {
            if (Equals(_EditFormContext, value)) return;

            _EditFormContext = value;
            OnPropertyChanged(nameof(EditFormContext));
        }
    }

    public bool XmlPreviewIsVisible
    {
        get => _XmlPreviewIsVisible;
        set
        {
            if (_XmlPreviewIsVisible == value) return;
            
            _XmlPreviewIsVisible = value;
            OnPropertyChanged(nameof(XmlPreviewIsVisible));
        }
    }


    public bool[] TabErrors { get; } = new bool[10];
    
    public override bool CanSave => false; // Etikettdefinition sparas aldrig här, endast förhandsgranskning görs.

    /// <summary>
    /// Builds the HTML header line. For code "L1" at version 3, it starts "&lt;b&gt;L1 -
    /// desc&lt;/b&gt;", then the translated version label and 3. A version of 0 drops the version
    /// part. The italic customer part appears only when CustomerId is not -1, the same check
    /// CreateEditFormContext uses.
    /// </summary>
    protected override string DetailLine => $"<b>{Entity.Code} - {Entity.DescriptionOrNoDescription}</b>" +
                                            $"{(Entity.Version == 0 ? string.Empty : $" - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Entity.Version}")}" +
                                            $" | {BestmixToken.Field_Site.TokenTranslatedValue} {Entity.Site?.DescriptionOrNoDescription}" +
                                            $"{(Entity.CustomerId != -1 ? $"<i> ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})</i>" : string.Empty)}" +
                                            $" - {Entity.LabelDefinition.DescriptionOrNoDescription}" +
                                            $" - {Entity.Language.DescriptionOrNoDescription}";

    #region Preview

    public LabelDefinition PreviewLabel
    {
        get => _PreviewLabel;
        set
        {
            if (Equals(_PreviewLabel, value)) return;
            
            _PreviewLabel = value;
            OnPropertyChanged(nameof(PreviewLabel));
        }
    }
    
    public string PreviewXml
    {
        get => _PreviewXml;
        set
        {
            // Ordinal comparison treats the XML as exact characters, so any change in the markup,
            // even in letter case, counts as new content.
            if (string.Equals(_PreviewXml, value, StringComparison.Ordinal)) return;
            
            _PreviewXml = value;
            OnPropertyChanged(nameof(PreviewXml));
        }
    }

    #endregion

    #region LifeCycle
    
    public override async Task OnInitialized()
    {
        // Base initialisation runs first, so view mode and the preview tab are set after it.
        await base.OnInitialized();
        IsViewMode = true; // Vi öppnar aldrig etiketter i redigeringsläge.
        SelectedTabIndex = TAB_INDEX_PREVIEW; //Visa förhandsgranskningen direkt
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        // The form is built before the awaited preview work, so the property form is ready while
        // the definition is still being rebuilt.
        CreateEditFormContext();

        var rawDataHelper = new LabelRawDataHelper(ApiClient, Permissions.IsProductSpecification(), ClientContext.ApplicationSettings, Permissions);
        // The rebuilt definition feeds both the visual preview and, when no XML is stored, the
        // generated XML below.
        var previewLabel = await rawDataHelper.ReconstructLabelDefinitionFromLabels(Entity);
        PreviewLabel = previewLabel;

        var exportHelper = new ExportXmlLayoutHelper(Permissions.IsProductSpecification());
        // Stored XmlData wins whenever it is not null, even if it is empty. XML is generated from
        // the rebuilt definition only when XmlData is null.
        PreviewXml = Entity.XmlData ?? exportHelper.CreateXmlContentForLabelDefinition(previewLabel, null);
        XmlPreviewIsVisible = HasXmlContent(PreviewXml);
        NotifyOfPropertyChange(nameof(XmlPreviewIsVisible));
    }

    /// <summary>
    /// Returns false for null, blank or unparseable text. Otherwise it returns true when the root
    /// has child elements, non-whitespace text or any attribute. For example, "&lt;label/&gt;"
    /// gives false and "&lt;label id=\"1\"/&gt;" gives true.
    /// </summary>
    public static bool HasXmlContent(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
        {
            return false;
        }

        try
        {
            var root = XDocument.Parse(xml).Root;
            return root is null || root.HasElements || root.Value.IsNotNullOrWhiteSpace() || root.Attributes().Any();
        }
        catch
        {
            // A parse failure counts as no content, so bad XML hides the XML tab instead of
            // throwing out of OnAfterEntityOpened.
            return false;
        }
    }

    #endregion

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Label> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        // Turns off the edit button on the header's Code field.
        formContext.GetField(x => x.Code).EditButtonIsEnabled = false;
    }

    public void CreateEditFormContext() // Skapar ett formulär för att visa upp etikettens egenskaper.
    {
        // Every field is read-only with one-way binding, since the form only displays the label.
        var formContext = new NorrorelFormContext<Label>();
        formContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, DisplayWidth.Default150)
                   .WithIsReadOnly()
                   .WithIsOneWayBinding();
        formContext.AddFieldText(BestmixToken.Field_Site, x => x.Site.DisplayValue, DisplayWidth.Default300)
                   .WithIsReadOnly()
                   .WithIsOneWayBinding();
        // The customer field is added only when CustomerId is not -1, matching the customer part
        // of DetailLine.
        if (Entity.CustomerId != -1)
            formContext.AddFieldText(BestmixToken.Field_Customer, x => x.Customer.DisplayValue, DisplayWidth.Default300)
                       .WithIsReadOnly()
                       .WithIsOneWayBinding();
        formContext.AddFieldText(BestmixToken.Field_MainLanguage, x => x.Language.DisplayValue, DisplayWidth.Default300)
                   .WithIsReadOnly()
                   .WithIsOneWayBinding();
        formContext.AddFieldText(BestmixToken.Field_ExtraLanguages, x => x.ExtraLanguagesDisplayValue, DisplayWidth.Default600)
                   .WithIsReadOnly()
                   .WithIsOneWayBinding();
        formContext.AddFieldText(BestmixDomainType.LabelDefinition.DisplayToken, x => x.LabelDefinition.DisplayValue, DisplayWidth.Default600)
                   .WithIsReadOnly()
                   .WithIsOneWayBinding();
        formContext.AddFieldText(BestmixToken.Field_Product, x => x.Product.DisplayValue, DisplayWidth.Default600)
                   .WithIsReadOnly()
                   .WithIsOneWayBinding();

        // The lambda reads Entity each time the form asks, so the form follows the entity the view
        // model currently holds rather than a snapshot.
        formContext.DynamicEntity = () => Entity;

        EditFormContext = formContext;
    }
}

/*
 * Groups six settings collections for a product master template. Form property settings cover the
 * product master and product intermediate screens, tab settings cover both, and grid column
 * settings cover product composition and analysis. Each collection is persisted and serialized
 * under a short JSON key. The constructor gives every property a fresh empty collection, and each
 * setter notifies only when the assigned instance differs from the current one.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class ProductMasterTemplateSettings : BlobObject
{
    /// <summary>
    /// null! silences nullable warnings until the constructor assigns these fields, which happens
    /// before any other code can read them.
    /// </summary>
    private FormPropertySettingCollection _productMasterIntermediateScreenSettings = null!;
    private TabSettingCollection _productMasterTabSettings = null!;
    private FormPropertySettingCollection _productIntermediateScreenSettings = null!;
    private GridColumnSettingCollection _productCompositionGridSettings = null!;
    private GridColumnSettingCollection _productAnalysisGridSettings = null!;
    private TabSettingCollection _productTabSettings = null!;

    public ProductMasterTemplateSettings()
    {
        // These assignments go through the setters rather than the fields, so each property raises
        // a notification during construction, since its field is still null and differs from the
        // new collection.
        ProductMasterIntermediateScreenSettings = new FormPropertySettingCollection();
        ProductMasterTabSettings = new TabSettingCollection();
        ProductIntermediateScreenSettings = new FormPropertySettingCollection();
        ProductCompositionGridSettings = new GridColumnSettingCollection();
        ProductAnalysisGridSettings = new GridColumnSettingCollection();
        ProductTabSettings = new TabSettingCollection();
    }

    /// <summary>
    /// The JSON names here are the stored format, so renaming one would leave data serialized under
    /// the old name unread into its property.
    /// </summary>
    [DatabaseField]
    [JsonProperty("PMISS")]
    public FormPropertySettingCollection ProductMasterIntermediateScreenSettings
    {
        get => _productMasterIntermediateScreenSettings;
        set
        {
            // Static Equals is null-safe and falls back to reference equality unless the
            // collection type overrides Equals. Adding or removing items in the current collection
            // passes through no setter here and raises no notification from this class.
            if (Equals(_productMasterIntermediateScreenSettings, value))
                return;

            _productMasterIntermediateScreenSettings = value;
            NotifyOfPropertyChange(nameof(ProductMasterIntermediateScreenSettings));
        }
    }

    [DatabaseField]
    [JsonProperty("PMTBS")]
    public TabSettingCollection ProductMasterTabSettings
    {
        get => _productMasterTabSettings;
        set
        {
            if (Equals(_productMasterTabSettings, value))
                return;

            _productMasterTabSettings = value;
            NotifyOfPropertyChange(nameof(ProductMasterTabSettings));
        }
    }

    [DatabaseField]
    [JsonProperty("PISS")]
    public FormPropertySettingCollection ProductIntermediateScreenSettings
    {
        get => _productIntermediateScreenSettings;
        set
        {
            if (Equals(_productIntermediateScreenSettings, value))
                return;

            _productIntermediateScreenSettings = value;
            NotifyOfPropertyChange(nameof(ProductIntermediateScreenSettings));
        }
    }

    [DatabaseField]
    [JsonProperty("PCGS")]
    public GridColumnSettingCollection ProductCompositionGridSettings
    {
        get => _productCompositionGridSettings;
        set
        {
            if (Equals(_productCompositionGridSettings, value))
                return;

            _productCompositionGridSettings = value;
            NotifyOfPropertyChange(nameof(ProductCompositionGridSettings));
        }
    }

    [DatabaseField]
    [JsonProperty("PAGS")]
    public GridColumnSettingCollection ProductAnalysisGridSettings
    {
        get => _productAnalysisGridSettings;
        set
        {
            if (Equals(_productAnalysisGridSettings, value))
                return;

            _productAnalysisGridSettings = value;
            NotifyOfPropertyChange(nameof(ProductAnalysisGridSettings));
        }
    }

    [DatabaseField]
    [JsonProperty("PTBS")]
    public TabSettingCollection ProductTabSettings
    {
        get => _productTabSettings;
        set
        {
            if (Equals(_productTabSettings, value))
                return;

            _productTabSettings = value;
            NotifyOfPropertyChange(nameof(ProductTabSettings));
        }
    }
}

/*
 * Holds one report formula analysis entry's current and reference display values, one
 * AnalysisDisplayValue per basis (absolute, on product, on dry matter, on reference nutrient, on
 * volume), and keeps change notifications in step with them. Every setter takes the same path:
 * compare the incoming value with its backing field, stop if they are equal, store the value,
 * raise a notification for each derived name in its list, then raise its own name last. The
 * Display… setters raise ReportValue…, ReportDifferenceAbs…, DifferencePercentage…,
 * ReportReferenceDiff… and ReportPreviousSolutionDiff… names, while the Reference… setters raise
 * only ReportReference… names. Every list includes Option-suffixed names, so those refresh
 * whichever basis changes.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Report;

public partial class ReportFormulaAnalysisValue : BlobValue
{
    /// <summary>
    /// Current display value on the reference-nutrient basis. Unlike
    /// DisplaySupplyValueOnReferenceNutrient, its setter also raises the Star variants
    /// (ReportValueStar…, ReportReferenceDiffValueStar…, ReportPreviousSolutionDiffValueStar…). A
    /// change here therefore refreshes both the star and the plain names for this basis, while the
    /// supply counterpart refreshes only the plain ones.
    /// </summary>
    public AnalysisDisplayValue DisplayValueOnReferenceNutrient
    {
        get => _displayValueOnReferenceNutrient;
        set
        {
            // Static object.Equals returns true for the same reference or for two nulls, and
            // otherwise defers to the value's own Equals. Reassigning null over null, the same
            // instance or an equal value therefore returns here and raises none of the
            // notifications below.
            if (Equals(_displayValueOnReferenceNutrient, value))
            {
                return;
            }

            // The field is written before any notification, so a listener that reads
            // DisplayValueOnReferenceNutrient while handling any of the names below already gets
            // the new value.
            _displayValueOnReferenceNutrient = value;
            // The setter raises 30 dependent names, then its own, so 31 notifications per
            // effective change. A new derived property that depends on this value gets no
            // notification from this setter unless its name is added to this list.
            NotifyOfPropertyChange(nameof(ReportValueStarOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueStarOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportValueStarOptionUnformatted));
            // The reference-difference and previous-solution-difference names are raised from a
            // current-value setter too, so changing this value refreshes the difference columns as
            // well as the value columns.
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
            // The DifferencePercentage names are raised by the Display… setters only, never by a
            // Reference… setter.
            NotifyOfPropertyChange(nameof(DifferencePercentageOnReferenceNutrient));
            NotifyOfPropertyChange(nameof(DifferencePercentageOption));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));
            // Own name is raised last. By the time a listener on this property is reached, every
            // dependent name in the list has already been raised.
            NotifyOfPropertyChange(nameof(DisplayValueOnReferenceNutrient));
        }
    }

    /// <summary>
    /// Current display value on the volume basis, with the same shape as
    /// DisplayValueOnReferenceNutrient but with Volume names. It raises the Star variants, which
    /// DisplaySupplyValueOnVolume does not.
    /// </summary>
    public AnalysisDisplayValue DisplayValueOnVolume
    {
        get => _displayValueOnVolume;
        set
        {
            // An equal value or the same instance, including null over null, leaves the field
            // unchanged and raises nothing.
            if (Equals(_displayValueOnVolume, value))
            {
                return;
            }

            // The field is stored first, so DisplayValueOnVolume already returns the new value
            // while the dependents below are being raised.
            _displayValueOnVolume = value;
            // The Star names lead the list here. For example, assigning a different value raises
            // the 30 names that follow and then DisplayValueOnVolume itself.
            NotifyOfPropertyChange(nameof(ReportValueStarOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueStarOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
            // DifferencePercentageOnVolume is also raised by DisplaySupplyValueOnVolume, so either
            // volume setter refreshes it.
            NotifyOfPropertyChange(nameof(DifferencePercentageOnVolume));
            NotifyOfPropertyChange(nameof(DifferencePercentageOption));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));
            // Own name last, after all dependents.
            NotifyOfPropertyChange(nameof(DisplayValueOnVolume));
        }
    }

    /// <summary>
    /// Supply display value on the absolute basis. Among these setters, only this one raises
    /// ReportValueAbsolute…, ReportDifferenceAbsAbsolute…, DifferencePercentageAbsolute and the
    /// Absolute names of the two difference families. It raises no Star names.
    /// </summary>
    public AnalysisDisplayValue DisplaySupplyValueAbsolute
    {
        get => _displaySupplyValueAbsolute;
        set
        {
            // An equal value or the same instance, including null over null, returns without
            // touching the field or raising anything.
            if (Equals(_displaySupplyValueAbsolute, value))
            {
                return;
            }

            // The field is stored before notifying, so listeners that read
            // DisplaySupplyValueAbsolute see the new value.
            _displaySupplyValueAbsolute = value;
            // The list holds 18 dependent names plus the setter's own name at the end, 19
            // notifications per effective change.
            NotifyOfPropertyChange(nameof(ReportValueAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
            // DifferencePercentageOption is raised here as well as the Absolute-specific
            // percentage, because every Display… setter also raises the Option names.
            NotifyOfPropertyChange(nameof(DifferencePercentageAbsolute));
            NotifyOfPropertyChange(nameof(DifferencePercentageOption));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
            // Own name last, after every dependent.
            NotifyOfPropertyChange(nameof(DisplaySupplyValueAbsolute));
        }
    }

    /// <summary>
    /// Supply display value on the product basis. Among the Display… setters, this is the only one
    /// that also raises the EndProduct names for value, absolute difference, reference difference,
    /// previous-solution difference and DifferencePercentageOnEndProduct. A change on the product
    /// basis therefore refreshes the end-product columns too.
    /// </summary>
    public AnalysisDisplayValue DisplaySupplyValueOnProduct
    {
        get => _displaySupplyValueOnProduct;
        set
        {
            // The same instance, an equal value or null over null returns here, so none of the 28
            // notifications are raised.
            if (Equals(_displaySupplyValueOnProduct, value))
            {
                return;
            }

            // The field is written first, so a listener reading DisplaySupplyValueOnProduct during
            // any notification below gets the new value.
            _displaySupplyValueOnProduct = value;
            NotifyOfPropertyChange(nameof(ReportValueOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
            // The EndProduct names are raised from this on-product setter; on the reference side,
            // ReferenceDisplayValueOnProduct and ReferenceDisplaySupplyValueOnProduct do the same
            // for their EndProduct names.
            NotifyOfPropertyChange(nameof(ReportValueOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
            NotifyOfPropertyChange(nameof(DifferencePercentageOnProduct));
            // Both the product and end-product percentage names are raised, along with the Option
            // one on the next line.
            NotifyOfPropertyChange(nameof(DifferencePercentageOnEndProduct));
            NotifyOfPropertyChange(nameof(DifferencePercentageOption));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
            // Own name last. The list before it holds 27 dependent names.
            NotifyOfPropertyChange(nameof(DisplaySupplyValueOnProduct));
        }
    }

    /// <summary>
    /// Supply display value on the dry-matter basis. It raises only plain names: no Star variant
    /// and no EndProduct name appears in its list.
    /// </summary>
    public AnalysisDisplayValue DisplaySupplyValueOnDryMatter
    {
        get => _displaySupplyValueOnDryMatter;
        set
        {
            // An equal value or the same instance, including null over null, returns without
            // notifying.
            if (Equals(_displaySupplyValueOnDryMatter, value))
            {
                return;
            }

            // The field is stored before notifying, so DisplaySupplyValueOnDryMatter already
            // returns the new value to listeners.
            _displaySupplyValueOnDryMatter = value;
            // There are 18 dependent names: the DryMatter value, absolute difference, percentage,
            // reference difference and previous-solution difference, each with its Option
            // counterpart.
            NotifyOfPropertyChange(nameof(ReportValueOnDryMatterUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnDryMatterUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
            NotifyOfPropertyChange(nameof(DifferencePercentageOnDryMatter));
            NotifyOfPropertyChange(nameof(DifferencePercentageOption));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
            // Own name last, after all dependents.
            NotifyOfPropertyChange(nameof(DisplaySupplyValueOnDryMatter));
        }
    }

    /// <summary>
    /// Supply display value on the reference-nutrient basis. It raises the same plain names as
    /// DisplayValueOnReferenceNutrient but none of the Star ones, so either setter refreshes the
    /// plain reference-nutrient columns.
    /// </summary>
    public AnalysisDisplayValue DisplaySupplyValueOnReferenceNutrient
    {
        get => _displaySupplyValueOnReferenceNutrient;
        set
        {
            // An equal value or the same instance, including null over null, returns here and
            // raises nothing.
            if (Equals(_displaySupplyValueOnReferenceNutrient, value))
            {
                return;
            }

            // The field is stored first, so listeners reading
            // DisplaySupplyValueOnReferenceNutrient see the new value.
            _displaySupplyValueOnReferenceNutrient = value;
            NotifyOfPropertyChange(nameof(ReportValueOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
            // DifferencePercentageOnReferenceNutrient is also raised by
            // DisplayValueOnReferenceNutrient.
            NotifyOfPropertyChange(nameof(DifferencePercentageOnReferenceNutrient));
            NotifyOfPropertyChange(nameof(DifferencePercentageOption));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
            // Own name last, after all 18 dependent names.
            NotifyOfPropertyChange(nameof(DisplaySupplyValueOnReferenceNutrient));
        }
    }

    /// <summary>
    /// Supply display value on the volume basis. It raises the plain Volume names and their Option
    /// counterparts, the same set that DisplaySupplyValueOnReferenceNutrient raises for its basis,
    /// but listed in a different order with the Option unformatted names near the top.
    /// </summary>
    public AnalysisDisplayValue DisplaySupplyValueOnVolume
    {
        get => _displaySupplyValueOnVolume;
        set
        {
            // An equal value or the same instance, including null over null, returns without
            // notifying.
            if (Equals(_displaySupplyValueOnVolume, value))
            {
                return;
            }

            // The field is stored before any notification is raised.
            _displaySupplyValueOnVolume = value;
            NotifyOfPropertyChange(nameof(ReportValueOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportValueOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
            NotifyOfPropertyChange(nameof(DifferencePercentageOnVolume));
            NotifyOfPropertyChange(nameof(DifferencePercentageOption));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
            // Own name last, after 18 dependents.
            NotifyOfPropertyChange(nameof(DisplaySupplyValueOnVolume));
        }
    }

    /// <summary>
    /// Reference display value on the absolute basis, backed by _referenceDisplayValueAbsolute. As
    /// a Reference… setter it raises only ReportReference… names: reference value and reference
    /// difference, each in Star and plain form. It raises no ReportValue, DifferenceAbs,
    /// DifferencePercentage or previous-solution name.
    /// </summary>
    public AnalysisDisplayValue ReferenceDisplayValueAbsolute
    {
        get => _referenceDisplayValueAbsolute;
        set
        {
            // An equal value or the same instance, including null over null, returns here and
            // leaves every reference name un-notified.
            if (Equals(_referenceDisplayValueAbsolute, value))
            {
                return;
            }

            // The field is written before notifying, so listeners reading
            // ReferenceDisplayValueAbsolute see the new value.
            _referenceDisplayValueAbsolute = value;
            // There are 16 dependent names. Unlike ReferenceDisplaySupplyValueAbsolute, this list
            // includes the Star names.
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
            // Own name last, after all dependents.
            NotifyOfPropertyChange(nameof(ReferenceDisplayValueAbsolute));
        }
    }

    /// <summary>
    /// Reference display value on the product basis. Its backing field is
    /// _referenceDisplayOnProduct, a different name pattern from the property. Besides the product
    /// names, it raises the EndProduct reference value and reference difference names in both Star
    /// and plain form.
    /// </summary>
    public AnalysisDisplayValue ReferenceDisplayValueOnProduct
    {
        get => _referenceDisplayOnProduct;
        set
        {
            // An equal value or the same instance, including null over null, returns here, so none
            // of the 25 notifications are raised.
            if (Equals(_referenceDisplayOnProduct, value))
            {
                return;
            }

            // The field is stored first, so ReferenceDisplayValueOnProduct already returns the new
            // value during the notifications below.
            _referenceDisplayOnProduct = value;
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
            // The EndProduct Star names for reference value and reference difference are raised
            // only here. The supply setter for this basis raises only the plain EndProduct names.
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
            // Own name last, after 24 dependent names.
            NotifyOfPropertyChange(nameof(ReferenceDisplayValueOnProduct));
        }
    }

    /// <summary>
    /// Reference display value on the dry-matter basis, backed by _referenceDisplayOnDryMatter. It
    /// raises the Star and plain DryMatter reference value and reference difference names plus
    /// their Option counterparts.
    /// </summary>
    public AnalysisDisplayValue ReferenceDisplayValueOnDryMatter
    {
        get => _referenceDisplayOnDryMatter;
        set
        {
            // An equal value or the same instance, including null over null, returns without
            // notifying.
            if (Equals(_referenceDisplayOnDryMatter, value))
            {
                return;
            }

            // The field is written before any notification.
            _referenceDisplayOnDryMatter = value;
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnDryMatterUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnDryMatterUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnDryMatterUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnDryMatterFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
            // Own name last, after 16 dependents.
            NotifyOfPropertyChange(nameof(ReferenceDisplayValueOnDryMatter));
        }
    }

    /// <summary>
    /// Reference display value on the reference-nutrient basis, backed by
    /// _referenceDisplayOnReferenceNutrient. Its list has the same layout as
    /// ReferenceDisplayValueOnDryMatter, with ReferenceNutrient names.
    /// </summary>
    public AnalysisDisplayValue ReferenceDisplayValueOnReferenceNutrient
    {
        get => _referenceDisplayOnReferenceNutrient;
        set
        {
            // An equal value or the same instance, including null over null, returns here with no
            // notifications.
            if (Equals(_referenceDisplayOnReferenceNutrient, value))
            {
                return;
            }

            // The field is stored first, so listeners see the new value.
            _referenceDisplayOnReferenceNutrient = value;
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnReferenceNutrientUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnReferenceNutrientFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
            // Own name last, after 16 dependents.
            NotifyOfPropertyChange(nameof(ReferenceDisplayValueOnReferenceNutrient));
        }
    }

    /// <summary>
    /// Reference display value on the volume basis, backed by _referenceDisplayOnVolume. It raises
    /// the same kinds of names as the other Reference… display setters, but the Star Option
    /// unformatted names come early in the list.
    /// </summary>
    public AnalysisDisplayValue ReferenceDisplayValueOnVolume
    {
        get => _referenceDisplayOnVolume;
        set
        {
            // An equal value or the same instance, including null over null, returns without
            // notifying.
            if (Equals(_referenceDisplayOnVolume, value))
            {
                return;
            }

            // The field is written before notifying.
            _referenceDisplayOnVolume = value;
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnVolumeUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnVolumeFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
            // Own name last, after 16 dependents.
            NotifyOfPropertyChange(nameof(ReferenceDisplayValueOnVolume));
        }
    }

    /// <summary>
    /// Reference supply display value on the absolute basis. It raises only plain ReportReference…
    /// names, no Star variant, so its list is the shortest here: 8 dependents plus its own name, 9
    /// notifications per effective change.
    /// </summary>
    public AnalysisDisplayValue ReferenceDisplaySupplyValueAbsolute
    {
        get => _referenceDisplaySupplyValueAbsolute;
        set
        {
            // An equal value or the same instance, including null over null, returns here and
            // raises nothing.
            if (Equals(_referenceDisplaySupplyValueAbsolute, value))
            {
                return;
            }

            // The field is stored before notifying, so ReferenceDisplaySupplyValueAbsolute already
            // returns the new value.
            _referenceDisplaySupplyValueAbsolute = value;
            NotifyOfPropertyChange(nameof(ReportReferenceValueAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            // Own name last, after all dependents.
            NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueAbsolute));
        }
    }

    /// <summary>
    /// Reference supply display value on the product basis. It raises plain reference value and
    /// reference difference names for both product and end product, plus the Option names, but no
    /// Star variant.
    /// </summary>
    public AnalysisDisplayValue ReferenceDisplaySupplyValueOnProduct
    {
        get => _referenceDisplaySupplyValueOnProduct;
        set
        {
            // An equal value or the same instance, including null over null, returns without
            // notifying.
            if (Equals(_referenceDisplaySupplyValueOnProduct, value))
            {
                return;
            }

            // The field is written first, so listeners reading
            // ReferenceDisplaySupplyValueOnProduct during the notifications below get the new
            // value.
            _referenceDisplaySupplyValueOnProduct = value;
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
            // The EndProduct reference names are refreshed from here as well as from
            // ReferenceDisplayValueOnProduct, so a change to either on-product reference value
            // refreshes the end-product columns.
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductUnformatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductFormatted));
            NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
            // Own name last, after 12 dependent names.
            NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueOnProduct));
        }
    }
}

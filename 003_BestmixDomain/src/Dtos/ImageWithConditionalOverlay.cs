/*
 * Pairs a base image with an overlay image, an overlay flag and a display string, and orders such
 * values for sorting. Ordering compares the base image's name, or its ToString when the name is
 * null, by ordinal string comparison, and breaks ties by the overlay flag. The overlay image and
 * display string play no part in ordering, while the hash code uses both images and the flag.
 */
using System;
using System.Text.Json.Serialization;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos;

public class ImageWithConditionalOverlay: IHasBaseImageWithConditionalOverlay, IComparable, IComparable<IHasBaseImageWithConditionalOverlay>
{
    [JsonConstructor]
    public ImageWithConditionalOverlay()
    {
    }
    public ImageWithConditionalOverlay(NorrorelImage baseImage, NorrorelImage overlayImage, string displayString, bool applyImageOverlay = false)
    {
        BaseImage = baseImage;
        OverlayImage = overlayImage;
        ApplyImageOverlay = applyImageOverlay;
        DisplayString = displayString;
    }
    public NorrorelImage BaseImage { get; set; }
    public NorrorelImage OverlayImage { get; set; }
    public bool ApplyImageOverlay { get; set; }
    public string DisplayString { get; set; }

    public int CompareTo(IHasBaseImageWithConditionalOverlay other)
    {
        // A null other sorts before this instance.
        if (other == null)
        {
            return 1;
        }

        var sA = BaseImage?.Name ?? BaseImage?.ToString();
        var sB = other.BaseImage?.Name ?? other.BaseImage?.ToString();

        if (sA == null && sB == null)
        {
            return 0;
        }

        // When only one side has a base-image string, string.Compare places the null one first.
        var comparison = string.Compare(sA, sB, StringComparison.Ordinal);
        if (comparison != 0)
        {
            return comparison;
        }

        // On equal names, an instance without the overlay applied sorts before one with it.
        if (ApplyImageOverlay && !other.ApplyImageOverlay)
        {
            return 1;
        }

        if (!ApplyImageOverlay && other.ApplyImageOverlay)
        {
            return -1;
        }

        return 0;
    }

    public int CompareTo(object obj)
    {
        if (obj is IHasBaseImageWithConditionalOverlay x)
        {
            return CompareTo(x);
        }

        // Any object that does not implement the interface, null included, sorts after this
        // instance.
        return -1;
    }

    public override int GetHashCode()
    {
        var sA = BaseImage?.Name ?? BaseImage?.ToString() ?? "";
        var sB = OverlayImage?.Name ?? OverlayImage?.ToString() ?? "";
        return HashCode.Combine(sA, sB, ApplyImageOverlay);
    }

    public override string ToString()
    {
        return DisplayString;
    }
}

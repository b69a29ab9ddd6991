/*
 * Holds per-nutrient tolerance limits and tests measured values against them. Each nutrient,
 * identified by NutrientId, has a warning range and an error range, each given once for the
 * Product basis and once for the DM basis, with matching display values and decimal counts. Every
 * setter skips equal values and otherwise raises a property-change notification, so listeners hear
 * only of real changes. The four IsOutside methods read just the raw Min and Max bounds, never the
 * Display or Decimals properties, and allow a slack of 0.000001 on each side.
 */
#region

using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.Dtos
{
  /// <summary>
  /// Nothing here checks that a Min bound is below its Max bound or that the error range encloses
  /// the warning range; any such ordering depends on how the values are filled.
  /// </summary>
  public class ToleranceValue : OverwritableObject, IHasDomainKey, IMetaModelObject
  {
    /// <summary>
    /// Sole input of DomainKey, so two instances with the same nutrient id share a key.
    /// </summary>
    private int _nutrientId;

    /// <summary>
    /// Raw bounds on the Product basis; a null bound leaves that side open in the checks below.
    /// </summary>
    private double? _minWarningProduct;
    private double? _maxWarningProduct;
    private double? _minErrorProduct;
    private double? _maxErrorProduct;

    /// <summary>
    /// Raw bounds on the DM basis, handled exactly like the Product bounds.
    /// </summary>
    private double? _minWarningDM;
    private double? _maxWarningDM;
    private double? _minErrorDM;
    private double? _maxErrorDM;

    /// <summary>
    /// Display counterparts of the bounds; nothing in this class derives them from the raw bounds
    /// or keeps the two in step.
    /// </summary>
    private double? _displayMinWarningProduct;
    private double? _displayMaxWarningProduct;
    private double? _displayMinErrorProduct;
    private double? _displayMaxErrorProduct;

    private double? _displayMinWarningDM;
    private double? _displayMaxWarningDM;
    private double? _displayMinErrorDM;
    private double? _displayMaxErrorDM;

    /// <summary>
    /// Decimal counts paired with each bound; they only pass through their properties and affect no
    /// check here.
    /// </summary>
    private int? _minWarningProductDecimals;
    private int? _maxWarningProductDecimals;
    private int? _minErrorProductDecimals;
    private int? _maxErrorProductDecimals;

    private int? _minWarningDMDecimals;
    private int? _maxWarningDMDecimals;
    private int? _minErrorDMDecimals;
    private int? _maxErrorDMDecimals;

    /// <summary>
    /// Computed on every read from NutrientId and left out of JSON, so it is never stored
    /// separately and cannot fall out of step with the id.
    /// </summary>
    [JsonIgnore]
    public string DomainKey
    {
      get { return CreateDomainKey(NutrientId); }
    }

    public int NutrientId
    {
      get { return _nutrientId; }
      set
      {
        // Returning early on an unchanged id keeps both notifications below from firing.
        if (_nutrientId == value) return;
        _nutrientId = value;

        // DomainKey has no setter of its own, so listeners learn of its change only through this
        // call when the id changes.
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => NutrientId);
      }
    }

    public double? MinWarningProduct
    {
      get { return _minWarningProduct; }
      set
      {
        // object.Equals on the boxed nullables treats null and null as equal and compares the
        // numbers otherwise, so reassigning the same bound, including null, raises nothing.
        if (Equals(_minWarningProduct, value)) return;
        _minWarningProduct = value;

        NotifyOfPropertyChange(() => MinWarningProduct);
      }
    }

    public double? MaxWarningProduct
    {
      get { return _maxWarningProduct; }
      set
      {
        if (Equals(_maxWarningProduct, value)) return;
        _maxWarningProduct = value;

        NotifyOfPropertyChange(() => MaxWarningProduct);
      }
    }

    public double? MinErrorProduct
    {
      get { return _minErrorProduct; }
      set
      {
        if (Equals(_minErrorProduct, value)) return;
        _minErrorProduct = value;

        NotifyOfPropertyChange(() => MinErrorProduct);
      }
    }

    public double? MaxErrorProduct
    {
      get { return _maxErrorProduct; }
      set
      {
        if (Equals(_maxErrorProduct, value)) return;
        _maxErrorProduct = value;

        NotifyOfPropertyChange(() => MaxErrorProduct);
      }
    }

    public double? MinWarningDM
    {
      get { return _minWarningDM; }
      set
      {
        if (Equals(_minWarningDM, value)) return;
        _minWarningDM = value;

        NotifyOfPropertyChange(() => MinWarningDM);
      }
    }

    public double? MaxWarningDM
    {
      get { return _maxWarningDM; }
      set
      {
        if (Equals(_maxWarningDM, value)) return;
        _maxWarningDM = value;

        NotifyOfPropertyChange(() => MaxWarningDM);
      }
    }

    public double? MinErrorDM
    {
      get { return _minErrorDM; }
      set
      {
        if (Equals(_minErrorDM, value)) return;
        _minErrorDM = value;

        NotifyOfPropertyChange(() => MinErrorDM);
      }
    }

    public double? MaxErrorDM
    {
      get { return _maxErrorDM; }
      set
      {
        if (Equals(_maxErrorDM, value)) return;
        _maxErrorDM = value;

        NotifyOfPropertyChange(() => MaxErrorDM);
      }
    }

    public double? DisplayMinWarningProduct
    {
      get { return _displayMinWarningProduct; }
      set
      {
        if (Equals(_displayMinWarningProduct, value)) return;
        _displayMinWarningProduct = value;

        NotifyOfPropertyChange(() => DisplayMinWarningProduct);
      }
    }

    public double? DisplayMaxWarningProduct
    {
      get { return _displayMaxWarningProduct; }
      set
      {
        if (Equals(_displayMaxWarningProduct, value)) return;
        _displayMaxWarningProduct = value;

        NotifyOfPropertyChange(() => DisplayMaxWarningProduct);
      }
    }

    public double? DisplayMinErrorProduct
    {
      get { return _displayMinErrorProduct; }
      set
      {
        if (Equals(_displayMinErrorProduct, value)) return;
        _displayMinErrorProduct = value;

        NotifyOfPropertyChange(() => DisplayMinErrorProduct);
      }
    }

    public double? DisplayMaxErrorProduct
    {
      get { return _displayMaxErrorProduct; }
      set
      {
        if (Equals(_displayMaxErrorProduct, value)) return;
        _displayMaxErrorProduct = value;

        NotifyOfPropertyChange(() => DisplayMaxErrorProduct);
      }
    }

    public double? DisplayMinWarningDM
    {
      get { return _displayMinWarningDM; }
      set
      {
        if (Equals(_displayMinWarningDM, value)) return;
        _displayMinWarningDM = value;

        NotifyOfPropertyChange(() => DisplayMinWarningDM);
      }
    }

    public double? DisplayMaxWarningDM
    {
      get { return _displayMaxWarningDM; }
      set
      {
        if (Equals(_displayMaxWarningDM, value)) return;
        _displayMaxWarningDM = value;

        NotifyOfPropertyChange(() => DisplayMaxWarningDM);
      }
    }

    public double? DisplayMinErrorDM
    {
      get { return _displayMinErrorDM; }
      set
      {
        if (Equals(_displayMinErrorDM, value)) return;
        _displayMinErrorDM = value;

        NotifyOfPropertyChange(() => DisplayMinErrorDM);
      }
    }

    public double? DisplayMaxErrorDM
    {
      get { return _displayMaxErrorDM; }
      set
      {
        if (Equals(_displayMaxErrorDM, value)) return;
        _displayMaxErrorDM = value;

        NotifyOfPropertyChange(() => DisplayMaxErrorDM);
      }
    }

    public int? MinWarningProductDecimals
    {
      get { return _minWarningProductDecimals; }
      set
      {
        if (Equals(_minWarningProductDecimals, value)) return;
        _minWarningProductDecimals = value;

        NotifyOfPropertyChange(() => MinWarningProductDecimals);
      }
    }

    public int? MaxWarningProductDecimals
    {
      get { return _maxWarningProductDecimals; }
      set
      {
        if (Equals(_maxWarningProductDecimals, value)) return;
        _maxWarningProductDecimals = value;

        NotifyOfPropertyChange(() => MaxWarningProductDecimals);
      }
    }

    public int? MinErrorProductDecimals
    {
      get { return _minErrorProductDecimals; }
      set
      {
        if (Equals(_minErrorProductDecimals, value)) return;
        _minErrorProductDecimals = value;

        NotifyOfPropertyChange(() => MinErrorProductDecimals);
      }
    }

    public int? MaxErrorProductDecimals
    {
      get { return _maxErrorProductDecimals; }
      set
      {
        if (Equals(_maxErrorProductDecimals, value)) return;
        _maxErrorProductDecimals = value;

        NotifyOfPropertyChange(() => MaxErrorProductDecimals);
      }
    }

    public int? MinWarningDMDecimals
    {
      get { return _minWarningDMDecimals; }
      set
      {
        if (Equals(_minWarningDMDecimals, value)) return;
        _minWarningDMDecimals = value;

        NotifyOfPropertyChange(() => MinWarningDMDecimals);
      }
    }

    public int? MaxWarningDMDecimals
    {
      get { return _maxWarningDMDecimals; }
      set
      {
        if (Equals(_maxWarningDMDecimals, value)) return;
        _maxWarningDMDecimals = value;

        NotifyOfPropertyChange(() => MaxWarningDMDecimals);
      }
    }

    public int? MinErrorDMDecimals
    {
      get { return _minErrorDMDecimals; }
      set
      {
        if (Equals(_minErrorDMDecimals, value)) return;
        _minErrorDMDecimals = value;

        NotifyOfPropertyChange(() => MinErrorDMDecimals);
      }
    }

    public int? MaxErrorDMDecimals
    {
      get { return _maxErrorDMDecimals; }
      set
      {
        if (Equals(_maxErrorDMDecimals, value)) return;
        _maxErrorDMDecimals = value;

        NotifyOfPropertyChange(() => MaxErrorDMDecimals);
      }
    }

    /// <summary>
    /// Lifted comparisons make this return false when value is null, and a null bound makes its own
    /// comparison false, so a missing Min or Max never flags. Example with MinWarningProduct 10 and
    /// MaxWarningProduct 20: 9.9999995 is not below 9.999999 and counts as inside, 9.99999 is below
    /// it and counts as outside, and 20.0000005 stays inside.
    /// </summary>
    public bool IsOutsideWarningToleranceProduct(double? value)
    {
      return (value < MinWarningProduct - 0.000001 || value > MaxWarningProduct + 0.000001);
    }

    public bool IsOutsideWarningToleranceDM(double? value)
    {
      // Same null handling and 0.000001 slack as the Product check, applied to the DM warning
      // bounds.
      return (value < MinWarningDM - 0.000001 || value > MaxWarningDM + 0.000001);
    }

    public bool IsOutsideErrorToleranceProduct(double? value)
    {
      // Runs independently of the warning check, so which of the two applies to a value is not
      // settled in this class.
      return (value < MinErrorProduct - 0.000001 || value > MaxErrorProduct + 0.000001);
    }

    public bool IsOutsideErrorToleranceDM(double? value)
    {
      // Error-range test on the DM basis with the same null and slack rules.
      return (value < MinErrorDM - 0.000001 || value > MaxErrorDM + 0.000001);
    }
  }
}

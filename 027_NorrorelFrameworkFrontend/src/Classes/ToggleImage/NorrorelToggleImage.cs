/*
 * Holds one option of a toggle control: a translate token, an image, the enum value it stands for,
 * and its display size. The three constructors chain, filling in NorrorelImageSize.Image32 and
 * then a 64 by 64 custom size, so new NorrorelToggleImage(t, i, v) ends with Image32 and 64 x 64.
 * Every instance starts enabled. Each setter skips an unchanged value and otherwise raises
 * PropertyChanged through Caliburn.Micro's PropertyChangedBase.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Caliburn.Micro;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Frontend.Classes.ToggleImage;

public class NorrorelToggleImage : PropertyChangedBase
{
  #region ctor
  public NorrorelToggleImage(NorrorelTranslateToken token, NorrorelImage image, Enum value) : this(token, image, value, NorrorelImageSize.Image32)
  {
  }

  public NorrorelToggleImage(NorrorelTranslateToken token, NorrorelImage image, Enum value, NorrorelImageSize imageSize) : this(token, image, value, imageSize, 64, 64)
  {
  }

  /// <summary>
  /// The custom width and height are stored whatever imageSize is; nothing here ties them to a
  /// particular size value.
  /// </summary>
  public NorrorelToggleImage(NorrorelTranslateToken token, NorrorelImage image, Enum value, NorrorelImageSize imageSize, double customImageWidth, double customImageHeight)
  {
    Token = token;
    Image = image;
    Enum = value;
    ImageSize = imageSize;
    CustomImageWidth = customImageWidth;
    CustomImageHeight = customImageHeight;
    IsEnabled = true;
  }
  #endregion
  #region statics
  #endregion
  #region private members
  private NorrorelTranslateToken _token;
  private Enum _enumValue;
  private NorrorelImage _image;
  private NorrorelImageSize _imageSize;
  private double _customImageWidth;
  private double _customImageHeight;
  private bool _isEnabled;
  #endregion
  #region protected properties
  #endregion
  #region public properties
  public NorrorelTranslateToken Token
  {
    get => _token;
    set
    {
      if (Equals(_token, value))
        return;
      _token = value;
      OnPropertyChanged(new PropertyChangedEventArgs(nameof(Token)));
    }
  }

  /// <summary>
  /// Held as System.Enum so a value of any enum type fits; Equals compares the boxed values, so
  /// members of different enum types never count as equal even when their numbers match.
  /// </summary>
  public Enum Enum
  {
    get => _enumValue;
    set
    {
      if (Equals(_enumValue, value))
        return;
      _enumValue = value;
      OnPropertyChanged(new PropertyChangedEventArgs(nameof(Enum)));
    }
  }

  public NorrorelImage Image
  {
    get => _image;
    set
    {
      if (Equals(_image, value))
        return;
      _image = value;
      OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
    }
  }

  public NorrorelImageSize ImageSize
  {
    get => _imageSize;
    set
    {
      if (_imageSize == value)
      {
        return;
      }

      _imageSize = value;
      OnPropertyChanged(new PropertyChangedEventArgs(nameof(ImageSize)));
    }
  }

  public double CustomImageWidth
  {
    get => _customImageWidth;
    set
    {
      // Exact double comparison: any change raises a notification, and since NaN never equals
      // itself, assigning NaN notifies every time.
      if (_customImageWidth == value)
      {
        return;
      }

      _customImageWidth = value;
      OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomImageWidth)));
    }
  }

  public double CustomImageHeight
  {
    get => _customImageHeight;
    set
    {
      if (_customImageHeight == value)
      {
        return;
      }

      _customImageHeight = value;
      OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomImageHeight)));
    }
  }

  public bool IsEnabled
  {
    get => _isEnabled;
    set
    {
      if (_isEnabled == value)
      {
        return;
      }

      _isEnabled = value;
      OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
    }
  }
  #endregion
  #region public methods

  #endregion
  #region protected methods

  #endregion
  #region private methods

  #endregion
  #region event handlers

  #endregion
  #region pattern implementations

  #endregion
}

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;

namespace Norrorel.Framework.Frontend.Classes.Dashboard;

/// <summary>
///     This class is sent to the server when a new or changed tile must be saved
/// </summary>
[SuppressMessage("ReSharper", "BadControlBracesIndent")]
[SuppressMessage("ReSharper", "EmptyConstructor")]
public class NorrorelDashboardTile : IHasDisplayValue, INotifyPropertyChanged
{
    private int _column;
    private Func<NorrorelDashboardTile, IListObject, Task> _clickAction;
    private NorrorelImage _image;
    private Guid _id;
    private bool _isBusy;
    private string _displayValue;
    private int _row;
    /// <summary>
    /// RowSpan and ColumnSpan start at 1, so a new tile takes one grid cell even when the server
    /// omits "RS" and "CS".
    /// </summary>
    private int _rowSpan = 1;
    private bool _redrawNeeded;
    /// <summary>
    /// The grid column list starts empty rather than null, so callers can add settings straight
    /// away; the server payload can still replace it through the setter.
    /// </summary>
    private NorrorelObservableCollection<NorrorelDashboardTileGridColumnSetting> _gridColumnSettings = new();
    private object _tag;
    private int _columnSpan = 1;
    private string _backgroundColorName;
    private Func<NorrorelDashboardTile, Task> _refresh;
    private string _tileTypeName;
    private string _tileName;
    private int _id1;

    /// <summary>
    ///     Default constructor. Sets the tileId.
    /// </summary>
    public NorrorelDashboardTile()
    {
        // Every instance gets a fresh TileId, including instances built by the JSON deserializer;
        // the id is never serialized, so it only identifies the tile on this client.
        TileId = Guid.NewGuid();
        // Tiles default to the colour value "FFFFFF"; a payload that carries "BGN" overwrites it.
        BackgroundColorName = "FFFFFF";
    }

    /// <summary>
    ///     Constructor which sets tile-type, label and image.
    /// </summary>
    public NorrorelDashboardTile(NorrorelDashboardTileType type, string displayValue, NorrorelImage image) : this()
    {
        TileType = type;
        DisplayValue = displayValue;
        Image = image;
    }

    /// <summary>
    ///     Unique identity for the tile.
    /// </summary>
    [JsonIgnore]
    public Guid TileId
    {
        get => _id;
        set
        {
            if (_id == value)
                return;
            _id = value;
            OnPropertyChanged(nameof(TileId));
        }
    }

    /// <summary>
    ///     Tile type name. Used by json-deserializer to get the correct name when returning an instance from the server.
    /// </summary>
    [JsonProperty("TTN")]
    public string TileTypeName
    {
        get => _tileTypeName;
        set
        {
            if (string.Equals(_tileTypeName, value, StringComparison.Ordinal))
                return;
            _tileTypeName = value;
            // TileType is computed from this name, so bindings to TileType must be told the name
            // changed too.
            OnPropertyChanged(nameof(TileType));
            OnPropertyChanged(nameof(TileTypeName));
        }
    }

    /// <summary>
    ///     The type of the tile. E.g. default, bi_weekly, QueryData-tile, etc.
    ///     <seealso cref="NorrorelDashboardTile" />
    /// </summary>
    [JsonIgnore]
    public NorrorelDashboardTileType TileType
    {
        // TileType has no field of its own; it is looked up by name on every read, so TileTypeName
        // is the only stored state.
        get => NorrorelDashboardTileType.GetByName(TileTypeName);
        set
        {
            // The comparison uses the looked-up current type, so assigning a type with the same
            // name raises nothing.
            if (Equals(TileType, value))
                return;

            // This line reads value.Name, so assigning null throws here instead of clearing the
            // type.
            TileTypeName = value.Name;
            OnPropertyChanged(nameof(TileType));
        }
    }

    /// <summary>
    ///     The name of the tile. Can be used as database-key or translation dictionary key.
    /// </summary>
    [JsonProperty("TN")]
    public string TileName
    {
        get => _tileName;
        set
        {
            if (string.Equals(_tileName, value, StringComparison.Ordinal))
                return;
            _tileName = value;
            OnPropertyChanged(nameof(TileName));
        }
    }

    /// <summary>
    ///     Id used for database-access.
    /// </summary>
    [JsonProperty("ID")]
    public int Id
    {
        get => _id1;
        set
        {
            if (_id1 == value)
                return;
            _id1 = value;
            OnPropertyChanged(nameof(Id));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     The buttons text that is visible to the user
    /// </summary>
    [JsonIgnore]
    public string DisplayValue
    {
        get => _displayValue;
        set
        {
            if (string.Equals(_displayValue, value, StringComparison.Ordinal))
                return;
            _displayValue = value;
            OnPropertyChanged(nameof(DisplayValue));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     An object that can be used to store extra data. Used at client-side only.
    /// </summary>
    [JsonIgnore]
    public object Tag
    {
        get => _tag;
        set
        {
            if (Equals(_tag, value))
                return;
            _tag = value;
            OnPropertyChanged(nameof(Tag));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     The image that is preferably shown in the tile.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image
    {
        get => _image;
        set
        {
            if (Equals(_image, value))
                return;

            _image = value;
            OnPropertyChanged(nameof(Image));
        }
    }

    /// <summary>
    ///     Color name. Used for json-deserialization when receiving data from the server.
    /// </summary>
    [JsonProperty("BGN")]
    public string BackgroundColorName
    {
        get => _backgroundColorName;
        set
        {
            if (string.Equals(_backgroundColorName, value, StringComparison.Ordinal))
                return;
            _backgroundColorName = value;
            // BackgroundColor is computed from this name, so its listeners are notified as well.
            OnPropertyChanged(nameof(BackgroundColor));
            OnPropertyChanged(nameof(BackgroundColorName));
        }
    }

    /// <summary>
    ///     The background-color which suits the content.
    /// </summary>
    [JsonIgnore]
    public NorrorelColor BackgroundColor
    {
        // The colour is parsed again from the stored name on every read; only the name is
        // serialized.
        get => NorrorelColor.FromHexValueOrName(BackgroundColorName);
        set
        {
            if (Equals(BackgroundColor, value))
                return;
            // Assigning null clears the stored name instead of throwing.
            BackgroundColorName = value?.ToHexValue();
            OnPropertyChanged(nameof(BackgroundColor));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     Lambda that is executed when the tile is being clicked.
    /// </summary>
    [JsonIgnore]
    public Func<NorrorelDashboardTile, IListObject, Task> ClickAction
    {
        get => _clickAction;
        set
        {
            if (Equals(_clickAction, value))
                return;

            _clickAction = value;
            OnPropertyChanged(nameof(ClickAction));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     The grid-row which this tile is shown within. Used when drawing a tile.
    /// </summary>
    [JsonProperty("R")]
    public int Row
    {
        get => _row;
        set
        {
            if (_row == value)
                return;

            _row = value;
            OnPropertyChanged(nameof(Row));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     The column that the tile should be show in.
    /// </summary>
    [JsonProperty("C")]
    public int Column
    {
        get => _column;
        set
        {
            if (_column == value)
                return;

            _column = value;
            OnPropertyChanged(nameof(Column));
        }
    }

    //
    // =================================================
    [JsonProperty("RS")]
    public int RowSpan
    {
        get => _rowSpan;
        set
        {
            if (_rowSpan == value)
                return;

            _rowSpan = value;
            OnPropertyChanged(nameof(RowSpan));
        }
    }

    //
    // =================================================
    [JsonProperty("CS")]
    public int ColumnSpan
    {
        get => _columnSpan;
        set
        {
            if (_columnSpan == value)
                return;

            _columnSpan = value;
            OnPropertyChanged(nameof(ColumnSpan));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     Can be used to specify what columns shall be presented when the dashboard consists of a grid-tile
    /// </summary>
    [JsonProperty("GCS")]
    public NorrorelObservableCollection<NorrorelDashboardTileGridColumnSetting> GridColumnSettings
    {
        get => _gridColumnSettings;
        set
        {
            if (Equals(_gridColumnSettings, value))
                return;
            _gridColumnSettings = value;
            OnPropertyChanged(nameof(GridColumnSettings));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     Can be used to prevent clicking before the lambda (may do a webservice-call) is executed.
    /// </summary>
    [JsonIgnore]
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value)
                return;
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     Flag that marks the tile as needing a redraw.
    /// </summary>
    [JsonIgnore]
    public bool RedrawNeeded
    {
        get => _redrawNeeded;
        set
        {
            if (_redrawNeeded == value)
                return;
            _redrawNeeded = value;
            OnPropertyChanged(nameof(RedrawNeeded));
        }
    }

    //
    // =================================================
    /// <summary>
    ///     Lambda that is used for refreshing the tile.
    /// </summary>
    [JsonIgnore]
    public Func<NorrorelDashboardTile, Task> Refresh
    {
        get => _refresh;
        set
        {
            if (Equals(_refresh, value))
                return;
            _refresh = value;
            OnPropertyChanged(nameof(Refresh));
        }
    }


    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    ///     Raises <see cref="PropertyChanged" /> for the given property.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        // The handler is copied before the call, so a listener that unsubscribes concurrently
        // cannot cause a null call.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

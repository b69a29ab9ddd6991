/*
 * Holds one table's exclusion settings as a blob value keyed by the table name: a nullable
 * excluded flag and a list of column names. Each setter returns early on an unchanged value and
 * otherwise raises a change notification. Table also notifies DomainKey because the key is built
 * from it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.SyncTenants
{
  public class Exclusion :BlobValue
  {
    #region Fields

    private string _table;
    private bool? _isExcluded;
    private List<string> _excludeColumns;

    #endregion

    #region Properties

    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Table);

    [DatabaseField]
    [DomainKeyField(1)]
    [JsonProperty]
    public string Table
    {
      get { return _table; }
      set
      {
        // string.Equals here is ordinal and case-sensitive, so changing only the casing of the
        // name counts as a change and re-keys the entry.
        if (string.Equals(_table, value)) return;
        _table = value;
        NotifyOfPropertyChange("DomainKey");
        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [JsonProperty]
    public bool? IsExcluded
    {
      get { return _isExcluded; }
      set
      {
        if (_isExcluded == value) return;
        _isExcluded = value;
        NotifyOfPropertyChange();
      }
    }

    [DatabaseField]
    [JsonProperty]
    public List<string> ExcludeColumns
    {
      get { return _excludeColumns; }
      set
      {
        // For a List this is reference equality, so adding to or removing from the existing list
        // raises no notification.
        if (Equals(_excludeColumns, value)) return;
        _excludeColumns = value;
        NotifyOfPropertyChange();
      }
    }

    #endregion
  }
}

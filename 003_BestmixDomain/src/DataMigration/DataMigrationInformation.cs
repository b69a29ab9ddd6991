/*
 * Generic parameter bag for one migration run of a single item type. It holds the items, the item
 * type, lists of ids, switches, prefixes and values, folder ids, and optional site, animal type,
 * price list and unit system ids, plus flags. It has no logic: every member except
 * DataMigrationType is a plain settable property. Every list is null until assigned.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.DataMigration.BX3;

namespace Bestmix.Domain.DataMigration
{
    public class DataMigrationInformation<TDataMigrationItem> : IDataMigrationInformation<TDataMigrationItem> where TDataMigrationItem : IDataMigrationItem
    {
       /// <summary>
       /// Leaves DataMigrationItems null, so callers must assign it before use.
       /// </summary>
       public DataMigrationInformation()
       {
       }

       public DataMigrationInformation(List<TDataMigrationItem> dataMigrationItems)
       {
           // Stores the given list reference itself, so later additions by the caller show up
           // here.
           DataMigrationItems = dataMigrationItems;
       }

       public List<TDataMigrationItem> DataMigrationItems { get; set; }
       /// <summary>
       /// Derived from the generic argument, so it is known even when DataMigrationItems is null or
       /// empty.
       /// </summary>
       public Type DataMigrationType => typeof(TDataMigrationItem);
       public List<int?> Ids { get; set; }
       public List<bool> Switches { get; set; }
       public int? FolderId { get; set; }
       public int? FolderId2 { get; set; }
       public int? FolderId3 { get; set; }
       public int? FolderId4 { get; set; }
       public List<string> Prefixes { get; set; }
       public int EnglishDataLanguageId { get; set; }
       public int? SiteId { get; set; }
       public int? AnimalTypeId { get; set; }
       public int? IngredientPricelistId { get; set; }
       public string MigrationTypeName { get; set; }
       public int? LogMessages { get; set; }
       public bool OnlyNew { get; set; }
       public int? UnitSystemId { get; set; }
       public List<double?> Values { get; set; }
    }
}

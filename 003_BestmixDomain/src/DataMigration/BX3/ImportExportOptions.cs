/*
 * Contracts for migrating items read from an external database: a migration exposes its Type and,
 * in the generic form, a typed item list plus run options such as folders, site, animal type,
 * price list, unit system and an only-new flag. Each item is filled from one data record through
 * ReadData, then carries its code, group code, audit fields, descriptions and domain key. Supplier
 * mappings add contact and representative fields to that item shape.
 */
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainConstants;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainInterfaces;

namespace Bestmix.Domain.DataMigration.BX3;

public interface IDataMigrationInformation
{
    System.Type DataMigrationType { get; }
}

/// <summary>
/// The generic constraint ties each migration to one item type, so DataMigrationItems can only hold
/// items that can read themselves from a data reader.
/// </summary>
public interface IDataMigrationInformation<TDataMigrationItem> : IDataMigrationInformation where TDataMigrationItem : IDataMigrationItem
{
    List<TDataMigrationItem> DataMigrationItems { get; set; }
    List<int?> Ids { get; set; }
    List<bool> Switches { get; set; }
    int? FolderId { get; set; }
    int? FolderId2 { get; set; }
    int? FolderId3 { get; set; }
    int? FolderId4 { get; set; }
    List<string> Prefixes { get; set; }
    int EnglishDataLanguageId { get; set; }
    int? SiteId { get; set; }
    int? AnimalTypeId { get; set; }
    int? IngredientPricelistId { get; set; }
    string? MigrationTypeName { get; set; }
    int? LogMessages { get; set; }
    bool OnlyNew { get; set; }
    int? UnitSystemId { get; set; }       
    List<double?> Values { get; set; }
}


/// <summary>
/// Every item is also a mapping master, so any item can be populated by ReadData before its
/// properties are used.
/// </summary>
public interface IDataMigrationItem : IDataMigrationMappingMaster
{
    long Id { get; set; }
    string Code { get; set; }
    string? CreatedBy { get; set; }
    DateTime CreatedOn { get; set; }
    string? ModifiedBy { get; set; }
    DateTime ModifiedOn { get; set; }
    string GroupCode { get; set; }
    List<BX3Description> Descriptions { get; set; }
    string DomainKey { get; set; }
}

public interface IDataMigrationMappingMaster
{
    /// <summary>
    /// Fills the object from the reader's current record; the caller moves the reader forward
    /// between calls.
    /// </summary>
    void ReadData(System.Data.IDataReader reader);
}

public interface ISupplierMapping : IDataMigrationItem, IDataMigrationMappingMaster
{
    /// <summary>
    /// SupplierCode is get-only while every contact field is settable, so an implementation has to
    /// supply the code itself.
    /// </summary>
    string SupplierCode { get; }
    string Email { get; set; }
    string Address1 { get; set; }
    string Address2 { get; set; }
    string Address3 { get; set; }
    string Address4 { get; set; }
    string PhoneNumber { get; set; }
    string MobilePhoneNumber { get; set; }
    string Website { get; set; }
    string RepresentativePhoneNumber { get; set; }
    string RepresentativeEmail { get; set; }
    string RepresentativeName { get; set; }
}

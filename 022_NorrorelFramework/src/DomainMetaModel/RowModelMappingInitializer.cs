/*
 * Registers row model types and checks them against domain objects at startup. It scans the
 * exported types of the given type's assembly for concrete IFullRowModel classes and creates one
 * instance of each. Each instance's DomainType records the row model type. It then runs
 * NorrorelDomainType.ValidateRowModelMapping and its own check that every writable database-entity
 * property backing a domain database field has a same-named property on the row model. Any
 * mismatch throws a NorrorelException, so startup stops on the first inconsistency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.BlobAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.DomainMetaModel
{
    public static class RowModelMappingInitializer
    {
        public static void InitializeForCommonRowModelType(Type typeOfCommonRowModel)
        {
            // Only exported, non-interface, non-abstract implementors are taken, so each can be
            // instantiated.
            foreach (var rowModelType in typeOfCommonRowModel.Assembly.ExportedTypes.Where(t => t.Is<IFullRowModel>() && !t.IsInterface && !t.IsAbstract).ToList())
            {
                // The instance is needed only to read DomainType, which links the row model type
                // to its domain type.
                var rowModel = VerifyObjectInstantiaton(rowModelType);
                rowModel.DomainType.SetRowModelType(rowModelType);
            }
            // Validation runs after all row models are registered, so both checks see the complete
            // RowModelTypeMapper.
            NorrorelDomainType.ValidateRowModelMapping();
            ValidateRowModelToDomainObjectMapping();
        }

        private static IFullRowModel VerifyObjectInstantiaton(Type rowModelType)
        {
            try
            {
                // Activator.CreateInstance needs a parameterless constructor. It throws when none
                // exists, and a throwing constructor surfaces here too.
                return Activator.CreateInstance(rowModelType) as IFullRowModel;
            }
            catch(Exception e)
            {
                // The original exception message is kept and the likely cause is appended. The
                // inner exception itself is not passed on.
                throw new NorrorelException(NorrorelExceptionCode.DomainException,
                    e.Message + $" ({rowModelType.Name} should have a default constructor ?)");
            }
        }
       
        private static void ValidateRowModelToDomainObjectMapping()
        {
            // First pass: every registered domain type must name a DomainObjectType, and that type
            // must be a key in DomainTypeMapper.
            foreach (var domain in NorrorelDomainType.RowModelTypeMapper.Values)
            {
                if (domain.DomainObjectType == null)
                {
                    throw new NorrorelException(NorrorelExceptionCode.Enums, $"No DomainType linked to DomainType {domain.RowModelType.Name} ");
                }
                if (!NorrorelDomainType.DomainTypeMapper.ContainsKey(domain.DomainObjectType))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Enums, $"No DomainType mapping found for {domain.RowModelType.Name} ");
                }
            }

            // Second pass: database-field properties of the domain object, minus those marked
            // RowModelIgnore, are mapped to entity column names. Each writable entity property in
            // that set must exist by name on the row model. Read-only entity properties and entity
            // properties outside the set are not checked.
            foreach (var rowModelType in NorrorelDomainType.RowModelTypeMapper.Keys)
            {
                var domainType = NorrorelDomainType.RowModelTypeMapper[rowModelType];
                var databaseFieldPropertyNames = domainType.DomainObjectType.GetPropertiesWithAttribute<DatabaseFieldAttribute>().Keys;
                var modelIgnoreFieldPropertyNames = domainType.DomainObjectType.GetPropertiesWithAttribute<RowModelIgnoreAttribute>().Keys;
                var rowModelPropsToCheck = MapDomainToDatabaseFields(databaseFieldPropertyNames.Except(modelIgnoreFieldPropertyNames), domainType);
                foreach (var entRowProp in domainType.DatabaseEntityType.GetProperties())
                {
                    var rowModelProp = rowModelType.GetProperty(entRowProp.Name);
                    if (rowModelPropsToCheck.Contains(entRowProp.Name) && rowModelProp == null && entRowProp.SetMethod != null)
                    {
                        throw new NorrorelException(NorrorelExceptionCode.DomainException, $"Property {domainType.Name}.{entRowProp.Name} doesn't have a mapped property in {rowModelType.Name}! Did you forget to update the entity(Db)RowModel?");
                    }
                }
            }
        }
            
        /// <summary>
        /// Replaces each domain field name with the DatabaseJsonFieldName of a ConvertedJsonField
        /// attribute on the same-named entity property, or keeps it unchanged. Example: "Settings"
        /// with DatabaseJsonFieldName "SettingsJson" maps to "SettingsJson". A null domainFields
        /// gives an empty set.
        /// </summary>
        private static HashSet<string> MapDomainToDatabaseFields(IEnumerable<string> domainFields, NorrorelDomainType domainType)
        {
            var convertedFields = domainType.DatabaseEntityType.GetPropertiesWithAttribute<ConvertedJsonFieldAttribute>();
            var convertedPropertyNames = new HashSet<string>();
            foreach (var databasePropertyName  in domainFields ?? new List<string>())
            {
                var convertedField = convertedFields.GetValueForKey(databasePropertyName);
                // Single throws if the entity property carries more than one ConvertedJsonField
                // attribute. The HashSet collapses duplicate names.
                convertedPropertyNames.Add(convertedField?.Single().DatabaseJsonFieldName ?? databasePropertyName);
            }

            return convertedPropertyNames;
        }
    }
}

/*
 * Collects field validation errors for an entity and keeps at most one entry per field name when
 * errors are added through AddError. A later error for the same field replaces the earlier one in
 * place. The entity-based overloads use reflection to find the field's FieldToken label. When the
 * field is a foreign-key id, they also record the same error under the referenced object's
 * property. GetUniqueErrors then reduces the list for display, and lookup by domain key is
 * refused.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.DomainObjects
{
    public sealed class NorrorelFieldErrors : OverwritableCollection<NorrorelFieldError>
    {
        public void AddErrors(NorrorelFieldErrors fieldErrors)
        {
            foreach (var error in fieldErrors)
            {
                // Re-adds each error through the field-name overload, so entries already present
                // for the same field are replaced rather than duplicated.
                AddError(error.FieldName, error.FieldToken, error.Error);
            }
        }

        public void AddError(object entity, string fieldName, NorrorelTranslateToken error)
        {
            AddError(entity, fieldName, new TokenWithParameters(error));
        }

        public void AddError(object entity, string fieldName, TokenWithParameters error)
        {
            var token = GetFieldTokenName(entity, fieldName);
            AddError(fieldName, token, error);

            // A foreign-key id field also gets the error on its referenced object property.
            // GetUniqueErrors later drops the id entry and keeps the object one.
            var fkAttribute = entity.GetType().GetProperty(fieldName)?.GetCustomAttribute<ForeignKeyIdAttribute>();
            if (fkAttribute != null)
            {
                AddError(entity, fkAttribute.ForeignObjectPropertyName, error);
            }
        }

        private static string GetFieldTokenName(object entity, string fieldName)
        {
            PropertyInfo fieldInfo;
            // A dotted path such as "Customer.Address.City" resolves Customer on the entity, then
            // walks Address. City is then looked up on the last type reached. If any step along
            // the walk is missing, the walk ends with null.
            if (fieldName.Contains('.'))
            {
                var tree = fieldName.Split('.');
                var counter = 1;
                var treeType = entity.GetType().GetProperty(tree[0]).PropertyType;
                while (treeType != null && counter < tree.Length - 1)
                {
                    treeType = treeType.GetProperty(tree[counter++])?.PropertyType;
                }
                fieldInfo = treeType?.GetProperty(tree[tree.Length - 1]);
            }
            else
            {
                fieldInfo = entity.GetType().GetProperty(fieldName);
            }
            // Falls back to the raw field name when the property is not found or has no FieldToken
            // attribute.
            return fieldInfo?.GetCustomAttribute<FieldTokenAttribute>()?.FieldToken.Name ?? fieldName;
        }

        public void AddError(string fieldName, string fieldToken, NorrorelTranslateToken error)
        {
            AddError(fieldName, fieldToken, new TokenWithParameters(error));
        }

        public void AddError(string fieldName, string fieldToken, TokenWithParameters error)
        {
            // Errors without a token, or with a blank one, are silently dropped.
            if (string.IsNullOrWhiteSpace(error?.Token)) return;
            // The position is captured so a replacement keeps the original ordering of the errors.
            var searchResult = this.Select((x, i) => new { Index = i, Error = x }).FirstOrDefault(x => x.Error.FieldName == fieldName);

            var newFieldError = new NorrorelFieldError(fieldName, fieldToken, error);

            if (searchResult == null)
            {
                Add(newFieldError);
            }
            else
            {
                SetItem(searchResult.Index, newFieldError);
            }
        }

        public void RemoveError(string field)
        {
            var removeItem = this.FirstOrDefault(x => x.FieldName == field);
            Remove(removeItem);

        }

        public TokenWithParameters GetError(string field)
        {
            return this.FirstOrDefault(x => x.FieldName == field)?.Error;
        }

        public NorrorelFieldErrors GetUniqueErrors(object entity)
        {
            var fieldErrors = new NorrorelFieldErrors();
            var domainTypeInfo = NorrorelMetaModel.GetClassInfo(entity.GetType());
            if (domainTypeInfo == null)
            {
                // Without class metadata, foreign-key fields cannot be identified, so this
                // collection itself is returned unfiltered rather than a copy.
                return this;
            }
            foreach (var fieldError in this)
            {
                //only show max once per error
                if (fieldErrors.Any(x => x.FieldToken == fieldError.FieldToken))
                    continue;

                // Only the first error for each field token is kept. Foreign-key id fields are
                // skipped because AddError has already mirrored their error onto the referenced
                // object's property.
                var fieldInfo = domainTypeInfo.GetFieldInfo(fieldError.FieldName);
                //foreign keys are to be displayed with not key id but the referenced object name.
                if (fieldInfo != null && fieldInfo.IsForeignKey)
                {
                    continue;
                }
                fieldErrors.Add(fieldError);
            }
            return fieldErrors;
        }

        public bool HasErrors()
        {
            return this.Any();
        }

        public bool HasError(string field)
        {
            return this.Any(x => x.FieldName == field);
        }

        public bool HasErrors(IEnumerable<string> fields)
        {
            // The fields sequence is enumerated once for each stored error until a match is found.
            return this.Any(x => fields.Contains(x.FieldName));
        }

        public override NorrorelFieldError GetByDomainKey(string domainKey)
        {
            // Errors are kept one per field name, not looked up by domain key, so this lookup
            // always throws.
            throw new NorrorelException(NorrorelExceptionCode.NoCode, "This is not supported");
        }
    }
}

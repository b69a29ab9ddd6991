/*
 * Builds the validation rules for Lot entities on top of the framework's default rules. Both
 * constructors add the ProductMasterId check and register the same date, packaging-size and
 * visual-field synchronization pairs. The template constructor also reads the template's
 * user-mandatory intermediate-screen settings and gives AvailableQuantity its own rule. It then
 * links the subtype's material property to LinkedMaterialId and finally turns the remaining
 * mandatory settings into required rules through AddRequiredByTemplateRules.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Business.Validators
{
    public class LotValidator : Validator<Lot>
    {
        public LotValidator(ICanExecuteApiFunction canExecuteApiFunction, LotTemplate template)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddRule(x => x.ProductMasterId, ValidateProductMasterId);

            // Materialized as a List so the AvailableQuantity entry can be removed before the
            // remaining settings become generic required rules.
            var requiredFormPropSetting = template.TemplateSettings.IntermediateScreenSettings.Where(x => x.IsUserMandatory).ToList();
            FormPropertySetting availableQuantityRule = requiredFormPropSetting.FirstOrDefault(x => x.PropertyName == LotFormFieldKey.AvailableQuantity.Name);
            if (availableQuantityRule != null)
            {
                // Removing the entry keeps AddRequiredByTemplateRules from adding a generic
                // required rule for AvailableQuantity as well; the custom rule treats zero as
                // missing instead.
                requiredFormPropSetting.Remove(availableQuantityRule);
                AddRule(x => x.AvailableQuantity, ValidateAvailableQuantity);
            }

            AddSynchronizationForVisualFields();

            // Only the two known subtype names link a navigation property to LinkedMaterialId; any
            // other subtype name registers no such pair.
            switch (template.DomainSubTypeName)
            {
                case "IngredientLot":
                    AddSynchronization(x => x.Ingredient, x => x.LinkedMaterialId);
                    break;
                case "ProductLot":
                    AddSynchronization(x => x.Product, x => x.LinkedMaterialId);
                    break;
            }

            AddSynchronization(x => x.AveragePackagingWeight, x => x.VisualPackagingSize);
            AddSynchronization(x => x.IntakeDate, x => x.IntakeDateLocal);
            AddSynchronization(x => x.Available, x => x.AvailableDateLocal);
            AddSynchronization(x => x.ShelflifeDate, x => x.ShelflifeDateLocal);

            // Runs last so it sees the list after AvailableQuantity has been taken out.
            AddRequiredByTemplateRules(requiredFormPropSetting);
        }

        /// <summary>
        /// Without a template, no mandatory-field rules, no AvailableQuantity rule and no
        /// subtype-specific LinkedMaterialId pairing are registered.
        /// </summary>
        public LotValidator(ICanExecuteApiFunction canExecuteApiFunction)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddRule(x => x.ProductMasterId, ValidateProductMasterId);

            AddSynchronizationForVisualFields();
            AddSynchronization(x => x.AveragePackagingWeight, x => x.VisualPackagingSize);
            AddSynchronization(x => x.IntakeDate, x => x.IntakeDateLocal);
            AddSynchronization(x => x.Available, x => x.AvailableDateLocal);
            AddSynchronization(x => x.ShelflifeDate, x => x.ShelflifeDateLocal);
        }

        /// <summary>
        /// A quantity of exactly zero counts as not filled in and yields RequiredValue; any other
        /// value, such as 5, passes.
        /// </summary>
        private TokenWithParameters ValidateAvailableQuantity(Lot entity)
        {
            if (entity.AvailableQuantity == 0)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

        /// <summary>
        /// ProductMasterId is only required when the lot is linked to a product; for any other
        /// linked material type the rule passes.
        /// </summary>
        private TokenWithParameters ValidateProductMasterId(Lot entity)
        {
            if (entity.LinkedMaterialTypeName == BestmixDomainType.Product.Name)
            {
                if (!entity.ProductMasterId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }
            return null;
        }

        /// <summary>
        /// Maps each mandatory form setting to the property it represents and adds a required rule;
        /// ToDictionary throws if two Lot foreign keys share a navigation property name.
        /// </summary>
        public void AddRequiredByTemplateRules(List<FormPropertySetting> requiredFormPropSetting)
        {
            // Form field keys store the FK via its navigation property name (e.g. "Ingredient",
            // "WarehouseLocation"); the required rule is added on the underlying id field instead.
            var foreignKeyIdByNavProperty = NorrorelMetaModel.GetClassInfo(BestmixDomainType.Lot)
                .GetRegularForeignKeys()
                .Concat(NorrorelMetaModel.GetClassInfo(BestmixDomainType.Lot).GetVariableForeignKeys())
                .ToDictionary(fk => fk.ForeignObjectPropertyName, fk => fk.FieldName);

            foreach (var requiredFormProp in requiredFormPropSetting)
            {
                // Setting names that match no LotFormFieldKey are skipped and get no rule.
                LotFormFieldKey requiredFormFieldKey = LotFormFieldKey.GetByName(requiredFormProp.PropertyName);
                if (requiredFormFieldKey != null)
                {
                    string validatedPropertyName = requiredFormFieldKey.RepresentsProperty.PropertyName;
                    // A navigation property is swapped for its foreign key field name; plain
                    // properties keep their own name and are validated directly.
                    if (foreignKeyIdByNavProperty.TryGetValue(validatedPropertyName, out string underlyingFkId))
                    {
                        validatedPropertyName = underlyingFkId;
                    }
                    AddRequiredRule(validatedPropertyName);
                }
            }
        }
    }
}

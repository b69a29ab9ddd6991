/*
 * Rewrites user-facing wording at runtime so that label terms read as product specification and
 * animal type terms read as product group. Replace is the only public entry point: it checks the
 * permission set stored at construction and runs the label pass when IsProductSpecification is
 * true and the animal-type pass when the Food feature is present, or both when both hold. Each
 * pass copies translated text and tooltips from replacement tokens into target tokens, repoints
 * TranslateToken on members reached through type names, and renames matching report property names
 * in the meta model. All of these objects are shared, so every later reader sees the new wording,
 * not just this helper.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Has no state besides the permission set, so the only thing it does is apply the rewrites
    /// when Replace is called.
    /// </summary>
    public class ReplaceLabelsAndImagesHelper
    {
        /// <summary>
        /// Read only inside Replace and the label pass; it decides which rewrite passes run and
        /// which batch-processing token is chosen.
        /// </summary>
        private readonly PermissionSet _permissions;

        /// <summary>
        /// Stores the permission set and changes nothing yet. A null argument is accepted here but
        /// makes Replace throw a NullReferenceException when it reads _permissions.
        /// </summary>
        public ReplaceLabelsAndImagesHelper(PermissionSet permission)
        {
            _permissions = permission;
        }

        /// <summary>
        /// The two checks are independent, not if/else, so a product-specification user with the
        /// Food feature gets both passes, and a user with neither gets no changes.
        /// </summary>
        public void Replace()
        {
            // Product specification mode renames every label-related token, enum caption and
            // report property in one pass; see ReplaceLabelWithProductDefinition.
            if (_permissions.IsProductSpecification())
            {
                ReplaceLabelWithProductDefinition();
            }
            // The Food feature alone triggers the animal-type rename, whatever the product
            // specification setting.
            if (_permissions.HasFeature(BestmixFeature.Food))
            {
                ReplaceAnimalTypeWithProductGroup();
            }
        }

        /// <summary>
        /// Uses two mechanisms. ReplaceTokenValues overwrites the text inside an existing token, so
        /// every screen that shares that token changes. Assigning TranslateToken points one member
        /// at a different token, so only that member changes and the old token keeps its text for
        /// other users.
        /// </summary>
        private void ReplaceLabelWithProductDefinition()
        {
            // Covers both the singular and plural captions of the label definition domain type,
            // before the individual label-definition tokens below.
            ReplaceDomainTypeTokenValues(BestmixDomainType.LabelDefinition, BestmixToken.UiLabel_ProductSpecificationDefinition, BestmixToken.UiLabel_ProductSpecificationDefinitions);
            ReplaceTokenValues(BestmixToken.Navigation_All_LabelDefinitions, BestmixToken.Navigation_All_ProductSpecificationDefinition);
            // Each ReplaceTokenValues call copies text as it is at that moment; if a replacement
            // token gets new text afterwards, the target keeps the old copy.
            ReplaceTokenValues(BestmixToken.UiLabel_LabelDefinition, BestmixToken.UiLabel_ProductSpecificationDefinition);
            ReplaceTokenValues(BestmixToken.UiLabel_LabelDataSource, BestmixToken.UiLabel_ProductSpecificationDataSource);

            // Same pattern for the label domain type itself, then the label equation sub type, so
            // that type names in lists and headers also read as product specification.
            ReplaceDomainTypeTokenValues(BestmixDomainType.Label, BestmixToken.UiLabel_ProductSpecification, BestmixToken.UiLabel_ProductSpecifications);
            // The singular replacement here is UiLabel_ProductSpecfication, not the
            // UiLabel_ProductSpecification token used on the line above, so the two captions come
            // from different tokens.
            ReplaceDomainSubTypeTokenValues(BestmixEquationType.LabelEquation, BestmixToken.UiLabel_ProductSpecfication, BestmixToken.UiLabel_ProductSpecifications);
            ReplaceTokenValues(BestmixToken.Navigation_All_Labels, BestmixToken.Navigation_All_ProductSpecifications);
            ReplaceTokenValues(BestmixToken.UiLabel_Label, BestmixToken.UiLabel_ProductSpecification);
            ReplaceTokenValues(BestmixToken.Button_LabelPreview, BestmixToken.Button_ProductSpecificationPreview);
            ReplaceTokenValues(BestmixToken.Button_LoadLabelLayout, BestmixToken.Button_LoadProductSpecificationLayout);

            // Several different targets can take the same replacement. Button_CreateLabel here and
            // Button_CreateRecipeLabel below both end up showing the text of
            // Field_RecipeSpecification.
            ReplaceTokenValues(BestmixToken.Button_CreateLabel, BestmixToken.Field_RecipeSpecification);
            ReplaceTokenValues(BestmixToken.Navigation_RecipeLabels, BestmixToken.Navigation_RecipeSpecifications);
            ReplaceTokenValues(BestmixToken.UILabel_RecipeLabelPreview, BestmixToken.UILabel_RecipeSpecificationPreview);
            ReplaceTokenValues(BestmixToken.MsgBox_DeleteRecipeLabels, BestmixToken.MsgBox_DeleteRecipeSpecifications);
            ReplaceTokenValues(BestmixToken.MsgBox_DeleteRecipeLabelsTitle, BestmixToken.MsgBox_DeleteRecipeSpecificationsTitle);
            // This block covers the recipe-label messages, including error texts for missing
            // permissions, composition not at 100 percent, blocked materials and multiple
            // sub-recipe versions. Each one is mapped one-to-one to its recipe-specification
            // counterpart.
            ReplaceTokenValues(BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseNoPermissionOnProductMaster, BestmixToken.ErrMsg_CannotCreateRecipeSpecificationsBecauseNoPermissionOnProductMaster);
            ReplaceTokenValues(BestmixToken.MsgBox_CannotGenerateRecipeLabelsBecauseLoopWasDetectedDueToProductSource, BestmixToken.MsgBox_CannotGenerateRecipeSpecificationsBecauseLoopWasDetectedDueToProductSource);
            ReplaceTokenValues(BestmixToken.ErrMsg_CannotCreateRecipeLabelsViewMode, BestmixToken.ErrMsg_CannotCreateRecipeSpecificationsViewMode);
            ReplaceTokenValues(BestmixToken.ErrMsg_CannotCreateRecipeLabelsTheCompositionNot100Percent, BestmixToken.ErrMsg_CannotCreateRecipeSpecificationsTheCompositionNot100Percent);
            ReplaceTokenValues(BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseNoDeclarationSettingsAreSelected, BestmixToken.ErrMsg_CannotCreateRecipeSpecificationsBecauseNoDeclarationSettingsAreSelected);
            ReplaceTokenValues(BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseNoPermissionOnRecipesProductsInComposition, BestmixToken.ErrMsg_CannotCreateRecipeSpecificationsBecauseNoPermissionOnRecipesProductsInComposition);
            ReplaceTokenValues(BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseBlockedMaterialsInComposition, BestmixToken.ErrMsg_CannotCreateRecipeSpecificationsBecauseBlockedMaterialsInComposition);
            ReplaceTokenValues(BestmixToken.ErrMsg_CannotCreateRecipeLabelsMultipleVersionsSameSubRecipe, BestmixToken.ErrMsg_CannotCreateRecipeSpecificationsMultipleVersionsSameSubRecipe);
            ReplaceTokenValues(BestmixToken.Button_CreateRecipeLabel, BestmixToken.Field_RecipeSpecification);
            ReplaceTokenValues(BestmixToken.Field_RecipeLabel, BestmixToken.Field_RecipeSpecification);
            ReplaceTokenValues(BestmixToken.ErrMsg_CreateRecipeLabelsMinimalOptimizationStatusNotMet, BestmixToken.ErrMsg_CreateRecipeSpecificationsMinimalOptimizationStatusNotMet);
            ReplaceTokenValues(BestmixToken.UiLabel_CreateRecipeLabelFor, BestmixToken.UiLabel_RecipeSpecificationFor);
            ReplaceTokenValues(BestmixToken.UiLabel_RecipeLabelFor, BestmixToken.UiLabel_RecipeSpecificationFor);
            ReplaceTokenValues(BestmixToken.ErrMsg_MissingStatusSetting_CannotCreateLabel, BestmixToken.ErrMsg_MissingStatusSetting_CannotCreateRecipeSpecification);

            // Product-level label tokens, as opposed to the recipe-level ones above.
            ReplaceTokenValues(BestmixToken.Field_LabelDefinition, BestmixToken.Field_ProductSpecificationDefinition);
            ReplaceTokenValues(BestmixToken.ErrMsg_CreateLabelsMissingDeclarationSelections, BestmixToken.ErrMsg_CreateProductSpecificationsMissingDeclarationSelections);
            ReplaceTokenValues(BestmixToken.UiLabel_CreateLabelFor, BestmixToken.UiLabel_ProductSpecificationFor);
            ReplaceTokenValues(BestmixToken.UiLabel_LabelFor, BestmixToken.UiLabel_ProductSpecificationFor);
            ReplaceTokenValues(BestmixToken.ErrMsg_CannotCreateLabelsBecauseNoDeclarationSettingsAreSelectedInTheRecipe, BestmixToken.ErrMsg_CannotCreateProductSpecificationsBecauseNoDeclarationSettingsAreSelected);
            ReplaceTokenValues(BestmixToken.Field_SendLabelsProductsAfterCreation, BestmixToken.Field_SendProductSpecificationsProductsAfterCreation);
            ReplaceTokenValues(BestmixToken.MsgBox_SendLabelsProductsAfterCreationMessage, BestmixToken.MsgBox_SendProductSpecificationsProductsAfterCreationMessage);
            // The create-product-label button takes the text of UiLabel_ProductSpecfication, the
            // same token used for the label equation sub type.
            ReplaceTokenValues(BestmixToken.Button_CreateProductLabel, BestmixToken.UiLabel_ProductSpecfication);

            // These three animal-type removal messages switch to product-group wording in the
            // product specification pass. They therefore change even when the Food feature is
            // absent and ReplaceAnimalTypeWithProductGroup does not run.
            ReplaceTokenValues(BestmixToken.MsgBox_RemoveSelectedAnimalTypes, BestmixToken.MsgBox_RemoveSelectedProductGroups);
            ReplaceTokenValues(BestmixToken.MsgBox_RemoveSelectedAnimalTypesTitle, BestmixToken.MsgBox_RemoveSelectedProductGroupsTitle);
            ReplaceTokenValues(BestmixToken.UiLabel_RemoveAnimalTypes, BestmixToken.UiLabel_RemoveProductGroups);
            ReplaceTokenValues(BestmixToken.Button_AssignLabelSelection, BestmixToken.Button_AssignProductSpecification);
            ReplaceTokenValues(BestmixToken.UiLabel_DefaultLabelSelection, BestmixToken.UiLabel_DefaultProductSpecificationSelection);
            ReplaceTokenValues(BestmixToken.UiLabel_AddDefaultLabelSelection, BestmixToken.UiLabel_AddDefaultProductSpecificationSelection);
            ReplaceTokenValues(BestmixToken.UiLabel_AddLabelSelection, BestmixToken.UiLabel_AddProductSpecificationSelection);
            ReplaceTokenValues(BestmixToken.UiLabel_LabelSelection, BestmixToken.UiLabel_ProductSpecificationSelection);
            // Navigation_Labels maps to the shorter Navigation_Specifications rather than a
            // ProductSpecification token.
            ReplaceTokenValues(BestmixToken.Navigation_Labels, BestmixToken.Navigation_Specifications);
            ReplaceTokenValues(BestmixToken.Field_LabelLanguage, BestmixToken.Field_ProductSpecificationLanguage);

            // From here on, members reached through their type names get a different
            // TranslateToken reference. Text is not copied, so the tokens they pointed at before
            // keep their label wording for anything else that uses them.
            PostProcessingAction.GenerateLabels.TranslateToken = BestmixToken.UiLabel_GenerateProductSpecifications;
            LayoutComponentUseFontFrom.LabelDefinition.TranslateToken = BestmixToken.UiLabel_ProductSpecificationDefinition;
            BestmixCommunicationRouteType.Labels.TranslateToken = BestmixToken.UiLabel_ProductSpecifications;
            BestmixCommunicationRouteType.ProductsAndLabels.TranslateToken = BestmixToken.UiLabel_ProductsAndProductSpecifications;
            BestmixGhsLayoutComponentType.LabelStatement.TranslateToken = BestmixToken.UILabel_ProductSpecStatement;
            BestmixGhsLayoutComponentType.LabelStatementsIngredient.TranslateToken = BestmixToken.UILabel_ProductSpecStatementsPerIngredient;
            ExportDefinitionItemType.Label.TranslateToken = BestmixToken.UiLabel_ProductSpecification;
            // Function permission captions for creating labels on recipes and products are renamed
            // so that permission lists match the renamed buttons.
            BestmixFunctionPermission.RecipeFunction_CreateLabel.TranslateToken = BestmixToken.UiLabel_ButtonCreateRecipeSpecification;
            BestmixProductLabelAction.GenerateLabel.TranslateToken = BestmixToken.UiLabel_GenerateProductSpecification;
            BestmixProductLabelAction.UseRecipeLabel.TranslateToken = BestmixToken.UiLabel_UseRecipeSpecification;
            StatusSettingAction.CreateLabel.TranslateToken = BestmixToken.Button_CreateRecipeSpecification;
            BestmixFunctionPermission.RecipeFunction_CreateLabelEditListOfIngredients.TranslateToken = BestmixToken.Button_CreateRecipeSpecification_EditListOfIngredients;
            BestmixFunctionPermission.ProductFunction_CreateLabel.TranslateToken = BestmixToken.UiLabel_ButtonCreateProductSpecification;
            BestmixFunctionPermission.ProductFunction_CreateLabelEditListOfIngredients.TranslateToken = BestmixToken.Button_CreateProductSpecification_EditListOfIngredients;
            BestmixFunctionPermission.RecipeFunction_BpAssignLabelSelections.TranslateToken = BestmixToken.UiLabel_ButtonAssignProductSpecificationSelections;
            // The assignment runs only when the composed configuration type implements
            // IHasTranslateToken. Otherwise the pattern match fails and this caption is left
            // unchanged.
            if (BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections is IHasTranslateToken batchProcessingProperty)
            {
                // Chooses between the product-specification and label wording using the same
                // permission check that Replace uses to enter this method.
                if (_permissions.IsProductSpecification())
                    batchProcessingProperty.TranslateToken = BestmixToken.UiLabel_BatchProcessingAssignProductSpecificationSelections;
                else
                    batchProcessingProperty.TranslateToken = BestmixToken.UiLabel_BatchProcessingAssignLabelSelections;

            }
            // The navigation category for label management is the last token switched before the
            // report property names are renamed.
            BestmixDomainNavigationCategory.LabelManagement.TranslateToken = BestmixToken.Navigation_ProductSpecificationManagement;
            //Replace report properties
            ReplaceReportProperty("Label definition", "Product specification definition");
        }

        /// <summary>
        /// Same three mechanisms as the label pass, applied to animal type: domain type captions,
        /// TranslateToken reassignment on many enum-like members, and text copies. Afterwards it
        /// renames the "Animal type" report property and redirects the AnimalType image.
        /// </summary>
        private void ReplaceAnimalTypeWithProductGroup()
        {
            // Replaces the singular and plural captions of the animal type domain type with the
            // product group tokens.
            ReplaceDomainTypeTokenValues(BestmixDomainType.AnimalType, BestmixToken.UiLabel_ProductGroup, BestmixToken.UiLabel_ProductGroups);
            BestmixApplicationSettingKey.SustellAnimalTypeCrossReference.TranslateToken = BestmixToken.UiLabel_SustellProductGroupCrossReference;
            BestmixCrossReferenceTableType.AnimalTypeCrossReferenceTable.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            BestmixSwingType.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            BestmixTranslationType.AnimalTypes.TranslateToken = BestmixToken.UiLabel_ProductGroups;
            BestmixUserSettingCategory.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            CommunicationRouteSelectionType.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            FormFieldKeys.FormulaFormFieldKey.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            // Project-level form fields get the longer "use nutrient selection of product group"
            // caption instead of the plain product group caption used for the other form fields.
            FormFieldKeys.FormulaProjectFormFieldKey.AnimalType.TranslateToken = BestmixToken.UiLabel_UseNutrientSelectionOfProductGroup;
            FormFieldKeys.ProductMasterFormFieldKey.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            FormFieldKeys.ProductionOrderProjectFormFieldKey.AnimalType.TranslateToken = BestmixToken.UiLabel_UseNutrientSelectionOfProductGroup;
            FormulaTemplateInformationOnTopProperty.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            ProductFormFieldKey.PFF_AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            // The fully qualified names separate the AnimalType members of the product, recipe and
            // shared query property types. All three are pointed at UiLabel_ProductGroup.
            Bestmix.Domain.Dtos.QueryDefinitions.Product.Enums.ProductProperty.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums.RecipeProperty.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums.QueryProperty.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            AuditRecipeGeneralInformationChangeField.AnimalType.TranslateToken = BestmixToken.UiLabel_ProductGroup;
            // The approval role sub type and nutrient selection type take dedicated product-group
            // tokens, not the general UiLabel_ProductGroup.
            BestmixApprovalRoleSubType.AnimalTypeSpecific.TranslateToken = BestmixToken.UiLabel_ProductGroupSpecific;
            BestmixNutrientSelectionType.UseAnimalType.TranslateToken = BestmixToken.UiLabel_UseProductGroup;

            // The text copies from here to the end cover navigation, tooltips, message boxes,
            // fields and copy-nutrients or copy-allergens actions that mention animal type.
            ReplaceTokenValues(BestmixToken.Navigation_All_AnimalTypes, BestmixToken.Navigation_All_ProductGroups);
            // Button_CopyNutrients has no animal-type wording in its name but still takes the
            // product-group text; Button_CopyAllergens below works the same way.
            ReplaceTokenValues(BestmixToken.Button_CopyNutrients, BestmixToken.Button_CopyNutrientsProductGroups);
            ReplaceTokenValues(BestmixToken.Select_AnimalType, BestmixToken.Select_ProductGroup);
            ReplaceTokenValues(BestmixToken.YouNeedToSelect_AnimalType_ToCopyTo, BestmixToken.YouNeedToSelect_ProductGroup_ToCopyTo);
            ReplaceTokenValues(BestmixToken.MsgBox_Recipe_SwingConstraintsInAnimalType, BestmixToken.MsgBox_Recipe_SwingConstraintsInProductGroup);
            ReplaceTokenValues(Bestmix.Domain.TranslateTokens.BestmixToken.Navigation_EnzymeModelPerAnimalType, Bestmix.Domain.TranslateTokens.BestmixToken.Navigation_EnzymeModelPerProductGroup);
            ReplaceTokenValues(BestmixToken.Tooltip_AnimalTypeWillBeAssignedToNewRecipes, BestmixToken.Tooltip_ProductGroupWillBeAssignedToNewRecipes);
            ReplaceTokenValues(BestmixToken.Tooltip_AnimalTypeWillBeAssignedToNewProductsAndRecipes, BestmixToken.Tooltip_ProductGroupWillBeAssignedToNewProductsAndRecipes);
            ReplaceTokenValues(BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedRecipeWillBeUsed, BestmixToken.Tooltip_WhenNotFilledTheProductGroupOfSelectedRecipeWillBeUsed);
            ReplaceTokenValues(BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedRationWillBeUsed, BestmixToken.Tooltip_WhenNotFilledTheProductGroupOfSelectedRationWillBeUsed);
            ReplaceTokenValues(BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedRecipeProjectWillBeUsed, BestmixToken.Tooltip_WhenNotFilledTheProductGroupOfSelectedRecipeProjectWillBeUsed);
            ReplaceTokenValues(BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedRationProjectWillBeUsed, BestmixToken.Tooltip_WhenNotFilledTheProductGroupOfSelectedRationProjectWillBeUsed);
            ReplaceTokenValues(BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedProductWillBeUsed, BestmixToken.Tooltip_WhenNotFilledTheProductGroupOfSelectedProductWillBeUsed);
            ReplaceTokenValues(BestmixToken.UiLabel_ChangeAnimalType, BestmixToken.UiLabel_ChangeProductGroup);
            ReplaceTokenValues(BestmixToken.UiLabel_Equation_AnimalType, BestmixToken.UiLabel_Equation_ProductGroup);
            ReplaceTokenValues(BestmixToken.UiLabel_DataMigration_AnimalTypeSwingInformation, BestmixToken.UiLabel_DataMigration_ProductGroupSwingInformation);
            ReplaceTokenValues(BestmixToken.UILabel_UseNutrientSelectionOfAnimalType, BestmixToken.UiLabel_UseNutrientSelectionOfProductGroup);
            ReplaceTokenValues(BestmixToken.UiLabel_Sustell_AnimalTypeCrossReference, BestmixToken.UiLabel_Sustell_ProductGroupCrossReference);
            ReplaceTokenValues(BestmixToken.UiLabel_CopyNutrientsFromAnimalType, BestmixToken.UiLabel_CopyNutrientsFromProductGroup);
            ReplaceTokenValues(BestmixToken.UiLabel_NeedToSelectAnimalType, BestmixToken.UiLabel_NeedToSelectProductGroup);
            ReplaceTokenValues(BestmixToken.Field_NoAnimalType, BestmixToken.Field_NoProductGroup);
            ReplaceTokenValues(BestmixToken.Field_AnimalType, BestmixToken.Field_ProductGroup);
            ReplaceTokenValues(BestmixToken.Field_Sustell_AnimalTypeCrossReference, BestmixToken.Field_Sustell_ProductGroupCrossReference);
            ReplaceTokenValues(BestmixToken.Field_ApplicationSetting_SustellAnimalTypeCrossReference, BestmixToken.Field_ApplicationSetting_SustellProductGroupCrossReference);
            ReplaceTokenValues(BestmixToken.Button_CopyAllergens, BestmixToken.Button_CopyAllergensFromProductGroup);
            ReplaceTokenValues(BestmixToken.UiLabel_CopyAllergensFromAnimalType, BestmixToken.UiLabel_CopyAllergensFromProductGroup);
            //Replace report properties
            ReplaceReportProperty("Animal type", "Product group");
            //Replace Image
            BestmixImage.AnimalType.ReplaceWith(BestmixImage.ProductGroup);
        }

        /// <summary>
        /// Copies text into the domain type's singular and plural tokens. A domain type whose two
        /// tokens are the same object would end up with the plural text, because the second copy
        /// runs last.
        /// </summary>
        private void ReplaceDomainTypeTokenValues(NorrorelDomainType domainType, NorrorelTranslateToken translateToken, NorrorelTranslateToken pluralTranslateToken)
        {
            ReplaceTokenValues(domainType.TranslateToken, translateToken);
            ReplaceTokenValues(domainType.TranslateTokenPlural, pluralTranslateToken);
        }

        /// <summary>
        /// Same as ReplaceDomainTypeTokenValues, but for a domain sub type such as an equation
        /// type.
        /// </summary>
        private void ReplaceDomainSubTypeTokenValues(NorrorelDomainSubType domainSubType, NorrorelTranslateToken translateToken, NorrorelTranslateToken pluralTranslateToken)
        {
            ReplaceTokenValues(domainSubType.TranslateToken, translateToken);
            ReplaceTokenValues(domainSubType.TranslateTokenPlural, pluralTranslateToken);
        }

        /// <summary>
        /// Copies both the translated value and the tooltip, so hover text matches the new caption.
        /// The target object stays the same, so every holder of a reference to it shows the new
        /// text.
        /// </summary>
        private void ReplaceTokenValues(NorrorelTranslateToken target, NorrorelTranslateToken replacement)
        {
            target.TokenTranslatedValue = replacement.TokenTranslatedValue;
            target.TokenTranslatedTooltip = replacement.TokenTranslatedTooltip;
        }

        /// <summary>
        /// Static because it uses only the meta model, not the permission set. It renames every
        /// report property whose name matches, and does nothing if none match.
        /// </summary>
        private static void ReplaceReportProperty(string target, string replacement)
        {
            // Flattens the field infos of all classes into one sequence and keeps only those
            // marked as report properties. Other fields are not touched even if their
            // ReportPropertyName matches.
            foreach (var metaModelFieldInfo in Norrorel.Framework.DomainMetaModel.NorrorelMetaModel.GetAllClassInfos().SelectMany(x => x.GetAllFieldInfos()).Where(x => x.IsReportProperty))
            {
                // The string == comparison is exact and case-sensitive. For example, "Label
                // definition" matches and becomes "Product specification definition", while "label
                // definition" or "Label definition " with a trailing space stays unchanged.
                if (metaModelFieldInfo.ReportPropertyName == target)
                {
                    metaModelFieldInfo.ReportPropertyName = replacement;
                }
            }
        }
    }
}

/*
 * Builds the flat node lists that make up an equation editor's index tree. The tree has one branch
 * for each kind of object an equation can run on, a reference-list branch, and a catalogue of
 * script functions and keywords. Every public builder returns a new list of EquationIndexTreeNode
 * and links nodes only through HierarchicalId and ParentId. Those ids come from the caller's
 * EquationTreeNodeIdGenerator, so the order of calls on it decides the ids. Select-from-list nodes
 * carry a delegate that builds a single-select grid view model only when invoked, and
 * code-description nodes carry ready-made item lists with script snippets.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.DomainTypes;
using System;
using Bestmix.Domain.Equations.TableParameters;
using Norrorel.Framework.DomainObjectInterfaces;
using Jaldatia.EquationKeywordParser.Constants;

namespace Bestmix.Frontend.ViewModels.Dtos.Equations
{
    /// <summary>
    /// Two id rules run through the class. Container nodes made by CreateRootNode and
    /// CreateChildNode get an id drawn from the generator. Leaf nodes made by
    /// CreateSelectFromListNode and CreateCodeDescriptionNode get parentid + siblingposition. For
    /// example, a parameters container with id 40 gets leaves 41 to 44 for Value, Minimum, Maximum
    /// and Target. Leaf ids stay apart from container ids only while ids drawn from the generator
    /// lie further apart than the largest sibling position used here, which is 13.
    /// </summary>
    public static class EquationTreeNodeBuilder
    {
        /// <summary>
        /// Builds the branch for a recipe or ration project. It holds a root, a parameters
        /// container with four leaves, a table-parameter node at root + 6 and a property node at
        /// root + 7. It draws exactly two ids, the root first and then the parameters container.
        /// allParameters is read right away to fill the table-parameter items, while every grid is
        /// built only when a leaf's delegate runs.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildFormulaProjectSpecificTreeItems(Equation equation, NorrorelDomainType domainType, Type entityDomainObjectType, IEnumerable<IParameter> allParameters, EquationTreeNodeIdGenerator ids)
        {
            var image = domainType.Image;
            var name = domainType.Name;
            // Only RecipeProject is tested, so any other type, including one that is not a project
            // at all, gets the ration wording and the Rations collection in the loop snippet.
            bool isRecipe = entityDomainObjectType.Is<RecipeProject>();
            string isRecipeOrRation = isRecipe ? "Recipes" : "Rations";
            string recipeOrRation = isRecipe ? "Recipe" : "Ration";
            // Each item is built from a code, a label filled with the domain type's token, an
            // image and a snippet prefixed with the domain type's Name; with Name N the Code
            // item's snippet is "N.Code". The Template item always uses the RecipeTemplate image,
            // also for ration projects. For a recipe project the last item has code "Recipes" and
            // snippet "For Each r As Recipe In N.Recipes" followed by "Output(r.Code)" and "Next".
            // ToLower().First() yields 'r' for both Recipe and Ration, so the loop variable is r
            // either way.
            var properties = new List<EquationCodeDescriptionItem>
            {
                new EquationCodeDescriptionItem(@"Code", BestmixToken.UiLabel_Equation_Code.WithParamsToLower(domainType.TranslateToken), image, $"{name}.Code"),
                new EquationCodeDescriptionItem(@"Customer", BestmixToken.UiLabel_Equation_Customer.WithParamsToLower(domainType.TranslateToken), BestmixImage.Customer, $"{name}.Customer"),
                new EquationCodeDescriptionItem(@"Folder", BestmixToken.UiLabel_Equation_Folder.WithParamsToLower(domainType.TranslateToken), NorrorelImage.Folder, $"{name}.Folder"),
                new EquationCodeDescriptionItem(@"AnimalType", BestmixToken.UiLabel_Equation_AnimalType.WithParamsToLower(domainType.TranslateToken), BestmixImage.AnimalType, $"{name}.AnimalType"),
                new EquationCodeDescriptionItem(@"Template", BestmixToken.UiLabel_Equation_Template.WithParamsToLower(domainType.TranslateToken), BestmixImage.RecipeTemplate, $"{name}.Template"),
                new EquationCodeDescriptionItem(@"BatchWeight", BestmixToken.UiLabel_Equation_BatchWeight.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.BatchWeight"),
                new EquationCodeDescriptionItem(isRecipeOrRation, isRecipe ? BestmixToken.UiLabel_Equation_Recipes.WithParamsToLower(domainType.TranslateToken) : BestmixToken.UiLabel_Equation_Rations.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"For Each {recipeOrRation.ToLower().First()} As {recipeOrRation} In {name}.{isRecipeOrRation}\n\t\tOutput({recipeOrRation.ToLower().First()}.Code)\n\tNext")
            };

            var equationTree = new List<EquationIndexTreeNode>();
            // The root id is drawn first, and the parameters container and both code-description
            // nodes below hang from it.
            var id = ids.Next();
            // CreateRootNode leaves ParentId unset, which is what separates this node from the
            // child containers.
            equationTree.Add(CreateRootNode(domainType.TranslateToken, image, id));

            // The parameters container gets its own drawn id rather than a sibling position, so
            // its four leaves are numbered from parametersId and not from the root.
            var parametersId = ids.Next();
            equationTree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Parameters, BestmixImage.Parameter, parametersId, id));
            // The creator is a deferred call: nothing is built when the node is made. Each run
            // builds a new parameter grid whose unit column reads equation's unit system at that
            // time. The doubled braces in the interpolated string leave a literal {0} in the
            // snippet, which this class never fills. With Name N the snippet is N, the Parameters
            // property name and the Value property name joined by dots, followed by ("{0}").
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Value, BestmixImage.Parameter, parametersId, 1, () => CreateEntityFromListSelection<ListParameter>(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Value}(\"{{0}}\")"));
            // Minimum and Maximum use ParameterFilterNumericNoTableNoReport, while Value and
            // Target use ParameterFilterNoTableNoReport. The filter is made anew on each run of
            // the creator.
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Minimum, BestmixImage.Parameter, parametersId, 2, () => CreateEntityFromListSelection<ListParameter>(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Minimum}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Maximum, BestmixImage.Parameter, parametersId, 3, () => CreateEntityFromListSelection<ListParameter>(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Maximum}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Target, BestmixImage.Parameter, parametersId, 4, () => CreateEntityFromListSelection<ListParameter>(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Target}(\"{{0}}\")"));
            // The table-parameter items are computed now from allParameters. Sibling position 6
            // puts the node at id + 6, with positions 1 to 5 unused directly under the root.
            // showImage true keeps the Parameter image on the node.
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_TableParameters, BestmixImage.Parameter, id, 6, BuildTableParametersIntellisense(domainType, allParameters), true));
            // Position 7 gives HierarchicalId id + 7; the properties list built above becomes the
            // node's items as one group.
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_Properties, NorrorelImage.Edit, id, 7, properties, true));

            return equationTree;
        }

        /// <summary>
        /// Builds the reference-list nodes for recipe and ration projects. All of them hang from
        /// ids.ReferenceListRootId at positions 1, 2, 5, 6, then 7 or 8, 10 and 11. Positions 3 and
        /// 4 stay free, and those are where BuildCommonReferenceListTreeItems puts folders and
        /// equations for non-product, non-ingredient types. This method draws no ids, so it relies
        /// on the reference-list root having been set beforehand.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildFormulaProjectReferenceListTreeItems(Type entityDomainObjectType, EquationTreeNodeIdGenerator ids)
        {
            var referenceListTree = new List<EquationIndexTreeNode>();
            // ReferenceListRootId is read, not drawn, so every node of this list is a leaf of that
            // one shared root.
            var referenceListTreeId = ids.ReferenceListRootId;
            // The Sites grid keeps only rows whose Id is greater than -1. The filter and grid
            // context are built inside the lambda, so every run of the creator gets new objects.
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Site.TranslateTokenPlural, BestmixImage.Site, referenceListTreeId, 1, () => CreateEntityFromListSelection(CreateEntityGridContext<ListSite>(UserSettingKey.SelectSingleSite_GridLayout), new NorrorelFilter<ListSite>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Sites.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Customer.TranslateTokenPlural, BestmixImage.Customer, referenceListTreeId, 2, () => CreateEntityFromListSelection(CreateEntityGridContext<ListCustomer>(UserSettingKey.SelectSingleCustomer_GridLayout), new NorrorelFilter<ListCustomer>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Customers.Get(\"{{0}}\")", true));
            // LookupTables and AnimalTypes get no filter, so CreateEntityFromListSelection
            // receives its default null filter.
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.LookupTable.TranslateTokenPlural, NorrorelImage.LookupTable, referenceListTreeId, 5, () => CreateEntityFromListSelection(CreateEntityGridContext<ListLookupTable>(UserSettingKey.SelectSingleLookupTable_GridLayout)), $"LookupTables.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.AnimalType.TranslateTokenPlural, BestmixImage.AnimalType, referenceListTreeId, 6, () => CreateEntityFromListSelection(CreateEntityGridContext<ListAnimalType>(UserSettingKey.SelectSingleAnimalType_GridLayout)), $"AnimalTypes.Get(\"{{0}}\")", true));

            // These five locals stay null unless one of the two branches below matches. Only
            // formulaDomainTypeRecipeOrRation is tested afterwards, and it decides whether the
            // template node is added.
            NorrorelDomainType formulaDomainTypeRecipeOrRation = null;
            NorrorelDomainType formulaDomainTypeRecipeTemplateOrRationTemplate = null;
            NorrorelImage formulaImage = null;
            string formulaWebServiceName = null;
            Func<IViewModelWithSelectedItem> creator = null;

            if (entityDomainObjectType.Is<RecipeProject>())
            {
                // The project-template node is built before the locals are set but added only at
                // the end of the branch. The list order is therefore Sites, Customers,
                // LookupTables, AnimalTypes, project templates, templates, Nutrients.
                var referenceListRecipeProjectTemplateTree = CreateSelectFromListNode(BestmixDomainType.RecipeProjectTemplate.TranslateTokenPlural, BestmixImage.RecipeProjectTemplate, referenceListTreeId, 7, () => CreateEntityFromListSelection(CreateEntityGridContext<ListRecipeProjectTemplate>(UserSettingKey.SelectSingleRecipeProjectTemplate_GridLayout)), $"RecipeProjectTemplates.Get(\"{{0}}\")", true);
                formulaDomainTypeRecipeOrRation = BestmixDomainType.Recipe;
                formulaDomainTypeRecipeTemplateOrRationTemplate = BestmixDomainType.RecipeTemplate;
                formulaImage = BestmixImage.RecipeTemplate;
                formulaWebServiceName = "RecipeTemplates";
                // The creator is stored instead of called, so the RecipeTemplate grid is built
                // only when the template node's delegate runs.
                creator = () => CreateEntityFromListSelection(CreateEntityGridContext<ListRecipeTemplate>(UserSettingKey.SelectSingleRecipeTemplate_GridLayout));
                referenceListTree.Add(referenceListRecipeProjectTemplateTree);
            }
            else if (entityDomainObjectType.Is<RationProject>())
            {
                // Ration project templates take position 8 rather than 7, so recipe and ration
                // project template nodes never share an id.
                var referenceListRationProjectTemplateTree = CreateSelectFromListNode(BestmixDomainType.RationProjectTemplate.TranslateTokenPlural, BestmixImage.RationProjectTemplate, referenceListTreeId, 8, () => CreateEntityFromListSelection(CreateEntityGridContext<ListRationProjectTemplate>(UserSettingKey.SelectSingleRationProjectTemplate_GridLayout)), $"RationProjectTemplates.Get(\"{{0}}\")", true);
                formulaDomainTypeRecipeOrRation = BestmixDomainType.Ration;
                formulaDomainTypeRecipeTemplateOrRationTemplate = BestmixDomainType.RationTemplate;
                formulaImage = BestmixImage.RationTemplate;
                formulaWebServiceName = "RationTemplates";
                creator = () => CreateEntityFromListSelection(CreateEntityGridContext<ListRationTemplate>(UserSettingKey.SelectSingleRationTemplate_GridLayout));
                referenceListTree.Add(referenceListRationProjectTemplateTree);
            }

            // For a type that is neither a RecipeProject nor a RationProject, no template node is
            // added and creator stays null. The list then holds just Sites, Customers,
            // LookupTables, AnimalTypes and Nutrients.
            if (formulaDomainTypeRecipeOrRation is not null)
            {
                var recipeOrRationTemplateTree = CreateSelectFromListNode(formulaDomainTypeRecipeTemplateOrRationTemplate.TranslateTokenPlural, formulaImage, referenceListTreeId, 10, creator, $"{formulaWebServiceName}.Get(\"{{0}}\")", true);
                referenceListTree.Add(recipeOrRationTemplateTree);
            }

            // Nutrients is added last in every case, at position 11.
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Nutrient.TranslateTokenPlural, BestmixImage.Nutrient, referenceListTreeId, 11, () => CreateEntityFromListSelection(CreateEntityGridContext<ListNutrient>(UserSettingKey.SelectSingleNutrient_GridLayout)), $"Nutrients.Get(\"{{0}}\")", true));

            return referenceListTree;
        }

        /// <summary>
        /// Builds the branch for a formula such as a recipe or ration. Ids are drawn in this order:
        /// root, analysis container, one per constraint group, parameters, then allergens for
        /// non-rations and claims plus recipe pricelist for recipes. Moving any of these calls
        /// shifts every later id. The root's id is held in analysisId, and the table-parameter and
        /// property nodes are leaves at positions 1 and 2 under it.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildFormulaSpecificTreeItems(Equation equation, NorrorelDomainType domainType, Type entityDomainObjectType, IEnumerable<IParameter> allParameters, EquationTreeNodeIdGenerator ids)
        {
            var image = domainType.Image;
            var name = domainType.Name;

            // The two flags are independent. A type that is neither a Ration nor a Recipe loses
            // both the ration-only and the recipe-only properties and gets the allergens branch.
            bool isRation = entityDomainObjectType.Is<Ration>();
            bool isRecipe = entityDomainObjectType.Is<Recipe>();
            // The list starts as the full set and is trimmed below by code. ActiveVersion,
            // ValidFrom, ValidTill and AllergenPortionWeight use labels without the domain type's
            // token. The Composition snippet, with Name N, is "For Each m As Material In
            // N.Composition", then "Output(m.IngredientCode)" and "Next".
            var properties = new List<EquationCodeDescriptionItem>
            {
                new EquationCodeDescriptionItem(@"Code", BestmixToken.UiLabel_Equation_Code.WithParamsToLower(domainType.TranslateToken), image, $"{name}.Code"),
                new EquationCodeDescriptionItem(@"Site", BestmixToken.UiLabel_Equation_Site.WithParamsToLower(domainType.TranslateToken), BestmixImage.Site, $"{name}.Site"),
                new EquationCodeDescriptionItem(@"Customer", BestmixToken.UiLabel_Equation_Customer.WithParamsToLower(domainType.TranslateToken), BestmixImage.Customer, $"{name}.Customer"),
                new EquationCodeDescriptionItem(@"Folder", BestmixToken.UiLabel_Equation_Folder.WithParamsToLower(domainType.TranslateToken), NorrorelImage.Folder, $"{name}.Folder"),
                new EquationCodeDescriptionItem(@"AnimalType", BestmixToken.UiLabel_Equation_AnimalType.WithParamsToLower(domainType.TranslateToken), BestmixImage.AnimalType, $"{name}.AnimalType"),
                new EquationCodeDescriptionItem(@"Type", BestmixToken.UiLabel_Equation_FormulaType.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.Type"),
                new EquationCodeDescriptionItem(@"Template", BestmixToken.UiLabel_Equation_Template.WithParamsToLower(domainType.TranslateToken), BestmixImage.RecipeTemplate, $"{name}.Template"),
                new EquationCodeDescriptionItem(@"Price", BestmixToken.UiLabel_Equation_Price.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.Price"),
                new EquationCodeDescriptionItem(@"PricePerRefNutr", BestmixToken.UiLabel_Equation_PricePerRefNutr.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.PricePerRefNutr"),
                new EquationCodeDescriptionItem(@"AddedCost", BestmixToken.UiLabel_Equation_AddedCost.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.AddedCost"),
                new EquationCodeDescriptionItem(@"ProductionCost", BestmixToken.UiLabel_Equation_ProductionCost.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.ProductionCost"),
                new EquationCodeDescriptionItem(@"Margin", BestmixToken.UiLabel_Equation_Margin.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.Margin"),
                new EquationCodeDescriptionItem(@"ModelAnimalGroup", BestmixToken.UiLabel_Equation_ModelAnimalGroup.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.ModelAnimalGroup"),
                new EquationCodeDescriptionItem(@"OptimizationStatus", BestmixToken.UiLabel_Equation_OptimizationStatus.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.OptimizationStatus"),
                new EquationCodeDescriptionItem(@"Version", BestmixToken.UiLabel_Equation_Version.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.Version"),
                new EquationCodeDescriptionItem(@"ActiveVersion", BestmixToken.UiLabel_Equation_ActiveVersion, NorrorelImage.None, $"{name}.ActiveVersion"),
                new EquationCodeDescriptionItem(@"ReferenceNutrient", BestmixToken.UiLabel_Equation_ReferenceNutrient.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.ReferenceNutrient"),
                new EquationCodeDescriptionItem(@"ReferenceNutrientValue", BestmixToken.UiLabel_Equation_ReferenceNutrientValue.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.ReferenceNutrientValue"),
                new EquationCodeDescriptionItem(@"BatchWeight", BestmixToken.UiLabel_Equation_BatchWeight.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.BatchWeight"),
                new EquationCodeDescriptionItem(@"TotalWeight", BestmixToken.UiLabel_Equation_TotalWeight.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.TotalWeight"),
                new EquationCodeDescriptionItem(@"InclusionRate", BestmixToken.UiLabel_Equation_InclusionRate.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.InclusionRate"),
                new EquationCodeDescriptionItem(@"InclusionRateDM", BestmixToken.UiLabel_Equation_InclusionRateDM.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.InclusionRateDM"),
                new EquationCodeDescriptionItem(@"Composition", BestmixToken.UiLabel_Equation_Composition.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"For Each m As Material In {name}.{"Composition"}\n\tOutput(m.IngredientCode)\nNext"),
                new EquationCodeDescriptionItem(@"FeedingSheetComposition", BestmixToken.UiLabel_Equation_FeedingSheetComposition.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"For Each fm As FeedingSheetMaterial In {name}.{"FeedingSheetComposition"}\n\tOutput(fm.Code)\nNext"),
                new EquationCodeDescriptionItem(@"ValidFrom", BestmixToken.UiLabel_Equation_ValidFrom, NorrorelImage.None, $"{name}.ValidFrom"),
                new EquationCodeDescriptionItem(@"ValidTill", BestmixToken.UiLabel_Equation_ValidTill, NorrorelImage.None,   $"{name}.ValidTill"),
                new EquationCodeDescriptionItem(@"AllergenPortionWeight", BestmixToken.UiLabel_AllergenPortionWeight, NorrorelImage.None,   $"{name}.AllergenPortionWeight"),
                new EquationCodeDescriptionItem(JaldatiaScriptProperties.Evaporation, BestmixToken.UiLabel_Equation_EvaporationLabel.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None,   $"{name}.{JaldatiaScriptProperties.Evaporation}"),
            };

            // Trace for a Ration: TotalWeight and FeedingSheetComposition stay. The recipe-only
            // check below then removes ValidFrom, ValidTill, AllergenPortionWeight and
            // Evaporation.
            if (!isRation)
            {
                // RemoveAll compares Code with ordinal string equality, so these literals must
                // match the codes given in the list exactly, case included.
                properties.RemoveAll(x => x.Code == @"TotalWeight" || x.Code == "FeedingSheetComposition");
            }

            if (!isRecipe)
            {
                // The Evaporation item is matched through the same JaldatiaScriptProperties
                // constant that was used as its code, so it is removed whatever text that constant
                // holds.
                properties.RemoveAll(x => x.Code == @"ValidFrom" || x.Code == @"ValidTill" || x.Code == "AllergenPortionWeight" || x.Code == JaldatiaScriptProperties.Evaporation);
            }

            var equationTree = new List<EquationIndexTreeNode>();
            var analysisId = ids.Next();
            // The root node is added before BuildAnalysisTreeItems draws its ids, so the root
            // always takes the first id of this branch.
            equationTree.Add(CreateRootNode(domainType.TranslateToken, image, analysisId));
            // BuildAnalysisTreeItems receives the root id as parent. It adds the analysis
            // container and all constraint-group containers as children of the root and draws one
            // id for each of them.
            BuildAnalysisTreeItems(equationTree, equation, name, isRecipe, isRation, analysisId, ids);

            var parametersId = ids.Next();
            // The parameters container is drawn after all constraint ids, so its id depends on how
            // many constraint groups the equation type produced.
            BuildParametersTreeItems(equationTree, equation, name, analysisId, parametersId);
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_TableParameters, BestmixImage.Parameter, analysisId, 1, BuildTableParametersIntellisense(domainType, allParameters), true));

            // Allergens are built for every type except rations, so a Recipe gets both allergens
            // and claims.
            if (!isRation)
            {
                // The allergens id is drawn only inside the branch, so for rations the next drawn
                // id moves on to the next branch.
                var allergensId = ids.Next();
                BuildAllergensTreeItems(equationTree, equation, name, analysisId, allergensId);
            }

            if (isRecipe)
            {
                // Claims come before the recipe pricelist, and both ids are drawn only for
                // recipes.
                var claimsId = ids.Next();
                BuildClaimsTreeItems(equationTree, equation, name, analysisId, claimsId);

                var recipePricelistId = ids.Next();
                // The recipe-pricelist container hangs from the root with its own drawn id, and
                // its single price leaf sits at recipePricelistId + 1.
                equationTree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_RecipePriceList, BestmixImage.RecipePricelist, recipePricelistId, analysisId));
                // Unlike the other leaves, the snippet "RecipePricelist.Price.Value("{0}")" is not
                // prefixed with the domain type's Name. showImage is left at false, so the leaf
                // shows no image.
                equationTree.Add(CreateSelectFromListNode(
                    token: BestmixToken.UiLabel_Equation_RecipePriceListPrice,
                    image: BestmixImage.Price,
                    parentid: recipePricelistId,
                    siblingposition: 1,
                    creator: () => CreateEntityFromListSelection(CreateRecipePricelistGridContext()),
                    snippet: $"RecipePricelist.Price.Value(\"{{0}}\")"
                ));
            }

            // The Properties node is added last, but its id comes from the sibling rule (root + 2)
            // and not from list order, so its place in the list does not affect its id.
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_Properties, NorrorelImage.Edit, analysisId, 2, properties, true));

            return equationTree;
        }

        /// <summary>
        /// Builds the reference-list nodes for formulas at positions 1, 2, 6 (not for products), 7,
        /// 8 or 9 (recipe or ration templates), 10 and 11 (recipe only). Positions 3 to 5 stay
        /// free, and BuildCommonReferenceListTreeItems uses them for folders and equations. No ids
        /// are drawn here.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildFormulaReferenceListTreeItems(Type entityDomainObjectType, EquationTreeNodeIdGenerator ids)
        {
            var referenceListTreeId = ids.ReferenceListRootId;
            var referenceListTree = new List<EquationIndexTreeNode>();

            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Site.TranslateTokenPlural, BestmixImage.Site, referenceListTreeId, 1, () => CreateEntityFromListSelection(CreateEntityGridContext<ListSite>(UserSettingKey.SelectSingleSite_GridLayout), new NorrorelFilter<ListSite>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Sites.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Customer.TranslateTokenPlural, BestmixImage.Customer, referenceListTreeId, 2, () => CreateEntityFromListSelection(CreateEntityGridContext<ListCustomer>(UserSettingKey.SelectSingleCustomer_GridLayout), new NorrorelFilter<ListCustomer>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Customers.Get(\"{{0}}\")", true));
            // Only products lose the LookupTables node; this is the single type check in this
            // method that removes a node.
            if (!entityDomainObjectType.Is<Product>())
            {
                referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.LookupTable.TranslateTokenPlural, NorrorelImage.LookupTable, referenceListTreeId, 6, () => CreateEntityFromListSelection(CreateEntityGridContext<ListLookupTable>(UserSettingKey.SelectSingleLookupTable_GridLayout)), $"LookupTables.Get(\"{{0}}\")", true));
            }

            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.AnimalType.TranslateTokenPlural, BestmixImage.AnimalType, referenceListTreeId, 7, () => CreateEntityFromListSelection(CreateEntityGridContext<ListAnimalType>(UserSettingKey.SelectSingleAnimalType_GridLayout)), $"AnimalTypes.Get(\"{{0}}\")", true));

            if (entityDomainObjectType.Is<Recipe>())
            {
                // The recipe-template grid is limited to rows whose DomainSubTypeName equals the
                // name of BestmixRecipeSubType.PercentualRecipe, compared case-insensitively.
                referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.RecipeTemplate.TranslateTokenPlural, BestmixImage.RecipeTemplate, referenceListTreeId, 8, () => CreateEntityFromListSelection(CreateEntityGridContext<ListRecipeTemplate>(UserSettingKey.SelectSingleRecipeTemplate_GridLayout), new NorrorelFilter<ListRecipeTemplate>(x => x.DomainSubTypeName, NorrorelFilterOperator.EqualsCaseInsensitiveUnicode, BestmixRecipeSubType.PercentualRecipe.Name)), $"RecipeTemplates.Get(\"{{0}}\")", true));
                // Ingredient pricelists are offered only under the Recipe branch, at position 11.
                // Rations never get them here.
                var ingredientPricelist = CreateSelectFromListNode(
                    token: BestmixDomainType.IngredientPricelist.TranslateTokenPlural,
                    image: BestmixImage.IngredientPriceList,
                    parentid: referenceListTreeId,
                    siblingposition: 11,
                    creator: () =>
                    {
                        var gridContext = CreateEntityGridContext<ListIngredientPricelist>(UserSettingKey.SelectSingleIngredientPricelist_GridLayout, new() { BestmixToken.Field_Customer.Name });
                        // The filter tests CustomerId against -1 with the
                        // EqualsCaseInsensitiveUnicode operator. Both the filter and the grid
                        // context are built again each time the creator runs.
                        return CreateEntityFromListSelection(
                            customContext: gridContext,
                            filter: new NorrorelFilter<ListIngredientPricelist>(x => x.CustomerId, NorrorelFilterOperator.EqualsCaseInsensitiveUnicode, -1)
                        );
                    },
                    snippet: $"IngredientPricelists.Get(\"{{0}}\")",
                    showImage: true
                );
                referenceListTree.Add(ingredientPricelist);
            }
            else if (entityDomainObjectType.Is<Ration>())
            {
                // Ration templates take position 9, while recipe templates take 8. The two are
                // chosen by if/else, so a list holds at most one of them.
                referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.RationTemplate.TranslateTokenPlural, BestmixImage.RationTemplate, referenceListTreeId, 9, () => CreateEntityFromListSelection(CreateEntityGridContext<ListRationTemplate>(UserSettingKey.SelectSingleRationTemplate_GridLayout)), $"RationTemplates.Get(\"{{0}}\")", true));
            }

            // Nutrients is always added last, at position 10.
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Nutrient.TranslateTokenPlural, BestmixImage.Nutrient, referenceListTreeId, 10, () => CreateEntityFromListSelection(CreateEntityGridContext<ListNutrient>(UserSettingKey.SelectSingleNutrient_GridLayout)), $"Nutrients.Get(\"{{0}}\")", true));

            return referenceListTree;
        }

        /// <summary>
        /// Builds the branch for a product. It has a composition container with three leaves, the
        /// shared analysis and constraint nodes built for neither recipes nor rations, a parameters
        /// container, and table-parameter and property leaves at root + 1 and root + 2. Ids are
        /// drawn in the order root, composition, analysis and constraint groups, parameters.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildProductSpecificTreeItems(Equation equation, NorrorelDomainType domainType, IEnumerable<IParameter> allParameters, EquationTreeNodeIdGenerator ids)
        {
            var image = domainType.Image;
            var name = domainType.Name;
            // Only Code and Description carry the domain type's image; the other items pass a null
            // image.
            var properties = new List<EquationCodeDescriptionItem>
            {
                new EquationCodeDescriptionItem(@"Code", BestmixToken.UiLabel_Equation_Code.WithParamsToLower(domainType.TranslateToken), image, $"{name}.Code"),
                new EquationCodeDescriptionItem(@"Description", BestmixToken.UiLabel_Equation_Description.WithParamsToLower(domainType.TranslateToken), image, $"{name}.Description"),
                new EquationCodeDescriptionItem(@"Site", BestmixToken.UiLabel_Equation_Site.WithParamsToLower(domainType.TranslateToken), null, $"{name}.Site"),
                new EquationCodeDescriptionItem(@"Customer", BestmixToken.UiLabel_Equation_Customer.WithParamsToLower(domainType.TranslateToken), null, $"{name}.Customer"),
                new EquationCodeDescriptionItem(@"Folder", BestmixToken.UiLabel_Equation_Folder.WithParamsToLower(domainType.TranslateToken), null, $"{name}.Folder"),
                new EquationCodeDescriptionItem(@"AnimalType", BestmixToken.UiLabel_Equation_AnimalType.WithParamsToLower(domainType.TranslateToken), null, $"{name}.AnimalType"),
                new EquationCodeDescriptionItem(@"Type", BestmixToken.UiLabel_Equation_FormulaType.WithParamsToLower(domainType.TranslateToken), null, $"{name}.Type"),
                new EquationCodeDescriptionItem(@"InclusionRate", BestmixToken.UiLabel_Equation_InclusionRate.WithParamsToLower(domainType.TranslateToken), null, $"{name}.InclusionRate"),
                new EquationCodeDescriptionItem(@"InclusionRateDM", BestmixToken.UiLabel_Equation_InclusionRateDM.WithParamsToLower(domainType.TranslateToken), null, $"{name}.InclusionRateDM")
            };

            var equationTree = new List<EquationIndexTreeNode>();
            var analysisId = ids.Next();
            equationTree.Add(CreateRootNode(domainType.TranslateToken, image, analysisId));

            // The composition container takes the second drawn id, so BuildAnalysisTreeItems below
            // draws from the id after it.
            var compositionId = ids.Next();
            equationTree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_CompositionLabel, BestmixImage.Ingredient, compositionId, analysisId));
            // All three composition leaves open the same ingredient grid. Their snippets use
            // literal property names, so with Name N the Code leaf reads
            // N.Composition.Code("{0}").
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_CodeLabel, BestmixImage.Ingredient, compositionId, 1, () => CreateEntityFromListSelection(CreateCompositionGridContextWithUnit()), $"{name}.{"Composition"}.{"Code"}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_PercentageLabel, BestmixImage.Ingredient, compositionId, 2, () => CreateEntityFromListSelection(CreateCompositionGridContextWithUnit()), $"{name}.{"Composition"}.{"Percentage"}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_BatchWeightLabel, BestmixImage.Ingredient, compositionId, 3, () => CreateEntityFromListSelection(CreateCompositionGridContextWithUnit()), $"{name}.{"Composition"}.{"BatchWeight"}(\"{{0}}\")"));

            // Passing false for both flags leaves out the InConcentrate leaf and the guaranteed
            // rows. The label-equation check inside still runs on the equation itself.
            BuildAnalysisTreeItems(equationTree, equation, name, false, false, analysisId, ids);

            var parametersId = ids.Next();
            // The parameters container gets the id after the last constraint group, so its id
            // depends on whether the equation is a label equation.
            BuildParametersTreeItems(equationTree, equation, name, analysisId, parametersId);
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_TableParameters, BestmixImage.Parameter, analysisId, 1, BuildTableParametersIntellisense(domainType, allParameters), true));

            // Position 2 gives root + 2, right after the table-parameter node at root + 1.
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_Properties, NorrorelImage.Edit, analysisId, 2, properties, true));

            return equationTree;
        }

        /// <summary>
        /// Adds an analysis container and its nutrient leaves, then hands off to
        /// BuildConstraintsTreeItems with the same parentId. As a result, the constraint groups sit
        /// beside the analysis container, not inside it. It draws one id for the container plus one
        /// for each constraint group.
        /// </summary>
        private static void BuildAnalysisTreeItems(List<EquationIndexTreeNode> tree, Equation equation, string name, bool isRecipe, bool isRation, int parentId, EquationTreeNodeIdGenerator ids)
        {
            // DomainSubTypeName is compared to the label-equation type's name with ordinal
            // equality. A null or differently cased name counts as not a label equation.
            var isLabelEquation = equation.DomainSubTypeName == BestmixEquationType.LabelEquation.Name;
            // The analysis container's id is drawn before any constraint id, so it is always the
            // lowest id that this call adds.
            var analysisId = ids.Next();
            tree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Analysis, BestmixImage.Nutrient, analysisId, parentId));
            if (!isLabelEquation)
            {
                // Absolute passes true, so its grid's unit column shows each nutrient's absolute
                // unit. The other analysis leaves pass false and show the weight-base unit.
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Absolute, BestmixImage.Nutrient, analysisId, 1, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, true)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.Absolute}(\"{{0}}\")"));
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_OnProduct, BestmixImage.Nutrient, analysisId, 2, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.OnProduct}(\"{{0}}\")"));
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_OnDryMatter, BestmixImage.Nutrient, analysisId, 3, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.OnDryMatter}(\"{{0}}\")"));
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_OnReferenceNutrient, BestmixImage.Nutrient, analysisId, 4, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.OnReferenceNutrient}(\"{{0}}\")"));
                // Only rations get the InConcentrate leaf, at position 5. Products and recipes
                // stop at 4.
                if (isRation)
                {
                    tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_InConcentrate, BestmixImage.Nutrient, analysisId, 5, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.InConcentrate}(\"{{0}}\")"));
                }
            }
            else
            {
                // A label equation gets a single OnProduct leaf at position 1, even on a ration,
                // and none of the other analysis leaves.
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_OnProduct, BestmixImage.Nutrient, analysisId, 1, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.OnProduct}(\"{{0}}\")"));
            }

            // The label flag is passed on so the constraint groups match the analysis leaves:
            // either all groups, or only OnProduct.
            BuildConstraintsTreeItems(tree, equation, name, isRecipe, isRation, isLabelEquation, parentId, ids);
        }

        /// <summary>
        /// Adds the allergens container with the given id under parentId, plus six leaves at id + 1
        /// to id + 6. The snippets are built from literal strings rather than
        /// JaldatiaScriptProperties, and each leaf's creator builds its own allergen grid when it
        /// runs.
        /// </summary>
        private static void BuildAllergensTreeItems(List<EquationIndexTreeNode> tree, Equation equation, string name, int parentId, int id)
        {
            // The id is drawn by the caller, so this method adds nodes but draws nothing from the
            // generator.
            tree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Allergens, BestmixImage.Allergen, id, parentId));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_CalculatedStatus, BestmixImage.Allergen, id, 1, () => CreateEntityFromListSelection(CreateAllergensGridContextWithUnit()), $"{name}.{"Allergens"}.{"CalculatedStatus"}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_DeclarationStatus, BestmixImage.Allergen, id, 2, () => CreateEntityFromListSelection(CreateAllergensGridContextWithUnit()), $"{name}.{"Allergens"}.{"DeclarationStatus"}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Value, BestmixImage.Allergen, id, 3, () => CreateEntityFromListSelection(CreateAllergensGridContextWithUnit()), $"{name}.{"Allergens"}.{"Value"}(\"{{0}}\")"));
            // The snippet text is what the leaf carries, so with Name N this one reads
            // N.Allergens.MaxCCvalue("{0}"), spelled exactly as written here.
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_MaxCCValue, BestmixImage.Allergen, id, 4, () => CreateEntityFromListSelection(CreateAllergensGridContextWithUnit()), $"{name}.{"Allergens"}.{"MaxCCvalue"}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_ParticulateValue, BestmixImage.Allergen, id, 5, () => CreateEntityFromListSelection(CreateAllergensGridContextWithUnit()), $"{name}.{"Allergens"}.{"ParticulateValue"}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_TotalCcValue, BestmixImage.Allergen, id, 6, () => CreateEntityFromListSelection(CreateAllergensGridContextWithUnit()), $"{name}.{"Allergens"}.{"TotalCcValue"}(\"{{0}}\")"));
        }

        /// <summary>
        /// Adds the claims container and two leaves at id + 1 and id + 2, whose snippet property
        /// names come from JaldatiaScriptProperties.
        /// </summary>
        private static void BuildClaimsTreeItems(List<EquationIndexTreeNode> tree, Equation equation, string name, int parentId, int id)
        {
            tree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Claims, BestmixImage.Claim, id, parentId));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_CalculatedStatus, BestmixImage.Claim, id, 1, () => CreateEntityFromListSelection(CreateClaimsGridContext()), $"{name}.{JaldatiaScriptProperties.Claims}.{JaldatiaScriptProperties.CalculatedStatus}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_DeclarationStatus, BestmixImage.Claim, id, 2, () => CreateEntityFromListSelection(CreateClaimsGridContext()), $"{name}.{JaldatiaScriptProperties.Claims}.{JaldatiaScriptProperties.DeclarationStatus}(\"{{0}}\")"));
        }

        /// <summary>
        /// Adds the same four parameter leaves as the project branch under a container whose id the
        /// caller drew. Minimum and Maximum use the numeric filter and the others the plain one.
        /// </summary>
        private static void BuildParametersTreeItems(List<EquationIndexTreeNode> tree, Equation equation, string name, int parentId, int id)
        {
            tree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Parameters, BestmixImage.Parameter, id, parentId));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Value, BestmixImage.Parameter, id, 1, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Value}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Minimum, BestmixImage.Parameter, id, 2, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Minimum}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Maximum, BestmixImage.Parameter, id, 3, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Maximum}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Target, BestmixImage.Parameter, id, 4, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Target}(\"{{0}}\")"));
        }

        /// <summary>
        /// Adds one container per nutrient-constraint group directly under parentId, each with six
        /// leaves, or eight for recipes. Trace: a non-label recipe gives 4 groups of 1 + 8 = 36
        /// nodes, a non-label ration 5 groups of 1 + 6 = 35, and a label equation 1 group of 7 or
        /// 9.
        /// </summary>
        private static void BuildConstraintsTreeItems(List<EquationIndexTreeNode> tree, Equation equation, string name, bool isRecipe, bool isRation, bool isLabelEquation, int parentId, EquationTreeNodeIdGenerator ids)
        {
            // Item1 is the container's label, Item2 the script property placed after the Name in
            // every snippet, and Item3 whether the nutrient grid shows absolute units.
            var analysisConstraints = new List<Tuple<NorrorelTranslateToken, string, bool>>();
            if (!isLabelEquation)
            {
                // Only the first group, AnalysisConstraintsAbsolute, passes true for absolute
                // units. This mirrors the Absolute analysis leaf.
                analysisConstraints.Add(new Tuple<NorrorelTranslateToken, string, bool>(BestmixToken.UiLabel_Equation_AnalysisConstraintsAbsolute, JaldatiaScriptProperties.AnalysisConstraintsAbsolute, true));
                analysisConstraints.Add(new Tuple<NorrorelTranslateToken, string, bool>(BestmixToken.UiLabel_Equation_AnalysisConstraintsOnProduct, JaldatiaScriptProperties.AnalysisConstraintsOnProduct, false));
                analysisConstraints.Add(new Tuple<NorrorelTranslateToken, string, bool>(BestmixToken.UiLabel_Equation_AnalysisConstraintsOnDryMatter, JaldatiaScriptProperties.AnalysisConstraintsOnDryMatter, false));
                analysisConstraints.Add(new Tuple<NorrorelTranslateToken, string, bool>(BestmixToken.UiLabel_Equation_AnalysisConstraintsOnReferenceNutrient, JaldatiaScriptProperties.AnalysisConstraintsOnReferenceNutrient, false));
                // The InConcentrate group is added last, so for rations its container takes the
                // last drawn id of this method.
                if (isRation)
                {
                    analysisConstraints.Add(new Tuple<NorrorelTranslateToken, string, bool>(BestmixToken.UiLabel_Equation_AnalysisConstraintsInConcentrate, JaldatiaScriptProperties.AnalysisConstraintsInConcentrate, false));
                }
            }
            else
            {
                // Label equations get only the OnProduct group, the same as their single analysis
                // leaf.
                analysisConstraints.Add(new Tuple<NorrorelTranslateToken, string, bool>(BestmixToken.UiLabel_Equation_AnalysisConstraintsOnProduct, JaldatiaScriptProperties.AnalysisConstraintsOnProduct, false));
            }

            foreach (var analysisConstraint in analysisConstraints)
            {
                // Ids are drawn in list order, so the groups get ascending container ids in the
                // order they were added above.
                var constraintId = ids.Next();
                // Group containers hang from parentId, which BuildAnalysisTreeItems passes as the
                // branch root, so they are siblings of the analysis container.
                tree.Add(CreateChildNode(analysisConstraint.Item1, BestmixImage.Nutrient, constraintId, parentId));
                // The lambdas capture analysisConstraint. Since C# 5 a foreach variable is fresh
                // in each iteration, so every leaf's creator later reads its own group's Item3.
                // With Name N the snippet is N, then the group's property, then the Minimum
                // property, followed by ("{0}").
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Minimum, BestmixImage.Nutrient, constraintId, 1, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraint.Item3)), $"{name}.{analysisConstraint.Item2}.{JaldatiaScriptProperties.Minimum}(\"{{0}}\")"));
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Maximum, BestmixImage.Nutrient, constraintId, 2, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraint.Item3)), $"{name}.{analysisConstraint.Item2}.{JaldatiaScriptProperties.Maximum}(\"{{0}}\")"));
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_LowerLimit, BestmixImage.Nutrient, constraintId, 3, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraint.Item3)), $"{name}.{analysisConstraint.Item2}.{JaldatiaScriptProperties.LowerLimit}(\"{{0}}\")"));
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_UpperLimit, BestmixImage.Nutrient, constraintId, 4, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraint.Item3)), $"{name}.{analysisConstraint.Item2}.{JaldatiaScriptProperties.UpperLimit}(\"{{0}}\")"));
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Target, BestmixImage.Nutrient, constraintId, 5, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraint.Item3)), $"{name}.{analysisConstraint.Item2}.{JaldatiaScriptProperties.Target}(\"{{0}}\")"));
                // Use is the sixth leaf at constraintId + 6, and the last one for every type
                // except recipes.
                tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Use, BestmixImage.Nutrient, constraintId, 6, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraint.Item3)), $"{name}.{analysisConstraint.Item2}.{JaldatiaScriptProperties.Use}(\"{{0}}\")"));
                // Recipes add MinimumGuaranteed and MaximumGuaranteed at positions 7 and 8. This
                // is the only place where isRecipe changes the constraint nodes.
                if (isRecipe)
                {
                    tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_MinimumGuaranteed, BestmixImage.Nutrient, constraintId, 7, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraint.Item3)), $"{name}.{analysisConstraint.Item2}.{JaldatiaScriptProperties.MinimumGuaranteed}(\"{{0}}\")"));
                    tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_MaximumGuaranteed, BestmixImage.Nutrient, constraintId, 8, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraint.Item3)), $"{name}.{analysisConstraint.Item2}.{JaldatiaScriptProperties.MaximumGuaranteed}(\"{{0}}\")"));
                }
            }
        }

        /// <summary>
        /// Builds the branch for an ingredient. It takes no domain type, so the root label, the
        /// image and every snippet prefix are fixed to "Ingredient". The analysis, coefficient and
        /// property leaves hang directly from the root, while parameters get their own container.
        /// It draws two ids: the root, then the parameters container.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildIngredientSpecificTreeItems(Equation equation, EquationTreeNodeIdGenerator ids)
        {
            // All labels are filled with the Ingredient token, and the snippets are literal
            // strings such as "Ingredient.Code".
            var properties = new List<EquationCodeDescriptionItem>
            {
                new EquationCodeDescriptionItem(@"Code", BestmixToken.UiLabel_Equation_Code.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), BestmixImage.Ingredient, "Ingredient.Code"),
                new EquationCodeDescriptionItem(@"Customer", BestmixToken.UiLabel_Equation_Customer.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), BestmixImage.Customer, "Ingredient.Customer"),
                new EquationCodeDescriptionItem(@"CoefficientSet", BestmixToken.UiLabel_Equation_CoefficientSet.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), BestmixImage.CoefficientSet, "Ingredient.CoefficientSet"),
                new EquationCodeDescriptionItem(@"Folder", BestmixToken.UiLabel_Equation_Folder.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), NorrorelImage.Folder, "Ingredient.Folder"),
                new EquationCodeDescriptionItem(@"AnalysisBase", BestmixToken.UiLabel_Equation_AnalysisBase.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), BestmixImage.Nutrient, "Ingredient.AnalysisBase"),
                new EquationCodeDescriptionItem(@"HasCoefficientSet", BestmixToken.UiLabel_Equation_HasCoeffSet.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), BestmixImage.CoefficientSet, "Ingredient.HasCoefficientSet"),
                new EquationCodeDescriptionItem(@"SiteForAnalysis", BestmixToken.UiLabel_Equation_SiteForAnalysis.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), BestmixImage.SiteAnalysis, "Ingredient.SiteForAnalysis"),
                new EquationCodeDescriptionItem(@"CustomerForAnalysis", BestmixToken.UiLabel_Equation_CustomerForAnalysis.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken), BestmixImage.CustomerAnalysis, "Ingredient.CustomerForAnalysis"),
            };

            var equationTree = new List<EquationIndexTreeNode>();
            var analysisId = ids.Next();
            equationTree.Add(CreateRootNode(BestmixDomainType.Ingredient.TranslateToken, BestmixImage.Ingredient, analysisId));
            // Analysis leaves sit at root + 1 to root + 3 with their images shown. The plain
            // Analysis leaf maps to the OnBase accessor rather than OnProduct.
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Analysis, BestmixImage.Nutrient, analysisId, 1, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"Ingredient.Analysis.OnBase(\"{{0}}\")", true));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_AnalysisOnDM, BestmixImage.Nutrient, analysisId, 2, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"Ingredient.Analysis.OnDryMatter(\"{{0}}\")", true));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_AnalysisOnProduct, BestmixImage.Nutrient, analysisId, 3, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"Ingredient.Analysis.OnProduct(\"{{0}}\")", true));
            equationTree.Add(CreateSelectFromListNode(BestmixDomainType.Coefficient.TranslateTokenPlural, BestmixImage.Coefficient, analysisId, 4, () => CreateEntityFromListSelection(CreateEntityGridContext<ListCoefficient>(UserSettingKey.SelectSingleCoefficient_GridLayout)), $"Ingredient.Coefficients.Value(\"{{0}}\")", true));

            var parametersId = ids.Next();
            // The parameters container id is drawn after the root, and its four leaves are
            // numbered from that id.
            equationTree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Parameters, BestmixImage.Parameter, parametersId, analysisId));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Value, BestmixImage.Parameter, parametersId, 1, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"Ingredient.Parameters.Value(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Minimum, BestmixImage.Parameter, parametersId, 2, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"Ingredient.Parameters.Minimum(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Maximum, BestmixImage.Parameter, parametersId, 3, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"Ingredient.Parameters.Maximum(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Target, BestmixImage.Parameter, parametersId, 4, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"Ingredient.Parameters.Target(\"{{0}}\")"));

            // Position 6 gives root + 6. Positions 1 to 4 are already taken by the leaves above
            // and 5 is unused.
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_Properties, NorrorelImage.Edit, analysisId, 6, properties, true));

            return equationTree;
        }

        /// <summary>
        /// Builds the ingredient reference list: CoefficientSets at 1, Sites at 2, Customers at 3,
        /// LookupTables at 6. Positions 4 and 5 stay free, and those are what
        /// BuildCommonReferenceListTreeItems gives folders and equations for ingredient equations.
        /// Site and customer rows need an Id greater than -1.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildIngredientReferenceListTreeItems(EquationTreeNodeIdGenerator ids)
        {
            var referenceListTree = new List<EquationIndexTreeNode>();
            var referenceListTreeId = ids.ReferenceListRootId;
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.CoefficientSet.TranslateTokenPlural, BestmixImage.CoefficientSet, referenceListTreeId, 1, () => CreateEntityFromListSelection(CreateEntityGridContext<ListCoefficientSet>(UserSettingKey.SelectSingleCoefficientSet_GridLayout)), $"CoefficientSets.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Site.TranslateTokenPlural, BestmixImage.Site, referenceListTreeId, 2, () => CreateEntityFromListSelection(CreateEntityGridContext<ListSite>(UserSettingKey.SelectSingleSite_GridLayout), new NorrorelFilter<ListSite>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Sites.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Customer.TranslateTokenPlural, BestmixImage.Customer, referenceListTreeId, 3, () => CreateEntityFromListSelection(CreateEntityGridContext<ListCustomer>(UserSettingKey.SelectSingleCustomer_GridLayout), new NorrorelFilter<ListCustomer>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Customers.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.LookupTable.TranslateTokenPlural, NorrorelImage.LookupTable, referenceListTreeId, 6, () => CreateEntityFromListSelection(CreateEntityGridContext<ListLookupTable>(UserSettingKey.SelectSingleLookupTable_GridLayout)), $"LookupTables.Get(\"{{0}}\")", true));
            return referenceListTree;
        }

        /// <summary>
        /// Builds the branch for a production order. It holds a single OnProduct analysis leaf, one
        /// OnProduct constraint group with six leaves, four parameter leaves, and table-parameter
        /// and property nodes at root + 6 and root + 7. Ids are drawn in the order root, analysis,
        /// constraint group, parameters.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildProductionOrderSpecificTreeItems(Equation equation, NorrorelDomainType domainType, IEnumerable<IParameter> allParameters, EquationTreeNodeIdGenerator ids)
        {
            var image = domainType.Image;
            var name = domainType.Name;
            // The LotComposition snippet, with Name N, is "For Each m As LotMaterial In
            // N.LotComposition", then "Output(m.LotCode)" and "Next".
            var properties = new List<EquationCodeDescriptionItem>
            {
                new EquationCodeDescriptionItem(@"Code", BestmixToken.UiLabel_Equation_Code.WithParamsToLower(domainType.TranslateToken), image, $"{name}.Code"),
                new EquationCodeDescriptionItem(@"Site", BestmixToken.UiLabel_Equation_Site.WithParamsToLower(BestmixDomainType.Product.TranslateToken), BestmixImage.Site, $"{name}.Site"),
                new EquationCodeDescriptionItem(@"Folder", BestmixToken.UiLabel_Equation_Folder.WithParamsToLower(domainType.TranslateToken), NorrorelImage.Folder, $"{name}.Folder"),
                new EquationCodeDescriptionItem(@"Template", BestmixToken.UiLabel_Equation_Template.WithParamsToLower(domainType.TranslateToken), BestmixImage.ProductionOrderTemplate, $"{name}.Template"),
                new EquationCodeDescriptionItem(@"OptimizationStatus", BestmixToken.UiLabel_Equation_OptimizationStatus.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.OptimizationStatus"),
                new EquationCodeDescriptionItem(@"ProductionLine", BestmixToken.UiLabel_Equation_ProductionLine.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.ProductionLine"),
                new EquationCodeDescriptionItem(@"BatchWeight", BestmixToken.UiLabel_Equation_BatchWeight.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.BatchWeight"),
                new EquationCodeDescriptionItem(@"PONumber", BestmixToken.UiLabel_Equation_PONumber.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.PONumber"),
                new EquationCodeDescriptionItem(@"InternalReference", BestmixToken.UiLabel_Equation_InternalReference.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.InternalReference"),
                new EquationCodeDescriptionItem(@"LotComposition", BestmixToken.UiLabel_Equation_Composition.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"For Each m As LotMaterial In {name}.LotComposition\n\tOutput(m.LotCode)\nNext")
            };

            var equationTree = new List<EquationIndexTreeNode>();
            // The root takes the first drawn id, and every container below is parented on it.
            var id = ids.Next();
            equationTree.Add(CreateRootNode(domainType.TranslateToken, image, id));
            var analysisId = ids.Next();
            equationTree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Analysis, BestmixImage.Nutrient, analysisId, id));
            // This snippet uses the literal strings "Analysis" and "OnProduct" rather than
            // JaldatiaScriptProperties constants.
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_OnProduct, BestmixImage.Nutrient, analysisId, 1, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{"Analysis"}.{"OnProduct"}(\"{{0}}\")"));

            // The deconstruction sets up the same single OnProduct group, with absolute false,
            // that BuildConstraintsTreeItems makes for label equations. The guaranteed rows are
            // never added here, and the three locals are captured by the lambdas below.
            var (analysisConstraintToken, analysisConstraintScriptSnippet, analysisConstraintAbsolute) = new Tuple<NorrorelTranslateToken, string, bool>(BestmixToken.UiLabel_Equation_AnalysisConstraintsOnProduct, JaldatiaScriptProperties.AnalysisConstraintsOnProduct, false);
            // The constraint container's id is drawn after the analysis container's, so the two
            // groups do not share an id.
            var analysisConstraintId = ids.Next();
            equationTree.Add(CreateChildNode(analysisConstraintToken, BestmixImage.Nutrient, analysisConstraintId, id));
            // Every constraint leaf passes analysisConstraintAbsolute (false), so its grid shows
            // weight-base units.
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Minimum, BestmixImage.Nutrient, analysisConstraintId, 1, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraintAbsolute)), $"{name}.{analysisConstraintScriptSnippet}.{JaldatiaScriptProperties.Minimum}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Maximum, BestmixImage.Nutrient, analysisConstraintId, 2, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraintAbsolute)), $"{name}.{analysisConstraintScriptSnippet}.{JaldatiaScriptProperties.Maximum}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_LowerLimit, BestmixImage.Nutrient, analysisConstraintId, 3, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraintAbsolute)), $"{name}.{analysisConstraintScriptSnippet}.{JaldatiaScriptProperties.LowerLimit}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_UpperLimit, BestmixImage.Nutrient, analysisConstraintId, 4, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraintAbsolute)), $"{name}.{analysisConstraintScriptSnippet}.{JaldatiaScriptProperties.UpperLimit}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Target, BestmixImage.Nutrient, analysisConstraintId, 5, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraintAbsolute)), $"{name}.{analysisConstraintScriptSnippet}.{JaldatiaScriptProperties.Target}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Use, BestmixImage.Nutrient, analysisConstraintId, 6, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, analysisConstraintAbsolute)), $"{name}.{analysisConstraintScriptSnippet}.{JaldatiaScriptProperties.Use}(\"{{0}}\")"));

            var parametersId = ids.Next();
            // The parameters container gets the last drawn id of this method.
            equationTree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Parameters, BestmixImage.Parameter, parametersId, id));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Value, BestmixImage.Parameter, parametersId, 1, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Value}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Minimum, BestmixImage.Parameter, parametersId, 2, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Minimum}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Maximum, BestmixImage.Parameter, parametersId, 3, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Maximum}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Target, BestmixImage.Parameter, parametersId, 4, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Target}(\"{{0}}\")"));

            // Table parameters take root + 6 and Properties root + 7, matching the project
            // branch's positions.
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_TableParameters, BestmixImage.Parameter, id, 6, BuildTableParametersIntellisense(domainType, allParameters), true));
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_Properties, NorrorelImage.Edit, id, 7, properties, true));

            return equationTree;
        }

        /// <summary>
        /// Builds the production-order reference list: Sites at 1, ProductionOrderTemplates at 8,
        /// ProductionLines at 9. Sites are limited to Id greater than -1, and positions 3 and 4
        /// stay free for BuildCommonReferenceListTreeItems.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildProductionOrderReferenceListTreeItems(EquationTreeNodeIdGenerator ids)
        {
            var referenceListTree = new List<EquationIndexTreeNode>();
            var referenceListTreeId = ids.ReferenceListRootId;
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Site.TranslateTokenPlural, BestmixImage.Site, referenceListTreeId, 1, () => CreateEntityFromListSelection(CreateEntityGridContext<ListSite>(UserSettingKey.SelectSingleSite_GridLayout), new NorrorelFilter<ListSite>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Sites.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.ProductionOrderTemplate.TranslateTokenPlural, BestmixImage.ProductionOrderTemplate, referenceListTreeId, 8, () => CreateEntityFromListSelection(CreateEntityGridContext<ListProductionOrderTemplate>(UserSettingKey.SelectSingleProductionOrderTemplate_GridLayout)), $"ProductionOrderTemplates.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.ProductionLine.TranslateTokenPlural, BestmixImage.ProductionLine, referenceListTreeId, 9, () => CreateEntityFromListSelection(CreateEntityGridContext<ListProductionLine>(UserSettingKey.SelectSingleProductionLine_GridLayout)), $"ProductionLines.Get(\"{{0}}\")", true));
            return referenceListTree;
        }

        /// <summary>
        /// Builds the branch for a recipe price calculation. It holds a root, a recipe-pricelist
        /// container with one price leaf, and a parameters container with four leaves. There is no
        /// analysis, table-parameter or property node. It draws three ids: root, pricelist
        /// container, then parameters.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildRecipeCalculatePriceSpecificTreeItems(Equation equation, NorrorelDomainType domainType, Type entityDomainObjectType, IEnumerable<IParameter> allParameters, EquationTreeNodeIdGenerator ids)
        {
            var image = domainType.Image;
            var name = domainType.Name;
            var equationTree = new List<EquationIndexTreeNode>();

            var id = ids.Next();
            // Both ids are drawn before the root is added, so the root gets the first id and the
            // pricelist container the second, whatever order the nodes are added in.
            var recipePricelistId = ids.Next();
            equationTree.Add(CreateRootNode(domainType.TranslateToken, image, id));
            equationTree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_RecipePriceList, BestmixImage.RecipePricelist, recipePricelistId, id));
            // The price leaf sits at recipePricelistId + 1, and its snippet has no domain-type
            // prefix.
            equationTree.Add(CreateSelectFromListNode(
                token: BestmixToken.UiLabel_Equation_RecipePriceListPrice,
                image: BestmixImage.Price,
                parentid: recipePricelistId,
                siblingposition: 1,
                creator: () => CreateEntityFromListSelection(CreateRecipePricelistGridContext()),
                snippet: $"RecipePricelist.Price.Value(\"{{0}}\")"
            ));

            var parametersId = ids.Next();
            // The parameters container is drawn last, so it takes the third id of this branch.
            equationTree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Parameters, BestmixImage.Parameter, parametersId, id));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Value, BestmixImage.Parameter, parametersId, 1, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Value}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Minimum, BestmixImage.Parameter, parametersId, 2, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Minimum}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Maximum, BestmixImage.Parameter, parametersId, 3, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Maximum}(\"{{0}}\")"));
            equationTree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Target, BestmixImage.Parameter, parametersId, 4, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Target}(\"{{0}}\")"));
            return equationTree;
        }

        /// <summary>
        /// Builds the price-calculation reference list: IngredientPricelists at 12 and
        /// RecipePricelists at 13. These positions stay clear of BuildCommonReferenceListTreeItems,
        /// which for price calculations adds only an equations node at 4.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildRecipeCalculatePriceReferenceListTreeItems(Type entityDomainObjectType, EquationTreeNodeIdGenerator ids, BestmixEquationType equationType = null)
        {
            var referenceListTreeId = ids.ReferenceListRootId;
            var referenceListTree = new List<EquationIndexTreeNode>();
            // The filter is created once, outside the lambda, so every run of the creator reuses
            // this same filter object. Elsewhere the filters are built inside the lambda.
            var ingredientPricelistFilter = new NorrorelFilter<ListIngredientPricelist>(x => x.CustomerId, NorrorelFilterOperator.EqualsCaseInsensitiveUnicode, -1);
            // The Customer column is removed from the ingredient-pricelist grid through the
            // name-matching overload of CreateEntityGridContext.
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.IngredientPricelist.TranslateTokenPlural, BestmixImage.IngredientPriceList, referenceListTreeId, 12, () => CreateEntityFromListSelection(CreateEntityGridContext<ListIngredientPricelist>(UserSettingKey.SelectSingleIngredientPricelist_GridLayout, new() { BestmixToken.Field_Customer.Name }), ingredientPricelistFilter), $"IngredientPricelists.Get(\"{{0}}\")", true));
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.RecipePricelist.TranslateTokenPlural, BestmixImage.RecipePricelist, referenceListTreeId, 13, () => CreateEntityFromListSelection(CreateEntityGridContext<ListRecipePricelist>(UserSettingKey.SelectSingleRecipePricelist_GridLayout)), $"RecipePricelists.Get(\"{{0}}\")", true));

            return referenceListTree;
        }

        /// <summary>
        /// Builds the branch for a recipe inside a multiblend project. It holds a root, an analysis
        /// container with four leaves, a parameters container with four leaves, and a properties
        /// leaf at root + 1. There are no constraint groups and no table-parameter node. It draws
        /// three ids: root, analysis, parameters.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildRecipeMultiblendProjectSpecificTreeNodeBuilder(Equation equation, NorrorelDomainType domainType, Type entityDomainObjectType, IEnumerable<IParameter> allParameters, EquationTreeNodeIdGenerator ids)
        {
            var image = domainType.Image;
            var name = domainType.Name;

            var equationTree = new List<EquationIndexTreeNode>();
            var id = ids.Next();

            equationTree.Add(CreateRootNode(domainType.TranslateToken, image, id));
            // The ids.Next() arguments are evaluated when each statement runs, so the analysis
            // container gets the second id and the parameters container the third.
            BuildRecipeMultiblendProjectAnalysisTreeItems(equationTree, equation, name, id, ids.Next());
            BuildRecipeMultiblendProjectParametersTreeItems(equationTree, equation, name, id, ids.Next());

            // GetProperties returns a new list on each call, so this branch does not share an item
            // list with any other.
            var properties = GetProperties(domainType, image, name);

            // Position 1 gives root + 1, which the two containers cannot take because their ids
            // are drawn.
            equationTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_Properties, NorrorelImage.Edit, id, 1, properties, true));

            return equationTree;
        }

        /// <summary>
        /// Builds the multiblend reference list: Sites at 1, Customers at 2, AnimalTypes at 7,
        /// Nutrients at 10. Positions 3 and 4 are those BuildCommonReferenceListTreeItems gives
        /// folders and equations for multiblend equations.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildRecipeMultiblendProjectReferenceListTreeItems(Type entityDomainObjectType, EquationTreeNodeIdGenerator ids, BestmixEquationType equationType = null)
        {
            var referenceListTreeId = ids.ReferenceListRootId;

            var referenceListTree = new List<EquationIndexTreeNode>
            {
                CreateSelectFromListNode(BestmixDomainType.Site.TranslateTokenPlural, BestmixImage.Site, referenceListTreeId, 1, () => CreateEntityFromListSelection(CreateEntityGridContext<ListSite>(UserSettingKey.SelectSingleSite_GridLayout), new NorrorelFilter<ListSite>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Sites.Get(\"{{0}}\")", true),
                CreateSelectFromListNode(BestmixDomainType.Customer.TranslateTokenPlural, BestmixImage.Customer, referenceListTreeId, 2, () => CreateEntityFromListSelection(CreateEntityGridContext<ListCustomer>(UserSettingKey.SelectSingleCustomer_GridLayout), new NorrorelFilter<ListCustomer>(l => l.Id, NorrorelFilterOperator.GreaterThan, -1)), $"Customers.Get(\"{{0}}\")", true),
                CreateSelectFromListNode(BestmixDomainType.AnimalType.TranslateTokenPlural, BestmixImage.AnimalType, referenceListTreeId, 7, () => CreateEntityFromListSelection(CreateEntityGridContext<ListAnimalType>(UserSettingKey.SelectSingleAnimalType_GridLayout)), $"AnimalTypes.Get(\"{{0}}\")", true),
                CreateSelectFromListNode(BestmixDomainType.Nutrient.TranslateTokenPlural, BestmixImage.Nutrient, referenceListTreeId, 10, () => CreateEntityFromListSelection(CreateEntityGridContext<ListNutrient>(UserSettingKey.SelectSingleNutrient_GridLayout)), $"Nutrients.Get(\"{{0}}\")", true)
            };

            return referenceListTree;
        }

        /// <summary>
        /// Returns thirteen property items built from the domain type's token, image and Name. They
        /// are a subset of the formula properties, with no price, weight or composition entries.
        /// </summary>
        private static List<EquationCodeDescriptionItem> GetProperties(NorrorelDomainType domainType, NorrorelImage image, string name)
        {
            var properties = new List<EquationCodeDescriptionItem>
            {
                new EquationCodeDescriptionItem(@"Code", BestmixToken.UiLabel_Equation_Code.WithParamsToLower(domainType.TranslateToken), image, $"{name}.Code"),
                new EquationCodeDescriptionItem(@"Site", BestmixToken.UiLabel_Equation_Site.WithParamsToLower(domainType.TranslateToken), BestmixImage.Site, $"{name}.Site"),
                new EquationCodeDescriptionItem(@"Customer", BestmixToken.UiLabel_Equation_Customer.WithParamsToLower(domainType.TranslateToken), BestmixImage.Customer, $"{name}.Customer"),
                new EquationCodeDescriptionItem(@"Folder", BestmixToken.UiLabel_Equation_Folder.WithParamsToLower(domainType.TranslateToken), NorrorelImage.Folder, $"{name}.Folder"),
                new EquationCodeDescriptionItem(@"AnimalType", BestmixToken.UiLabel_Equation_AnimalType.WithParamsToLower(domainType.TranslateToken), BestmixImage.AnimalType, $"{name}.AnimalType"),
                new EquationCodeDescriptionItem(@"Type", BestmixToken.UiLabel_Equation_FormulaType.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.Type"),
                new EquationCodeDescriptionItem(@"Template", BestmixToken.UiLabel_Equation_Template.WithParamsToLower(domainType.TranslateToken), BestmixImage.RecipeTemplate, $"{name}.Template"),
                new EquationCodeDescriptionItem(@"Version", BestmixToken.UiLabel_Equation_Version.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.Version"),
                new EquationCodeDescriptionItem(@"ActiveVersion", BestmixToken.UiLabel_Equation_ActiveVersion, NorrorelImage.None, $"{name}.ActiveVersion"),
                new EquationCodeDescriptionItem(@"ReferenceNutrient", BestmixToken.UiLabel_Equation_ReferenceNutrient.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.ReferenceNutrient"),
                new EquationCodeDescriptionItem(@"ReferenceNutrientValue", BestmixToken.UiLabel_Equation_ReferenceNutrientValue.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.ReferenceNutrientValue"),
                new EquationCodeDescriptionItem(@"BatchWeight", BestmixToken.UiLabel_Equation_BatchWeight.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.BatchWeight"),
                new EquationCodeDescriptionItem(@"InclusionRate", BestmixToken.UiLabel_Equation_InclusionRate.WithParamsToLower(domainType.TranslateToken), NorrorelImage.None, $"{name}.InclusionRate")
            };
            return properties;
        }

        /// <summary>
        /// Adds the four analysis leaves, Absolute through OnReferenceNutrient, under a container
        /// whose id the caller drew. Only Absolute passes true for absolute units, and no
        /// constraint groups or InConcentrate leaf follow.
        /// </summary>
        private static void BuildRecipeMultiblendProjectAnalysisTreeItems(List<EquationIndexTreeNode> tree, Equation equation, string name, int parentId, int id)
        {
            tree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Analysis, BestmixImage.Nutrient, id, parentId));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Absolute, BestmixImage.Nutrient, id, 1, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, true)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.Absolute}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_OnProduct, BestmixImage.Nutrient, id, 2, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.OnProduct}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_OnDryMatter, BestmixImage.Nutrient, id, 3, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.OnDryMatter}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_OnReferenceNutrient, BestmixImage.Nutrient, id, 4, () => CreateEntityFromListSelection(CreateNutrientsGridContextWithUnit(equation, false)), $"{name}.{JaldatiaScriptProperties.Analysis}.{JaldatiaScriptProperties.OnReferenceNutrient}(\"{{0}}\")"));
        }

        /// <summary>
        /// Adds the same four parameter leaves as BuildParametersTreeItems, under the caller's
        /// container id.
        /// </summary>
        private static void BuildRecipeMultiblendProjectParametersTreeItems(List<EquationIndexTreeNode> tree, Equation equation, string name, int parentId, int id)
        {
            tree.Add(CreateChildNode(BestmixToken.UiLabel_Equation_Parameters, BestmixImage.Parameter, id, parentId));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Value, BestmixImage.Parameter, id, 1, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Value}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Minimum, BestmixImage.Parameter, id, 2, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Minimum}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Maximum, BestmixImage.Parameter, id, 3, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNumericNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Maximum}(\"{{0}}\")"));
            tree.Add(CreateSelectFromListNode(BestmixToken.UiLabel_Equation_Target, BestmixImage.Parameter, id, 4, () => CreateEntityFromListSelection(CreateParametersGridContextWithUnit(equation), ParameterFilterHelper.ParameterFilterNoTableNoReport()), $"{name}.{JaldatiaScriptProperties.Parameters}.{JaldatiaScriptProperties.Target}(\"{{0}}\")"));
        }

        /// <summary>
        /// Makes a container node with a drawn id under parentid. It uses the same Root node type
        /// as CreateRootNode, so only ParentId tells the two apart. It sets no SiblingPosition, and
        /// passing a null parentid would give a node built exactly like a root.
        /// </summary>
        private static EquationIndexTreeNode CreateChildNode(NorrorelTranslateToken token, NorrorelImage image, int id, int? parentid)
        {
            return new EquationIndexTreeNode
            {
                NodeType = EquationIndexTreeNodeType.Root,
                DisplayToken = token,
                Image = image,
                HierarchicalId = id,
                ParentId = parentid
            };
        }

        /// <summary>
        /// Makes a top-level container. ParentId is never set, and its id comes from the caller's
        /// generator.
        /// </summary>
        private static EquationIndexTreeNode CreateRootNode(NorrorelTranslateToken token, NorrorelImage image, int id)
        {
            return new EquationIndexTreeNode
            {
                NodeType = EquationIndexTreeNodeType.Root,
                DisplayToken = token,
                Image = image,
                HierarchicalId = id
            };
        }

        /// <summary>
        /// Uses the same id rule as CreateSelectFromListNode: HierarchicalId = parentid +
        /// siblingposition. With showImage false the node shows NorrorelImage.None whatever image
        /// is passed.
        /// </summary>
        private static EquationIndexTreeNode CreateCodeDescriptionNode(NorrorelTranslateToken token, NorrorelImage image, int parentid, int siblingposition, IList<EquationCodeDescriptionItem> items, bool showImage = false)
        {
            return new EquationIndexTreeNode
            {
                NodeType = EquationIndexTreeNodeType.CodeDescriptionItems,
                DisplayToken = token,
                Image = showImage ? image : NorrorelImage.None,
                HierarchicalId = parentid + siblingposition,
                SiblingPosition = siblingposition,
                ParentId = parentid,
                Items = items
            };
        }

        /// <summary>
        /// Makes a leaf that stores creator without calling it, so no grid or view model exists
        /// until the delegate runs. The snippet is stored as given, with its {0} slot unfilled. Its
        /// id follows the parentid + siblingposition rule shared with CreateCodeDescriptionNode.
        /// </summary>
        private static EquationIndexTreeNode CreateSelectFromListNode(NorrorelTranslateToken token, NorrorelImage image, int parentid, int siblingposition, Func<IViewModelWithSelectedItem> creator, string snippet, bool showImage = false)
        {
            return new EquationIndexTreeNode
            {
                NodeType = EquationIndexTreeNodeType.SelectFromListItems,
                DisplayToken = token,
                Image = showImage ? image : NorrorelImage.None,
                HierarchicalId = parentid + siblingposition,
                SiblingPosition = siblingposition,
                ParentId = parentid,
                SelectFromListCreator = creator,
                ScriptSnippet = snippet
            };
        }

        /// <summary>
        /// Builds the function catalogue. It has a root with ten code-description leaves at root +
        /// 1 to root + 10: an All list followed by nine sections. Only the General section varies;
        /// it grows with the domain type, equation type, equation model, application settings and
        /// feature permissions. The other eight sections are fixed. It draws exactly one id, the
        /// root's.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildVbFunctionTreeItems(NorrorelDomainType domainType, ApplicationSettings applicationSettings, PermissionSet permissions, EquationTreeNodeIdGenerator ids, BestmixEquationType equationType = null, NorrorelModel equationModel = null)
        {
            // equationType defaults to null, and then all three flags are false. Each flag
            // compares against a static instance with ==.
            var isLabelEquation = equationType == BestmixEquationType.LabelEquation;
            var isRecipePriceCalculation = equationType == BestmixEquationType.RecipePriceCalculation;
            var isRecipeMultiblend = equationType == BestmixEquationType.RecipeInMultiblend;

            // These five General entries are always present. Every conditional entry below is
            // appended after them in the order of the checks.
            var properties = new List<EquationCodeDescriptionItem>
            {
                // General
                new EquationCodeDescriptionItem(@"Dim", BestmixToken.UiLabel_Equation_Function_Dim, BestmixImage.Equation, "Dim "),
                new EquationCodeDescriptionItem(@"StartTimer", BestmixToken.UiLabel_Equation_Function_StartTimer, BestmixImage.Equation, "StartTimer()\n"),
                new EquationCodeDescriptionItem(@"StopTimer", BestmixToken.UiLabel_Equation_Function_StopTimer, BestmixImage.Equation, "StopTimer()\n"),                
                new EquationCodeDescriptionItem(@"Output", BestmixToken.UiLabel_Equation_Function_Output, BestmixImage.Equation, "Output()"),
                new EquationCodeDescriptionItem(@"ExecuteEquation", BestmixToken.UiLabel_Equation_Function_ExecuteEquation, BestmixImage.Equation, "ExecuteEquation(Equations.Get(\"equationcode\"))"),
            };

            // ExecuteLookupTable is offered to every type except production orders, and never for
            // price-calculation, label or multiblend equations.
            if (!domainType.DomainObjectType.Is<ProductionOrder>() && !isRecipePriceCalculation && !isLabelEquation && !isRecipeMultiblend)
            {
                properties.Add(new EquationCodeDescriptionItem(@"ExecuteLookupTable", BestmixToken.UiLabel_Equation_Function_ExecuteLookupTable, BestmixImage.Equation, "ExecuteLookupTable(LookupTables.Get(\"lookuptablecode\"))"));
            }

            // ExecuteSFRWebservice needs both an ingredient domain type and a configured connector
            // in applicationSettings.
            if (domainType.DomainObjectType.Is<Ingredient>())
            {
                if (applicationSettings.MySfrConnectorConfigured)
                {
                    properties.Add(new EquationCodeDescriptionItem(@"ExecuteSFRWebservice", BestmixToken.UiLabel_Equation_Function_ExecuteSfrWebservice, BestmixImage.Equation, "ExecuteSFRWebservice()"));
                }
            }            

            // The AFZ, CVB and MyFeedPrint entries each need an ingredient domain type plus their
            // own feature, so an ingredient can get none, some or all three.
            if (domainType.DomainObjectType.Is<Ingredient>() && permissions.HasFeature(BestmixFeature.MyAFZ, false))
            {
                properties.Add(new EquationCodeDescriptionItem(@"ExecuteAFZ", BestmixToken.UiLabel_Equation_Function_ExecuteAfz, BestmixImage.Equation, "ExecuteMyPublicApiCalculateIngredient(\"MyAFZ\")"));
            }

            if (domainType.DomainObjectType.Is<Ingredient>() && permissions.HasFeature(BestmixFeature.MyCVB, false))
            {
                properties.Add(new EquationCodeDescriptionItem(@"ExecuteCVB", BestmixToken.UiLabel_Equation_Function_ExecuteCvb, BestmixImage.Equation, "ExecuteMyPublicApiCalculateIngredient(\"MyCVB\")"));
            }

            if (domainType.DomainObjectType.Is<Ingredient>() && permissions.HasFeature(BestmixFeature.MyFeedPrint, false))
            {
                properties.Add(new EquationCodeDescriptionItem(@"ExecuteMyFeedPrintAPI", BestmixToken.UiLabel_Equation_Function_ExecuteMyFeedPrint, BestmixImage.Equation, "ExecuteMyFeedPrintAPI(\"siteCodeForDebug\")"));
            }

            // Trace: take a type that is a Formula and a Ration, but not a ProductionOrder,
            // Ingredient, Recipe or FormulaProject, with equationType null, model CNCPS and no
            // features. General then holds Dim, StartTimer, StopTimer, Output, ExecuteEquation,
            // ExecuteLookupTable, Optimize, ExecuteCNCPS, ExecuteSustellAPI, EquationContext.
            if (domainType.DomainObjectType.Is<Formula>() && !isRecipePriceCalculation && !isLabelEquation && !isRecipeMultiblend)
            {
                properties.Add(new EquationCodeDescriptionItem(@"Optimize", BestmixToken.UiLabel_Equation_Function_Optimize, BestmixImage.Equation, "status = Optimize()"));
                if (domainType.DomainObjectType.Is<Ration>())
                {
                    // Only the CNCPS and DairySim models add an entry. Any other model, or the
                    // default null, adds neither.
                    if (equationModel == NorrorelModel.CNCPS)
                    {
                        properties.Add(new EquationCodeDescriptionItem(@"ExecuteCNCPS", BestmixToken.UiLabel_Equation_AMTS_ExecuteCNCPS, BestmixImage.Equation, "AMTS.ExecuteCNCPS()"));
                    }
                    else if (equationModel == NorrorelModel.DairySim)
                    {
                        properties.Add(new EquationCodeDescriptionItem(@"ExecuteDairySimAPI", BestmixToken.UiLabel_Equation_ExecuteDairySimAPI, BestmixImage.Equation, "ExecuteDairySimAPI()"));
                    }
                }

                properties.Add(new EquationCodeDescriptionItem(@"ExecuteSustellAPI", BestmixToken.UiLabel_Equation_Function_ExecuteSustellAPI, BestmixImage.Equation, "ExecuteSustellAPI()"));
                // Either CalveTix feature is enough for the feed-only entry, and holding both adds
                // it only once.
                if (permissions.HasFeature(BestmixFeature.CalveTixEssential, false) || permissions.HasFeature(BestmixFeature.CalveTixFeedonly, false))
                {
                    properties.Add(new EquationCodeDescriptionItem(@"ExecuteOpteinicsLCIAfeedonly", BestmixToken.UiLabel_Equation_Function_ExecuteCalveTixLCIAfeedonly, BestmixImage.Equation, "ExecuteOpteinicsLCIAfeedonly()"));
                }

                // ExecuteUpHAPI is nested in the formula check, so it also needs the equation type
                // to be none of the three excluded ones.
                if (domainType.DomainObjectType.Is<Recipe>())
                {
                    properties.Add(new EquationCodeDescriptionItem(@"ExecuteUpHAPI", BestmixToken.UiLabel_Equation_Function_ExecuteUpHAPI, BestmixImage.Equation, "ExecuteUpHAPI()"));
                }
            }

            // Rations get EquationContext here even for label or multiblend equations, because
            // this check ignores the equation-type flags.
            if (domainType.DomainObjectType.Is<Ration>())
            {
                properties.Add(new EquationCodeDescriptionItem(@"EquationContext", BestmixToken.UiLabel_Equation_Function_EquationContext, BestmixImage.Equation, "EquationContext"));
            }

            // For recipes, multiblend equations are the only equation type excluded.
            // Price-calculation and label equations still get EquationContext and
            // CalculateRecipePrice.
            if (domainType.DomainObjectType.Is<Recipe>() && !isRecipeMultiblend)
            {
                properties.Add(new EquationCodeDescriptionItem(@"EquationContext", BestmixToken.UiLabel_Equation_Function_EquationContext, BestmixImage.Equation, "EquationContext"));
                properties.Add(new EquationCodeDescriptionItem(@"CalculateRecipePrice", BestmixToken.UiLabel_Equation_Function_CalculateRecipePrice, BestmixImage.Equation, "CalculateRecipePrice(IngredientPricelists.Get(\"IngredientPriceListCode\"))"));

                // The three extra price entries appear only for recipe price calculations, after
                // CalculateRecipePrice.
                if (isRecipePriceCalculation)
                {
                    properties.Add(new EquationCodeDescriptionItem(@"CalculateRecipePriceComplete", BestmixToken.UiLabel_Equation_Function_CalculateRecipePriceComplete, BestmixImage.Equation, "CalculateRecipePriceComplete(IngredientPricelists.Get(\"IngredientPriceListCode\"))"));
                    properties.Add(new EquationCodeDescriptionItem(@"CalculateProductPrice", BestmixToken.UiLabel_Equation_Function_CalculateProductPrice, BestmixImage.Equation, "CalculateProductPrice(IngredientPricelists.Get(\"IngredientPriceListCode\"))"));
                    properties.Add(new EquationCodeDescriptionItem(@"CalculateProductPriceComplete", BestmixToken.UiLabel_Equation_Function_CalculateProductPriceComplete, BestmixImage.Equation, "CalculateProductPriceComplete(IngredientPricelists.Get(\"IngredientPriceListCode\"))"));
                }
            }

            // Each of the three project LCIA entries depends on its own feature, so a project can
            // get zero to three of them.
            if (domainType.DomainObjectType.Is<FormulaProject>() && permissions.HasFeature(BestmixFeature.CalveTixLCIAPigs, false))
            {
                properties.Add(new EquationCodeDescriptionItem(@"ExecuteOpteinicsAPILCIApig", BestmixToken.UiLabel_Equation_Function_ExecuteCalveTixAPILCIApig, BestmixImage.Equation, "ExecuteOpteinicsAPI(\"getLCIApig\")"));
            }

            if (domainType.DomainObjectType.Is<FormulaProject>() && permissions.HasFeature(BestmixFeature.CalveTixLCIAPoultry, false))
            {
                properties.Add(new EquationCodeDescriptionItem(@"ExecuteOpteinicsAPILCIApoultry", BestmixToken.UiLabel_Equation_Function_ExecuteCalveTixAPILCIApoultry, BestmixImage.Equation, "ExecuteOpteinicsAPI(\"getLCIApoultry\")"));
            }

            if (domainType.DomainObjectType.Is<FormulaProject>() && permissions.HasFeature(BestmixFeature.CalveTixLCIADairy, false))
            {
                properties.Add(new EquationCodeDescriptionItem(@"ExecuteOpteinicsAPILCIAdairy", BestmixToken.UiLabel_Equation_Function_ExecuteCalveTixAPILCIAdairy, BestmixImage.Equation, "ExecuteOpteinicsAPI(\"getLCIAdairy\")"));
            }

            // Sections two to nine do not depend on any argument, so they are the same for every
            // domain and equation type.
            var properties2 = new List<EquationCodeDescriptionItem>
            {
                // Variable Types
                new EquationCodeDescriptionItem(@"Double", BestmixToken.UiLabel_Equation_Function_Double, BestmixImage.Equation, "Double "),
                new EquationCodeDescriptionItem(@"String", BestmixToken.UiLabel_Equation_Function_String, BestmixImage.Equation, "String "),
                new EquationCodeDescriptionItem(@"Integer", BestmixToken.UiLabel_Equation_Function_Integer, BestmixImage.Equation, "Integer "),
                new EquationCodeDescriptionItem(@"Array", BestmixToken.UiLabel_Equation_Function_Array, BestmixImage.Equation, "Array "),
                new EquationCodeDescriptionItem(@"Boolean", BestmixToken.UiLabel_Equation_Function_Boolean, BestmixImage.Equation, "Boolean"),
            };

            var properties3 = new List<EquationCodeDescriptionItem>
            {
                // Numeric Functions
                new EquationCodeDescriptionItem(@"Abs", BestmixToken.UiLabel_Equation_Function_Abs, BestmixImage.Equation, "Abs "),
                new EquationCodeDescriptionItem(@"Min", BestmixToken.UiLabel_Equation_Function_Min, BestmixImage.Equation, "Min "),
                new EquationCodeDescriptionItem(@"Max", BestmixToken.UiLabel_Equation_Function_Max, BestmixImage.Equation, "Max "),
                new EquationCodeDescriptionItem(@"Log", BestmixToken.UiLabel_Equation_Function_Logarithm, BestmixImage.Equation, "Log "),
                new EquationCodeDescriptionItem(@"Ln", BestmixToken.UiLabel_Equation_Function_Ln, BestmixImage.Equation, "Ln "),
                new EquationCodeDescriptionItem(@"Log10", BestmixToken.UiLabel_Equation_Function_Logarithm10, BestmixImage.Equation, "Log10 "),
                new EquationCodeDescriptionItem(@"Exp", BestmixToken.UiLabel_Equation_Function_Exp, BestmixImage.Equation, "Exp "),
                new EquationCodeDescriptionItem(@"DblEqual", BestmixToken.UiLabel_Equation_Function_DblEqual, BestmixImage.Equation, "DblEqual "),
                new EquationCodeDescriptionItem(@"Divide", BestmixToken.UiLabel_Equation_Function_Divide, BestmixImage.Equation, "Divide(A,B) "),
                new EquationCodeDescriptionItem(@"StdRound", BestmixToken.UiLabel_Equation_Function_StdRound, BestmixImage.Equation, "StdRound "),
                new EquationCodeDescriptionItem(@"SafeDbl", BestmixToken.UiLabel_Equation_Function_SafeDbl, BestmixImage.Equation, "SafeDbl "),
                new EquationCodeDescriptionItem(@"RunsInEditor", BestmixToken.UiLabel_Equation_Function_RunsInEditor, BestmixImage.Equation, "RunsInEditor"),
            };

            var properties4 = new List<EquationCodeDescriptionItem>
            {
                // Date functions
                new EquationCodeDescriptionItem(@"DateFunctions.Today", BestmixToken.UiLabel_Equation_Function_DateFunctions_Today, BestmixImage.Equation, "DateFunctions.Today()"),
                new EquationCodeDescriptionItem(@"DateFunctions.Date", BestmixToken.UiLabel_Equation_Function_DateFunctions_Date, BestmixImage.Equation, "DateFunctions.Date(year,month,day)"),
                new EquationCodeDescriptionItem(@"DateFunctions.Day", BestmixToken.UiLabel_Equation_Function_DateFunctions_Day, BestmixImage.Equation, "DateFunctions.Day(date)"),
                new EquationCodeDescriptionItem(@"DateFunctions.Month", BestmixToken.UiLabel_Equation_Function_DateFunctions_Month, BestmixImage.Equation, "DateFunctions.Month(date)"),
                new EquationCodeDescriptionItem(@"DateFunctions.Year", BestmixToken.UiLabel_Equation_Function_DateFunctions_Year, BestmixImage.Equation, "DateFunctions.Year(date)"),
                new EquationCodeDescriptionItem(@"DateFunctions.DayOfYear", BestmixToken.UiLabel_Equation_Function_DateFunctions_DayOfYear, BestmixImage.Equation, "DateFunctions.DayOfYear(date)"),
                new EquationCodeDescriptionItem(@"DateFunctions.DayOfWeek", BestmixToken.UiLabel_Equation_Function_DateFunctions_DayOfWeek, BestmixImage.Equation, "DateFunctions.DayOfWeek(date)"),
                new EquationCodeDescriptionItem(@"DateFunctions.AddDays", BestmixToken.UiLabel_Equation_Function_DateFunctions_AddDays, BestmixImage.Equation, "DateFunctions.AddDays(date,days)"),
                new EquationCodeDescriptionItem(@"DateFunctions.AddMonths", BestmixToken.UiLabel_Equation_Function_DateFunctions_AddMonths, BestmixImage.Equation, "DateFunctions.AddMonths(date,months)"),
                new EquationCodeDescriptionItem(@"DateFunctions.AddYears", BestmixToken.UiLabel_Equation_Function_DateFunctions_AddYears, BestmixImage.Equation, "DateFunctions.AddYears(date,years)"),
                new EquationCodeDescriptionItem(@"DateFunctions.Subtract", BestmixToken.UiLabel_Equation_Function_DateFunctions_Subtract, BestmixImage.Equation, "DateFunctions.Subtract(date1,date2)"),
            };

            var properties5 = new List<EquationCodeDescriptionItem>
            {
                // String Functions
                new EquationCodeDescriptionItem(@"Left", BestmixToken.UiLabel_Equation_Function_Left, BestmixImage.Equation, "Left "),
                new EquationCodeDescriptionItem(@"Len", BestmixToken.UiLabel_Equation_Function_Len, BestmixImage.Equation, "Len "),
                new EquationCodeDescriptionItem(@"Mid", BestmixToken.UiLabel_Equation_Function_Mid, BestmixImage.Equation, "Mid "),
                new EquationCodeDescriptionItem(@"Right", BestmixToken.UiLabel_Equation_Function_Right, BestmixImage.Equation, "Right "),
                new EquationCodeDescriptionItem(@"Str", BestmixToken.UiLabel_Equation_Function_Str, BestmixImage.Equation, "Str "),
                new EquationCodeDescriptionItem(@"Trim", BestmixToken.UiLabel_Equation_Function_Trim, BestmixImage.Equation, "Trim "),
            };

            var properties6 = new List<EquationCodeDescriptionItem>
            {
                // Operators
                new EquationCodeDescriptionItem(@"+", BestmixToken.UiLabel_Equation_Function_PlusSign, BestmixImage.Equation, "+"),
                new EquationCodeDescriptionItem(@"-", BestmixToken.UiLabel_Equation_Function_MinusSign, BestmixImage.Equation, "-"),
                new EquationCodeDescriptionItem(@"*", BestmixToken.UiLabel_Equation_Function_TimesSign, BestmixImage.Equation, "*"),
                new EquationCodeDescriptionItem(@"/", BestmixToken.UiLabel_Equation_Function_DivideSign, BestmixImage.Equation, "/"),
                new EquationCodeDescriptionItem(@"^", BestmixToken.UiLabel_Equation_Function_CaretSign, BestmixImage.Equation, "^"),
                new EquationCodeDescriptionItem(@"=", BestmixToken.UiLabel_Equation_Function_EqualSign, BestmixImage.Equation, "="),
                new EquationCodeDescriptionItem(@"<", BestmixToken.UiLabel_Equation_Function_LessThenSign, BestmixImage.Equation, "<"),
                new EquationCodeDescriptionItem(@"<=", BestmixToken.UiLabel_Equation_Function_LessOrEqualSign, BestmixImage.Equation, "<="),
                new EquationCodeDescriptionItem(@"<>", BestmixToken.UiLabel_Equation_Function_NotEqualSign, BestmixImage.Equation, "<>"),
                new EquationCodeDescriptionItem(@">", BestmixToken.UiLabel_Equation_Function_GreaterThenSign, BestmixImage.Equation, ">"),
                new EquationCodeDescriptionItem(@">=", BestmixToken.UiLabel_Equation_Function_GreaterOrEqualSign, BestmixImage.Equation, ">="),
                new EquationCodeDescriptionItem(@"(", BestmixToken.UiLabel_Equation_Function_ParenthesisLeftSign, BestmixImage.Equation, "("),
                new EquationCodeDescriptionItem(@")", BestmixToken.UiLabel_Equation_Function_ParenthesisRightSign, BestmixImage.Equation, ")"),
                new EquationCodeDescriptionItem(@"MOD", BestmixToken.UiLabel_Equation_Function_Mod, BestmixImage.Equation, "MOD "),
            };

            // The If and loop snippets embed newline characters to leave blank lines between the
            // keywords.
            var properties7 = new List<EquationCodeDescriptionItem>
            {
                // Conditional Statements
                new EquationCodeDescriptionItem(@"If..Then", BestmixToken.UiLabel_Equation_Function_IfThen, BestmixImage.Equation, "If\n\nThen"),
                new EquationCodeDescriptionItem(@"If..Then..Else", BestmixToken.UiLabel_Equation_Function_IfThenElse, BestmixImage.Equation, "If\n\nThen\n\nElse"),
                new EquationCodeDescriptionItem(@"If..Then..ElseIf", BestmixToken.UiLabel_Equation_Function_IfThenElseIf, BestmixImage.Equation, "If\n\nThen\n\nElseIf"),
                new EquationCodeDescriptionItem(@"Select Case", BestmixToken.UiLabel_Equation_Function_SelectCase, BestmixImage.Equation, "Select Case"),
           };

            var properties8 = new List<EquationCodeDescriptionItem>
            {
                // Looping Statement
                new EquationCodeDescriptionItem(@"For..Next", BestmixToken.UiLabel_Equation_Function_ForNext, BestmixImage.Equation, "For\n\nNext"),
                new EquationCodeDescriptionItem(@"For..Each..Next", BestmixToken.UiLabel_Equation_Function_ForEachNext, BestmixImage.Equation, "For\n\nEach\n\nNext"),
                new EquationCodeDescriptionItem(@"Do..Loop", BestmixToken.UiLabel_Equation_Function_DoLoop, BestmixImage.Equation, "Do\n\nLoop"),
           };

            // Keywords repeats Dim and Output from General, with the same labels but snippets "Dim
            // " and "Output " against General's "Dim " and "Output()".
            var properties9 = new List<EquationCodeDescriptionItem>
            {
                // Keywords
                new EquationCodeDescriptionItem(@"Case", BestmixToken.UiLabel_Equation_Function_Case, BestmixImage.Equation, "Case "),
                new EquationCodeDescriptionItem(@"Dim", BestmixToken.UiLabel_Equation_Function_Dim, BestmixImage.Equation, "Dim "),
                new EquationCodeDescriptionItem(@"Do", BestmixToken.UiLabel_Equation_Function_Do, BestmixImage.Equation, "Do "),
                new EquationCodeDescriptionItem(@"Else", BestmixToken.UiLabel_Equation_Function_Else, BestmixImage.Equation, "Else "),
                new EquationCodeDescriptionItem(@"ElseIf", BestmixToken.UiLabel_Equation_Function_ElseIf, BestmixImage.Equation, "ElseIf "),
                new EquationCodeDescriptionItem(@"End", BestmixToken.UiLabel_Equation_Function_End, BestmixImage.Equation, "End "),
                new EquationCodeDescriptionItem(@"Error", BestmixToken.UiLabel_Equation_Function_Error, BestmixImage.Equation, "Error "),
                new EquationCodeDescriptionItem(@"Exit", BestmixToken.UiLabel_Equation_Function_Exit, BestmixImage.Equation, "Exit "),
                new EquationCodeDescriptionItem(@"For", BestmixToken.UiLabel_Equation_Function_For, BestmixImage.Equation, "For "),
                new EquationCodeDescriptionItem(@"If", BestmixToken.UiLabel_Equation_Function_If, BestmixImage.Equation, "If "),
                new EquationCodeDescriptionItem(@"Is", BestmixToken.UiLabel_Equation_Function_Is, BestmixImage.Equation, "Is "),
                new EquationCodeDescriptionItem(@"Loop", BestmixToken.UiLabel_Equation_Function_Loop, BestmixImage.Equation, "Loop "),
                new EquationCodeDescriptionItem(@"Next", BestmixToken.UiLabel_Equation_Function_Next, BestmixImage.Equation, "Next"),
                new EquationCodeDescriptionItem(@"On", BestmixToken.UiLabel_Equation_Function_On, BestmixImage.Equation, "On "),
                new EquationCodeDescriptionItem(@"Output", BestmixToken.UiLabel_Equation_Function_Output, BestmixImage.Equation, "Output "),
                new EquationCodeDescriptionItem(@"Private", BestmixToken.UiLabel_Equation_Function_Private, BestmixImage.Equation, "Private "),
                new EquationCodeDescriptionItem(@"Public", BestmixToken.UiLabel_Equation_Function_Public, BestmixImage.Equation, "Public "),
                new EquationCodeDescriptionItem(@"ReDim", BestmixToken.UiLabel_Equation_Function_ReDim, BestmixImage.Equation, "ReDim "),
                new EquationCodeDescriptionItem(@"Resume", BestmixToken.UiLabel_Equation_Function_Resume, BestmixImage.Equation, "Resume "),
                new EquationCodeDescriptionItem(@"Select", BestmixToken.UiLabel_Equation_Function_Select, BestmixImage.Equation, "Select "),
                new EquationCodeDescriptionItem(@"Step", BestmixToken.UiLabel_Equation_Function_Step, BestmixImage.Equation, "Step "),
                new EquationCodeDescriptionItem(@"Sub", BestmixToken.UiLabel_Equation_Function_Sub, BestmixImage.Equation, "Sub "),
                new EquationCodeDescriptionItem(@"Then", BestmixToken.UiLabel_Equation_Function_Then, BestmixImage.Equation, "Then "),
                new EquationCodeDescriptionItem(@"To", BestmixToken.UiLabel_Equation_Function_To, BestmixImage.Equation, "To "),
                new EquationCodeDescriptionItem(@"Until", BestmixToken.UiLabel_Equation_Function_Until, BestmixImage.Equation, "Until "),
                new EquationCodeDescriptionItem(@"Wend", BestmixToken.UiLabel_Equation_Function_Wend, BestmixImage.Equation, "Wend "),
                new EquationCodeDescriptionItem(@"While", BestmixToken.UiLabel_Equation_Function_While, BestmixImage.Equation, "While "),
            };

            // All is the sections concatenated in display order, so Dim and Output appear twice in
            // it: once from General and once from Keywords.
            var allFunctions = new List<EquationCodeDescriptionItem>();
            allFunctions.AddRange(properties);
            allFunctions.AddRange(properties2);
            allFunctions.AddRange(properties3);
            allFunctions.AddRange(properties4);
            allFunctions.AddRange(properties5);
            allFunctions.AddRange(properties6);
            allFunctions.AddRange(properties7);
            allFunctions.AddRange(properties8);
            allFunctions.AddRange(properties9);

            var vbFunctionTree = new List<EquationIndexTreeNode>();
            // This is the only id drawn here. The ten section leaves take positions 1 to 10 under
            // it.
            var vbFunctionTreeId = ids.Next();
            vbFunctionTree.Add(CreateRootNode(BestmixToken.UiLabel_Equation_Functions, BestmixImage.Equation, vbFunctionTreeId));
            // All is passed showImage false, like every section, so no section leaf shows an
            // image.
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_All, BestmixImage.Equation, vbFunctionTreeId, 1, allFunctions, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_General, BestmixImage.Equation, vbFunctionTreeId, 2, properties, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_VariableTypes, BestmixImage.Equation, vbFunctionTreeId, 3, properties2, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_NumericFunctions, BestmixImage.Equation, vbFunctionTreeId, 4, properties3, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_DateFunctions, BestmixImage.Equation, vbFunctionTreeId, 5, properties4, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_StringFunctions, BestmixImage.Equation, vbFunctionTreeId, 6, properties5, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_Operators, BestmixImage.Equation, vbFunctionTreeId, 7, properties6, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_ConditionalStatements, BestmixImage.Equation, vbFunctionTreeId, 8, properties7, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_LoopingStatement, BestmixImage.Equation, vbFunctionTreeId, 9, properties8, false));
            vbFunctionTree.Add(CreateCodeDescriptionNode(BestmixToken.UiLabel_Equation_Keywords, BestmixImage.Equation, vbFunctionTreeId, 10, properties9, false));

            return vbFunctionTree;
        }

        /// <summary>
        /// Draws the reference-list root's id and then marks it on the generator. The other
        /// reference-list builders take ids.ReferenceListRootId as their parent and draw nothing,
        /// so their nodes attach to this root. The root shows the ApplicationSettings image.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildReferenceListTreeItem(EquationTreeNodeIdGenerator ids)
        {
            var referenceListTreeId = ids.Next();
            // The mark comes right after Next, so the id recorded on the generator is this root's.
            ids.MarkAsReferenceListRoot();
            return new List<EquationIndexTreeNode>
            {
                CreateRootNode(BestmixToken.UiLabel_Equation_ReferenceLists, BestmixImage.ApplicationSettings, referenceListTreeId),
            };
        }

        /// <summary>
        /// Adds the folder and equation pickers to the reference list. The folder node goes at
        /// position 3 or 4, or is left out for price calculations, and the equation node at 4 or 5.
        /// These positions fill the gaps that the type-specific reference builders leave.
        /// </summary>
        public static IList<EquationIndexTreeNode> BuildCommonReferenceListTreeItems(NorrorelDomainType domainType, BestmixEquationType equationType, INorrorelFilter folderFilter, EquationTreeNodeIdGenerator ids)
        {
            // Products are detected by the domain type, while ingredients and multiblend are
            // detected by the equation type. An ingredient equation on a product counts as both.
            var isProductsFolder = domainType == BestmixDomainType.Product;
            var isIngredients = equationType == BestmixEquationType.IngredientEquation;
            var isRecipeMultiblend = equationType == BestmixEquationType.RecipeInMultiblend;

            var referenceListTreeId = ids.ReferenceListRootId;
            var referenceListTree = new List<EquationIndexTreeNode>();

            if (isProductsFolder)
            {
                // Products get RecipeFolders: a folder picker limited to the Recipe domain type at
                // position 4, with snippet "RecipeFolders.Get("{0}")".
                referenceListTree.Add(BuildFoldersTreeItem(BestmixToken.UiLabel_Equation_RecipeFolders, BestmixDomainType.Recipe, folderFilter, "RecipeFolders", referenceListTreeId, 4));
            }
            else if (isRecipeMultiblend)
            {
                // Multiblend equations also list Recipe folders, but under the plain Folders label
                // and snippet at position 3.
                referenceListTree.Add(BuildFoldersTreeItem(BestmixDomainType.Folder.TranslateTokenPlural, BestmixDomainType.Recipe, folderFilter, "Folders", referenceListTreeId, 3));
            }
            else if (equationType != BestmixEquationType.RecipePriceCalculation)
            {
                // Every other equation type except recipe price calculation lists folders of its
                // own domain type, at 4 for ingredient equations and 3 otherwise. Price
                // calculations get no folder node.
                referenceListTree.Add(BuildFoldersTreeItem(BestmixDomainType.Folder.TranslateTokenPlural, domainType, folderFilter, "Folders", referenceListTreeId, isIngredients ? 4 : 3));
            }

            //filter on domain and equation type.
            var equationListFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, domainType.Name);
            // equationType.Name is read right away, so this method needs a non-null equationType,
            // unlike the builders where it is optional.
            equationListFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.EquationType.Name, NorrorelFilterOperator.EqualsCaseInsensitiveUnicode, equationType.Name);
            // Trace: an ingredient equation puts folders at 4 and equations at 5, while a formula
            // equation puts them at 3 and 4. The equation filter is built once above and shared by
            // every run of the creator.
            referenceListTree.Add(CreateSelectFromListNode(BestmixDomainType.Equation.TranslateTokenPlural, BestmixImage.Equation, referenceListTreeId, (isProductsFolder || isIngredients) ? 5 : 4, () => CreateEntityFromListSelection(CreateEntityGridContext<ListEquation>(UserSettingKey.SelectSingleEquation_GridLayout), equationListFilter), $"Equations.Get(\"{{0}}\")", true));

            return referenceListTree;
        }

        /// <summary>
        /// Wraps a prepared grid context in a SelectFromListContext and asks
        /// SelectEntityViewModelFactory for a single-select view model with no preset selections.
        /// The filter may be null, which is the default used by the unfiltered pickers.
        /// </summary>
        private static IViewModelWithSelectedItem CreateEntityFromListSelection<TList>(NorrorelGridContext<TList> customContext, NorrorelFilter<TList> filter = null)
            where TList : class, IListObject
        {
            var selectFromListViewModel = SelectEntityViewModelFactory.CreateInstance
                (isMultiSelect: false,
                filter: filter,
                selections: null,
                selectContext: new SelectFromListContext<TList>
                {
                    CustomContext = customContext
                });
            return selectFromListViewModel;
        }

        /// <summary>
        /// Builds code-description items for every table parameter found in allParameters. Each
        /// table gets Count, AddNewRow, Clear and Output entries, plus one entry per column
        /// parameter not blocked by security. Trace: a table T with visible columns A and B gives
        /// six items, the last two with codes "T =&gt; A" and "T =&gt; B". An input with no table
        /// parameters gives an empty list.
        /// </summary>
        private static List<EquationCodeDescriptionItem> BuildTableParametersIntellisense(NorrorelDomainType domainType, IEnumerable<IParameter> allParameters)
        {
            string name = domainType.Name;
            // The wrapper cache groups allParameters into tables. Items come out in whatever order
            // TableParameters.Values yields them.
            var tableParameterWrapperCache = new TableParameterWrapperCache(allParameters);
            var parameterImage = BestmixDomainType.Parameter.Image;
            var properties = new List<EquationCodeDescriptionItem>();
            foreach (var tableParameter in tableParameterWrapperCache.TableParameters.Values)
            {
                // With Name N the snippet reads N, the TableParameters property, then the Table
                // property applied to ("T"), then .Count. The label is filled with the table's
                // code.
                properties.Add(new EquationCodeDescriptionItem($"{tableParameter.EquationCode}.Count", BestmixToken.UiLabel_Equation_TableNumberOfRows.WithParams(tableParameter.EquationCode), parameterImage, $"{name}.{JaldatiaScriptProperties.TableParameters}.{JaldatiaScriptProperties.Table}(\"{tableParameter.EquationCode}\").Count"));
                properties.Add(new EquationCodeDescriptionItem($"{tableParameter.EquationCode}.AddNewRow", BestmixToken.UiLabel_Equation_TableAddNewRow.WithParams(tableParameter.EquationCode), parameterImage, $"{name}.{JaldatiaScriptProperties.TableParameters}.{JaldatiaScriptProperties.Table}(\"{tableParameter.EquationCode}\").AddNewRow"));
                properties.Add(new EquationCodeDescriptionItem($"{tableParameter.EquationCode}.Clear", BestmixToken.UiLabel_Equation_TableClear.WithParams(tableParameter.EquationCode), parameterImage, $"{name}.{JaldatiaScriptProperties.TableParameters}.{JaldatiaScriptProperties.Table}(\"{tableParameter.EquationCode}\").Clear"));
                properties.Add(new EquationCodeDescriptionItem($"{tableParameter.EquationCode}.Output", BestmixToken.UiLabel_Equation_TableOutput.WithParams(tableParameter.EquationCode), parameterImage, $"{name}.{JaldatiaScriptProperties.TableParameters}.{JaldatiaScriptProperties.Table}(\"{tableParameter.EquationCode}\").Output"));
                // Columns blocked by security are skipped, so a table whose columns are all
                // blocked still gets its four table-level entries.
                foreach (var parameter in tableParameter.TableData.ParameterIds.ListObjects.Where(x => !x.BlockedBySecurity))
                {
                    // A column snippet passes both codes to the Parameter property: the table's
                    // code first, then the column's.
                    properties.Add(new EquationCodeDescriptionItem($"{tableParameter.EquationCode} => {parameter.EquationCode}", BestmixToken.UiLabel_Equation_TableParameter.WithParams(tableParameter.EquationCode, parameter.EquationCode), parameterImage, $"{name}.{JaldatiaScriptProperties.TableParameters}.{JaldatiaScriptProperties.Parameter}(\"{tableParameter.EquationCode}\",\"{parameter.EquationCode}\")"));
                }
            }

            return properties;
        }

        /// <summary>
        /// Builds a nutrient overview grid with an extra Unit column and an equation-code label
        /// column, using a stored layout. The Unit lambda reads entityWithUnitSystem.UnitSystem
        /// each time a cell is computed, not when the grid is built.
        /// </summary>
        private static NorrorelGridContext<ListNutrient> CreateNutrientsGridContextWithUnit(IHasUnitSystem entityWithUnitSystem, bool absolute)
        {
            NorrorelGridContext<ListNutrient> customContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListNutrient>();
            // The calculated column is keyed by the row's Id, which is cast to int before lookup.
            // absolute picks the absolute unit over the weight-base unit.
            customContext.AddFieldCalculated(BestmixToken.Field_Unit, x => x.Id, nutrId => CalculateUnitForNutrient(entityWithUnitSystem.UnitSystem, (int)nutrId, absolute));
            customContext.AddFieldLabel(NorrorelTranslateToken.Field_EquationDisplayName, x => x.EquationCode);

            customContext.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SelectSingleNutrientWithUnit_GridLayout);
            return customContext;
        }

        /// <summary>
        /// Builds a plain ingredient overview grid with a stored layout and no extra columns.
        /// </summary>
        private static NorrorelGridContext<ListIngredient> CreateCompositionGridContextWithUnit()
        {
            NorrorelGridContext<ListIngredient> customContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListIngredient>();
            customContext.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SelectSingleNutrientWithUnit_GridLayout);
            return customContext;
        }

        /// <summary>
        /// Builds a plain allergen overview grid with the allergen layout setting and no extra
        /// columns.
        /// </summary>
        private static NorrorelGridContext<ListAllergen> CreateAllergensGridContextWithUnit()
        {
            NorrorelGridContext<ListAllergen> customContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListAllergen>();
            customContext.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SelectSingleAllergen_GridLayout);
            return customContext;
        }

        /// <summary>
        /// Builds a plain claim overview grid with the claim layout setting.
        /// </summary>
        private static NorrorelGridContext<ListClaim> CreateClaimsGridContext()
        {
            NorrorelGridContext<ListClaim> customContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListClaim>();
            customContext.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SelectSingleClaim_GridLayout);
            return customContext;
        }

        /// <summary>
        /// Builds a parameter overview grid with a Unit column. The unit system is read when each
        /// cell is computed, and there is an extra equation-code label column.
        /// </summary>
        private static NorrorelGridContext<ListParameter> CreateParametersGridContextWithUnit(IHasUnitSystem entityWithUnitSystem)
        {
            NorrorelGridContext<ListParameter> customContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListParameter>();
            customContext.AddFieldCalculated(BestmixToken.Field_Unit, x => x.Id, paramId => CalculateUnitForParameter(entityWithUnitSystem.UnitSystem, (int)paramId));
            customContext.AddFieldLabel(NorrorelTranslateToken.Field_EquationDisplayName, x => x.EquationCode);

            customContext.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SelectSingleParameterWithUnit_GridLayout);
            return customContext;
        }

        /// <summary>
        /// Builds a plain recipe-pricelist overview grid with its own layout setting.
        /// </summary>
        private static NorrorelGridContext<ListRecipePricelist> CreateRecipePricelistGridContext()
        {
            NorrorelGridContext<ListRecipePricelist> customContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListRecipePricelist>();
            customContext.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SelectSingleRecipePricelist_GridLayout);
            return customContext;
        }

        /// <summary>
        /// Returns the parameter's unit description from the unit system. A null unit system,
        /// decimal value or unit gives null, and so an empty cell.
        /// </summary>
        private static object CalculateUnitForParameter(ListUnitSystem currentUnitSystem, int paramId)
        {
            var decimalValue = currentUnitSystem?.GetParameterDecimalValue(paramId);
            return decimalValue?.ParameterUnit?.DescriptionOrNoDescription;
        }

        /// <summary>
        /// Returns the nutrient's absolute unit description when absolute is true, otherwise its
        /// weight-base unit description. Any null along the chain gives null rather than an
        /// exception.
        /// </summary>
        private static object CalculateUnitForNutrient(ListUnitSystem currentUnitSystem, int nutrientId, bool absolute)
        {
            if (absolute)
            {
                return currentUnitSystem?.GetFormatter(nutrientId)?.AbsoluteUnit?.DescriptionOrNoDescription;
            }

            return currentUnitSystem?.GetFormatter(nutrientId)?.WeightBaseUnit?.DescriptionOrNoDescription;
        }

        /// <summary>
        /// Builds the standard entity grid and then drops the fields whose token names appear in
        /// fieldTokenNamesToRemove.
        /// </summary>
        private static NorrorelGridContext<T> CreateEntityGridContext<T>(NorrorelUserSettingKey userSettingKey, List<string> fieldTokenNamesToRemove) where T : class, IListObject
        {
            var gridContext = CreateEntityGridContext<T>(userSettingKey);
            // Fields are matched by the name of their token, taken as a NorrorelEnum.
            var fieldsToRemove = gridContext.GridFields.Where(x => fieldTokenNamesToRemove.Contains((x.Token as NorrorelEnum).Name)).ToList();

            // Matching relies on every field's Token being a NorrorelEnum, since a failed as-cast
            // gives null and reading Name then throws. ToList above takes a snapshot of the
            // matches before removal, so GridFields is not changed while it is being enumerated.
            gridContext.GridFields.RemoveRange(fieldsToRemove);
            return gridContext;
        }

        /// <summary>
        /// Builds an overview grid without audit fields, using the layout stored under
        /// userSettingKey. It adds an equation-code label column only for list types that implement
        /// IHasEquationCode.
        /// </summary>
        private static NorrorelGridContext<T> CreateEntityGridContext<T>(NorrorelUserSettingKey userSettingKey) where T : class, IListObject
        {
            // ListIngredientPricelist is excluded by exact type, so it gets no equation-code
            // column even if it implements IHasEquationCode.
            bool ignoreEquationCode = typeof(T) == typeof(ListIngredientPricelist);
            var customContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<T>();
            var includeEquationCode = typeof(IHasEquationCode).IsAssignableFrom(typeof(T)) && !ignoreEquationCode;

            if (includeEquationCode)
            {
                // The label reads EquationCode through an as-cast. That is safe here only because
                // includeEquationCode has already checked that T implements IHasEquationCode.
                customContext.AddFieldLabel(NorrorelTranslateToken.Field_EquationDisplayName, x => (x as IHasEquationCode).EquationCode);
            }
            customContext.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);

            return customContext;
        }

        /// <summary>
        /// Builds a folder-picker leaf. Its filter requires both the given domain type's name,
        /// compared case-insensitively, and the caller's folderFilter. Its grid hides the
        /// ModifiedBy and ModifiedOn headers as well as the folder-navigation and selected-items
        /// panes.
        /// </summary>
        private static EquationIndexTreeNode BuildFoldersTreeItem(NorrorelTranslateToken token, NorrorelDomainType domainType, INorrorelFilter folderFilter, string scriptProperty, int parentid, int siblingposition)
        {
            Func<ISelectEntityViewModel<ListFolder>> creatorFolderListQuery;

            // The select context is created once and captured, so every run of the creator below
            // passes the same context object to the factory.
            SelectFromListContext<ListFolder> selectFromListContext = new()
            {
                GridOptions = new SelectGridOptions().WithExcludeHeaders(NorrorelTranslateToken.Field_ModifiedBy, NorrorelTranslateToken.Field_ModifiedOn),
                HideFolderNavigationPane = true,
                HideSelectedItemsPane = true
            };
            var entityFilter = new NorrorelFilter<ListFolder>(NorrorelBooleanOperator.And, new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualsCaseInsensitiveUnicode, domainType.Name), folderFilter);
            creatorFolderListQuery = () => SelectEntityViewModelFactory.CreateInstance
                (isMultiSelect: false,
                filter: entityFilter,
                selections: null,
                selectContext: selectFromListContext);
            // The plain string ".Get(\"{0}\")" gives the same literal {0} slot that the
            // interpolated snippets get from doubled braces; with scriptProperty "Folders" the
            // snippet is "Folders.Get("{0}")".
            return CreateSelectFromListNode(token, NorrorelImage.Folder, parentid, siblingposition, creatorFolderListQuery, scriptProperty + ".Get(\"{0}\")", true);
        }
    }
}

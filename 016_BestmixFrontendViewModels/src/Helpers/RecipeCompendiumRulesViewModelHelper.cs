/*
 * Builds two grid definitions for a compendium rules screen: a headerless one-column list of
 * product masters that reports selection changes to a caller-supplied async handler, and a rule
 * grid showing code, descriptions, animal species, use level and feed type. Each method only
 * configures a fresh context and returns it, so calls share no state. Row sources and the filter
 * are handed over as expressions rather than evaluated here.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class RecipeCompendiumRulesViewModelHelper
{
    public static INorrorelGridContext CreateProductMastersContext(
        Expression<Func<IEnumerable<ListProductMaster>>> rows,
        Func<ListProductMaster, Task> selectedProductMasterChanged)
    {
        var context = new NorrorelGridContext<ListProductMaster>();

        // The single column carries the null token as its title and takes one star of width; its
        // tooltip binds to DisplayValue while the cell shows DisplayProductMasterDetails.
        context.AddFieldLabel(NorrorelTranslateToken.NullToken, x => x.DisplayProductMasterDetails)
            .WithDynamicTooltipBindingPath<ListProductMaster>(x => x.DisplayValue)
            .WithWidthInStars(1);

        context.SelectedItemChanged = selectedProductMasterChanged;
        context.DynamicItems = rows;

        context.ShowAutoFilterRow = false;
        context.ShowGridLines = false;
        context.ShowColumnHeaders = false;

        return context;
    }

    public static INorrorelGridContext CreateCompendiumRulesContext(Expression<Func<IEnumerable<ProductMasterCompendiumRuleRow>>> rows, Expression<Func<INorrorelFilter>> filter, IControlUserSetting gridUserSettings, bool shouldAddUseColumn = false)
    {
        var avalonDockGridDefinition = new NorrorelGridContext<ProductMasterCompendiumRuleRow>();

        // The Use check box column exists only when shouldAddUseColumn is true, and it offers
        // check box options in the auto filter.
        if (shouldAddUseColumn)
        {
            avalonDockGridDefinition.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true)
                .WithShowCheckboxAutoFilterOptions(true);
        }

        avalonDockGridDefinition.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.CompendiumRule.Code);
        avalonDockGridDefinition.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.CompendiumRule.Description.Text);
        // The extended description column is defined but starts hidden.
        avalonDockGridDefinition.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.CompendiumRule.ExtendedDescription.Text)
            .WithIsVisible(false);
        avalonDockGridDefinition.AddFieldText(BestmixToken.Field_AnimalSpecies, x => x.CompendiumRule.AnimalSpecies);
        avalonDockGridDefinition.AddFieldText(BestmixToken.Field_UseLevel, x => x.CompendiumRule.UseLevel);
        avalonDockGridDefinition.AddFieldText(BestmixToken.Field_FeedType, x => x.CompendiumRule.FeedType)
            .WithWidthInPixels(200);

        // Unlike the product master list, this grid gets a fixed filter and user settings but no
        // selection handler.
        avalonDockGridDefinition.DynamicItems = rows;
        avalonDockGridDefinition.DynamicFixedFilter = filter;
        avalonDockGridDefinition.UserSettings = gridUserSettings;

        return avalonDockGridDefinition;
    }
}

/*
 * Defines the overview grid columns for declaration ingredients: the code, description and folder
 * fields with no extended description, then an E-number column, then the modified and created
 * audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewDeclarationIngredientGridContextBuilder : OverviewGridContextBuilderBase<OverviewDeclarationIngredient>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultFolderField();
        // A lambda selector binds this column, so the compiler checks that Enumber exists on
        // OverviewDeclarationIngredient.
        Context.AddFieldLabel(BestmixToken.Field_Enumber, x => x.Enumber);
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class RecipeMultiblendDataHelper
    {
    }
}

/*
 * Reuses the declaration category edit view model and its view for creating a category, binding it
 * to the declaration set editor passed in.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    [UseViewFrom(typeof(DeclarationCategoryCreateViewModel))]
    public class DeclarationCategoryCreateViewModel : DeclarationCategoryEditViewModel
    {
        public DeclarationCategoryCreateViewModel(DeclarationSetEditViewModel parentViewModel) : base(parentViewModel)
        {
            // ParentEntity is read from the parent's Entity here, so it reflects the set that the
            // parent holds when this view model is built.
            ParentViewModel = parentViewModel;
            ParentEntity = ParentViewModel.Entity;
        }
    }
}

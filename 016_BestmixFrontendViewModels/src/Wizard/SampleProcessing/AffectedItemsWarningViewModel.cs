/*
 * Shows a read-only grid of affected rows inside a confirm/cancel dialog. The constructor stores
 * the rows and sets the dialog's title, confirm button label and style. The grid is built only in
 * OnInitialized, after the base initialization has run, so GridContext is null until then. The
 * grid does not hold a copy of the rows: it reads the AffectedItems property through a delegate
 * each time it asks for items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.SampleProcessing;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing
{
    public class AffectedItemsWarningViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private NorrorelGridContext<AffectedItemsRow>? gridContext;
        private List<AffectedItemsRow> affectedItems;

        public override NorrorelImage    Image        => BestmixImage.Sample;
        public          NorrorelImage    WarningImage => BestmixImage.ValidityChecks;
        public          NorrorelTranslateToken WarningLabel => BestmixToken.Field_WarningAffectedAnalysis;

        public NorrorelGridContext<AffectedItemsRow>? GridContext
        {
            get => gridContext;
            set
            {
                if (Equals(gridContext, value)) return;
                gridContext = value;
                OnPropertyChanged();
            }
        }

        public List<AffectedItemsRow> AffectedItems
        {
            get => affectedItems;
            set
            {
                // Equals on two lists compares references, so reassigning the same list instance
                // after changing its contents raises no change notification.
                if (Equals(affectedItems, value)) return;
                affectedItems = value;
                OnPropertyChanged();
            }
        }

        public AffectedItemsWarningViewModel(List<AffectedItemsRow> rows)
        {
            DialogTitle = BestmixToken.UILabel_SampleProcessing;
            ConfirmOverrideToken = NorrorelTranslateToken.Button_Save;
            UseModernStyle = false;
            AffectedItems = rows;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Built here rather than in the constructor, so the column setup and the user-settings
            // lookup happen only once the dialog is initialized.
            GridContext = CreateGridContext();
        }

        public NorrorelGridContext<AffectedItemsRow>? CreateGridContext()
        {
            var context = new NorrorelGridContext<AffectedItemsRow>();

            context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Formula.Code, x => x.Formula.Image);
            context.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText);
            // The extended description column exists but starts hidden, and the stored user
            // settings can still change what is shown.
            context.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
            // The folder, site and customer columns cast Formula to an interface, so every row's
            // Formula must implement IHasFolder, IHasSite and IHasCustomer for these cells to
            // resolve.
            context.AddFieldText(NorrorelTranslateToken.Field_Folder, x => ((Bestmix.Domain.DomainObjectInterfaces.IHasFolder)x.Formula).Folder);
            context.AddFieldText(BestmixToken.Field_Site, x => ((Bestmix.Domain.DomainObjectInterfaces.IHasSite)x.Formula).Site);
            context.AddFieldText(BestmixToken.Field_Customer, x => ((Bestmix.Domain.DomainObjectInterfaces.IHasCustomer)x.Formula).Customer);
            context.AddFieldText(NorrorelTranslateToken.Field_Version, x => x.Formula.Version);

            // The lambda reads the property at call time, so assigning a new list to AffectedItems
            // is picked up the next time the grid pulls its items.
            context.DynamicItems  = () => AffectedItems;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_SampleProcessing_AffectedItemsGrid);

            return context;
        }
    }
}

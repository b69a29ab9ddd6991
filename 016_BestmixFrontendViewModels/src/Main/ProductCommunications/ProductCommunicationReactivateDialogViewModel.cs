/*
 * Holds a dialog's list of product communication rows chosen for reactivation, starting from the
 * rows the caller passes in. The single toolbar button opens a
 * ProcessProductCommunicationDialogViewModel in Reactivate mode, and a confirmed result is merged
 * into the shared row collection. OnInitialized builds the grid context, whose DynamicItems
 * delegate reads that same collection, so each add or remove followed by RefreshData shows up in
 * the grid. A context menu entry removes the selected rows after a yes/no prompt. Confirm is
 * allowed while the collection holds at least one row.
 */
using Norrorel.Framework.Extensions;
using System.Linq.Expressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Enums;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;


namespace Bestmix.Frontend.ViewModels.Main.ProductCommunications;


public class ProductCommunicationReactivateDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    private NorrorelMenuItemCollection _reactivateButtons;
    private NorrorelGridContext<ProductCommunicationRow> _productCommunicationContext;
    /// <summary>
    /// Both filter names are kept only to be handed unchanged to the process dialog opened by
    /// AddReactivate.
    /// </summary>
    private readonly string? _filterProductsName;
    private readonly string? _userFilterProductsName;
    private IList<ListCommunicationRoute> _communicationRoutes;
    private NorrorelObservableCollection<ProductCommunicationRow> _productCommunicationRows;


    public override NorrorelEnums.NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_ReactivateRoute;

    public override NorrorelEnums.NorrorelImage Image => BestmixImage.ReactivateProduct;

    public NorrorelMenuItemCollection ReactivateButtons
    {
        get => _reactivateButtons;
        set
        {
            if (Equals(_reactivateButtons, value))
            {
                return;
            }

            _reactivateButtons = value;
            OnPropertyChanged(nameof(ReactivateButtons));
        }
    }    
    
    public NorrorelGridContext<ProductCommunicationRow> ProductCommunicationContext
    {
        get => _productCommunicationContext;
        private set
        {
            if (Equals(_productCommunicationContext, value))
            {
                return;
            }

            _productCommunicationContext = value;
            OnPropertyChanged(nameof(ProductCommunicationContext));
        }
    }

    public IList<ListCommunicationRoute> CommunicationRoutes
    {
        get => _communicationRoutes;
        private set
        {
            if (Equals(_communicationRoutes, value))
            {
                return;
            }

            _communicationRoutes = value;
            OnPropertyChanged(nameof(CommunicationRoutes));
        }
    }

    public NorrorelObservableCollection<ProductCommunicationRow> ProductCommunicationRows
    {
        get => _productCommunicationRows;
        private set
        {
            if (Equals(_productCommunicationRows, value))
            {
                return;
            }

            _productCommunicationRows = value;
            // CanConfirm is derived from this collection, so its change is announced together with
            // the collection's.
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged(nameof(ProductCommunicationRows));
        }
    }

    /// <summary>
    /// The rows are copied into a new observable collection, so later adds and removes change that
    /// collection rather than the caller's list.
    /// </summary>
    public ProductCommunicationReactivateDialogViewModel(List<ProductCommunicationRow> ctxItems, string? filterProductsName, string? userFilterProductsName, IList<ListCommunicationRoute> communicationRoutes)
    {
        _filterProductsName = filterProductsName;
        _userFilterProductsName = userFilterProductsName;

        ProductCommunicationRows = new NorrorelObservableCollection<ProductCommunicationRow>(ctxItems);
        CommunicationRoutes = communicationRoutes;
        NorrorelMenuItemCollection buttons =
        [
            new NorrorelMenuButton(DisplayToken, NorrorelEnums.NorrorelImage.Plus, CommandBuilder.CreateAsync(async () => { await AddReactivate(); })),
        ];
        ReactivateButtons = buttons;
        UseModernStyle = false;
    }

    /// <summary>
    /// CreateAndSetProductCommunicationsContext also assigns ProductCommunicationContext, so
    /// whichever of the two runs last decides which grid context the dialog uses.
    /// </summary>
    public async Task Initialize(NorrorelGridContext<ProductCommunicationRow> productCommunicationContext)
    {
        ProductCommunicationContext = productCommunicationContext;

        await Task.CompletedTask;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        CreateAndSetProductCommunicationsContext();

        await Task.CompletedTask;
    }

    private NorrorelMenuButton AddRemoveOption()
    {
        // The label and automation parameter both come from the Product domain type's translate
        // token, lowercased for the label.
        return new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParamsToLower(NorrorelEnums.NorrorelDomainType.GetByType<Bestmix.Domain.DomainObjects.Formulas.Product>().TranslateToken), NorrorelEnums.NorrorelImage.Delete,
            CommandBuilder.Create(RemoveListObjects))
        {
            AutomationTokenParams = [NorrorelEnums.NorrorelDomainType.GetByType<Bestmix.Domain.DomainObjects.Formulas.Product>().TranslateToken]
        };
    }

    private async Task AddReactivate()
    {
        var dialog = new ProcessProductCommunicationDialogViewModel(ProductCommunicationType.Reactivate, _filterProductsName, _userFilterProductsName);

        // The starting route is chosen in order: the selected grid row's route, else the first
        // listed row's route, else null. For example, with no selection and rows whose first route
        // id is 5, the dialog opens on route 5; with an empty list it gets null.
        await dialog.Initialize(ProductCommunicationContext.SelectedItem?.CommunicationRouteId ?? (ProductCommunicationRows.Any() ? ProductCommunicationRows[0].CommunicationRouteId : null), ProductCommunicationRows);

        // Rows are merged only when the dialog returns true; a cancelled dialog leaves the list
        // unchanged.
        var result = await DialogProvider.ShowDialog(dialog, this);
        if (result)
        {
            AddToList(dialog.SelectedProductCommunications);
        }
    }

    private void AddToList(List<ProductCommunicationRow> selectedProdComRows)
    {
        foreach (var row in selectedProdComRows)
        {
            // A row is added only if no listed row has the same ProductCommunicationId and its
            // status is Sent. For example, a returned row whose id is already listed is skipped,
            // and so is a new row in any other status.
            if (!ProductCommunicationRows.Any(x => x.ProductCommunicationId == row.ProductCommunicationId) && (row.Status == Bestmix.Domain.NorrorelEnums.BestmixProductCommunicationStatus.Sent))
            {
                ProductCommunicationRows.Add(row);
            }
        }

        // The grid is refreshed only when the list holds rows.
        if (ProductCommunicationRows.Any())
        {
            ProductCommunicationContext.RefreshData();
        }
    }

    private void RemoveListObjects()
    {
        // Without a selection the command does nothing and shows no prompt.
        if (ProductCommunicationContext.SelectedItems.Any())
        {
            const MsgBoxResult showMessageResult = MsgBoxResult.Yes;

            var messageBoxResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveEntities.WithParams(NorrorelEnums.NorrorelDomainType.GetByType<Bestmix.Domain.DomainObjects.Formulas.Product>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), BestmixToken.MsgBox_RemoveEntitiesTitle.WithParams(NorrorelEnums.NorrorelDomainType.GetByType<Bestmix.Domain.DomainObjects.Formulas.Product>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, showMessageResult);

            // A null result from the message box counts as No, so rows are removed only on an
            // explicit Yes.
            if (messageBoxResult.GetValueOrDefault())
            {
                ProductCommunicationRows.RemoveRange(ProductCommunicationContext.SelectedItems);
                // The selection is cleared after removal so it no longer refers to rows that have
                // left the collection.
                ProductCommunicationContext.SelectedItems.Clear();
                ProductCommunicationContext.RefreshData();
            }
        }
    }

    /// <summary>
    /// This is evaluated on each read from the current collection, so it becomes false once every
    /// row has been removed.
    /// </summary>
    public override bool CanConfirm => ProductCommunicationRows.Any();

    public void CreateAndSetProductCommunicationsContext()
    {
        var context = new NorrorelGridContext<ProductCommunicationRow>();
        context.AddFieldText(BestmixToken.Field_CommunicationRoute, x => x.CommunicationRoute.DescriptionOrNoDescription);
        // Code is the only column added with false as the third argument.
        context.AddFieldText(NorrorelEnums.NorrorelTranslateToken.Field_Code, x => x.Product.Code, false);
        context.AddFieldText(NorrorelEnums.NorrorelTranslateToken.Field_Description, x => x.Product.DescriptionText);
        // Extended description is available as a column but starts hidden.
        context.AddFieldText(NorrorelEnums.NorrorelTranslateToken.Field_ExtendedDescription, x => x.Product.ExtendedDescriptionText).WithIsVisible(false);
        context.AddFieldText(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        context.AddFieldText(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        context.AddFieldText(NorrorelEnums.NorrorelTranslateToken.Field_Version, x => x.Product.Version);
        // Assigning through the property raises the change notification so the view binds to the
        // new grid context.
        ProductCommunicationContext = context;

        ProductCommunicationContext.ContextMenuItems =
        [
            AddRemoveOption(),
        ];

        // A delegate is used instead of a snapshot, so RefreshData always shows the rows currently
        // in ProductCommunicationRows, including ones added or removed after setup.
        ProductCommunicationContext.DynamicItems = () => ProductCommunicationRows;
    }
}

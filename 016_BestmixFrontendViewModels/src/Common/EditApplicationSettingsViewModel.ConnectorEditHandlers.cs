/*
 * Edit handlers for the application settings dialog, mostly for connector and ingredient-output
 * fields. Most of them take the value a form field reports and write it into WorkingCopy: strings
 * as given, and list selections as the selected item's Id, which becomes null when the selection
 * is cleared. A few do more. The currency handler refreshes the price postfix token, the
 * cross-reference-table handler builds a name lookup, and the AFZ handler opens a dialog.
 * FormFieldBinding pairs a settings property expression with one such handler.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel
        : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Immutable pairing of an expression that selects a property of ApplicationSettings with
        /// the handler called when its field is edited; the handler's input type T need not match
        /// the property type TResult.
        /// </summary>
        private readonly struct FormFieldBinding<T, TResult>
        {
            public Expression<Func<ApplicationSettings, TResult>> Expression { get; }
            public Func<T, Task> OnEditHandler { get; }

            public FormFieldBinding(
                Expression<Func<ApplicationSettings, TResult>> expression,
                Func<T, Task> onEditHandler)
            {
                Expression = expression;
                OnEditHandler = onEditHandler;
            }
        }

        /// <summary>
        /// Writes the Id first and then calls SetPricePostfixToken, so anything that call reads
        /// from WorkingCopy already holds the new currency; the awaited FromResult completes at
        /// once.
        /// </summary>
        private async Task OnBaseUnitCurrencyEdit(ListUnit x)
        {
            WorkingCopy.BaseUnitCurrencyId = x?.Id;

            SetPricePostfixToken();

            await Task.FromResult(true);
        }

        private Task OnIngredientParameterAnalysisSiteSaveAsName(string o)
        {
            // The assignment runs only when the string differs; null matches null, so re-reporting
            // an unchanged value leaves the property untouched.
            if (o != WorkingCopy.IngredientAnalysisSiteSaveAsName)
            {
                WorkingCopy.IngredientAnalysisSiteSaveAsName = o;
            }

            return Task.CompletedTask;
        }
        private Task OnIngredientParameterAnalysisCustomerSaveAsName(string o)
        {
            if (o != WorkingCopy.IngredientAnalysisCustomerSaveAsName)
            {
                WorkingCopy.IngredientAnalysisCustomerSaveAsName = o;
            }
            return Task.CompletedTask;
        }
        private Task OnCalculateIngredientOutputLanguageEdit(ListDataLanguage x)
        {
            WorkingCopy.CalculateIngredientOutputLanguageId = x?.Id;

            return Task.CompletedTask;
        }
        private Task OnCalculateIngredientOutputUnitSystemEdit(ListUnitSystem x)
        {
            WorkingCopy.CalculateIngredientOutputUnitSystemId = x?.Id;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The string is stored exactly as received, including null or empty, with no trimming or
        /// checking.
        /// </summary>
        private async Task OnMySfrConnectorUrlEdit(string x)
        {
            WorkingCopy.MySfrConnectorUrl = x;

            await Task.FromResult(true);
        }

        private async Task OnMySfrConnectorApiUserEdit(string x)
        {
            WorkingCopy.MySfrConnectorApiUser = x;

            await Task.FromResult(true);
        }

        private async Task OnMySfrConnectorApiKeyEdit(string x)
        {
            WorkingCopy.MySfrConnectorApiKey = x;

            await Task.FromResult(true);
        }

        private Task OnMyLivestockConnectorUrlEdit(string x)
        {
            WorkingCopy.MyLivestockConnectorUrl = x;
            return Task.CompletedTask;
        }

        private Task OnMyLivestockConnectorApiUserEdit(string x)
        {
            WorkingCopy.MyLivestockConnectorApiUser = x;
            return Task.CompletedTask;
        }

        private Task OnMyLivestockConnectorApiKeyEdit(string x)
        {
            WorkingCopy.MyLivestockConnectorApiKey = x;
            return Task.CompletedTask;
        }

        private Task OnMyLivestockApiParameterIdEdit(ListParameter x)
        {
            WorkingCopy.MyLivestockApiParameterId = x?.Id;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Touches no WorkingCopy property directly; it forwards the selected table, the
        /// connector's name and the key "ParameterCrossReferenceId" to ConstructNameLookup and
        /// returns that task.
        /// </summary>
        private Task OnMyLivestockCrossReferenceTableChanged(ListCrossReferenceTable o)
        {
            return ConstructNameLookup(BestmixConnectorType.MyLivestock.Name, "ParameterCrossReferenceId", o);
        }

        private Task OnBestmixConnectUrlEdit(string connectUrl)
        {
            WorkingCopy.BestmixConnectUrl = connectUrl;
            return Task.CompletedTask;
        }

        private Task OnBestmixConnectApiKeyEdit(string apiKey)
        {
            WorkingCopy.BestmixConnectApiKey = apiKey;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The edited field argument is not used; any edit on this field opens the cross-reference
        /// dialog.
        /// </summary>
        private Task OnMyAfzCrossReferenceTablesEdit(INorrorelFormField a)
        {
            return CrossReferenceDialog();
        }

        private async Task OnImportSamplesDefaultConfigurationIdEdit(ListConfiguration x)
        {
            WorkingCopy.ImportSamplesDefaultConfigurationId = x?.Id;

            await Task.FromResult(true);
        }

        /// <summary>
        /// Carries the translation token, form context and visibility for one connector settings
        /// section.
        /// </summary>
        public class ConnectorSettingsDto
        {
            public ConnectorSettingsDto(NorrorelTranslateToken token, INorrorelFormContext formContext, bool visibility)
            {
                Token = token;
                FormContext = formContext;
                Visibility = visibility;
                // The grid splitter starts with the same visibility as the section, but both
                // properties are settable, so they can diverge later.
                GridSplitterVisibility = visibility;
            }

            public NorrorelTranslateToken Token { get; set; }
            public INorrorelFormContext FormContext { get; set; }
            public bool Visibility { get; set; }
            public bool GridSplitterVisibility { get; set; }
        }
    }
}

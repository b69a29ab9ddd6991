// Members of ConfigurationSettingsViewModel.28.cs as the first commit has them (moved here unchanged): its fields and its
// layout flags. Every one of them is declared again by another piece of the class (.cs, .2, .3, .27), and there several
// differ from these: IsBestmixConnectLayout and IsNotBestmixConnectLayout here look at the import and the export layout,
// ShowExportLanguage here also shows for the wizard, the XML layout and the CSV export layout, IsExpLayout/IsXmlLayout read
// the layout types Export/XML. The two versions compete (one class can hold one of each), so the other pieces' versions
// build and this file is left out of the build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.Wizard.Page;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Builders;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        private readonly WorkingDataSet _wds;
        private readonly INorrorelViewModel _parentViewModel;
        private readonly ISharedConfiguration _sharedState;

        private NorrorelFormField<ListUnit> _exportCurrency;
        private NorrorelFormField<ListUnit> _exportPriceWeightUnit;

        public bool IsOpenedFromWizard { get; set; }
        public bool OnlyJson { get; set; }
        public bool IsCSVLayout => Entity?.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.CSV.Name;
        public bool IsExpLayout => Entity?.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Export.Name;
        public bool IsXmlLayout => Entity?.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XML.Name;
        public bool IsXF1Layout => Entity?.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;

        public bool IsBestmixConnectLayout => BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(Entity?.Settings?.ImportFileLayoutName) ||
                                              BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(Entity?.Settings?.ExportFileLayoutName);

        public bool IsNotBestmixConnectLayout => BestmixImportExportFileLayoutType.IsNotBestmixConnectFileLayout(Entity?.Settings?.ImportFileLayoutName) ||
                                                 BestmixImportExportFileLayoutType.IsNotBestmixConnectFileLayout(Entity?.Settings?.ExportFileLayoutName);


        public bool ShowExportLanguage => IsOpenedFromWizard ||
                                          IsExportCSVLayout ||
                                          IsExpLayout ||
                                          IsXmlLayout ||
                                          IsXF1Layout;

        public bool IsXF1ExportLayout => Entity?.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name;

        public bool IsJsonExportLayout => Entity?.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

        public bool ShowSiteAnalysisValuesExport { get; set; }
        public bool ShowCustomerAnalysisValuesExport { get; set; }

        public bool IsExportCSVLayout => Entity?.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.CSV.Name;
    }
}

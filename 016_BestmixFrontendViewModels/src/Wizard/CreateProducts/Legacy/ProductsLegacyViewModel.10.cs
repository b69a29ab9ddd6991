using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Compliance;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.OverwriteObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Adjustments.FieldAdjustmentHelper;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Extensions;
using Bestmix.Frontend.ViewModels.Formulas;
using Bestmix.Frontend.ViewModels.Grid;
using Bestmix.Frontend.ViewModels.Notifications;
using Bestmix.Frontend.ViewModels.Wizard.Equations;
using Bestmix.Frontend.ViewModels.Wizard.PostProcessing;
using Bestmix.Shared;
using Caliburn.Micro;
using System.Collections.Concurrent;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Converts;
using Norrorel.Framework.Core;
using Norrorel.Framework.Core.ViewModels;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.BaseObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Builders.Processing;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Worktask;
using Norrorel.Framework.Frontend.Controls.Listboxes;
using Norrorel.Framework.Frontend.Eventy.Enums;
using Norrorel.Framework.Frontend.Events;
using Norrorel.Framework.Frontend.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Controls;
using Norrorel.Framework.Frontend.Interfaces.Notifications;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Models;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Definitions.NorrorelDefinitions;
using Norrorel.Framework.Definitions.DtoObjects;
using Norrorel.Framework.Definitions.Frontend;
using Norrorel.Framework.Database.Filter;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Reports;
using AutoMapper;
using Autofac;
using Newtonsoft.Json;
using Bestmix.ApiClient.BoCalls;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public partial class ProductsLegacyViewModel  :
        WizardExPageViewModelBase,
        IFormulaCompositionViewModelConductor<Product>,
        ICanHaveMultipleViews,
        IHasFieldErrors
    {
    }
}

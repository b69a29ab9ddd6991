/*
 * Holds the list-side data of a product master template: a sub type name, a constraints parameter
 * id, three equation ids, a premix flag and a user settings table id. Each related object
 * (equations, settings table) is not stored but looked up through GetListObject from its id on
 * every read. Each setter returns early when the value is unchanged, otherwise stores it and
 * raises change notifications for the id and for every property computed from it, so bound views
 * refresh the resolved object too. CompositionView, FormulateRationsAsConcentrates and UseProduct
 * are fixed at null or false here, and all computed members are JsonIgnore, so Json.NET writes the
 * ids rather than resolved objects.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List version of <see cref="ProductMasterTemplate"/>
    /// See <see cref="ProductMasterTemplate"/> for documentation.
    /// </summary>
    public sealed class ListProductMasterTemplate : ListObjectWithCodeDescFolder<ProductMasterTemplate>, IHasDomainSubType<BestmixProductMasterSubType>, IListFormulaTemplate
    {
        /// <summary>
        /// Raw sub type name; DomainSubType resolves it through NorrorelDomainSubType.GetByName on
        /// each read, so this string is the only stored form.
        /// </summary>
        private string domainSubTypeName;
        private int? constraintsParameterId;
        private int? optimizationEquationId;
        private int? evaluationEquationId;
        private int? financialEquationId;
        private bool premix;
        private int? userSettingsTableId;

        /// <summary>
        /// See <see cref="ProductMasterTemplate.DomainKey"/>
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// See <see cref="ProductMasterTemplate.SecurityKey"/>
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <summary>
        /// See <see cref="ProductMasterTemplate.DomainSubTypeName"/>
        /// </summary>
        public string DomainSubTypeName
        {
            get { return domainSubTypeName; }
            set
            {
                // Ordinal comparison treats a change of letter case as a real change, while
                // setting null over null counts as equal and raises nothing.
                if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal)) return;
                domainSubTypeName = value;
                // DomainSubType is computed from the name, so it must be notified here as well, or
                // bindings to it would keep the old sub type.
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        /// <summary>
        /// See <see cref="IHasDomainSubType.DomainSubType"/>
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// See <see cref="ProductMasterTemplate.ConstraintsParameterId"/>
        /// </summary>
        public int? ConstraintsParameterId
        {
            get { return constraintsParameterId; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus 0 as different, so
                // clearing an id to null still raises a notification.
                if (Nullable.Equals(constraintsParameterId, value)) return;
                constraintsParameterId = value;
                NotifyOfPropertyChange(() => ConstraintsParameterId);

            }
        }

        /// <summary>
        /// See <see cref="ProductMasterTemplate.CompositionView"/>
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaCompositionView CompositionView
        {
            get
            {
                // The list version carries no composition view; callers reading it through the
                // template interface always get null.
                return null;
            }
        }

        /// <summary>
        /// See <see cref="ProductMasterTemplate.FormulateRationsAsConcentrates"/>
        /// </summary>
        [JsonIgnore]
        public bool FormulateRationsAsConcentrates => false;

        /// <summary>
        /// See <see cref="ProductMasterTemplate.OptimizationEquationId"/>
        /// </summary>
        public int? OptimizationEquationId
        {
            get { return optimizationEquationId; }
            set
            {
                if (Nullable.Equals(optimizationEquationId, value)) return;
                optimizationEquationId = value;
                // OptimizationEquation has no backing field and is fetched by this id, so it is
                // notified before the id itself so its binding re-resolves.
                NotifyOfPropertyChange(() => OptimizationEquation);
                NotifyOfPropertyChange(() => OptimizationEquationId);
            }
        }

        /// <summary>
        /// See <see cref="ProductMasterTemplate.OptimizationEquation"/>
        /// </summary>
        [JsonIgnore]
        public ListEquation OptimizationEquation => GetListObject<ListEquation>(OptimizationEquationId);

        /// <summary>
        /// See <see cref="ProductMasterTemplate.EvaluationEquationId"/>
        /// </summary>
        public int? EvaluationEquationId
        {
            get { return evaluationEquationId; }
            set
            {
                if (Nullable.Equals(evaluationEquationId, value)) return;
                evaluationEquationId = value;
                // Same pattern as the optimization equation: the resolved EvaluationEquation
                // follows this id and must be refreshed with it.
                NotifyOfPropertyChange(() => EvaluationEquation);
                NotifyOfPropertyChange(() => EvaluationEquationId);
            }
        }

        /// <summary>
        /// See <see cref="ProductMasterTemplate.EvaluationEquation"/>
        /// </summary>
        [JsonIgnore]
        public ListEquation EvaluationEquation => GetListObject<ListEquation>(EvaluationEquationId);

        /// <summary>
        /// See <see cref="ProductMasterTemplate.FinancialEquationId"/>
        /// </summary>
        public int? FinancialEquationId
        {
            get { return financialEquationId; }
            set
            {
                if (Nullable.Equals(financialEquationId, value)) return;
                financialEquationId = value;
                // FinancialEquation is looked up from this id on read, so it is notified alongside
                // the id.
                NotifyOfPropertyChange(() => FinancialEquation);
                NotifyOfPropertyChange(() => FinancialEquationId);
            }
        }

        /// <summary>
        /// See <see cref="ProductMasterTemplate.FinancialEquation"/>
        /// </summary>
        [JsonIgnore]
        public ListEquation FinancialEquation => GetListObject<ListEquation>(FinancialEquationId);

        /// <summary>
        /// See <see cref="ProductMasterTemplate.UseProduct"/>
        /// </summary>
        [JsonIgnore]
        public bool UseProduct => false;

        /// <summary>
        /// See <see cref="ProductMasterTemplate.Premix"/>
        /// </summary>
        public bool Premix
        {
            get { return premix; }
            set
            {
                // Premix has no dependent computed property, so only its own name is notified.
                if (premix == value) return;
                premix = value;
                NotifyOfPropertyChange(() => Premix);
            }
        }

        /// <summary>
        /// See <see cref="ProductMasterTemplate.UserSettingsTableId"/>
        /// </summary>
        public int? UserSettingsTableId
        {
            get { return userSettingsTableId; }
            set
            {
                if (Nullable.Equals(userSettingsTableId, value)) return;
                userSettingsTableId = value;
                // UserSettingsTable resolves a ListUserSettingsTable from this id on read; a null
                // id is passed straight to GetListObject.
                NotifyOfPropertyChange(() => UserSettingsTable);
                NotifyOfPropertyChange(() => UserSettingsTableId);
            }
        }

        /// <summary>
        /// See <see cref="ProductMasterTemplate.UserSettingsTable"/>
        /// </summary>
        [JsonIgnore]
        public ListUserSettingsTable UserSettingsTable => GetListObject<ListUserSettingsTable>(UserSettingsTableId);
    }
}

/*
 * Imports nutrient constraint rows for recipes or rations from an Excel sheet into DTOs that carry
 * resolved database ids. Read drives the flow. It checks that the file can be opened, fetches the
 * header row and passes it to IsValidData. IsValidData maps each recognised header to its column
 * position and rejects duplicate, missing or insufficient columns. It then scans every data row
 * for mandatory values and resolves site, customer, nutrient, unit and formula codes to ids
 * through CheckCodes against the API client's list-object cache. Only after that does Read read
 * the sheet again and build one DTO per row, using the column map and id dictionaries that
 * IsValidData filled in as shared state. Each failure shows one error dialog on the owning view
 * model and makes Read return null rather than a partial result.
 */
using System.IO;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.DomainObjects;
using Bestmix.Frontend.ViewModels.Interfaces;
using Microsoft.ApplicationInsights;

namespace Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import
{
    public class ImportNutrientConstraintsFromExcelHelper
    {
        #region Fields

        /// <summary>
        /// Header names are compared case-insensitively against the sheet's header row, so
        /// "recipecode" matches, but spelling and inner spaces (as in "Minimum guaranteed") must
        /// match exactly.
        /// </summary>
        private const string RecipeCodeColumnName = "RecipeCode";
        private const string RecipeSiteCodeColumnName = "RecipeSiteCode"; 
        private const string RecipeCustomerCodeColumnName = "RecipeCustomerCode"; 
        private const string RationCodeColumnName = "RationCode"; 
        private const string RationSiteCodeColumnName = "RationSiteCode"; 
        private const string RationCustomerCodeColumnName = "RationCustomerCode"; 
        private const string VersionColumnName = "Version";
        private const string NutrientCodeColumnName = "NutrientCode";
        private const string MinimumColumnName = "Minimum";
        private const string MaximumColumnName = "Maximum";
        private const string LowerLimitColumnName = "LowerLimit";
        private const string UpperLimitColumnName = "UpperLimit";
        private const string MinimumGuaranteedColumnName = "Minimum guaranteed";
        private const string MaximumGuaranteedColumnName = "Maximum guaranteed";
        private const string TargetColumnName = "Target";
        private const string UnitCodeColumnName = "UnitCode";
        private const string TypeColumnName = "Type";

        private readonly IExcelHelper _excelHelper;
        private readonly string _filePath;
        private readonly ViewModelBase _viewModel;
        /// <summary>
        /// Chooses between the recipe and ration column names and list types everywhere in the
        /// class, and is fixed at construction.
        /// </summary>
        private readonly bool _isRecipeImport;
        /// <summary>
        /// Code-to-id lookups filled by IsValidData through CheckCodes, with case-insensitive keys.
        /// Read indexes the site, nutrient and unit maps directly, which only works because every
        /// non-empty code in those columns was resolved first.
        /// </summary>
        private Dictionary<string, int> _formulaByCode = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, int> _nutrientByCode = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, int> _siteByCode = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, int> _customerByCode = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, int> _unitByCode = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps each recognised header to its zero-based column position in the sheet. It is null
        /// until IsValidData runs, so the *ColumnExists properties throw a NullReferenceException
        /// if read before headers have been validated.
        /// </summary>
        private Dictionary<string, int> _indexColumnByColumnName;
        /// <summary>
        /// Picks the recipe or ration variant of the formula columns, e.g. RationCode when
        /// _isRecipeImport is false.
        /// </summary>
        private string FormulaCodeColumn => _isRecipeImport ? RecipeCodeColumnName : RationCodeColumnName;
        private string FormulaSiteCodeColumn => _isRecipeImport ? RecipeSiteCodeColumnName : RationSiteCodeColumnName;
        private string FormulaCustomerCodeColumn => _isRecipeImport ? RecipeCustomerCodeColumnName : RationCustomerCodeColumnName;
        /// <summary>
        /// Columns that must each appear exactly once in a recipe sheet; if any is absent, the
        /// import stops and lists the missing names.
        /// </summary>
        private readonly List<string> _requiredColumnNamesForRecipe = new()
        {
            RecipeCodeColumnName,
            RecipeSiteCodeColumnName,
            VersionColumnName,
            NutrientCodeColumnName,
            UnitCodeColumnName,
            TypeColumnName
        };
        private readonly List<string> _requiredColumnNamesForRation = new()
        {
            RationCodeColumnName,
            RationSiteCodeColumnName,
            VersionColumnName,
            NutrientCodeColumnName,
            UnitCodeColumnName,
            TypeColumnName
        };
        /// <summary>
        /// Constraint value columns of which at least one must be present. Any subset is allowed,
        /// and each absent one yields null for that value in every DTO.
        /// </summary>
        private readonly List<string> _atLeastOneColumnNames = new()
        {
            MinimumColumnName,
            MaximumColumnName,
            LowerLimitColumnName,
            UpperLimitColumnName,
            MinimumGuaranteedColumnName,
            MaximumGuaranteedColumnName,
            TargetColumnName
        };
        #endregion

        #region Properties

        /// <summary>
        /// The customer-code column is recognised but not required; without it every row is treated
        /// as having an empty customer code. A new list is built on each access.
        /// </summary>
        private List<string> OptionalColumnNames => new()
        { 
           FormulaCustomerCodeColumn
        };
        /// <summary>
        /// Selected per import kind; the two lists differ only in the formula code and site code
        /// column names.
        /// </summary>
        private List<string> _requiredColumnNames => _isRecipeImport
            ? _requiredColumnNamesForRecipe
            : _requiredColumnNamesForRation;
        /// <summary>
        /// True when the sheet had that header; only meaningful after IsValidData has filled the
        /// column map.
        /// </summary>
        public bool MinimumColumnExists => _indexColumnByColumnName.ContainsKey(MinimumColumnName);
        public bool MaximumColumnExists => _indexColumnByColumnName.ContainsKey(MaximumColumnName);
        public bool LowerLimitColumnExists => _indexColumnByColumnName.ContainsKey(LowerLimitColumnName);
        public bool UpperLimitColumnExists => _indexColumnByColumnName.ContainsKey(UpperLimitColumnName);
        public bool MinimumGuaranteedColumnExists => _indexColumnByColumnName.ContainsKey(MinimumGuaranteedColumnName);
        public bool MaximumGuaranteedColumnExists => _indexColumnByColumnName.ContainsKey(MaximumGuaranteedColumnName);
        public bool TargetColumnExists => _indexColumnByColumnName.ContainsKey(TargetColumnName);
        public bool FormulaCustomerCodeColumnExists => _indexColumnByColumnName.ContainsKey(FormulaCustomerCodeColumn);
        #endregion
        /// <summary>
        /// Stores dependencies only; nothing is read or validated until Read is called.
        /// </summary>
        public ImportNutrientConstraintsFromExcelHelper(ViewModelBase viewModel, string filePath, bool isRecipeImport, IExcelHelper excelHelper)
        {
            _viewModel = viewModel;
            _filePath = filePath;
            _isRecipeImport = isRecipeImport;
            _excelHelper = excelHelper;
        }

        /// <summary>
        /// One imported constraint row whose codes have already been turned into ids. It does not
        /// override equality, so the HashSet returned by Read keeps every row, even two with
        /// identical values.
        /// </summary>
        public class ImportFromExcelNutrientsDto
        {
            public int FormulaId;
            public int NutrientId;
            /// <summary>
            /// Null when the column is absent, the cell is blank, or its text does not parse as a
            /// number.
            /// </summary>
            public double? Minimum;
            public double? Maximum;
            public double? LowerLimit;
            public double? UpperLimit;
            public double? MinimumGuaranteed;
            public double? MaximumGuaranteed;
            public double? Target;
            public int UnitId;
            /// <summary>
            /// Raw Type cell text; IsValidData has checked that it names a known
            /// BestmixFormulaNutrientValueType.
            /// </summary>
            public string ConstraintTypeName;
        }

        /// <summary>
        /// Returns null after showing an error dialog for the first problem found, otherwise one
        /// DTO per data row. The order matters: IsValidData builds the column map and code
        /// dictionaries that the row loop below indexes without further checks.
        /// </summary>
        public HashSet<ImportFromExcelNutrientsDto> Read()
        {
            if (!IsValidFile())
            {
                return null;
            }
            var headers = _excelHelper.GetHeaders(_filePath);
            // An empty header list means the sheet has no usable header row, so column positions
            // cannot be determined.
            if (headers == null || !headers.Any())
            {
                _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                    BestmixToken.ErrMsg_ImportExcelCannotFindHeaderRow,
                    BestmixToken.UiLabel_Import,
                    MsgBoxButton.OK,
                    MsgBoxImage.Error);
                return null;
            }
            if (IsValidData(headers) == false)
            {
                return null;
            }
            // The sheet is read a second time here, and IsValidData's checks only hold if the file
            // has not changed between the two reads.
            var data = _excelHelper.ReadExcelToMatrix(_filePath);
            HashSet<ImportFromExcelNutrientsDto> output = new();

            // Row 0 of the matrix is the header row, so data starts at 1. The row index shown in
            // error messages counts from that header, which makes the first data row 1.
            for (int row = 1; row < data.Count; row++)
            {
                var code = data[row][_indexColumnByColumnName[FormulaCodeColumn]];
                var siteCode = data[row][_indexColumnByColumnName[FormulaSiteCodeColumn]];
                // Cannot miss, because IsValidData rejected rows with an empty site code and
                // resolved every other site code.
                var siteId = _siteByCode[siteCode];
                var formulaCustomerCode = FormulaCustomerCodeColumnExists 
                    ? data[row][_indexColumnByColumnName[FormulaCustomerCodeColumn]] 
                    : string.Empty;
                // Empty or absent customer codes are never keys in _customerByCode, so they give
                // -1, and the row then matches only a formula whose CustomerId is -1.
                var customerId = _customerByCode.TryGetValue(formulaCustomerCode, out var customer) ? customer : -1;
                // A version that fails int parsing, for example "2.5", becomes null and is then
                // compared as version 0 in the formula lookup.
                var version = TryParseIntOrNull(data[row][_indexColumnByColumnName[VersionColumnName]]);

                var typeName = data[row][_indexColumnByColumnName[TypeColumnName]];

                IListObject item;
                // A formula is identified by code, customer, site and version together, so one
                // code can exist for several sites or versions, and the first cached match is
                // used. The code comparison here is ordinal and case-sensitive, so the cell text
                // must match the cached code exactly.
                if (!_isRecipeImport)
                {
                    var formula = ((IListObjectCache)_viewModel.ApiClient.ListObjectCache).Get<ListRation>()
                        .FirstOrDefault(x =>
                            x.Code == code && 
                            x.CustomerId == customerId && 
                            x.SiteId == siteId && 
                            x.Version == (version ?? 0));
                    
                    item = formula;
                }
                else
                {
                    var formula = ((IListObjectCache)_viewModel.ApiClient.ListObjectCache).Get<ListRecipe>()
                        .FirstOrDefault(x =>
                            x.Code == code &&
                            x.CustomerId == customerId &&
                            x.SiteId == siteId &&
                            x.Version == (version ?? 0));
                    item = formula;
                }

                if (item != null)
                {
                    // Nutrient and unit lookups use indexers without a fallback, because
                    // IsValidData resolved every non-empty code and rejected empty ones. Each
                    // value column is parsed only when its header exists, since indexing the
                    // column map for an absent header would throw.
                    var appendValue = new ImportFromExcelNutrientsDto
                        {
                            FormulaId = ((IHasId)item).Id,
                            NutrientId = _nutrientByCode[data[row][_indexColumnByColumnName[NutrientCodeColumnName]]],
                            Minimum = _indexColumnByColumnName.ContainsKey(MinimumColumnName)
                                ? TryParseDoubleOrNull(data[row][_indexColumnByColumnName[MinimumColumnName]])
                                : null,
                            Maximum = _indexColumnByColumnName.ContainsKey(MaximumColumnName)
                                ? TryParseDoubleOrNull(data[row][_indexColumnByColumnName[MaximumColumnName]])
                                : null,
                            LowerLimit = _indexColumnByColumnName.ContainsKey(LowerLimitColumnName)
                                ? TryParseDoubleOrNull(data[row][_indexColumnByColumnName[LowerLimitColumnName]])
                                : null,
                            UpperLimit = _indexColumnByColumnName.ContainsKey(UpperLimitColumnName)
                                ? TryParseDoubleOrNull(data[row][_indexColumnByColumnName[UpperLimitColumnName]])
                                : null,
                            MinimumGuaranteed = _indexColumnByColumnName.ContainsKey(MinimumGuaranteedColumnName)
                                ? TryParseDoubleOrNull(data[row][_indexColumnByColumnName[MinimumGuaranteedColumnName]])
                                : null,
                            MaximumGuaranteed = _indexColumnByColumnName.ContainsKey(MaximumGuaranteedColumnName)
                                ? TryParseDoubleOrNull(data[row][_indexColumnByColumnName[MaximumGuaranteedColumnName]])
                                : null,
                            Target = _indexColumnByColumnName.ContainsKey(TargetColumnName)
                                ? TryParseDoubleOrNull(data[row][_indexColumnByColumnName[TargetColumnName]])
                                : null,
                            UnitId = _unitByCode[data[row][_indexColumnByColumnName[UnitCodeColumnName]]],
                            ConstraintTypeName = typeName
                        }
                        ;

                    output.Add(appendValue);
                }
                else
                {
                    // A missing formula aborts the whole import and discards rows already
                    // collected. The message shows the code, site, customer and version tuple plus
                    // the row index.
                    _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                        BestmixToken.ErrMsg_ImportExcelFormulaNotFound.WithParams($"({code}, {siteCode}, {formulaCustomerCode}, {version})", row),
                        BestmixToken.UiLabel_Import,
                        MsgBoxButton.OK,
                        MsgBoxImage.Error);
                    return null;
                }
            }

            return output;
        }

        #region Static methods

        /// <summary>
        /// Empty or whitespace text gives null. Otherwise double.TryParse uses the current
        /// culture's number format, so "1,5" means one and a half only where the comma is the
        /// decimal separator. Unparsable text also gives null, with no error shown.
        /// </summary>
        private static double? TryParseDoubleOrNull(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            if (double.TryParse(input, out var result))
            {
                return result;
            }
            return null;
        }
        /// <summary>
        /// Same rules as TryParseDoubleOrNull for whole numbers: "3" gives 3, while "3.0" or "abc"
        /// give null.
        /// </summary>
        private static int? TryParseIntOrNull(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            if (int.TryParse(input, out var result))
            {
                return result;
            }
            return null;
        }
        #endregion

        #region Read Excel
        /// <summary>
        /// Existence is checked first so the in-use check only runs on a real file; each failure
        /// shows its own dialog.
        /// </summary>
        private bool IsValidFile()
        {
            if (!File.Exists(_filePath)) //File does not exist on path
            {
                _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                    BestmixToken.ErrMsg_ImportExcelFileNotFound.WithParams(_filePath),
                    BestmixToken.UiLabel_Import,
                    MsgBoxButton.OK,
                    MsgBoxImage.Error);
                return false;
            }

            if (FileHelper.IsFileInUse(_filePath))
            {
                _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                    BestmixToken.ErrMsg_ImportExcelCannotOpenBecauseIsOpen,
                    BestmixToken.UiLabel_Import,
                    MsgBoxButton.OK,
                    MsgBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills _indexColumnByColumnName and the five code dictionaries as side effects that Read
        /// relies on. The checks run in this order: headers, required columns, at-least-one
        /// columns, per-row mandatory values, code resolution, then type names. The first failure
        /// shows a dialog and returns false.
        /// </summary>
        private bool IsValidData(List<string> headers)
        {
            // Map header -> column index, validate columns and duplicates
            _indexColumnByColumnName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // headerIdx counts every header, recognised or not, so each stored index equals the
            // column's position in the sheet; e.g. headers [Notes, RecipeCode] store RecipeCode at
            // 1.
            var headerIdx = 0;
            foreach (var header in headers)
            {
                // If header is not expected, skip it
                if(!_requiredColumnNames.Contains(header, StringComparer.OrdinalIgnoreCase)
                   && !_atLeastOneColumnNames.Contains(header, StringComparer.OrdinalIgnoreCase)
                   && !OptionalColumnNames.Contains(header, StringComparer.OrdinalIgnoreCase))
                {
                    headerIdx++;
                    continue;
                }

                // Duplicate detection is case-insensitive because of the map's comparer, so
                // "Target" and "TARGET" clash. Duplicates of unrecognised headers are skipped and
                // never reported.
                if (_indexColumnByColumnName.ContainsKey(header) == false)
                {
                    // First time seeing this header: store its current index
                    _indexColumnByColumnName[header] = headerIdx++;
                }
                else
                {
                    // Duplicate header in file
                    _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                        BestmixToken.ErrMsg_ImportExcelDuplicateColumnHeader.WithParams(header),
                        BestmixToken.UiLabel_Import,
                        MsgBoxButton.OK, MsgBoxImage.Error);
                    return false;
                }
            }

            // All missing required columns are listed together, one per line, in a single dialog.
            var requiredColumnsNotExisting = _requiredColumnNames.Where(req => !_indexColumnByColumnName.Keys.Contains(req, StringComparer.OrdinalIgnoreCase)).ToList();
            if (requiredColumnsNotExisting.Any())
            {
                var missingCols = string.Join(Environment.NewLine, requiredColumnsNotExisting);
                _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                    BestmixToken.ErrMsg_ImportExcelMissingRequiredHeaders.WithParams(missingCols),
                    BestmixToken.UiLabel_Import,
                    MsgBoxButton.OK, MsgBoxImage.Error);
                return false;
            }

            var atLeastOneColumnsNotExisting = _atLeastOneColumnNames.Where(req => !_indexColumnByColumnName.Keys.Contains(req, StringComparer.OrdinalIgnoreCase)).ToList();
            // Fails only when none of the seven value columns is present.
            if (atLeastOneColumnsNotExisting.Count == _atLeastOneColumnNames.Count)
            {
                _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                    BestmixToken.ErrMsg_ImportExcelMissingAtLeastOneColumn,
                    BestmixToken.UiLabel_Import,
                    MsgBoxButton.OK, MsgBoxImage.Error);
                return false;
            }

            // Read rows and validate
            var formulaCodes= new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Distinct codes per kind are collected so that each code is looked up in the cache
            // once rather than once per row.
            var siteCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var customerCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var nutrientCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var unitCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var types = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var data = _excelHelper.ReadExcelToMatrix(_filePath);
            for (int row = 1; row < data.Count; row++)
            {
                var formulaCode = data[row][_indexColumnByColumnName[FormulaCodeColumn]];
                // Codes are added before the row's mandatory check, but any failing row makes the
                // method return false, so the sets are used only when every row passed.
                if (formulaCode.IsNotNullOrEmpty()) formulaCodes.Add(formulaCode);

                var formulaSiteCode = data[row][_indexColumnByColumnName[FormulaSiteCodeColumn]];
                if (formulaSiteCode.IsNotNullOrEmpty()) siteCodes.Add(formulaSiteCode);

                // The customer code is optional per row and per sheet. Empty values are not
                // collected, so customerCodes may be empty, and CheckCodes then returns an empty
                // dictionary.
                var formulaCustomerCode = FormulaCustomerCodeColumnExists
                    ? data[row][_indexColumnByColumnName[FormulaCustomerCodeColumn]]
                    : string.Empty;
                if (formulaCustomerCode.IsNotNullOrEmpty()) customerCodes.Add(formulaCustomerCode);

                var nutrientCode = data[row][_indexColumnByColumnName[NutrientCodeColumnName]];
                if (nutrientCode.IsNotNullOrEmpty()) nutrientCodes.Add(nutrientCode);

                var unitCode = data[row][_indexColumnByColumnName[UnitCodeColumnName]];
                if (unitCode.IsNotNullOrEmpty()) unitCodes.Add(unitCode);

                var type = data[row][_indexColumnByColumnName[TypeColumnName]];
                if (type.IsNotNullOrEmpty()) types.Add(type);

                var version = data[row][_indexColumnByColumnName[VersionColumnName]]; // Mandatory, but will be checked to be integer when read
                // Any data row without a formula code, site code, nutrient code, unit code, type,
                // or numeric version rejects the whole file, and the dialog reports that row's
                // index.
                if (formulaCode.IsNullOrEmpty()
                    || formulaSiteCode.IsNullOrEmpty()
                    || nutrientCode.IsNullOrEmpty()
                    || unitCode.IsNullOrEmpty()
                    || version.IsNullOrEmpty() || version.IsNumeric() == false
                    || type.IsNullOrEmpty())
                {
                    _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                        BestmixToken.ErrMsg_ImportExcelMissingMandatoryValues.WithParams(row),
                        BestmixToken.UiLabel_Import,
                        MsgBoxButton.OK, MsgBoxImage.Error);
                    return false;
                }
            }

            // Each CheckCodes call shows its own dialog for unresolved codes and returns null. The
            // first kind with unknown codes therefore stops validation, and later kinds are not
            // checked.
            _formulaByCode = _isRecipeImport 
                ? CheckCodes<ListRecipe, Recipe>(formulaCodes)
                : CheckCodes<ListRation, Ration>(formulaCodes);
            if (_formulaByCode == null) return false;
            _nutrientByCode = CheckCodes<ListNutrient, Nutrient>(nutrientCodes);
            if(_nutrientByCode == null) return false;
            _siteByCode = CheckCodes<ListSite, Site>(siteCodes);
            if(_siteByCode == null) return false;
            _customerByCode = CheckCodes<ListCustomer, Bestmix.Domain.DomainObjects.Customer>(customerCodes);
            if (_customerByCode == null) return false;
            _unitByCode = CheckCodes<ListUnit, Unit>(unitCodes);
            if (_unitByCode == null) return false;
            // Check Nutrient types
            foreach (var type in types)
            {
                // Type names are checked as a distinct set, so an invalid name is reported once
                // even if many rows use it.
                if (BestmixFormulaNutrientValueType.GetByName(type) == null)
                {
                    _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                        BestmixToken.ErrMsg_ImportExcelInvalidTypeValue.WithParams(type),
                        BestmixToken.UiLabel_Import,
                        MsgBoxButton.OK,
                        MsgBoxImage.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves each distinct code to the Id of the first cached list object whose Code equals
        /// it, ignoring case, and returns a case-insensitive code-to-id map. All unknown codes are
        /// gathered before one dialog reports them, and then null is returned instead of a partial
        /// map. An empty code set yields an empty map.
        /// </summary>
        private Dictionary<string, int> CheckCodes<TList, TDomain>(HashSet<string> codes)
            where TList : ListObjectWithCodeDescFolder<TDomain>, new()
            where TDomain : DomainObject
        {
            var returnValue = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var missingCodes = new List<string>();
            foreach (var code in codes)
            {
                // Each code is found by a linear search of the cached list, so the cost grows with
                // the number of codes times the list size.
                var obj = ((IListObjectCache)_viewModel.ApiClient.ListObjectCache).Get<TList>()
                    .FirstOrDefault(x => String.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
                if (obj == null)
                {
                    missingCodes.Add(code);
                    continue;
                }
                returnValue.Add(code, obj.Id);
            }
            if (missingCodes.Any())
            {
                var notFoundFormulaCodes = string.Join(Environment.NewLine, missingCodes);
                // The dialog names the kind of object by the translated label of the domain type
                // whose name equals the list type's name, followed by the missing codes, one per
                // line.
                _viewModel.DialogProvider.ShowMessageBox(_viewModel,
                    BestmixToken.ErrMsg_ImportExcelCodesNotFound.WithParams(NorrorelDomainType.GetByName(typeof(TList).Name).TranslateToken.TokenTranslatedValue, notFoundFormulaCodes),
                    BestmixToken.UiLabel_Import,
                    MsgBoxButton.OK,
                    MsgBoxImage.Error);
                return null;
            }

            return returnValue;
        }
        #endregion
    }
}

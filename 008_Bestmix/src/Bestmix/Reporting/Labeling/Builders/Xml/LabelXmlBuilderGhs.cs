/*
 * Turns the GHS hazard data of one layout component into an XML element. The component's GHS
 * layout type name picks one of three shapes: statements grouped by type, a table with one row per
 * ingredient, or a flat list of signal words. BuildXmlNode dispatches to the matching Create
 * method. That method reads the data object and the GHS layout settings captured in the
 * constructor, and returns null when its source collection is null or empty. Statement elements
 * are named through GetNodeName, so a statement type it does not recognise aborts the build with a
 * NorrorelException. In the table shape, the header and each ingredient row test the same Show
 * flags in the same order, so their columns line up.
 */
using System.Xml.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Reporting.Labeling.Builders.Xml;

public class LabelXmlBuilderGhs : LabelXmlBuilderBase, ILabelBuilder
{
    private readonly LayoutComponentGhsData _layoutComponentGhsData;
    private readonly LayoutSettingsGhs _layoutSettingsGhs;

    public LabelXmlBuilderGhs(LayoutComponentGhsData layoutComponentGhsData, LayoutComponent component)
        : base(layoutComponentGhsData.PrintSettings, component)
    {
        _layoutComponentGhsData = layoutComponentGhsData;
        _layoutSettingsGhs = component.LayoutSettingsGhs;
        // Sets the order of statement groups in the grouped shape: H, then P, then EUH, then
        // signal words. Each statement's Type string is matched against these names.
        _statementOrder = new List<string>
        {
            BestmixLibraryType.HStatement.Name,
            BestmixLibraryType.PStatement.Name,
            BestmixLibraryType.EuhStatement.Name,
            BestmixLibraryType.SignalWord.Name
        };
    }

    /// <summary>
    /// soloComponent is not read. The result is whatever BuildXmlNode produces for the configured
    /// layout type, serialised through ToSafeXmlString.
    /// </summary>
    public string BuildLabelString(bool soloComponent = true)
    {
        return BuildXmlNode().ToSafeXmlString();
    }

    public override XElement? BuildXmlNode(int? sequence = null)
    {
        // The sequence argument is not used here. The type name must match one of these three
        // strings exactly. For example, "LabelStatementsIngredient" yields the per-ingredient
        // table, while an unknown or differently cased name throws a domain exception.
        return _layoutSettingsGhs.GhsLayoutComponentTypeName switch
        {
            "LabelStatement" => CreateLabelStatementNodes(),
            "LabelStatementsIngredient" => CreateLabelStatementsPerIngredientNodes(),
            SignalWordsName => CreateSignalWordNodes(),
            _ => throw new NorrorelException(NorrorelExceptionCode.DomainException,
                "GhsLayoutComponentType: " + _layoutSettingsGhs.GhsLayoutComponentTypeName + " is not supported, did you forget to add it?")
        };
    }

    private XElement? CreateLabelStatementNodes()
    {
        // No statements means no element at all, rather than an empty GHSLabelstatement root.
        if (_layoutComponentGhsData.LabelStatements.IsNullOrEmpty()) return null;

        var root = new XElement(GhsLabelStatementName);
        var statementRoot = new XElement(StatementName);
        var grouped = _layoutComponentGhsData.LabelStatements.GroupBy(x => x.Type);

        // List.IndexOf gives each type's position in _statementOrder, so groups sort H, P, EUH,
        // signal word. A type missing from the list gets -1 and sorts before all of them. Inside a
        // group, statements keep their input order, because GroupBy keeps first-seen order and
        // OrderBy is stable.
        grouped = grouped.OrderBy(x => _statementOrder.IndexOf(x.Key));
        foreach (var group in grouped)
        {
            // The group element takes the plural name, so type "PStatement" becomes "PStatements".
            // Each statement inside it takes the singular name.
            var node = new XElement(GetNodeName(group.Key, true));
            foreach (var labelStatement in group)
            {
                node.Add(CreateLabelStatementOrSignalWordNode(labelStatement));
            }

            statementRoot.Add(node);
        }

        root.Add(statementRoot);
        return root;
    }

    private XElement? CreateSignalWordNodes()
    {
        // Every label statement is emitted here, whatever its type, so each Type must still be one
        // that GetNodeName accepts.
        if (_layoutComponentGhsData.LabelStatements.IsNullOrEmpty()) return null;

        var root = new XElement(GhsSignalWord);
        var node = new XElement(GetNodeName(BestmixLibraryType.SignalWord.Name, true));
        foreach (var labelStatement in _layoutComponentGhsData.LabelStatements)
        {
            // Passing false suppresses the statement code, so each entry carries only its
            // translated descriptions.
            node.Add(CreateLabelStatementOrSignalWordNode(labelStatement, false));
        }

        root.Add(node);
        return root;
    }

    private XElement CreateLabelStatementOrSignalWordNode(LayoutComponentGhsData.LabelStatement labelStatement, bool isLabelStatement = true)
    {
        var root = new XElement(GetNodeName(labelStatement.Type));
        // Only statements get a code element; signal words are written as text alone.
        if (isLabelStatement) root.AddNodeWithValue(StatementCodeName, labelStatement.GhsCode);
        root.Add(BuildLanguageTags("Description", labelStatement.GhsStatements!));
        return root;
    }

    private XElement? CreateLabelStatementsPerIngredientNodes()
    {
        // This shape reads GhsRows instead of LabelStatements, so an empty row list yields null
        // even when statements exist.
        if (_layoutComponentGhsData.GhsRows.IsNullOrEmpty()) return null;

        var root = new XElement(GhsLabelStatementPerIngredientName);
        // The header is optional, but the Statement element below is always added once there are
        // rows.
        if (_layoutSettingsGhs.ShowHeader)
        {
            var headerNode = new XElement(HeaderName);
            CreateTableRowHeaderNodes(headerNode);
            root.Add(headerNode);
        }

        var statementNodes = new XElement(StatementName);
        foreach (var ghsRow in _layoutComponentGhsData.GhsRows)
        {
            statementNodes.Add(CreateGhsRowNode(ghsRow));
        }

        root.Add(statementNodes);
        return root;
    }

    private void CreateTableRowHeaderNodes(XElement headerNode)
    {
        // Each shown column adds a header cell whose translations come from HeaderRows, keyed by
        // the settings property name, such as "CasNumberColumnOrder". Only the Show flag of each
        // column setting is read; element order is fixed by these lines, not by the column order
        // values.
        if (_layoutSettingsGhs.CasNumberColumnOrder.Show) headerNode.Add(CreateHeaderNode(CasNumberColumnName, _layoutComponentGhsData.HeaderRows.GetValueForKey("CasNumberColumnOrder")));
        if (_layoutSettingsGhs.GhsDescriptionColumnOrder.Show) headerNode.Add(CreateHeaderNode(GhsDescriptionColumnName, _layoutComponentGhsData.HeaderRows.GetValueForKey("GhsDescriptionColumnOrder")));
        if (_layoutSettingsGhs.EgNumberColumnOrder.Show) headerNode.Add(CreateHeaderNode(EgNumberColumnName, _layoutComponentGhsData.HeaderRows.GetValueForKey("EgNumberColumnOrder")));
        if (_layoutSettingsGhs.EuIdNumberColumnOrder.Show) headerNode.Add(CreateHeaderNode(EuIdStatementColumnName, _layoutComponentGhsData.HeaderRows.GetValueForKey("EuIdNumberColumnOrder")));

        if (_layoutSettingsGhs.HStateColumnOrder.Show) headerNode.Add(CreateHeaderNode(HStatementName, _layoutComponentGhsData.HeaderRows.GetValueForKey("HStateColumnOrder")));
        if (_layoutSettingsGhs.PStateColumnOrder.Show) headerNode.Add(CreateHeaderNode(PStatementName, _layoutComponentGhsData.HeaderRows.GetValueForKey("PStateColumnOrder")));
        if (_layoutSettingsGhs.EuhStateColumnOrder.Show) headerNode.Add(CreateHeaderNode(EuhStatementName, _layoutComponentGhsData.HeaderRows.GetValueForKey("EuhStateColumnOrder")));
        if (_layoutSettingsGhs.PercentColumnOrder.Show) headerNode.Add(CreateHeaderNode(PercentageColumnName, _layoutComponentGhsData.HeaderRows.GetValueForKey("PercentColumnOrder")));
        if (_layoutSettingsGhs.SignalWordColumnOrder.Show) headerNode.Add(CreateHeaderNode(SignalWordsName, _layoutComponentGhsData.HeaderRows.GetValueForKey("SignalWordColumnOrder")));
    }

    private XElement CreateHeaderNode(string columnName, string[]? headerTranslations)
    {
        var node = new XElement(columnName);
        node.Add(BuildLanguageTags("Description", headerTranslations!));
        return node;
    }

    private XElement CreateGhsRowNode(LayoutComponentGhsData.GhsRow ghsRow)
    {
        var root = new XElement(IngredientNodeName);
        // The ingredient code is written for every row, whatever the column settings, and has no
        // header cell.
        root.Add(new XElement(Code) { Value = ghsRow.IngredientCode });

        if (_layoutSettingsGhs.CasNumberColumnOrder.Show) root.AddNodeWithValue(CasNumberColumnName, ghsRow.CasNumber);
        if (_layoutSettingsGhs.GhsDescriptionColumnOrder.Show) root.Add(BuildLanguageTags(GhsDescriptionColumnName, ghsRow.GhsDescription!));
        if (_layoutSettingsGhs.EgNumberColumnOrder.Show) root.AddNodeWithValue(EgNumberColumnName, ghsRow.EgNumber!);
        if (_layoutSettingsGhs.EuIdNumberColumnOrder.Show) root.AddNodeWithValue(EuIdStatementColumnName, ghsRow.EuIdNumber!);

        // Each statement column becomes a plural wrapper holding one singular element per
        // dictionary entry.
        if (_layoutSettingsGhs.HStateColumnOrder.Show) CreateStatementNodes(root, HStatementsName, HStatementName, ghsRow.HStatementsDict!);
        if (_layoutSettingsGhs.PStateColumnOrder.Show) CreateStatementNodes(root, PStatementsName, PStatementName, ghsRow.PStatementsDict!);
        if (_layoutSettingsGhs.EuhStateColumnOrder.Show) CreateStatementNodes(root, EuhStatementsName, EuhStatementName, ghsRow.EuhStatementsDict!);

        // The percentage is written as an Amount with the display value taken as given and a fixed
        // "%" unit.
        if (_layoutSettingsGhs.PercentColumnOrder.Show)
        {
            var percentNode = new XElement(Amount);
            percentNode.AddNodeWithValue("Value", ghsRow.VisualValue);
            percentNode.AddNodeWithValue("Unit", "%");
            root.Add(percentNode);
        }

        // Signal words reuse the statement layout, but with showStatementCode false, so only their
        // descriptions appear.
        if (_layoutSettingsGhs.SignalWordColumnOrder.Show) CreateStatementNodes(root, SignalWordsName, SignalWordName, ghsRow.SignalWordsDict!, false);

        return root;
    }

    private void CreateStatementNodes(XElement ingredientNode, string statementsTypeName, string statementType, Dictionary<string, string[]> statementDict, bool showStatementCode = true)
    {
        var root = new XElement(statementsTypeName);
        // Entries follow dictionary enumeration order. The key becomes the statement code and the
        // value supplies the translations for BuildLanguageTags.
        foreach (var hStatement in statementDict)
        {
            var node = new XElement(statementType);
            if (showStatementCode) node.AddNodeWithValue(StatementCodeName, hStatement.Key);
            node.Add(BuildLanguageTags("Description", hStatement.Value));
            root.Add(node);
        }

        // The wrapper is added even when the dictionary is empty, so a shown column always yields
        // an element, possibly with no children.
        ingredientNode.Add(root);
    }

    private string GetNodeName(string labelStatementType, bool plural = false)
    {
        // Maps a statement type string to its element name, plural for group wrappers. An unlisted
        // type throws, which stops the whole build rather than skipping that statement.
        return labelStatementType switch
        {
            HStatementName => plural ? HStatementsName : HStatementName,
            PStatementName => plural ? PStatementsName : PStatementName,
            "EuhStatement" => plural ? EuhStatementsName : EuhStatementName,
            SignalWordName => plural ? SignalWordsName : SignalWordName,
            _ => throw new NorrorelException(NorrorelExceptionCode.DomainException,
                "BestmixLibraryType: " + labelStatementType + " is not supported, did you forget to add it?")
        };
    }

    /// <summary>
    /// Element names written into the label XML. Several of them also act as match keys in the
    /// switches above.
    /// </summary>
    public const string CasNumberColumnName = "CASNumber";
    public const string GhsDescriptionColumnName = "GHSDescription";
    public const string EgNumberColumnName = "EGNumber";
    public const string EuIdStatementColumnName = "EUIDNumber";

    public const string HStatementName = "HStatement";
    public const string HStatementsName = "HStatements";
    public const string PStatementName = "PStatement";
    public const string PStatementsName = "PStatements";
    public const string EuhStatementName = "EUHStatement";
    public const string EuhStatementsName = "EUHStatements";

    public const string PercentageColumnName = "Percentage";
    public const string SignalWordName = "SignalWord";
    public const string SignalWordsName = "SignalWords";
    public const string GhsLabelStatementName = "GHSLabelstatement";
    public const string GhsLabelStatementPerIngredientName = "GHSLabelStatementPerIngredient";
    public const string GhsSignalWord = "GHSSignalWord";
    public const string SignalWordText = "SignalWordText";
    public const string Amount = "Amount";

    /// <summary>
    /// Filled in the constructor and read only by CreateLabelStatementNodes to sort statement
    /// groups.
    /// </summary>
    private readonly List<string> _statementOrder;
}

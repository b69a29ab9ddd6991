/*
 * Collects database snapshots of formulas and their included subformulas for a formula project.
 * Formulas are keyed by Id. Subformulas are keyed by a string built from the parent formula Id and
 * the subformula Id, so each formula and each parent/subformula pair is stored once, and later
 * duplicates are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Dtos.Projects;

public class FormulaProjectFormulasDatabaseValues
{
    public Dictionary<int, FormulaDatabaseData> IncludedFormulas { get; set; } = new Dictionary<int, FormulaDatabaseData>();
    public Dictionary<string, FormulaDatabaseData> IncludedSubFormulas { get; set; } = new Dictionary<string, FormulaDatabaseData>();
    
    public void AddIncludedFormulas<TFormula>(List<TFormula> formulas, FormulaProject formulaProject) where TFormula : Formula, new()
    {
        foreach (var formula in formulas)
        {
            // A formula whose Id is already present is skipped together with all of its
            // subformulas, so the first snapshot of an Id wins.
            if(IncludedFormulas.ContainsKey(formula.Id)) continue;
            
            IncludedFormulas.Add(formula.Id, new FormulaDatabaseData(formula, formulaProject));

            foreach (var includedSubFormula in formula.IncludedSubFormulas)
            {
                // The key pairs parent and subformula, so the same subformula under two different
                // parents is stored twice.
                var dictionaryKey = CreateDictionaryKey(formula.Id, includedSubFormula.Id);

                if(IncludedSubFormulas.ContainsKey(dictionaryKey)) continue;

                // Subformula snapshots are built without the project, unlike their parent
                // formulas.
                IncludedSubFormulas.Add(dictionaryKey, new FormulaDatabaseData(includedSubFormula));
            }
        }
    }

    public void AddIncludedFormula(Formula formula, FormulaProject formulaProject)
    {
        if (IncludedFormulas.ContainsKey(formula.Id)) return;

        IncludedFormulas.Add(formula.Id, new FormulaDatabaseData(formula, formulaProject));

        foreach (var includedSubFormula in formula.IncludedSubFormulas)
        {
            var dictionaryKey = CreateDictionaryKey(formula.Id, includedSubFormula.Id);

            if (IncludedSubFormulas.ContainsKey(dictionaryKey)) continue;

            IncludedSubFormulas.Add(dictionaryKey, new FormulaDatabaseData(includedSubFormula));
        }
    }

    /// <summary>
    /// Joins the fields in the given order with the separator and puts the prefix in front. For
    /// fields 5 and 9 the result is prefix, "5", separator, "9".
    /// </summary>
    public static string CreateDictionaryKey(params object[] domainKeyFields) => Constants.DOMAINKEYPREFIX + string.Join(Constants.DOMAINKEYSEPARATOR, domainKeyFields);
}

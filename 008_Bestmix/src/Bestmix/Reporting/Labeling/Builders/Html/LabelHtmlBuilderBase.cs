/*
 * Supplies the shared parts of the HTML label builders: print settings, the label's language ids,
 * a number formatter built from the configured decimal and thousand separators, and a reusable
 * table builder. Three helpers join the per-language variants of a text into one string. They skip
 * blank and repeated variants and put the language separator, wrapped by SurroundWithZws, between
 * the entries. A further helper spreads a count of items over columns, filling each column top to
 * bottom, for table layouts.
 */
using System.Collections.ObjectModel;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Helpers;

namespace Bestmix.Reporting.Labeling.Builders.Html;

public abstract class LabelHtmlBuilderBase : ILabelBuilder
{
    protected readonly LabelPrintSettings PrintSettings;
    protected readonly HashSet<int> AllLanguageIds;
    protected readonly LabelNumberFormatter NumberFormatter;
    /// <summary>
    /// One table builder per instance. LabelHtmlBuilderClaim clears it at the start of each
    /// BuildLabelString call, so output from an earlier call is not carried over.
    /// </summary>
    protected readonly LabelHtmlTableBuilder Builder;
    protected readonly LabelStyle? OverrideStyle;

    /// <summary>
    /// Builds the label string.
    /// </summary>
    /// <param name="soloComponent">Use only fo component on label</param>
    /// <returns></returns>
    public abstract string BuildLabelString(bool soloComponent = true);


    protected LabelHtmlBuilderBase(LabelPrintSettings printSettings, LabelStyle? overrideStyle)
    {
        PrintSettings = printSettings;
        AllLanguageIds = PrintSettings.GetLanguageIds();
        Builder = new LabelHtmlTableBuilder();
        // Both separators are looked up by their stored name. A name with no match yields null
        // through ?., and that null is what the formatter receives.
        NumberFormatter = new LabelNumberFormatter(BestmixDecimalSign.GetByName(PrintSettings.DecimalSign)?.GetSign(), BestmixDecimalSign.GetByName(PrintSettings.ThousandSeparator)?.GetSign());
        OverrideStyle = overrideStyle;
    }


    /// <summary>
    /// Joins each listed language's text in the order given. A text that is null or whitespace is
    /// skipped, and a text equal to one already kept is dropped, so two languages sharing one
    /// wording print it once.
    /// </summary>
    protected string CreateConcatMultiLanguageFromMultiLanguageText(MultiLanguageText text, IEnumerable<int> languageIds, bool removeBodyAndParagraphsFromHtmlText = false)
    {
        var collection = new Collection<string>();
        foreach (int languageId in languageIds)
        {
            string lText = text?.GetText(languageId);
            if (removeBodyAndParagraphsFromHtmlText)
            {
                lText = lText.RemoveBodyAndParagraphsAndPre(false);
            }

            // && binds tighter than ||, so the exact literal is added even when it repeats an
            // earlier entry.
            if (string.IsNullOrWhiteSpace(lText) == false && !collection.Contains(lText) || lText== "###############")
            {
                collection.Add(lText);
            }
        }

        var result = string.Join(PrintSettings.LanguageSeparator.SurroundWithZws(), collection);
        return result;
    }

    protected string CreateConcatMultiLanguageFromTextDictionary(Dictionary<int, string> text, IEnumerable<int> languageIds, bool removeBodyAndParagraphsFromHtmlText = false, bool removePreTags = false)
    {
        var collection = new Collection<string>();
        var seperator = PrintSettings.LanguageSeparator.SurroundWithZws();
        var isFirst=true;
        
        foreach (int languageId in languageIds)
        {
            
            var lText = text?.GetValueForKey(languageId);
            if (removeBodyAndParagraphsFromHtmlText)
            {
                lText = lText.RemoveBodyAndParagraphsAndPre(removePreTags);
            }

            if (string.IsNullOrWhiteSpace(lText) == false && !collection.Contains(lText) ||lText== "###############")
            {
                collection.Add(lText);
                if (isFirst)
                {
                    isFirst = false;
                    // Only the first kept text shapes the separator: it goes through
                    // SurroundWithExtractedStyleSpan once, and that separator is then used between
                    // all entries.
                    seperator = lText.SurroundWithExtractedStyleSpan(seperator);
                }
            }
        }

        var result = string.Join(seperator, collection);
        return result;
    }

    /// <summary>
    /// The array is read by position, where text[i] belongs to the i-th id of AllLanguageIds. When
    /// as many ids are requested as AllLanguageIds holds, i is used directly. Otherwise each id is
    /// looked up in AllLanguageIds, so a request for one id reads the entry at that id's position.
    /// </summary>
    protected string CreateConcatMultiLanguageFromTextArray(string[] text, IEnumerable<int> languageIds)
    {
        var collection = new Collection<string>();
        var languageIdList = AllLanguageIds.ToArray();
        var languageIdsArray = languageIds.ToArray();
        var useIndexof=languageIdsArray.Length!=languageIdList.Count();
        //value from indexof is used for array index and if test resuts includes languageIds that dont have a match it will fail, so only use them if nessesery
        for (int i = 0; i < languageIdsArray.Length; i++)
        {
            var index = useIndexof ?Array.IndexOf(languageIdList,languageIdsArray[i]) :i;
            string lText = text[index];
            if (string.IsNullOrWhiteSpace(lText) == false && !collection.Contains(lText)|| lText== "###############")
            {
                collection.Add(lText);
            }
        }

        var result = string.Join(PrintSettings.LanguageSeparator.SurroundWithZws(), collection);
        return result;
    }

    /// <summary>
    /// Maps each grid cell to an item index, filling columns top to bottom. Example: 7 items in 3
    /// columns gives 3 rows. The remainder 1 means only column 0 holds 3 items (0, 1, 2), and the
    /// others hold 2 (3, 4 and 5, 6), which leaves cells [2,1] and [2,2] null. With no remainder
    /// every column is full, and 0 items give a matrix with no rows.
    /// </summary>
    protected int?[,] CreatePositionMatrixForColumns(int numberofDataRows, int numberOfColumns)
    {
        if (numberOfColumns == 0)
            numberOfColumns = 1;

        var numbersInColumn = (int)Math.Ceiling((decimal)numberofDataRows / numberOfColumns);

        int?[,] matrix = new int?[numbersInColumn, numberOfColumns];
        var remainder = numberofDataRows % numberOfColumns;
        var numbersInFullColumns = remainder == 0 ? numberOfColumns : remainder;
        int counter = 0;
        //loop the right amount of columns
        for (int column = 0; column < numberOfColumns; column++)
        {
            var numbersInThisColumn = column < numbersInFullColumns ? numbersInColumn : numbersInColumn - 1;

            //loop number of rows for this column 
            for (int row = 0; row < numbersInThisColumn; row++)
            {
                if (counter == numberofDataRows)
                {
                    break;
                }

                matrix[row, column] = counter++;
            }

            if (counter == numberofDataRows)
            {
                break;
            }
        }

        return matrix;
    }
}

/*
 * Outcome of a data migration step: logged tokens with their parameters and a Redo flag. The
 * constructor stores the list it is given.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.DataMigration
{
    public class DataMigrationResult
    {
        public DataMigrationResult(List<TokenWithParameters> logging, bool redo)
        {
            Logging = logging;
            Redo = redo;
        }

        public List<TokenWithParameters> Logging { get; set; }

        public bool Redo { get; set; }
    }
}

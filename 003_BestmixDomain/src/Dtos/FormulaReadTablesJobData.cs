/*
 * Immutable record of a formula id, its modification time and active-version flag, all set once by
 * the constructor.
 */
using System;

namespace Bestmix.Domain.Dtos {

    public class FormulaReadTablesJobData {
        public int Id { get; }
        public DateTime ModifiedOn { get; }
        public bool ActiveVersion { get; }
        public FormulaReadTablesJobData(int id, DateTime modifiedOn, bool activeVersion) {
            this.Id = id;
            this.ModifiedOn = modifiedOn;
            this.ActiveVersion = activeVersion;
        }
    }
}

/*
 * Result of checks before a product master copy: a message list that starts empty, plus three
 * flags naming which check failed.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.ProductMasters
{
    public class CopyProductMasterCheckData
    {
        public List<TokenWithParameters> TokenWithParameters { get; set; } = new List<TokenWithParameters>();

        public bool FailedOnPermissions { get; set; }

        public bool FailedOnUnicity { get; set; }

        public bool FailedOnExistingLink {  get; set; }
    }
}

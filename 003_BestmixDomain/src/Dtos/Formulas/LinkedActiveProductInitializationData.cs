using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// This class contains data structures containing context-spanning information
    /// that should only need to be acquired once per session.
    /// </summary>
    public class LinkedActiveProductInitializationData
    {
        /// <summary>
        /// Product that is linked to the current product being viewed.
        /// </summary>
        public Product LinkedActiveProduct { get; set; }

        /// <summary>
        /// List of products.
        /// </summary>
        public List<Product> Products { get; set; }

        /// <summary>
        /// List of all ingredients.
        /// </summary>
        public List<Ingredient> Ingredients { get; set; }
    }
}

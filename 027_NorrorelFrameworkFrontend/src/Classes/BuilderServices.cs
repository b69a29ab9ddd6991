/*
 * Bundles five builder services, received once through the constructor, behind read-only
 * properties so callers can take a single object instead of each dependency. Nothing is created,
 * checked or replaced here: whatever instances are passed in, null included, are returned
 * unchanged for the object's lifetime.
 */
using System.Diagnostics;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Other;

namespace Norrorel.Framework.Frontend.Classes {
    public class BuilderServices : IBuilderServices {
        private readonly IButtonBuilder _ribbonbuilder;
        private readonly IGridContextBuilder _gridcontextbuilder;
        private readonly IHeaderFormContextBuilder _formcontextbuilder;
        private readonly IDynamicQueryBuilder _querybuilder;
        private readonly ICommandBuilder _commandBuilder;

        public BuilderServices(
            IGridContextBuilder gridcontextbuilder,
            IHeaderFormContextBuilder formcontextbuilder,
            IButtonBuilder ribbonbuilder,
            IDynamicQueryBuilder querybuilder,
            ICommandBuilder commandBuilder) {
            _ribbonbuilder = ribbonbuilder;
            _gridcontextbuilder = gridcontextbuilder;
            _formcontextbuilder = formcontextbuilder;
            _querybuilder = querybuilder;
            _commandBuilder = commandBuilder;
        }

        /// <summary>
        /// DebuggerStepThrough lets the debugger skip these trivial getters when stepping. Field
        /// and property names differ: the ribbonbuilder field backs ButtonBuilder, and
        /// formcontextbuilder backs HeaderFormContextBuilder.
        /// </summary>
        public IButtonBuilder ButtonBuilder { [DebuggerStepThrough] get => _ribbonbuilder; }
        public IGridContextBuilder GridContextBuilder { [DebuggerStepThrough] get => _gridcontextbuilder; }
        public IHeaderFormContextBuilder HeaderFormContextBuilder { [DebuggerStepThrough] get => _formcontextbuilder; }

        public IDynamicQueryBuilder DynamicQueryBuilder { [DebuggerStepThrough] get => _querybuilder; }
        public ICommandBuilder CommandBuilder { [DebuggerStepThrough] get => _commandBuilder; }
    }
}

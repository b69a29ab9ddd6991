/*
 * Solver_gurobi reuses every behaviour of Solver_lindoApi except three points: both CreateModel
 * overloads pass a fixed first argument of -1 to the base, and SetParameters rewrites the
 * parameter text before handing it on together with a fresh temporary file path ending in .prm.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using Bestmix.Optimization.Solvers.LindoApi;
using Bestmix.Optimization.Solvers;
using SolverSettings = Bestmix.Optimization.Solvers.SolverSettings;

#nullable enable
namespace Bestmix.Optimization.Solvers.Gurobi
{
    public class Solver_gurobi : Bestmix.Optimization.Solvers.LindoApi.Solver_lindoApi
    {
        internal override string Caller => "Solver_gurobi";

        public override void CreateModel()
        {
            base.CreateModel(-1, null);
        }

        public override void CreateModel(SolverSettings? solverSettings)
        {
            base.CreateModel(-1, solverSettings);
        }

        public override int SetParameters(string? parameters)
        {
            int rc = 0;
            // Null or whitespace-only input skips the base call and returns 0. Otherwise each "="
            // becomes a space, so "Method=2" is passed on as "Method 2". The GUID gives each call
            // its own file name.
            if (!String.IsNullOrWhiteSpace(parameters))
            {
                string parameterFilename = Path.GetTempPath() + Guid.NewGuid().ToString() + ".prm";
                rc = base.SetParameters(parameters.Replace("=", " "), parameterFilename);
            }
            return rc;
        }

    }
}

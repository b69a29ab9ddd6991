/*
 * Lindo solver variant over Solver_lindoApi: model creation always passes version 0, and non-blank
 * parameter text goes to the base overload.
 */
using System;
using System.IO;
using Bestmix.Optimization.Solvers.LindoApi;

namespace Bestmix.Optimization.Solvers.Lindo
{
	public class Solver_lindo : Solver_lindoApi
	{
		internal override string Caller {get {return "Solver_lindo";}}
		
		public override void CreateModel()
		{
			CreateModel(0, null);
		}
		
		public override void CreateModel(SolverSettings solverSettings)
		{
			CreateModel(0, solverSettings);
		}
		
		public override int SetParameters(string parameters)
		{
			int error = 0;
			if (!string.IsNullOrWhiteSpace(parameters))
			{
				// Each call pairs the text with a new GUID-named .par path in the temp folder;
				// blank or whitespace input skips this and returns 0.
				var fn = System.IO.Path.GetTempPath() + System.Guid.NewGuid().ToString() + ".par";
				error = SetParameters(parameters, fn);
			}
			return error;
		}
		
		public Solver_lindo()
		{
		}
	}
}

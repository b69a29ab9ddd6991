/*
 * Declares a setter through which an implementer receives its IOverviewFactory.
 */
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
 namespace Norrorel.Framework.Frontend.ViewModels.Base;

 public interface ISetOverviewModelDependencies
 {
     void SetOverviewFactory(IOverviewFactory overviewFactory);
 }

// Stand-in for Prism's module contract and its MEF export (Prism.Modularity, Prism.Mef.Modularity),
// which the package registry here does not serve. The host initialises every exported module.
using System;
using System.ComponentModel.Composition;

namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}

namespace Prism.Mef.Modularity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleExportAttribute : ExportAttribute
    {
        public ModuleExportAttribute(Type moduleType) : base(typeof(Prism.Modularity.IModule))
        {
        }
    }
}

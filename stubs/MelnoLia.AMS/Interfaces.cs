// Stand-in for the host application's module contract: the members its modules implement.
using MelnoLia.AMS.Models;

namespace MelnoLia.AMS.Interfaces;

public interface IAppModule
{
    string Name { get; set; }
    Version Version { get; }
    bool Enabled { get; set; }
    string Icon { get; set; }
    string Description { get; }
    List<string> Dependencies { get; }
    List<ModuleEndPoint> EndPoints { get; }
    List<ModuleWidget> Widgets { get; }
    IModuleSearchProvider? SearchProvider { get; }
    IModuleTest? Tests { get; }
    Task InitializeAsync(ModuleContext context);
    Task DisposeAsync();
}

public interface IModuleSearchProvider
{
}

public interface IModuleTest
{
}

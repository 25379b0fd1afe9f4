// Stand-in for the host application's module registry: initialises each module once and keeps it
// for the menu and the home page.
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Models;
using Microsoft.Extensions.Logging;

namespace MelnoLia.AMS.Services;

public class ModuleRegistry(ILoggerFactory loggerFactory)
{
    private readonly List<IAppModule> modules = new();

    public IReadOnlyList<IAppModule> Modules => modules;

    public async Task AddAsync(IAppModule module)
    {
        if (modules.Contains(module)) return;
        await module.InitializeAsync(new ModuleContext { LoggerFactory = loggerFactory });
        modules.Add(module);
    }
}

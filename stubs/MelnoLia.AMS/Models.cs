// Stand-in for the host application's module models: what a module hands the host.
using Microsoft.Extensions.Logging;

namespace MelnoLia.AMS.Models;

public class ModuleContext
{
    public ILoggerFactory LoggerFactory { get; set; } = default!;
}

public enum EndPointType
{
    Page
}

public class ModuleEndPoint
{
    public string Text { get; set; } = "";
    public string Path { get; set; } = "";
    public string Icon { get; set; } = "";
    public EndPointType Type { get; set; }
    public bool Anonymous { get; set; }
    public string Roles { get; set; } = "";
    public int Order { get; set; }
    public bool VisibleInMenu { get; set; }
    public string ModuleName { get; set; } = "";
}

public class ModuleWidget
{
    public string Title { get; set; } = "";
    public Type ComponentType { get; set; } = default!;
    public int DefaultWidth { get; set; }
    public string Icon { get; set; } = "";
}

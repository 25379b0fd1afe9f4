using System.Globalization;
using System.Net.Http.Json;
using Bunit;
using Bunit.Rendering;
using MarketplaceServers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Marketplace.Trader.Tests;

/// <summary>
/// Renders the module's pages with the services the host registers, their named clients pointed at
/// the stand-in servers hosted in memory (a fresh seeded state for each test).
/// </summary>
public abstract class MarketplaceTest : BunitContext
{
    protected const string Tenant = "current-tenant-id";

    protected readonly WebApplicationFactory<Program> Servers = new();

    /// <summary>
    /// Hosts start one at a time: a host built while another is being built can be taken for it.
    /// </summary>
    protected static readonly object StartLock = new();

    protected MarketplaceTest()
    {
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-GB");
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The browser measures each chart; here every chart gets a fixed size.
        JSInterop.Setup<Radzen.Blazor.Rendering.Rect>("Radzen.createChart", _ => true)
            .SetResult(new Radzen.Blazor.Rendering.Rect { Width = 800, Height = 400 });
        lock (StartLock) Servers.StartServer();
        Services.AddRadzenComponents();
        foreach (var name in new[] { "CommerceServer", "AuthServer" })
        {
            Services.AddHttpClient(name, client => client.BaseAddress = Servers.Server.BaseAddress)
                .ConfigurePrimaryHttpMessageHandler(() => Servers.Server.CreateHandler());
        }
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
    }

    protected Store Store => Servers.Services.GetRequiredService<Store>();

    protected IEnumerable<NotificationMessage> Notices => Services.GetRequiredService<NotificationService>().Messages;

    /// <summary>
    /// Renders the page beside Radzen's dialog host, as the host's layout does.
    /// </summary>
    protected IRenderedComponent<ContainerFragment> RenderWithDialogs<TPage>() where TPage : IComponent => Render(builder =>
    {
        builder.OpenComponent<RadzenDialog>(0);
        builder.CloseComponent();
        builder.OpenComponent<TPage>(1);
        builder.CloseComponent();
    });

    /// <summary>
    /// Marks the tenant paid (a test's own call: the billing stand-in has no route for it) and
    /// subscribes it to the plan through the billing stand-in.
    /// </summary>
    protected void Subscribe(string plan)
    {
        Store.MarkPaid(Tenant);
        var planId = Store.Plans.Single(p => p.Name == plan).Id;
        Servers.CreateClient().PostAsJsonAsync($"/api/marketplace/subscription/subscribe?tenantId={Tenant}",
            new { PlanId = planId, BillingCycle = "monthly" }).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Finds and acts in one dispatch, so no render comes between and the handler found is current.
    /// </summary>
    protected static void Act<T>(IRenderedComponent<T> cut, Action action) where T : IComponent => cut.InvokeAsync(action).Wait();

    /// <summary>
    /// The path of the page the last navigation went to, checked against the module's page routes.
    /// </summary>
    protected string NavigatedPage()
    {
        var path = new Uri(Services.GetRequiredService<NavigationManager>().Uri).AbsolutePath;
        Assert.Contains(path, typeof(MarketplaceTraderModule).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributes(typeof(RouteAttribute), false).Cast<RouteAttribute>()).Select(r => r.Template));
        return path;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing) Servers.Dispose();
    }
}

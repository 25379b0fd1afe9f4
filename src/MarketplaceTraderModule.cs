/*
 * Describes the Marketplace module to the host through fixed metadata properties, and has
 * InitializeAsync fill the EndPoints and Widgets lists with ten menu pages and two dashboard
 * widgets. Both lists start empty and only InitializeAsync fills them, so the host must call it
 * before it reads them. No real asynchronous work happens anywhere, and DisposeAsync has nothing
 * to release.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Models;
using MelnoLia.Marketplace.Trader.Widgets;

namespace MelnoLia.Marketplace.Trader;

/// <summary>
/// Module entry point: the host reads the metadata below and calls InitializeAsync to collect the
/// pages and widgets this module contributes.
/// </summary>
public class MarketplaceTraderModule : IAppModule
{
    public string Name { get; set; } = "Marketplace";
    /// <summary>
    /// Version builds a new 1.0.0 instance on each read, and that value is also what the startup
    /// log message reports.
    /// </summary>
    public Version Version => new(1, 0, 0);
    public bool Enabled { get; set; } = true;
    public string Icon { get; set; } = "storefront";
    public string Description => "Manage your marketplace presence, view analytics, and run advertising campaigns";

    /// <summary>
    /// Dependencies is never filled, so the module names no other modules it needs.
    /// </summary>
    public List<string> Dependencies { get; } = new();
    public List<ModuleEndPoint> EndPoints { get; } = new();
    public List<ModuleWidget> Widgets { get; } = new();

    /// <summary>
    /// Returning null here and from Tests means the module has no search provider and no test
    /// suite.
    /// </summary>
    public IModuleSearchProvider? SearchProvider => null;
    public IModuleTest? Tests => null;

    /// <summary>
    /// Each call appends to EndPoints and Widgets without clearing them first, so calling it twice
    /// leaves every page and widget registered twice.
    /// </summary>
    public async Task InitializeAsync(ModuleContext context)
    {
        // The logger comes from the host's factory in the context and is categorised under this
        // class.
        var logger = context.LoggerFactory.CreateLogger<MarketplaceTraderModule>();
        logger.LogInformation("Initializing Marketplace Trader Module v{Version}", Version);

        // This is the only page whose Roles include Trader; every other page is limited to Admin
        // and MarketplaceAdmin. Its Order of 50 is the lowest of all the pages.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Marketplace Participation",
            Path = "/marketplace/trader/participation",
            Icon = "verified_user",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin,Trader",
            Order = 50,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });

        // From here on, the Order values step by 100 (100, 200 … 900), which leaves gaps for new
        // pages to be placed between the existing ones.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Dashboard",
            Path = "/marketplace/trader/dashboard",
            Icon = "dashboard",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 100,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });


        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Listings",
            Path = "/marketplace/trader/listings",
            Icon = "list_alt",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 200,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Analytics",
            Path = "/marketplace/trader/analytics",
            Icon = "analytics",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 300,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Subscription",
            Path = "/marketplace/trader/subscription",
            Icon = "card_membership",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 400,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Billing",
            Path = "/marketplace/trader/billing",
            Icon = "receipt_long",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 500,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Competitor Analysis",
            Path = "/marketplace/trader/competitors",
            Icon = "insights",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 600,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });

        // This path sits under /marketplace/advertising instead of /marketplace/trader, but it is
        // still tagged with ModuleName "Marketplace" like the others.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Keyword Research",
            Path = "/marketplace/advertising/keywords/research",
            Icon = "manage_search",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 700,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });

        // The path nests under the Analytics page's path, yet it is a separate menu entry with its
        // own Order.
        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Advanced Analytics",
            Path = "/marketplace/trader/analytics/advanced",
            Icon = "query_stats",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 800,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });

        EndPoints.Add(new ModuleEndPoint
        {
            Text = "Bulk Operations",
            Path = "/marketplace/trader/bulk-operations",
            Icon = "checklist",
            Type = EndPointType.Page,
            Anonymous = false,
            Roles = "Admin,MarketplaceAdmin",
            Order = 900,
            VisibleInMenu = true,
            ModuleName = "Marketplace"
        });


        // Both widgets have a DefaultWidth of 6. ComponentType gives the component class, in the
        // Widgets namespace, that represents the widget.
        Widgets.Add(new ModuleWidget
        {
            Title = "Marketplace Overview",
            ComponentType = typeof(MarketplaceOverviewWidget),
            DefaultWidth = 6,
            Icon = "storefront"
        });

        Widgets.Add(new ModuleWidget
        {
            Title = "Popular Searches",
            ComponentType = typeof(PopularSearchesWidget),
            DefaultWidth = 6,
            Icon = "trending_up"
        });

        // Awaiting a completed task only satisfies the async signature; the method actually
        // finishes synchronously.
        await Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        // The module holds no resources, so disposal just returns a completed task.
        await Task.CompletedTask;
    }
}

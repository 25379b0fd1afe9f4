/*
 * Adds the trader module to the registry stub, which runs its initialisation once with a context.
 * It then checks the module's menu pages in order, with their roles, and its two widgets.
 */
using MelnoLia.AMS.Services;
using MelnoLia.Marketplace.Trader.Widgets;
using Microsoft.Extensions.Logging.Abstractions;

namespace MelnoLia.Marketplace.Trader.Tests;

public class ModuleTests
{
    [Fact]
    public async Task InitializeRegistersTheMenuPagesAndBothWidgets()
    {
        // NullLoggerFactory hands the module loggers that discard everything.
        var registry = new ModuleRegistry(NullLoggerFactory.Instance);
        await registry.AddAsync(new MarketplaceTraderModule());

        var module = Assert.Single(registry.Modules);
        // Only endpoints visible in the menu are compared, sorted by Order. Only the participation
        // page also admits Trader.
        Assert.Equal(new[]
        {
            "/marketplace/trader/participation Admin,MarketplaceAdmin,Trader",
            "/marketplace/trader/dashboard Admin,MarketplaceAdmin",
            "/marketplace/trader/listings Admin,MarketplaceAdmin",
            "/marketplace/trader/analytics Admin,MarketplaceAdmin",
            "/marketplace/trader/subscription Admin,MarketplaceAdmin",
            "/marketplace/trader/billing Admin,MarketplaceAdmin",
            "/marketplace/trader/competitors Admin,MarketplaceAdmin",
            "/marketplace/advertising/keywords/research Admin,MarketplaceAdmin",
            "/marketplace/trader/analytics/advanced Admin,MarketplaceAdmin",
            "/marketplace/trader/bulk-operations Admin,MarketplaceAdmin",
        }, module.EndPoints.Where(e => e.VisibleInMenu).OrderBy(e => e.Order).Select(e => $"{e.Path} {e.Roles}"));
        // The widgets are expected in this order: the overview first, then popular searches.
        Assert.Equal(new[] { typeof(MarketplaceOverviewWidget), typeof(PopularSearchesWidget) }, module.Widgets.Select(w => w.ComponentType));
    }
}

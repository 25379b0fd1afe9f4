/*
 * Tests the trader dashboard and its home-page widget against the seed figures. It also checks
 * that Refresh reloads after a change made directly through the API, and that the quick actions
 * navigate to the module's routes.
 */
using MelnoLia.Marketplace.Trader.Pages;
using MelnoLia.Marketplace.Trader.Widgets;

namespace MelnoLia.Marketplace.Trader.Tests;

public class DashboardTests : MarketplaceTest
{
    [Fact]
    public async Task ShowsTheSeedFiguresAndRefreshReloadsAfterAChange()
    {
        var page = Render<MarketplaceDashboard>();
        page.WaitForAssertion(() => Assert.Contains("Total Views", page.Markup));

        var metrics = page.FindAll(".metric-content").Select(m => m.TextContent.Trim()).ToList();
        // TextContent runs the label and the value together with no space between them.
        Assert.Equal(new[] { "Total Views1,476", "Total Clicks278", "Sales from Marketplace52", "Revenue£460.07" }, metrics);
        var rows = page.FindAll(".metric-row").Select(r => r.TextContent.Trim()).ToList();
        // The rates equal 278/1476, 52/278 and 460.07/52, each rounded to two places (18.83%,
        // 18.71% and £8.85).
        Assert.Equal(new[] { "Total Listings:6", "Active (Published):3", "Syncing:1", "Failed:1",
            "Click-Through Rate:18.83%", "Conversion Rate:18.71%", "Avg Revenue/Sale:£8.85" }, rows);
        // The first row of the top-products grid is expected to be Milk Chocolate Truffles.
        Assert.Equal("Milk Chocolate Truffles", page.Find(".rz-data-row td span").TextContent);

        // Unpublishing a listing over HTTP bypasses the page, so the count of active listings
        // changes from 3 to 2 only after Refresh.
        await Servers.CreateClient().PostAsync("/api/marketplace/listings/22222222-0000-0000-0000-000000000001/unpublish", null);
        Act(page, () => page.Find("button[title=Refresh]").Click());

        page.WaitForAssertion(() => Assert.Contains("Active (Published):2", page.FindAll(".metric-row").Select(r => r.TextContent.Trim())));
    }

    [Fact]
    public void QuickActionsLandOnTheModulesPages()
    {
        var page = Render<MarketplaceDashboard>();
        page.WaitForAssertion(() => Assert.Contains("Quick Actions", page.Markup));

        Act(page, () => page.FindAll("button").First(b => b.TextContent.Contains("Keyword Research")).Click());
        // NavigatedPage also asserts that the path is a route declared in the module's assembly.
        Assert.Equal("/marketplace/advertising/keywords/research", NavigatedPage());
        Act(page, () => page.FindAll("button").First(b => b.TextContent.Contains("Ad Campaigns")).Click());
        Assert.Equal("/marketplace/trader/campaigns", NavigatedPage());
    }

    [Fact]
    public void TheOverviewWidgetShowsTheDashboardsFigures()
    {
        var widget = Render<MarketplaceOverviewWidget>();

        // The widget rounds revenue to whole pounds, so £460.07 shows as £460.
        widget.WaitForAssertion(() => Assert.Equal(new[] { "Views1,476", "Clicks278", "Sales52", "Revenue£460" },
            widget.FindAll(".widget-metric").Select(m => m.TextContent)));
    }
}

/*
 * Tests the trader analytics page by reading the rows bound to its chart series instead of the
 * drawn chart. Each test renders the page and waits for the first load. It then changes either the
 * period or the route's query, and compares the reloaded figures with the first ones.
 */
using MelnoLia.Marketplace.Trader.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;

namespace MelnoLia.Marketplace.Trader.Tests;

public class AnalyticsTests : MarketplaceTest
{
    /// <summary>
    /// Takes the data handed to the daily line series, so the figures checked are the ones the page
    /// loaded. The list is empty until the first load finishes, which is why each caller first
    /// waits for it to be non-empty.
    /// </summary>
    private static List<MarketplaceAnalytics.DailyMetricDto> DailyRows(IRenderedComponent<MarketplaceAnalytics> page) =>
        page.FindComponent<RadzenLineSeries<MarketplaceAnalytics.DailyMetricDto>>().Instance.Data.ToList();

    [Fact]
    public void AShorterPeriodGivesFewerDaysAndSmallerTotals()
    {
        var page = Render<MarketplaceAnalytics>();
        page.WaitForAssertion(() => Assert.NotEmpty(DailyRows(page)));
        var month = DailyRows(page);

        // Choosing the 7-day period reloads the page's data, and the wait polls until the daily
        // row count falls below the month's.
        Act(page, () => page.FindAll(".rz-dropdown-item").First(i => i.TextContent == "Last 7 Days").Click());
        page.WaitForAssertion(() => Assert.True(DailyRows(page).Count < month.Count));

        var week = DailyRows(page);
        // Comparing against a date-sorted copy requires the rows to arrive already in ascending
        // date order.
        Assert.Equal(week.OrderBy(d => d.Date).Select(d => d.Date), week.Select(d => d.Date));
        Assert.True(week.Sum(d => d.Views) < month.Sum(d => d.Views));
        Assert.True(week.Sum(d => d.Revenue) < month.Sum(d => d.Revenue));
    }

    [Theory]
    [InlineData("productId=11111111-0000-0000-0000-000000000002")]
    [InlineData("listingId=22222222-0000-0000-0000-000000000002")]
    public void OneListingsFiguresDifferFromTheWhole(string query)
    {
        var whole = Render<MarketplaceAnalytics>();
        whole.WaitForAssertion(() => Assert.NotEmpty(DailyRows(whole)));

        // The URI is set before the second render, so that page starts with the productId or
        // listingId query. Both ids are expected to narrow the product series to the single Milk
        // Chocolate Truffles entry.
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/marketplace/trader/analytics?{query}");
        var one = Render<MarketplaceAnalytics>();
        one.WaitForAssertion(() => Assert.NotEmpty(DailyRows(one)));

        var products = one.FindComponent<RadzenColumnSeries<MarketplaceAnalytics.ProductPerformanceDto>>().Instance.Data;
        Assert.Equal("Milk Chocolate Truffles", Assert.Single(products).ProductName);
        Assert.True(DailyRows(one).Sum(d => d.Views) < DailyRows(whole).Sum(d => d.Views));
    }
}

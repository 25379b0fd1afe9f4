using System.Text.RegularExpressions;
using MelnoLia.Marketplace.Trader.Pages;

namespace MelnoLia.Marketplace.Trader.Tests;

public class CompetitorAndAdvancedTests : MarketplaceTest
{
    [Fact]
    public void CompetitorFiguresComeFromTheSeedWithEachInsight()
    {
        // Must come before the render, or the page shows its subscription-required gate instead.
        Subscribe("Gold");

        var page = Render<CompetitorAnalysis>();
        page.WaitForAssertion(() => Assert.Contains("Your Position in the Market", page.Markup));

        // Each position card's child texts are joined with " | " and runs of whitespace are
        // collapsed, so line breaks in the markup do not affect the comparison.
        Assert.Equal(new[]
        {
            "AVERAGE PRICE | £9.66 | Below market average (£11.19)",
            "QUALITY SCORE | 64.5/100 | Below market average (67.1)",
            "MARKET RANK | #5 | Out of 5 competitors",
            "SALES VOLUME | 52 | Below market average (162)"
        }, page.FindAll(".position-card").Select(c => Regex.Replace(string.Join(" | ", c.Children.Select(t => t.TextContent.Trim())), @"\s+", " ")));
        // Maps each competitor's bold name to the text in that row's last cell, its insight.
        var insights = page.FindAll(".rz-data-row").ToDictionary(r => r.QuerySelector("strong")!.TextContent, r => r.QuerySelectorAll("td").Last().TextContent.Trim());
        Assert.Equal("Lower prices, higher sales", insights["Chocolate Heaven"]);
        Assert.Equal("Higher quality score", insights["Premium Chocolates"]);
        Assert.Equal("Higher sales volume", insights["Cacao Dreams"]);
        Assert.Equal("Similar positioning", insights["Sweet Delights"]);
        // The five insight rows match the card's "Out of 5 competitors".
        Assert.Equal(5, insights.Count);
    }

    [Fact]
    public void AdvancedAnalyticsCountsFewerSearchesForAShorterPeriod()
    {
        Subscribe("Silver");

        var page = Render<AdvancedAnalytics>();
        page.WaitForAssertion(() => Assert.Contains("Conversion Funnel", page.Markup));
        // Reads the first funnel value, the search count, after removing the en-GB thousands
        // separators.
        int Searches() => int.Parse(page.Find(".funnel-value").TextContent.Replace(",", ""));
        // Every funnel percentage must lie between 0 and 100, so no later funnel stage exceeds the
        // searches.
        void FunnelStaysWithinSearches() => Assert.All(page.FindAll(".funnel-percent"), p => Assert.InRange(double.Parse(p.TextContent.TrimEnd('%')), 0, 100));

        Act(page, () => page.FindAll(".rz-dropdown-item").First(i => i.TextContent == "Last 90 Days").Click());
        // Over 90 days the searches are 5030, and over 7 days they are 1285.
        page.WaitForAssertion(() => Assert.Equal(5030, Searches()));
        FunnelStaysWithinSearches();
        Act(page, () => page.FindAll(".rz-dropdown-item").First(i => i.TextContent == "Last 7 Days").Click());
        page.WaitForAssertion(() => Assert.Equal(1285, Searches()));
        FunnelStaysWithinSearches();
    }
}

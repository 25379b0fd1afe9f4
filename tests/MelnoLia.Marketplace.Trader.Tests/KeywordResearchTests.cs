/*
 * Tests the keyword research page: typing a seed and pressing Research, the scored result rows,
 * the trending list, handing a keyword to the campaign form through the URL, and a blank seed.
 */
using MelnoLia.Marketplace.Trader.Pages;

namespace MelnoLia.Marketplace.Trader.Tests;

public class KeywordResearchTests : MarketplaceTest
{
    /// <summary>
    /// Waits for the trending list first, so the initial load is finished before the seed is typed.
    /// Change fires the textbox's change event, which binds the value.
    /// </summary>
    private IRenderedComponent<KeywordResearch> Research(string seed)
    {
        var page = Render<KeywordResearch>();
        page.WaitForAssertion(() => Assert.Contains("Trending Keywords", page.Markup));
        Act(page, () => page.Find("input.rz-textbox").Change(seed));
        Act(page, () => page.FindAll("button").First(b => b.TextContent.Contains("Research")).Click());
        return page;
    }

    [Fact]
    public void ASeedGivesScoredKeywordsAndRecommendations()
    {
        var page = Research("chocolate");

        page.WaitForAssertion(() => Assert.Contains("Keyword Opportunities", page.Markup));
        // Maps each keyword shown in bold to the full text of its row. A repeated keyword would
        // make ToDictionary throw.
        var rows = page.FindAll(".rz-data-row").ToDictionary(r => r.QuerySelector("strong")!.TextContent, r => r.TextContent);
        Assert.Equal(6, rows.Count);
        Assert.Contains("5,400/month", rows["dark chocolate"]);
        Assert.Contains("HIGH", rows["dark chocolate"]);
        Assert.Contains("70/100", rows["dark chocolate"]);
        Assert.Contains("71/100", rows["white chocolate"]);
        Assert.Contains("57/100", rows["chocolate truffles"]);
        // The recommendation counts exactly one keyword with low competition among the results.
        Assert.Contains("Consider targeting 1 low-competition keywords for better ROI", page.Markup);
    }

    [Fact]
    public void TrendingKeywordsShowWithTheirChange()
    {
        var page = Render<KeywordResearch>();

        page.WaitForAssertion(() => Assert.Contains("Trending Keywords", page.Markup));
        var trends = page.FindAll(".trending-keyword").Select(t => t.TextContent).ToList();
        // Checks the first and the last trending entries, each shown as the keyword followed by
        // its signed change.
        Assert.Equal("fondue set +67%", trends[0]);
        Assert.Equal("praline -8%", trends[^1]);
    }

    [Fact]
    public void AddToCampaignOpensTheCampaignFormFilledWithTheKeywordAndBid()
    {
        var page = Research("cocoa");
        page.WaitForAssertion(() => Assert.Contains("Keyword Opportunities", page.Markup));

        // The first button in the cocoa mug row adds that keyword to a campaign.
        Act(page, () => page.FindAll(".rz-data-row").First(r => r.TextContent.Contains("cocoa mug")).QuerySelector("button")!.Click());

        Assert.Equal("/marketplace/trader/campaigns/create", NavigatedPage());
        // Rendering the campaign form after the navigation makes it read the keyword and bid that
        // the click put in the URI, with the bid shown to two decimals.
        var form = Render<Campaigns>();
        Assert.Equal("cocoa mug", form.Find("input.rz-textbox").GetAttribute("value"));
        Assert.Equal("0.60", form.Find(".rz-numeric input").GetAttribute("value"));
    }

    [Fact]
    public void ABlankSeedMakesNoRequest()
    {
        // A seed made only of spaces is expected to start no request, so the test asserts at once
        // without waiting.
        var page = Research("  ");

        Assert.DoesNotContain("Keyword Opportunities", page.Markup);
        Assert.Empty(page.FindAll(".rz-data-row"));
    }
}

/*
 * Tests the campaign form, which takes its keyword and bid from the create route's query, starting
 * from an empty campaign list.
 */
using MelnoLia.Marketplace.Trader.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace MelnoLia.Marketplace.Trader.Tests;

public class CampaignsTests : MarketplaceTest
{
    /// <summary>
    /// The navigation comes before the render so the page reads the query. The wait for the
    /// empty-list text confirms that no campaign exists yet.
    /// </summary>
    private IRenderedComponent<Campaigns> OpenForm(string query)
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/marketplace/trader/campaigns/create?{query}");
        var page = Render<Campaigns>();
        page.WaitForAssertion(() => Assert.Contains("No campaigns yet", page.Markup));
        return page;
    }

    private static void Create(IRenderedComponent<Campaigns> page) =>
        Act(page, () => page.FindAll("button").First(b => b.TextContent.Contains("Create Campaign")).Click());

    [Fact]
    public void ACreatedCampaignIsListed()
    {
        var page = OpenForm("keyword=dark%20chocolate&bid=1.50");

        Create(page);

        page.WaitForAssertion(() => Assert.Contains("dark chocolate", page.Find(".rz-data-row").TextContent));
        // The bid is shown in pounds because the base class sets the en-GB culture.
        Assert.Contains("£1.50", page.Find(".rz-data-row").TextContent);
        // A fresh render lists the campaign too, so it was saved on the server and not kept only
        // in the first page's state.
        Assert.Contains("dark chocolate", Render<Campaigns>().WaitForElement(".rz-data-row").TextContent);
    }

    [Fact]
    public void AnEmptyKeywordIsRefused()
    {
        var page = OpenForm("bid=1.50");

        Create(page);

        Assert.Contains(Notices, n => n.Summary == "Keyword Required");
        // The refused request stores no campaign on the server.
        Assert.Empty(Store.Campaigns);
    }
}

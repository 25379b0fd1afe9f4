/*
 * Drives the bulk operations grid of nine seeded products: filtering by category, selecting all
 * rows, switching the marketplace flag for ticked rows, and adjusting prices. Results are checked
 * both in the grid and in the server's Store. Open must run first, because every helper reads the
 * page field it sets. Each click goes through Act, so the element lookup and the click happen in
 * one dispatch.
 */
using AngleSharp.Dom;
using MelnoLia.Marketplace.Trader.Pages;

namespace MelnoLia.Marketplace.Trader.Tests;

public class BulkOperationsTests : MarketplaceTest
{
    /// <summary>
    /// Set by Open; any helper used before Open finds it null.
    /// </summary>
    private IRenderedComponent<BulkOperations> page = default!;

    private void Open()
    {
        page = Render<BulkOperations>();
        // Waits for all nine seeded rows, so no step acts on a grid that is still loading.
        page.WaitForAssertion(() => Assert.Equal(9, page.FindAll(".rz-data-row").Count));
    }

    /// <summary>
    /// Takes the first row whose text contains the name, so a name that is part of another row's
    /// text matches whichever row comes first.
    /// </summary>
    private IElement Row(string product) => page.FindAll(".rz-data-row").First(r => r.TextContent.Contains(product));

    private void Tick(string product) => Act(page, () => Row(product).QuerySelector(".rz-chkbox")!.Click());

    /// <summary>
    /// The trailing-text match is case-sensitive, so "Select All" does not match "Deselect All",
    /// and any icon text before the label is ignored.
    /// </summary>
    private void Press(string text) => Act(page, () => page.FindAll("button").First(b => b.TextContent.Trim().EndsWith(text)).Click());

    private void Tab(string title) => Act(page, () => page.FindAll(".rz-tabview-nav button").First(t => t.TextContent == title).Click());

    /// <summary>
    /// Maps each product name in the second cell to its badge text (YES or NO). ToDictionary throws
    /// if two rows share a name.
    /// </summary>
    private Dictionary<string, string> InMarketplace() =>
        page.FindAll(".rz-data-row").ToDictionary(r => r.Children[1].TextContent.Trim(), r => r.QuerySelector(".rz-badge")!.TextContent);

    [Fact]
    public void TheCategoryNarrowsTheGridAndClearingShowsAll()
    {
        Open();

        Act(page, () => page.FindAll(".rz-dropdown-item").First(i => i.TextContent.Trim() == "Home & Garden").Click());
        // The Home & Garden category leaves exactly these two products, in this grid order.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Ceramic Cocoa Mug", "Chocolate Fondue Set" }, InMarketplace().Keys));

        // The clear icon removes the category filter, which brings all nine rows back.
        Act(page, () => page.Find(".rz-dropdown-clear-icon").Click());
        page.WaitForAssertion(() => Assert.Equal(9, page.FindAll(".rz-data-row").Count));
    }

    [Fact]
    public void SelectAllTicksTheHeaderBoxAndEveryRow()
    {
        Open();

        Press("Select All");

        // The header box reports checked only when every row is ticked, and after Deselect All it
        // reports unchecked.
        Assert.Equal("true", page.Find("thead .rz-chkbox").GetAttribute("aria-checked"));
        Assert.All(page.FindAll("tbody .rz-chkbox"), box => Assert.Equal("true", box.GetAttribute("aria-checked")));
        Press("Deselect All");
        Assert.Equal("false", page.Find("thead .rz-chkbox").GetAttribute("aria-checked"));
    }

    [Fact]
    public void EnableThenDisableFlipsOnlyTheSelectedProducts()
    {
        Open();
        var before = InMarketplace();

        Tick("Organic Cocoa Powder");
        Press("Enable Selected");
        page.WaitForAssertion(() => Assert.Equal("YES", InMarketplace()["Organic Cocoa Powder"]));
        // The notice counts the products that were ticked, which here is one.
        Assert.Contains(Notices, n => n.Detail == "Enabled 1 products in marketplace");

        Tick("Premium Dark Chocolate");
        Press("Disable Selected");
        page.WaitForAssertion(() => Assert.Equal("NO", InMarketplace()["Premium Dark Chocolate"]));

        var after = InMarketplace();
        // Every product other than the two that were switched keeps the badge it had before.
        Assert.Equal(before.Where(p => p.Key is not ("Organic Cocoa Powder" or "Premium Dark Chocolate")),
            after.Where(p => p.Key is not ("Organic Cocoa Powder" or "Premium Dark Chocolate")));
        // Products[0] is Premium Dark Chocolate, so disabling it also leaves its listing
        // Unpublished in the server's Store.
        Assert.Equal("Unpublished", Store.Listings.Single(l => l.Product == Store.Products[0].Id).Status);
    }

    [Fact]
    public void PriceAdjustmentsChangeExactlyTheSelectedPrices()
    {
        Open();
        Tick("Premium Dark Chocolate");
        Tab("Price Updates");

        Press("Apply Price Adjustment");
        // With the tab's default settings, the adjustment sets Premium Dark Chocolate
        // (Products[0]) to 4.39.
        page.WaitForAssertion(() => Assert.Equal(4.39m, Store.Products[0].Price));

        Tab("Enable/Disable Listings");
        Tick("Milk Chocolate Truffles");
        Tab("Price Updates");
        // Picks the second adjustment option and enters -1, which is expected to take Milk
        // Chocolate Truffles (Products[1]) to 11.99.
        Act(page, () => page.FindAll(".rz-radio-btn").ElementAt(1).Click());
        Act(page, () => page.Find(".rz-numeric input").Change("-1"));
        Press("Apply Price Adjustment");
        page.WaitForAssertion(() => Assert.Equal(11.99m, Store.Products[1].Price));

        // The full price list shows Premium Dark Chocolate still at 4.39 after the second
        // adjustment, and no other product moved.
        Assert.Equal(new[] { 4.39m, 11.99m, 2.99m, 24.99m, 8.50m, 4.49m, 6.25m, 19.99m, 9.99m }, Store.Products.Select(p => p.Price));
    }
}

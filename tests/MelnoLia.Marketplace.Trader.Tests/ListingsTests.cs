/*
 * Tests the listing management page rendered next to Radzen's dialog host, because publishing and
 * unpublishing open dialogs. Open sets the page field that every helper reads. Each check reads a
 * row's status badge after a grid change or a dialog action.
 */
using AngleSharp.Dom;
using Bunit.Rendering;
using MelnoLia.Marketplace.Trader.Pages;
using Radzen;

namespace MelnoLia.Marketplace.Trader.Tests;

public class ListingsTests : MarketplaceTest
{
    /// <summary>
    /// Holds a ContainerFragment because RenderWithDialogs renders the dialog host and the page
    /// side by side.
    /// </summary>
    private IRenderedComponent<ContainerFragment> page = default!;

    private void Open()
    {
        page = RenderWithDialogs<ListingManagement>();
        page.WaitForAssertion(() => Assert.Contains("Premium Dark Chocolate", page.Markup));
    }

    /// <summary>
    /// Takes the first row whose text contains the product name.
    /// </summary>
    private IElement Row(string product) => page.FindAll(".rz-data-row").First(r => r.TextContent.Contains(product));

    private string Status(string product) => Row(product).QuerySelector(".rz-badge")!.TextContent;

    /// <summary>
    /// Clicks the first button, in document order, whose text contains the given words.
    /// </summary>
    private void ClickButton(string text) => Act(page, () => page.FindAll("button").First(b => b.TextContent.Contains(text)).Click());

    [Fact]
    public void TheGridShowsTheSeedListings()
    {
        Open();

        // Six rows are expected, one for each seeded listing.
        Assert.Equal(6, page.FindAll(".rz-data-row").Count);
        Assert.Equal("Synced", Status("Premium Dark Chocolate"));
        Assert.Equal("Failed", Status("Chocolate Gift Box"));
        Assert.Equal("Unpublished", Status("Hazelnut Praline Bar"));
        Assert.Contains("570", Row("Premium Dark Chocolate").TextContent);
    }

    [Fact]
    public void PublishingTickedProductsShowsThemSyncingThenNothingIsLeftToPublish()
    {
        Open();
        ClickButton("Publish Products");
        // The dialog lists two products that can be published, and none is ticked at first.
        page.WaitForAssertion(() => Assert.Contains("0 of 2 products selected", page.Markup));

        foreach (var product in new[] { "Organic Cocoa Powder", "Chocolate Fondue Set" })
        {
            // A click on a row's checkbox reaches the row too, as it does in the browser.
            IElement DialogRow() => page.FindAll(".rz-dialog .rz-data-row").First(r => r.TextContent.Contains(product));
            Act(page, () => DialogRow().QuerySelector(".rz-chkbox")!.Click());
            Act(page, () => DialogRow().Click());
        }
        page.WaitForAssertion(() => Assert.Contains("2 of 2 products selected", page.Markup));
        ClickButton("Publish Selected");

        // Publishing sets both products to Syncing... and closes the dialog.
        page.WaitForAssertion(() => Assert.Equal("Syncing...", Status("Organic Cocoa Powder")));
        Assert.Equal("Syncing...", Status("Chocolate Fondue Set"));
        Assert.Empty(page.FindAll(".rz-dialog"));

        // Once nothing is left to publish, the button shows a notice instead of opening a dialog.
        ClickButton("Publish Products");
        page.WaitForAssertion(() => Assert.Contains(Notices, n => n.Summary == "All Products Published"));
        Assert.Empty(page.FindAll(".rz-dialog"));
    }

    [Fact]
    public void RowActionsChangeTheListingStatus()
    {
        Open();

        // Unpublishing first asks for confirmation in a dialog that names the product.
        Act(page, () => Row("Premium Dark Chocolate").QuerySelector("button[title='Unpublish from Marketplace']")!.Click());
        page.WaitForAssertion(() => Assert.Contains("Remove \"Premium Dark Chocolate\"", page.Markup));
        ClickButton("Unpublish");
        page.WaitForAssertion(() => Assert.Equal("Unpublished", Status("Premium Dark Chocolate")));

        Act(page, () => Row("Hazelnut Praline Bar").QuerySelector("button[title='Publish to Marketplace']")!.Click());
        page.WaitForAssertion(() => Assert.Equal("Syncing...", Status("Hazelnut Praline Bar")));

        // Retry Sync moves the Failed listing back to Syncing....
        Act(page, () => Row("Chocolate Gift Box").QuerySelector("button[title='Retry Sync']")!.Click());
        page.WaitForAssertion(() => Assert.Equal("Syncing...", Status("Chocolate Gift Box")));
    }
}

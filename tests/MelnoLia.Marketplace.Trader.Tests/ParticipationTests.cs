/*
 * Tests applying for marketplace participation. Both pages are rendered before either applies, so
 * the second still shows the apply button. Its application then reaches the server's check for an
 * application already under review.
 */
using MelnoLia.Marketplace.Trader.MelnoLia_Website.Pages;
using Radzen;

namespace MelnoLia.Marketplace.Trader.Tests;

public class ParticipationTests : MarketplaceTest
{
    private static void Apply(IRenderedComponent<MarketplaceParticipation> page)
    {
        page.WaitForAssertion(() => Assert.Contains("Join the Global Marketplace", page.Markup));
        Act(page, () => page.FindAll("button").First(b => b.TextContent.Contains("Apply for Marketplace Participation")).Click());
    }

    [Fact]
    public void ApplyingPutsTheStoreUnderReviewAndASecondApplicationIsRefused()
    {
        var first = Render<MarketplaceParticipation>();
        var second = Render<MarketplaceParticipation>();

        Apply(first);
        first.WaitForAssertion(() => Assert.Contains("Application Under Review", first.Markup));
        // The submission date is expected in the MMM dd, yyyy format, taken from the current UTC
        // date.
        Assert.Contains($"submitted on {DateTime.UtcNow:MMM dd, yyyy}", first.Markup);

        Apply(second);
        // The refusal arrives as an error notification with the server's message.
        second.WaitForAssertion(() => Assert.Contains(Notices, n => n.Severity == NotificationSeverity.Error
            && n.Detail == "An application for this store is already under review"));
    }
}

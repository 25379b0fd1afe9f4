/*
 * Drives the subscription management page and its dialogs through choosing a plan and billing
 * cycle, switching plans, and cancelling. It checks the effects in the server's Store, the billing
 * history, the invoice PDF and the plan-gated pages. The tenant starts unpaid, and OpenPaid marks
 * it paid before subscribing. Every helper acts on the page field that Open sets.
 */
using Bunit.Rendering;
using MelnoLia.Marketplace.Trader.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace MelnoLia.Marketplace.Trader.Tests;

public class SubscriptionTests : MarketplaceTest
{
    private IRenderedComponent<ContainerFragment> page = default!;

    private void Open()
    {
        page = RenderWithDialogs<SubscriptionManagement>();
        page.WaitForAssertion(() => Assert.Contains("No Active Subscription", page.Markup));
    }

    /// <summary>
    /// An empty scope matches any button. The ".rz-dialog" scope limits the match to the dialog's
    /// buttons, so a page button whose text ends the same way is not hit.
    /// </summary>
    private void Click(string text, string scope = "") =>
        Act(page, () => page.FindAll($"{scope} button").First(b => b.TextContent.Trim().EndsWith(text)).Click());

    private void SubscribeTo(string plan, string cycle)
    {
        // Once a plan is active the entry button reads Change Plan, and before that it reads View
        // Plans.
        Click(page.Markup.Contains("Change Plan") ? "Change Plan" : "View Plans");
        // Finds the plan card by its h3 title and clicks its first button.
        Act(page, () => page.FindAll(".plan-card").First(c => c.QuerySelector("h3")!.TextContent == plan).QuerySelector("button")!.Click());
        page.WaitForAssertion(() => Assert.Contains("Choose Billing Cycle", page.Markup));
        // The dialog's first radio option is monthly and the second is annual.
        Act(page, () => page.FindAll(".rz-dialog .rz-radio-btn").ElementAt(cycle == "monthly" ? 0 : 1).Click());
        Click("Confirm", ".rz-dialog");
    }

    /// <summary>
    /// Each info row reads "Label:Value". Rows are joined with |, so a check can use StartsWith on
    /// the first row or Contains on any row.
    /// </summary>
    private string Info() => string.Join("|", page.FindAll(".info-row").Select(r => r.TextContent.Trim()));

    [Fact]
    public void UnpaidTheSubscriptionIsRefusedAndThePlanGatesStayShut()
    {
        Open();
        Assert.Contains("No Active Subscription", page.Markup);

        Click("View Plans");
        Assert.Equal(new[] { "Bronze", "Silver", "Gold" }, page.FindAll(".plan-card h3").Select(h => h.TextContent));
        Click("View Plans");
        SubscribeTo("Silver", "annual");

        // The unpaid tenant is refused, the page stays without a subscription, and the Store keeps
        // none.
        page.WaitForAssertion(() => Assert.Contains(Notices, n => n.Summary == "Subscription Failed"));
        Assert.Contains("No Active Subscription", page.Markup);
        Assert.Empty(Store.Subscriptions);

        // Without a subscription, both plan-gated pages show their required-plan message.
        var competitors = Render<CompetitorAnalysis>();
        competitors.WaitForAssertion(() => Assert.Contains("Gold Subscription Required", competitors.Markup));
        var advanced = Render<AdvancedAnalytics>();
        advanced.WaitForAssertion(() => Assert.Contains("Silver or Gold Subscription Required", advanced.Markup));
    }

    private IRenderedComponent<ContainerFragment> OpenPaid(string plan)
    {
        // The tenant must be marked paid before the page opens and the subscription is requested.
        Store.MarkPaid(Tenant);
        Open();
        SubscribeTo(plan, "annual");
        page.WaitForAssertion(() => Assert.Contains("Current Plan", page.Markup));
        return page;
    }

    [Fact]
    public async Task PaidSilverAnnualBillsTheAnnualPriceWithAnInvoiceAndOpensAdvancedAnalyticsOnly()
    {
        OpenPaid("Silver");

        // Silver billed annually costs £299.00, shown with auto-renew enabled.
        Assert.StartsWith("Billing:£299.00 / annual|", Info());
        Assert.Contains("Auto-Renew:Enabled", Info());
        Assert.Equal("Silver", page.Find(".rz-card .rz-badge").TextContent);

        var billing = Render<BillingHistory>();
        // The billing history has exactly one row, the invoice created by the subscription.
        billing.WaitForAssertion(() => Assert.Single(billing.FindAll(".rz-data-row")));
        var invoice = Assert.Single(Store.Invoices);
        Assert.Contains(invoice.InvoiceNumber, billing.Markup);
        // The billing history writes a space after the pound sign, unlike the subscription page's
        // info rows.
        Assert.Contains("£ 299.00", billing.Markup);
        // The download button navigates to the invoice's PDF route. The test then fetches that URI
        // through the in-memory server.
        Act(billing, () => billing.Find(".rz-data-row button[title='Download PDF']").Click());
        var navigation = Services.GetRequiredService<NavigationManager>();
        Assert.EndsWith($"/api/marketplace/invoices/{invoice.Id}/pdf", navigation.Uri);
        var pdf = await Servers.CreateClient().GetAsync(navigation.Uri);
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType!.MediaType);
        var text = await pdf.Content.ReadAsStringAsync();
        // The response starts with the PDF header, and the invoice number and amount can be read
        // from its content as plain text.
        Assert.StartsWith("%PDF", text);
        Assert.Contains($"Invoice {invoice.InvoiceNumber}", text);
        Assert.Contains("Amount GBP 299.00", text);

        // Silver opens advanced analytics, while competitor analysis still asks for Gold.
        var advanced = Render<AdvancedAnalytics>();
        advanced.WaitForAssertion(() => Assert.Contains("Conversion Funnel", advanced.Markup));
        var competitors = Render<CompetitorAnalysis>();
        competitors.WaitForAssertion(() => Assert.Contains("Gold Subscription Required", competitors.Markup));
    }

    [Fact]
    public void SwitchingPlansAsksWithUpgradeOrDowngradeWordingAndGoldOpensCompetitorAnalysis()
    {
        OpenPaid("Silver");

        Click("Change Plan");
        Act(page, () => page.FindAll(".plan-card").First(c => c.TextContent.Contains("Bronze")).QuerySelector("button")!.Click());
        // A lower plan is offered as a downgrade that takes effect at the next billing cycle.
        // Cancelling leaves the plan as it was.
        page.WaitForAssertion(() => Assert.Contains("Downgrade to Bronze? This will take effect at your next billing cycle.", page.Markup));
        Click("Cancel", ".rz-dialog");

        Act(page, () => page.FindAll(".plan-card").First(c => c.TextContent.Contains("Gold")).QuerySelector("button")!.Click());
        // A higher plan is offered as an upgrade with an immediate prorated charge, confirmed by
        // the UPGRADE button.
        page.WaitForAssertion(() => Assert.Contains("Upgrade to Gold? You'll be charged the prorated difference immediately.", page.Markup));
        Click("UPGRADE", ".rz-dialog");

        page.WaitForAssertion(() => Assert.Equal("Gold", page.Find(".rz-card .rz-badge").TextContent));
        // After the upgrade the plan is Gold at £999.00 per year, and competitor analysis opens.
        Assert.StartsWith("Billing:£999.00 / annual|", Info());
        var competitors = Render<CompetitorAnalysis>();
        competitors.WaitForAssertion(() => Assert.Contains("Your Position in the Market", competitors.Markup));
    }

    [Fact]
    public void CancellingNeedsAReasonThenTurnsAutoRenewOff()
    {
        OpenPaid("Bronze");
        // Keeps the text after the "Next Billing Date:" label, which the cancellation dialog must
        // repeat.
        var nextBilling = Info().Split('|').Single(r => r.StartsWith("Next Billing Date:"))["Next Billing Date:".Length..];

        Click("Cancel Subscription");
        page.WaitForAssertion(() => Assert.Contains("Confirm Cancellation", page.Markup));
        Assert.Contains($"remain active until {nextBilling}.", page.Find(".rz-dialog").TextContent);
        Click("Confirm Cancellation", ".rz-dialog");
        // Confirming without a reason shows a prompt, and the stored subscription keeps auto-renew
        // on.
        page.WaitForAssertion(() => Assert.Contains("Please select a reason", page.Markup));
        Assert.True(Store.Subscriptions[Tenant].AutoRenew);

        // Choosing a reason lets the second confirmation go through.
        Act(page, () => page.FindAll(".rz-dialog .rz-dropdown-item").First(i => i.TextContent.Trim() == "Too expensive").Click());
        Click("Confirm Cancellation", ".rz-dialog");

        // Cancelling turns auto-renew off and sets the status to cancelled.
        page.WaitForAssertion(() => Assert.Contains("Auto-Renew:Disabled", Info()));
        Assert.Contains("Status:cancelled", Info());
    }
}

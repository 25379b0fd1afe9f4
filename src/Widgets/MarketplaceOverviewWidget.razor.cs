/*
 * Renders a card showing four seller totals fetched from the commerce server's marketplace
 * dashboard endpoint, with a header button that navigates to the seller dashboard page.
 * OnInitializedAsync calls LoadWidgetData, which fills the four total fields and clears isLoading.
 * BuildRenderTree reads those fields on every render, showing a spinner while isLoading is true
 * and the metric grid afterwards. ComponentBase renders once before the awaited fetch finishes and
 * again after it, so the spinner appears first and the figures replace it without an explicit
 * StateHasChanged call. A failed fetch or a null response leaves every total at zero.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Marketplace.Trader.Pages;
using MelnoLia.AMS.Services;

namespace MelnoLia.Marketplace.Trader.Widgets;

/// <summary>
/// Seller home-page card with the dashboard's four headline figures and a button that opens the
/// seller dashboard.
/// The markup is built by hand in BuildRenderTree rather than from a .razor template.
/// </summary>
public class MarketplaceOverviewWidget : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<MarketplaceOverviewWidget> Logger { get; set; } = default!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Starts true so the render that happens while the fetch is still being awaited shows the
    /// spinner instead of four zeros.
    /// </summary>
    private bool isLoading = true;
    
    /// <summary>
    /// These zero defaults are what the grid shows if the fetch fails or returns null, because
    /// LoadWidgetData only overwrites them on a non-null response.
    /// </summary>
    private int totalViews = 0;
    private int totalClicks = 0;
    private int totalSales = 0;
    private decimal totalRevenue = 0;

    /// <summary>
    /// Two equal columns lay the four metric cells out as a two-by-two grid. The block is emitted
    /// as raw markup after the card, so its classes style the markup that RenderMetric writes.
    /// </summary>
    private const string WidgetStyles = """
        <style>
            .widget-metrics {
                display: grid;
                grid-template-columns: repeat(2, 1fr);
                gap: 1rem;
            }

            .widget-metric {
                display: flex;
                flex-direction: column;
                gap: 0.25rem;
            }

            .metric-label {
                font-size: 0.75rem;
                color: var(--rz-text-secondary-color);
                text-transform: uppercase;
                letter-spacing: 0.5px;
            }

            .metric-value {
                font-size: 1.25rem;
                font-weight: 600;
                color: var(--rz-text-color);
            }
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        // The nested ChildContent fragments run again on every render, so they read isLoading and
        // the totals as they stand at that render, not as they were when the component was
        // created.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenStack>(2);
            card.AddComponentParameter(3, "Gap", "1rem");
            card.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenStack>(5);
                content.AddComponentParameter(6, "Orientation", Orientation.Horizontal);
                content.AddComponentParameter(7, "JustifyContent", JustifyContent.SpaceBetween);
                content.AddComponentParameter(8, "AlignItems", AlignItems.Center);
                content.AddAttribute(9, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<RadzenText>(10);
                    header.AddComponentParameter(11, "TextStyle", TextStyle.H6);
                    header.AddAttribute(12, "ChildContent", (RenderFragment)(title => title.AddContent(13, "Marketplace Overview")));
                    header.CloseComponent();

                    header.OpenComponent<RadzenButton>(14);
                    header.AddComponentParameter(15, "Icon", "open_in_new");
                    header.AddComponentParameter(16, "Size", ButtonSize.Small);
                    header.AddComponentParameter(17, "ButtonStyle", ButtonStyle.Light);
                    // The callback is bound to this component, so Blazor treats the click as an
                    // event on it. The handler only navigates and changes no state.
                    header.AddComponentParameter(18, "Click",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/marketplace/trader/dashboard")));
                    header.CloseComponent();
                }));
                content.CloseComponent();

                if (isLoading)
                {
                    content.OpenElement(19, "div");
                    content.AddAttribute(20, "class", "text-center");
                    content.OpenComponent<RadzenProgressBarCircular>(21);
                    content.AddComponentParameter(22, "ShowValue", false);
                    content.AddComponentParameter(23, "Mode", ProgressBarMode.Indeterminate);
                    content.AddComponentParameter(24, "Size", ProgressBarCircularSize.Small);
                    content.CloseComponent();
                    content.CloseElement();
                    // Returns from the content fragment only, so the metric grid is skipped while
                    // the enclosing code still closes the card and outer stack opened above.
                    return;
                }

                content.OpenElement(25, "div");
                content.AddAttribute(26, "class", "widget-metrics");
                // N0 formats with group separators and no decimals under the current culture; for
                // example, 12345 renders as 12,345 in an English culture.
                RenderMetric(content, 27, "Views", totalViews.ToString("N0"));
                RenderMetric(content, 28, "Clicks", totalClicks.ToString("N0"));
                RenderMetric(content, 29, "Sales", totalSales.ToString("N0"));
                // Revenue is rounded to a whole number before the pound sign is prefixed; for
                // example, 1234.56 becomes £1,235 in an English culture.
                RenderMetric(content, 30, "Revenue", "£" + totalRevenue.ToString("N0"));
                content.CloseElement();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(31, WidgetStyles);
    }

    /// <summary>
    /// Wraps each cell in its own render-tree region, so the inner sequence numbers 0 to 5 restart
    /// for every call. The four calls are told apart by their outer sequence and do not collide
    /// when Blazor diffs. The label is written as raw markup, while value goes through AddContent
    /// and is HTML-encoded.
    /// </summary>
    private static void RenderMetric(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-metric");
        builder.AddMarkupContent(2, $"<span class=\"metric-label\">{label}</span>");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "metric-value");
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadWidgetData();
    }

    private async Task LoadWidgetData()
    {
        isLoading = true;
        
        try
        {
            // Uses the factory's client for this name. GetFromJsonAsync throws on a non-success
            // status, which lands in the catch below and leaves the totals unchanged.
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            var data = await httpClient.GetFromJsonAsync<MarketplaceDashboard.MarketplaceDashboardDto>(
                "/api/marketplace/dashboard");

            // A JSON null body deserializes to null, and in that case all four totals keep their
            // previous values.
            if (data != null)
            {
                totalViews = data.TotalViews;
                totalClicks = data.TotalClicks;
                totalSales = data.TotalSales;
                totalRevenue = data.TotalRevenue;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading widget data");
        }
        finally
        {
            // Cleared in finally so that a thrown fetch still swaps the spinner for the grid,
            // which the render after OnInitializedAsync completes picks up.
            isLoading = false;
        }
    }
}

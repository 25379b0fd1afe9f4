/*
 * Fetches marketplace analytics from the "CommerceServer" HTTP client when the page initializes
 * and stores the result in analyticsData for rendering. The request always carries the selected
 * period and at most one filter: productId if it is present, otherwise listingId. isLoading wraps
 * the request, and StateHasChanged runs before and after it. If the request fails, the error is
 * logged, a notification is shown, and analyticsData keeps its previous value, which is null on
 * the first load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Radzen;
using System.Net.Http.Json;

namespace MelnoLia.Marketplace.Trader.Pages;

public partial class MarketplaceAnalytics : ComponentBase
{
    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private ILogger<MarketplaceAnalytics> Logger { get; set; } = default!;

    [Inject]
    private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, before the load finishes, shows the loading state.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// The initial value is one of the periods entries and is sent URL-escaped as the period query
    /// value.
    /// </summary>
    private string selectedPeriod = "Last 30 Days";
    private List<string> periods = new() { "Last 7 Days", "Last 30 Days", "Last 90 Days", "All Time" };

    private AnalyticsDataDto? analyticsData;

    /// <summary>
    /// Sent by the listings page's analytics button; narrows the figures to that product's listing.
    /// </summary>
    [SupplyParameterFromQuery(Name = "productId")]
    public Guid? ProductId { get; set; }

    /// <summary>
    /// Sent by the dashboard's top-listing button; narrows the figures to that listing.
    /// </summary>
    [SupplyParameterFromQuery(Name = "listingId")]
    public Guid? ListingId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await LoadAnalytics();
    }

    private async Task LoadAnalytics()
    {
        isLoading = true;
        StateHasChanged();

        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            var periodParam = Uri.EscapeDataString(selectedPeriod);
            // ProductId takes precedence: if both are set, only "&productId=<guid>" is appended;
            // if neither is set, the string is empty and the request is unfiltered.
            var filterParam = ProductId != null ? $"&productId={ProductId}" : ListingId != null ? $"&listingId={ListingId}" : "";
            // GetFromJsonAsync throws on a non-success status, so those responses reach the catch
            // below.
            analyticsData = await httpClient.GetFromJsonAsync<AnalyticsDataDto>(
                $"/api/marketplace/analytics?period={periodParam}{filterParam}");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading analytics");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Failed to Load",
                Detail = "Could not load analytics data",
                Duration = 4000
            });
        }
        finally
        {
            // Runs on success and failure alike, so the loading state always clears.
            isLoading = false;
            StateHasChanged();
        }
    }

    public class AnalyticsDataDto
    {
        public int TotalViews { get; set; }
        public int TotalClicks { get; set; }
        public int TotalSales { get; set; }
        public decimal TotalRevenue { get; set; }
        /// <summary>
        /// The list defaults to empty, so it is non-null even when the JSON omits this property.
        /// </summary>
        public List<DailyMetricDto> DailyMetrics { get; set; } = new();
        public List<ProductPerformanceDto> ProductPerformance { get; set; } = new();
    }

    public class DailyMetricDto
    {
        public string Date { get; set; } = "";
        public int Views { get; set; }
        public int Clicks { get; set; }
        public int Sales { get; set; }
        public decimal Revenue { get; set; }
    }

    public class ProductPerformanceDto
    {
        public Guid ListingId { get; set; }
        public string ProductName { get; set; } = "";
        public int Views { get; set; }
        public int Clicks { get; set; }
        public int Sales { get; set; }
        public decimal Revenue { get; set; }
    }
}

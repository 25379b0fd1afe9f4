/*
 * Code-behind for a Blazor page that shows advanced marketplace analytics only to tenants whose
 * subscription enables them. On initialization it loads the current subscription and sets the
 * access flag. Only when that flag is set does it call LoadAnalytics, which requests analytics for
 * the selected period from the "CommerceServer" HTTP client. Failures at either step are logged
 * rather than thrown.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace MelnoLia.Marketplace.Trader.Pages;

public partial class AdvancedAnalytics : ComponentBase
{
    [Inject] private ILogger<AdvancedAnalytics> Logger { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Opened from the tenant's subscription (its AdvancedAnalytics); shut with none or no answer.
    /// </summary>
    private bool hasSilverOrGold;
    private bool isLoading = true;
    /// <summary>
    /// The default period is URL-escaped into the query, so "Last 30 Days" is sent as
    /// period=Last%2030%20Days.
    /// </summary>
    private string selectedPeriod = "Last 30 Days";
    private AdvancedAnalyticsDto? analyticsData;
    private List<string> periods = new() { "Last 7 Days", "Last 30 Days", "Last 90 Days" };

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var subscription = await SubscriptionManagement.LoadCurrentSubscription(HttpClientFactory);
            // A null subscription and an exception both leave access shut: on an exception this
            // assignment is skipped, so the field keeps its default of false.
            hasSilverOrGold = subscription?.AdvancedAnalytics ?? false;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading subscription");
        }

        if (hasSilverOrGold)
        {
            await LoadAnalytics();
        }
    }

    private async Task LoadAnalytics()
    {
        // Set before the work so the spinner shows while loading; the finally block always clears
        // it, even if the request fails.
        isLoading = true;

        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            var periodParam = Uri.EscapeDataString(selectedPeriod);
            // If this call throws, the assignment never happens and analyticsData keeps its
            // previous value, which is null on the first load.
            analyticsData = await httpClient.GetFromJsonAsync<AdvancedAnalyticsDto>(
                $"/api/marketplace/analytics/advanced?period={periodParam}");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading advanced analytics");
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// The list properties start empty, so a response that omits them still yields empty lists
    /// rather than null.
    /// </summary>
    public class AdvancedAnalyticsDto
    {
        public int Searches { get; set; }
        public int ProductViews { get; set; }
        public int Clicks { get; set; }
        public int Purchases { get; set; }
        public List<TrafficSourceDto> TrafficSources { get; set; } = new();
        public List<SearchTermPerformance> TopSearchTerms { get; set; } = new();
    }

    public class TrafficSourceDto
    {
        public string Source { get; set; } = "";
        public int Count { get; set; }
    }

    public class SearchTermPerformance
    {
        public string Term { get; set; } = "";
        public int Impressions { get; set; }
        public decimal ConversionRate { get; set; }
    }
}

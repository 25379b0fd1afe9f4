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
    private string selectedPeriod = "Last 30 Days";
    private AdvancedAnalyticsDto? analyticsData;
    private List<string> periods = new() { "Last 7 Days", "Last 30 Days", "Last 90 Days" };

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var subscription = await SubscriptionManagement.LoadCurrentSubscription(HttpClientFactory);
            hasSilverOrGold = subscription?.AdvancedAnalytics ?? false;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading subscription");
        }

        // The upgrade prompt shows only when this is false, so nothing is loaded for lower tiers.
        if (hasSilverOrGold)
        {
            await LoadAnalytics();
        }
    }

    private async Task LoadAnalytics()
    {
        // Set before the work so the spinner shows while loading; the finally block always clears
        // it, even if building the data throws.
        isLoading = true;

        try
        {
            // The figures are fixed sample values, so selectedPeriod has no effect on the result
            // and every reload yields the same numbers.
            analyticsData = new AdvancedAnalyticsDto
            {
                Searches = 5430,
                ProductViews = 4615,
                Clicks = 3258,
                Purchases = 1629,
                TrafficSources = new List<TrafficSourceDto>
                {
                    new() { Source = "Organic Search", Count = 2456 },
                    new() { Source = "Direct", Count = 1234 },
                    new() { Source = "Referral", Count = 987 },
                    new() { Source = "Social", Count = 753 }
                },
                TopSearchTerms = new List<SearchTermPerformance>
                {
                    new() { Term = "chocolate", Impressions = 1245, ConversionRate = 0.32m },
                    new() { Term = "dark chocolate", Impressions = 876, ConversionRate = 0.28m },
                    new() { Term = "gift box", Impressions = 543, ConversionRate = 0.41m }
                }
            };
        }
        catch (Exception ex)
        {
            // On failure analyticsData keeps its previous value (null on first load), and the page
            // then renders neither the spinner nor the charts.
            Logger.LogError(ex, "Error loading advanced analytics");
        }
        finally
        {
            isLoading = false;
        }
    }

    public class AdvancedAnalyticsDto
    {
        /// <summary>
        /// Base for every funnel percentage; zero makes them divide to NaN or infinity.
        /// </summary>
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
        /// <summary>
        /// A fraction, not a percentage: 0.32 renders as 32.0% with the P1 format.
        /// </summary>
        public decimal ConversionRate { get; set; }
    }
}

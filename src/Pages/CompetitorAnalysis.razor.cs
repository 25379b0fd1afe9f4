/*
 * Code-behind for a Blazor page that checks a subscription flag and then fetches one competitor
 * comparison snapshot from the "CommerceServer" HTTP client. On initialization it checks the
 * subscription first and requests competitor data only when the flag is set. Failures in either
 * step are logged, and the fields keep their current values. GetInsight labels a single competitor
 * row by comparing it with your own figures in the fetched snapshot.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace MelnoLia.Marketplace.Trader.Pages;

/// <summary>
/// Competitor Analysis - Gold Tier Feature
/// Compare prices, quality scores, and sales volume with competitors
/// </summary>
public partial class CompetitorAnalysis : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<CompetitorAnalysis> Logger { get; set; } = default!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Opened from the tenant's subscription (its CompetitorInsights); shut with none or no answer.
    /// </summary>
    private bool hasGoldSubscription;
    /// <summary>
    /// Starts true so the first render is treated as loading; only LoadCompetitorData clears it.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Stays null until a fetch succeeds; a failed request leaves the previous value in place.
    /// </summary>
    private CompetitorAnalysisDto? competitorData;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var subscription = await SubscriptionManagement.LoadCurrentSubscription(HttpClientFactory);
            hasGoldSubscription = subscription?.CompetitorInsights ?? false;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading subscription");
        }

        // Without the flag no competitor request is made at all.
        if (!hasGoldSubscription)
            return;

        await LoadCompetitorData();
    }

    private async Task LoadCompetitorData()
    {
        // Set again so a repeated call shows loading during the fetch; the finally block clears it
        // on both success and failure.
        isLoading = true;
        try
        {
            // The commerce server compares your listings with the other stores in your
            // categories; PricePositioning carries your own row first, beside the competitors.
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            competitorData = await httpClient.GetFromJsonAsync<CompetitorAnalysisDto>("/api/marketplace/competitors");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading competitor data");
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// The checks run in order and the first match wins: with a competitor price of 8 against your
    /// 10 and sales of 50 against your 40, it returns "Lower prices, higher sales" even if its
    /// quality is also higher. Exact ties fall through to "Similar positioning".
    /// </summary>
    private string GetInsight(CompetitorDto competitor, CompetitorAnalysisDto data)
    {
        if (competitor.AvgPrice < data.YourAvgPrice && competitor.TotalSales > data.YourSalesVolume)
            return "Lower prices, higher sales";
        if (competitor.AvgQualityScore > data.YourQualityScore)
            return "Higher quality score";
        if (competitor.TotalSales > data.YourSalesVolume)
            return "Higher sales volume";
        return "Similar positioning";
    }

    /// <summary>
    /// Filled by GetFromJsonAsync with web defaults, so JSON names match case-insensitively;
    /// missing fields stay zero and the lists stay empty.
    /// </summary>
    public class CompetitorAnalysisDto
    {
        public decimal YourAvgPrice { get; set; }
        public decimal MarketAvgPrice { get; set; }
        public decimal YourQualityScore { get; set; }
        public decimal MarketAvgQuality { get; set; }
        public int YourRank { get; set; }
        public int TotalCompetitors { get; set; }
        public int YourSalesVolume { get; set; }
        public int MarketAvgSales { get; set; }
        public List<CompetitorDto> Competitors { get; set; } = new();
        public List<PricePositionDto> PricePositioning { get; set; } = new();
    }

    public class CompetitorDto
    {
        public string StoreName { get; set; } = "";
        public int ProductCount { get; set; }
        public decimal AvgPrice { get; set; }
        public decimal AvgQualityScore { get; set; }
        public int TotalSales { get; set; }
    }

    public class PricePositionDto
    {
        public string StoreName { get; set; } = "";
        public decimal AvgPrice { get; set; }
        public decimal QualityScore { get; set; }
    }
}

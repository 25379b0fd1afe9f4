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
    private bool isLoading = true;

    private CompetitorAnalysisDto? competitorData;

    /// <summary>
    /// Skips loading when the subscription flag is false, leaving isLoading true; the markup checks
    /// the subscription first, so the upgrade card shows instead of the spinner.
    /// </summary>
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

        if (!hasGoldSubscription)
            return;

        await LoadCompetitorData();
    }

    /// <summary>
    /// Also bound to the Refresh button. isLoading is set first so the spinner replaces the tables
    /// while data loads.
    /// </summary>
    private async Task LoadCompetitorData()
    {
        isLoading = true;
        try
        {
            // Placeholder data
            competitorData = new CompetitorAnalysisDto
            {
                YourAvgPrice = 8.49m,
                MarketAvgPrice = 9.99m,
                YourQualityScore = 72.5m,
                MarketAvgQuality = 65.0m,
                YourRank = 3,
                TotalCompetitors = 12,
                YourSalesVolume = 234,
                MarketAvgSales = 180,
                Competitors = new List<CompetitorDto>
                {
                    new CompetitorDto
                    {
                        StoreName = "Premium Chocolates",
                        ProductCount = 45,
                        AvgPrice = 12.99m,
                        AvgQualityScore = 78.5m,
                        TotalSales = 456
                    },
                    new CompetitorDto
                    {
                        StoreName = "Chocolate Heaven",
                        ProductCount = 32,
                        AvgPrice = 7.99m,
                        AvgQualityScore = 68.2m,
                        TotalSales = 321
                    },
                    new CompetitorDto
                    {
                        StoreName = "Cacao Dreams",
                        ProductCount = 28,
                        AvgPrice = 10.49m,
                        AvgQualityScore = 71.3m,
                        TotalSales = 198
                    },
                    new CompetitorDto
                    {
                        StoreName = "Sweet Delights",
                        ProductCount = 54,
                        AvgPrice = 6.99m,
                        AvgQualityScore = 62.1m,
                        TotalSales = 145
                    }
                },
                PricePositioning = new List<PricePositionDto>
                {
                    new PricePositionDto
                    {
                        // PricePositioning carries your own row beside the competitors, whereas
                        // Competitors holds rivals only; both lists must use the same StoreName
                        // values for the chart categories to line up.
                        StoreName = "You",
                        AvgPrice = 8.49m,
                        QualityScore = 72.5m
                    },
                    new PricePositionDto
                    {
                        StoreName = "Premium Chocolates",
                        AvgPrice = 12.99m,
                        QualityScore = 78.5m
                    },
                    new PricePositionDto
                    {
                        StoreName = "Chocolate Heaven",
                        AvgPrice = 7.99m,
                        QualityScore = 68.2m
                    },
                    new PricePositionDto
                    {
                        StoreName = "Cacao Dreams",
                        AvgPrice = 10.49m,
                        QualityScore = 71.3m
                    },
                    new PricePositionDto
                    {
                        StoreName = "Sweet Delights",
                        AvgPrice = 6.99m,
                        QualityScore = 62.1m
                    }
                }
            };
        }
        catch (Exception ex)
        {
            // Errors are only logged; any previously loaded data stays on screen.
            Logger.LogError(ex, "Error loading competitor data");
        }
        finally
        {
            // Cleared in finally so a failed load never leaves the spinner showing; with
            // competitorData still null, neither the spinner nor the tables render.
            isLoading = false;
        }
    }

    /// <summary>
    /// First matching rule wins, so order sets the insight. Example: a store at 7.99 with 321 sales
    /// against yours at 8.49 and 234 gets "Lower prices, higher sales", even if its quality is also
    /// higher. Price and quality ties never count as different.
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
    /// Your figures and the market averages sit beside the per-competitor lists. Prices are in
    /// pounds and quality is shown out of 100. The cards compare with strict &lt; and &gt;, so a
    /// value equal to the market average shows as "Above" for price and "Below" for quality and
    /// sales.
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

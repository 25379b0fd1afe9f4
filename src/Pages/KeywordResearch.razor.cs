/*
 * Code-behind for a Blazor keyword research page that calls the "CommerceServer" HTTP client. On
 * initialization it loads up to ten trending keywords. SearchKeywords then fetches up to twenty
 * research results for the typed seed and turns each into an opportunity row scored by
 * CalculateOpportunityScore, toggling isLoading around the request. GetRecommendations reads the
 * resulting keywords list, and AddKeyword passes a chosen keyword and its CPC to campaign creation
 * through the query string.
 */
using System.Net.Http.Json;
using Radzen;
using Microsoft.Extensions.Logging;

namespace MelnoLia.Marketplace.Trader.Pages;

public partial class KeywordResearch
{
	[Microsoft.AspNetCore.Components.Inject]
	private Microsoft.AspNetCore.Components.NavigationManager Navigation { get; set; } = default!;
	[Microsoft.AspNetCore.Components.Inject]
	private NotificationService NotificationService { get; set; } = default!;
	[Microsoft.AspNetCore.Components.Inject]
	private ILogger<KeywordResearch> Logger { get; set; } = default!;
	[Microsoft.AspNetCore.Components.Inject]
	private IHttpClientFactory HttpClientFactory { get; set; } = default!;

	private string searchTerm = "";
	private List<KeywordOpportunityDto> keywords = new();
	private List<TrendingKeywordDto> trendingKeywords = new();
	private bool isLoading = false;

	protected override async Task OnInitializedAsync()
	{
		await LoadTrendingKeywords();
	}

	private async Task LoadTrendingKeywords()
	{
		try
		{
			var client = HttpClientFactory.CreateClient("CommerceServer");
			var trending = await client.GetFromJsonAsync<List<TrendingKeywordDto>>(
				"/api/marketplace/keywords/trending?limit=10");

			// A null response body becomes an empty list, so later enumeration never sees null.
			trendingKeywords = trending ?? new List<TrendingKeywordDto>();
		}
		catch (Exception ex)
		{
			// Failure is only logged, and trendingKeywords keeps its previous value, which is
			// empty on first load.
			Logger.LogWarning(ex, "Could not load trending keywords");
		}
	}

	private async Task SearchKeywords()
	{
		// A blank or whitespace-only term returns before any request is made or loading state is
		// set.
		if (string.IsNullOrWhiteSpace(searchTerm)) return;

		isLoading = true;
		// Renders now so the loading state shows before the request is awaited.
		StateHasChanged();

		try
		{
			var client = HttpClientFactory.CreateClient("CommerceServer");
			// Escaping keeps spaces and characters such as & from breaking the query string.
			var term = Uri.EscapeDataString(searchTerm);
			var results = await client.GetFromJsonAsync<List<KeywordResearchDto>>(
				$"/api/marketplace/keywords/research?seed={term}&limit=20");

			// SuggestedBid is stored as AvgCpc. A null result clears the list, but on an exception
			// keywords keeps the previous search's rows.
			keywords = results?.Select(r => new KeywordOpportunityDto
			{
				Keyword = r.Keyword,
				SearchVolume = r.SearchVolume,
				AvgCpc = r.SuggestedBid,
				Competition = r.Competition,
				Opportunity = CalculateOpportunityScore(r)
			}).ToList() ?? new();
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error researching keywords");
			NotificationService.Notify(new NotificationMessage
			{
				Severity = NotificationSeverity.Error,
				Summary = "Search Failed",
				Detail = "Could not search for keywords",
				Duration = 4000
			});
		}
		finally
		{
			// Runs on success and failure alike, so loading never stays set.
			isLoading = false;
			StateHasChanged();
		}
	}

	private int CalculateOpportunityScore(KeywordResearchDto kw)
	{
		// Higher volume + lower competition = better opportunity
		var volumeScore = Math.Min(kw.SearchVolume / 100.0, 50);
		// Worked example: volume 1234 gives 12.34, "Medium" gives 25, and Trend 0.5 adds 10, so
		// the sum is 47.34 and the int cast truncates it to 47. The volume part caps at 50 from
		// 5000 searches up, so the highest possible sum is exactly 100. Unknown labels score 20.
		var competitionScore = kw.Competition.ToLower() switch
		{
			"low" => 40,
			"medium" => 25,
			"high" => 10,
			_ => 20
		};

		var trendScore = kw.Trend > 0 ? 10 : 0; // Bonus for trending keywords

		return (int)Math.Min(volumeScore + competitionScore + trendScore, 100);
	}

	/// <summary>
	/// The keyword is escaped, but the bid is appended as AvgCpc's plain string form.
	/// </summary>
	private void AddKeyword(KeywordOpportunityDto keyword)
	{
		// Navigate to campaign creation with pre-filled keyword
		Navigation.NavigateTo($"/marketplace/trader/campaigns/create?keyword={Uri.EscapeDataString(keyword.Keyword)}&bid={keyword.AvgCpc}");
	}

	private Radzen.BadgeStyle GetCompetitionBadge(string competition)
	{
		// Matches the same case-insensitive labels as the scoring, and unknown labels get
		// Secondary.
		return competition.ToLower() switch
		{
			"low" => Radzen.BadgeStyle.Success,
			"medium" => Radzen.BadgeStyle.Warning,
			"high" => Radzen.BadgeStyle.Danger,
			_ => Radzen.BadgeStyle.Secondary
		};
	}

	/// <summary>
	/// Builds up to three messages from the current keywords, and returns an empty list before any
	/// search.
	/// </summary>
	private List<string> GetRecommendations()
	{
		var recommendations = new List<string>();

		var lowCompetitionCount = keywords.Where(k => k.Competition.ToLower() == "low").Count();
		if (lowCompetitionCount > 0)
		{
			recommendations.Add($"Consider targeting {lowCompetitionCount} low-competition keywords for better ROI");
		}

		var highOpportunity = keywords.Where(k => k.Opportunity >= 80).ToList();
		if (highOpportunity.Any())
		{
			// Takes the first qualifying keyword in server order, not the highest-scoring one.
			var topKw = highOpportunity.First();
			recommendations.Add($"'{topKw.Keyword}' has high opportunity score ({topKw.Opportunity}/100) - great for starting campaigns");
		}

		// Uses a strict comparison, so a CPC of exactly 0.50 does not count.
		if (keywords.Any(k => k.AvgCpc < 0.50m))
		{
			recommendations.Add("Several keywords available under £0.50 CPC - good for limited budgets");
		}

		return recommendations;
	}

	/// <summary>
	/// Shape of each research result, of which SearchKeywords reads only Keyword, SearchVolume,
	/// Competition, SuggestedBid and Trend.
	/// </summary>
	public class KeywordResearchDto
	{
		public string Keyword { get; set; } = "";
		public int SearchVolume { get; set; }
		public string Competition { get; set; } = "";
		public decimal CompetitionScore { get; set; }
		public decimal SuggestedBid { get; set; }
		public decimal Trend { get; set; }
		public string? RelatedCategory { get; set; }
	}

	public class TrendingKeywordDto
	{
		public string Keyword { get; set; } = "";
		public int CurrentVolume { get; set; }
		public int PreviousVolume { get; set; }
		public decimal TrendChange { get; set; }
	}

	/// <summary>
	/// One table row built by SearchKeywords, with Opportunity ranging from 0 to 100 for
	/// non-negative volumes.
	/// </summary>
	public class KeywordOpportunityDto
	{
		public string Keyword { get; set; } = "";
		public int SearchVolume { get; set; }
		public decimal AvgCpc { get; set; }
		public string Competition { get; set; } = "";
		public int Opportunity { get; set; }
	}

	/// <summary>
	/// Pairs the seller's own price, quality, rank and sales with market averages, plus
	/// per-competitor and price-position lists.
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

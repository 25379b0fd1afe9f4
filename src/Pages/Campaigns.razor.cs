/*
 * Loads the seller's ad campaigns through the "CommerceServer" HTTP client and, on the create
 * route, posts a new campaign built from a keyword and a bid. The keyword and bid query values
 * seed the form fields once, at initialisation. After that, edits change only the private fields.
 * Each successful create reloads the whole list. Every load or create failure is logged and shown
 * as a Radzen notification rather than thrown to the page.
 */
using System.Net.Http.Json;
using Radzen;
using Microsoft.Extensions.Logging;

namespace MelnoLia.Marketplace.Trader.Pages;

public partial class Campaigns
{
	[Microsoft.AspNetCore.Components.Inject]
	private Microsoft.AspNetCore.Components.NavigationManager Navigation { get; set; } = default!;
	[Microsoft.AspNetCore.Components.Inject]
	private NotificationService NotificationService { get; set; } = default!;
	[Microsoft.AspNetCore.Components.Inject]
	private ILogger<Campaigns> Logger { get; set; } = default!;
	[Microsoft.AspNetCore.Components.Inject]
	private IHttpClientFactory HttpClientFactory { get; set; } = default!;

	/// <summary>
	/// Pre-fills the form when KeywordResearch.AddKeyword sends a keyword here.
	/// </summary>
	[Microsoft.AspNetCore.Components.SupplyParameterFromQuery(Name = "keyword")]
	public string? Keyword { get; set; }

	[Microsoft.AspNetCore.Components.SupplyParameterFromQuery(Name = "bid")]
	public decimal? Bid { get; set; }

	/// <summary>
	/// Starts empty, and keeps the last successfully loaded list when a later load fails.
	/// </summary>
	private List<CampaignDto> campaigns = new();
	private bool isCreating;
	private string keyword = "";
	private decimal bid;

	/// <summary>
	/// AbsolutePath leaves out the query string, so /campaigns/create?keyword=shoes still ends with
	/// /create and opens the form.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		// The form shows only on the create route; the plain route lists the campaigns.
		isCreating = new Uri(Navigation.Uri).AbsolutePath.EndsWith("/create");
		keyword = Keyword ?? "";
		// A missing or unparsable bid query value leaves Bid null, so the form starts at 0.
		bid = Bid ?? 0;
		await LoadCampaigns();
	}

	private async Task LoadCampaigns()
	{
		try
		{
			var client = HttpClientFactory.CreateClient("CommerceServer");
			// GetFromJsonAsync throws on a non-success status, which lands in the catch. A body of
			// JSON null becomes an empty list.
			campaigns = await client.GetFromJsonAsync<List<CampaignDto>>("/api/marketplace/campaigns") ?? new();
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error loading campaigns");
			NotificationService.Notify(new NotificationMessage
			{
				Severity = NotificationSeverity.Error,
				Summary = "Failed to Load",
				Detail = "Could not load campaigns",
				Duration = 4000
			});
		}
	}

	private async Task CreateCampaign()
	{
		// A blank or whitespace-only keyword is stopped here before any request is made. The bid
		// is sent as it stands.
		if (string.IsNullOrWhiteSpace(keyword))
		{
			NotificationService.Notify(new NotificationMessage
			{
				Severity = NotificationSeverity.Warning,
				Summary = "Keyword Required",
				Detail = "Enter a keyword for the campaign",
				Duration = 4000
			});
			return;
		}

		try
		{
			var client = HttpClientFactory.CreateClient("CommerceServer");
			var response = await client.PostAsJsonAsync("/api/marketplace/campaigns", new { Keyword = keyword, Bid = bid });
			// A non-2xx reply, such as a 400, becomes an exception here, so the success notice and
			// the reload run only after the server accepts the campaign.
			response.EnsureSuccessStatusCode();

			NotificationService.Notify(new NotificationMessage
			{
				Severity = NotificationSeverity.Success,
				Summary = "Campaign Created",
				Detail = $"Bidding £{bid:N2} on '{keyword}'",
				Duration = 3000
			});

			// LoadCampaigns handles its own errors, so when the create succeeds but the reload
			// fails the user sees "Failed to Load" and not "Campaign Failed".
			await LoadCampaigns();
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error creating campaign");
			NotificationService.Notify(new NotificationMessage
			{
				Severity = NotificationSeverity.Error,
				Summary = "Campaign Failed",
				Detail = "Could not create the campaign",
				Duration = 4000
			});
		}
	}

	/// <summary>
	/// Filled by GetFromJsonAsync, which uses the web serializer defaults, so JSON property names
	/// match these properties without regard to case.
	/// </summary>
	public class CampaignDto
	{
		public Guid Id { get; set; }
		public string Keyword { get; set; } = "";
		public decimal Bid { get; set; }
		public string Status { get; set; } = "";
		public DateTime CreatedAt { get; set; }
	}
}

/*
 * Code-behind for a Blazor page where a trader views their marketplace listings, publishes
 * products, and unpublishes, republishes or refreshes listings. Each server call uses the named
 * "CommerceServer" HttpClient against /api/marketplace endpoints. Each change that succeeds
 * reloads the whole listing set through LoadListings, so the grid always shows the server's state
 * rather than a local patch. Publishing is two steps: OpenPublishDialog fetches unpublished
 * products and shows a picker, then PublishSelectedProducts posts the chosen ids. Failures are
 * caught and logged rather than thrown, and most also raise a Radzen notification.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Marketplace.Trader.Pages;

public partial class ListingManagement : ComponentBase
{
    /// <summary>
    /// Backing list for the grid. LoadListings replaces it wholesale on success; if a load throws,
    /// it keeps its previous contents.
    /// </summary>
    private List<ListingDto> listings = new();
    /// <summary>
    /// Refetched on each OpenPublishDialog call and passed to the dialog as its Products parameter.
    /// </summary>
    private List<PublishProductsDialog.UnpublishedProductDto> unpublishedProducts = new();
    /// <summary>
    /// Recreated empty before each dialog opens and passed as SelectedProducts. What gets published
    /// is decided by the dialog's return value, not by reading this list.
    /// </summary>
    private IList<PublishProductsDialog.UnpublishedProductDto> selectedProducts = new List<PublishProductsDialog.UnpublishedProductDto>();
    private RadzenDataGrid<ListingDto>? grid;
    /// <summary>
    /// Starts true so the page is in its loading state before the first fetch in OnInitializedAsync
    /// completes.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Set only while the publish POST runs.
    /// </summary>
    private bool isPublishing;

    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<ListingManagement> Logger { get; set; } = default!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        // Runs once when the component initializes; later reloads happen only after successful
        // actions.
        await LoadListings();
    }

    #region Data Loading

    private async Task LoadListings()
    {
        isLoading = true;
        // Forces a render before the await so the loading state appears on reloads triggered after
        // actions, when isLoading was false.
        StateHasChanged();

        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            // includeUnpublished=true asks the server to include listings that are not currently
            // published, so unpublished ones can still be republished from the grid.
            var response = await httpClient.GetFromJsonAsync<ListingsResponse>(
                "/api/marketplace/listings?includeUnpublished=true");

            // A null body becomes an empty list, so the grid never sees null.
            listings = response?.Listings ?? new List<ListingDto>();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading listings");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Failed to Load",
                Detail = "Could not load marketplace listings",
                Duration = 4000
            });
        }
        finally
        {
            // Runs on success and on failure, so a failed load never leaves the page stuck in
            // loading.
            isLoading = false;
            StateHasChanged();
        }
    }

    #endregion

    #region Publish Products

    private async Task OpenPublishDialog()
    {
        try
        {
            // Load unpublished products
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            var products = await httpClient.GetFromJsonAsync<List<PublishProductsDialog.UnpublishedProductDto>>(
                "/api/marketplace/products/unpublished");

            // A null response is treated as empty so the Any check below can short-circuit.
            unpublishedProducts = products ?? new List<PublishProductsDialog.UnpublishedProductDto>();

            // With nothing to publish, the user gets an info notice and no dialog opens.
            if (!unpublishedProducts.Any())
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Info,
                    Summary = "All Products Published",
                    Detail = "All your active products are already in the marketplace",
                    Duration = 3000
                });
                return;
            }

            selectedProducts = new List<PublishProductsDialog.UnpublishedProductDto>();
            // The dictionary keys are matched by name to the dialog's component parameters, so
            // they must stay "Products" and "SelectedProducts".
            var result = await DialogService.OpenAsync<PublishProductsDialog>(
                "Publish Products to Marketplace",
                new Dictionary<string, object>
                {
                    { "Products", unpublishedProducts },
                    { "SelectedProducts", selectedProducts }
                },
                new DialogOptions
                {
                    Width = "700px",
                    Height = "500px",
                    CloseDialogOnOverlayClick = true
                });

            // Any value other than a non-empty IList of the dialog's UnpublishedProductDto counts as cancelled
            // and publishes nothing. This covers a null result from overlay click or close, an
            // empty selection, and a different result type.
            if (result is IList<PublishProductsDialog.UnpublishedProductDto> selected && selected.Any())
            {
                // Only product ids are sent. For example, picking two products posts a body of the
                // form { ProductIds: [id1, id2] }.
                await PublishSelectedProducts(selected.Select(p => p.Id).ToList());
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error opening publish dialog");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = "Could not load products for publishing",
                Duration = 4000
            });
        }
    }

    /// <summary>
    /// Posts the given product ids to the publish endpoint, reports the result, and reloads
    /// listings on success.
    /// </summary>
    private async Task PublishSelectedProducts(List<Guid> productIds)
    {
        // The render disables the Publish Products button while the request is in flight.
        isPublishing = true;
        // Renders immediately so the disabled button shows before the network call.
        StateHasChanged();

        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            var response = await httpClient.PostAsJsonAsync(
                "/api/marketplace/listings/publish",
                new { ProductIds = productIds });

            if (response.IsSuccessStatusCode)
            {
                // The notification prefers the server's count. If three ids were sent and the
                // server reports PublishedCount 2, it says "2 products queued"; if the body
                // deserializes to null, it falls back to 3.
                var result = await response.Content.ReadFromJsonAsync<PublishResponse>();

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Products Published",
                    Detail = $"{result?.PublishedCount ?? productIds.Count} products queued for marketplace sync",
                    Duration = 3000
                });

                // Reloads so newly created listings appear in the grid.
                await LoadListings();
            }
            else
            {
                // The server's error body goes only to the log; the user sees a generic message.
                var error = await response.Content.ReadAsStringAsync();
                Logger.LogWarning("Failed to publish products: {Error}", error);
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Publish Failed",
                    Detail = "Failed to publish products to marketplace",
                    Duration = 4000
                });
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error publishing products");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Publish Failed",
                Detail = "An error occurred while publishing products",
                Duration = 4000
            });
        }
        finally
        {
            // Reset in finally so a failed or throwing request still re-enables publishing.
            isPublishing = false;
        }
    }

    #endregion

    #region Listing Actions

    /// <summary>
    /// Asks for confirmation, then posts an unpublish request for this listing's Id and reloads on
    /// success.
    /// </summary>
    private async Task UnpublishListing(ListingDto listing)
    {
        var confirm = await DialogService.Confirm(
            $"Remove \"{listing.ProductName}\" from marketplace search?",
            "Unpublish Listing",
            new ConfirmOptions
            {
                OkButtonText = "Unpublish",
                CancelButtonText = "Cancel"
            });

        // Confirm returns a nullable bool; dismissing the dialog gives null, which is treated the
        // same as Cancel.
        if (confirm != true) return;

        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            // The route uses the listing's Id, not its ProductId, and the request has no body.
            var response = await httpClient.PostAsync(
                $"/api/marketplace/listings/{listing.Id}/unpublish", null);

            if (response.IsSuccessStatusCode)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Listing Unpublished",
                    Detail = $"{listing.ProductName} removed from marketplace",
                    Duration = 3000
                });

                await LoadListings();
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Unpublish Failed",
                    Detail = "Could not remove listing from marketplace",
                    Duration = 4000
                });
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error unpublishing listing {ListingId}", listing.Id);
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Unpublish Failed",
                Detail = "An error occurred while removing the listing from marketplace",
                Duration = 4000
            });
        }
    }

    /// <summary>
    /// Republishes by sending the listing's ProductId through the same publish endpoint used for
    /// bulk publishing. A non-success status shows nothing and skips the reload; only exceptions
    /// are logged.
    /// </summary>
    private async Task RepublishListing(ListingDto listing)
    {
        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            var response = await httpClient.PostAsJsonAsync(
                "/api/marketplace/listings/publish",
                new { ProductIds = new List<Guid> { listing.ProductId } });

            if (response.IsSuccessStatusCode)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Republishing",
                    Detail = $"{listing.ProductName} queued for marketplace sync",
                    Duration = 3000
                });

                await LoadListings();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error republishing listing {ListingId}", listing.Id);
        }
    }

    /// <summary>
    /// Queues a resync for this listing by its Id. As with republish, a non-success status is
    /// silent and only exceptions are logged.
    /// </summary>
    private async Task RefreshListing(ListingDto listing)
    {
        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            var response = await httpClient.PostAsync(
                $"/api/marketplace/listings/{listing.Id}/refresh", null);

            if (response.IsSuccessStatusCode)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Info,
                    Summary = "Refresh Queued",
                    Detail = $"{listing.ProductName} will be resynced shortly",
                    Duration = 3000
                });

                // Reloads so the grid picks up any status change the refresh request caused.
                await LoadListings();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error refreshing listing {ListingId}", listing.Id);
        }
    }

    /// <summary>
    /// Analytics are keyed by product, not by listing, so callers pass ProductId.
    /// </summary>
    private void ViewAnalytics(Guid productId)
    {
        // Guid formatting in the query string needs no escaping.
        Navigation.NavigateTo($"/marketplace/trader/analytics?productId={productId}");
    }

    #endregion

    #region DTOs

    /// <summary>
    /// Shape of the listings endpoint's JSON. LoadListings reads only Listings.
    /// </summary>
    public class ListingsResponse
    {
        public List<ListingDto> Listings { get; set; } = new();
        public int Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public int TotalPages { get; set; }
    }

    /// <summary>
    /// One listing row as returned by the server. Status and SyncError are free strings from the
    /// server and are not checked here.
    /// </summary>
    public class ListingDto
    {
        /// <summary>
        /// Listing identity used in the unpublish and refresh routes and in log entries.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Product identity used for republishing and for the analytics link.
        /// </summary>
        public Guid ProductId { get; set; }
        public string ProductName { get; set; } = "";
        public decimal Price { get; set; }
        public string? ImageUrl { get; set; }
        public string Status { get; set; } = "";
        public string? SyncError { get; set; }
        public int ViewCount { get; set; }
        public int ClickCount { get; set; }
        public int SaleCount { get; set; }
        public decimal QualityScore { get; set; }
        public DateTime? LastSyncedAt { get; set; }
    }

    /// <summary>
    /// Flat shape of an unpublished product as a JSON record. The publish flow above deserializes
    /// into PublishProductsDialog.UnpublishedProductDto instead.
    /// </summary>
    public class UnpublishedProductDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public string Sku { get; set; } = "";
        public decimal Price { get; set; }
        public string? ImageUrl { get; set; }
        public string? CategoryName { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Body of a successful publish response. Only PublishedCount is read, for the success
    /// notification.
    /// </summary>
    public class PublishResponse
    {
        public int PublishedCount { get; set; }
        public List<ListingDto> Listings { get; set; } = new();
    }

    #endregion
}

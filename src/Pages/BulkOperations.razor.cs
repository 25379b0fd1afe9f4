using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using System.Text.Json;
using Radzen;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;

namespace MelnoLia.Marketplace.Trader.Pages;

public partial class BulkOperations : ComponentBase
{
    // ============================================================
    // BULK MODELS
    // ============================================================

    public class ProductBulkDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public string Category { get; set; } = "";
        public decimal Price { get; set; }
        public bool InMarketplace { get; set; }
        public bool IsSelected { get; set; }
    }

    // ============================================================
    // FIELDS
    // ============================================================

    private List<ProductBulkDto> products = new();
    private List<string> categories = new() { "Food & Drink", "Electronics", "Fashion", "Home & Garden" };
    /// <summary>
    /// Bound to the category dropdown; the grid shows only this category's products, or every
    /// product when it is cleared.
    /// </summary>
    private string? selectedCategory;
    private bool selectAll;
    /// <summary>
    /// Must be "percentage" or "fixed", the values of the radio items; any other value shows the
    /// fixed-amount caption.
    /// </summary>
    private string adjustmentType = "percentage";
    /// <summary>
    /// Starts at 10, shown as 10% or £10 depending on adjustmentType.
    /// </summary>
    private decimal adjustmentValue = 10;

    /// <summary>
    /// Recounted on every read, so the warning text and button states follow checkbox changes
    /// without extra state.
    /// </summary>
    private int selectedProductCount => products.Count(p => p.IsSelected);

    private IEnumerable<ProductBulkDto> visibleProducts =>
        string.IsNullOrEmpty(selectedCategory) ? products : products.Where(p => p.Category == selectedCategory);

    // ============================================================
    // INJECTED SERVICES
    // ============================================================

    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private ILogger<BulkOperations> Logger { get; set; } = default!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    // ============================================================
    // LIFECYCLE
    // ============================================================

    protected override async Task OnInitializedAsync()
    {
        await LoadProducts();
    }

    private async Task LoadProducts()
    {
        // A reload clears every tick, so the header checkbox is cleared with them.
        selectAll = false;
        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            products = await httpClient.GetFromJsonAsync<List<ProductBulkDto>>("/api/marketplace/products") ?? new();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading products");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Failed to Load",
                Detail = "Could not load products",
                Duration = 4000
            });
        }
    }

    // ============================================================
    // SELECTION LOGIC
    // ============================================================

    private void SelectAll()
    {
        foreach (var p in visibleProducts)
            p.IsSelected = true;
        selectAll = true;
    }

    private void DeselectAll()
    {
        foreach (var p in visibleProducts)
            p.IsSelected = false;
        selectAll = false;
    }

    /// <summary>
    /// Fired by the header checkbox; SelectAll and DeselectAll keep selectAll in step with the rows,
    /// whether the header box or the buttons are used.
    /// </summary>
    private void OnSelectAllChanged(bool value)
    {
        if (value) SelectAll();
        else DeselectAll();
    }

    // ============================================================
    // BULK OPERATIONS
    // ============================================================

    /// <summary>
    /// Sends the selected products' ids (with any other fields of the request) to the commerce
    /// server and reloads. A refused call shows an error notice and gives false.
    /// </summary>
    private async Task<bool> PostSelected(string path, Func<List<Guid>, object> request)
    {
        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            var ids = products.Where(p => p.IsSelected).Select(p => p.Id).ToList();
            var response = await httpClient.PostAsJsonAsync(path, request(ids));
            response.EnsureSuccessStatusCode();
            await LoadProducts();
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Bulk operation {Path} failed", path);
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Bulk Operation Failed",
                Detail = "The marketplace did not accept the change",
                Duration = 4000
            });
            return false;
        }
    }

    private async Task BulkEnable()
    {
        // The count is read before the reload clears the ticks.
        var selectedCount = selectedProductCount;
        if (!await PostSelected("/api/marketplace/listings/publish", ids => new { ProductIds = ids })) return;

        NotificationService.Notify(new NotificationMessage
        {
            Severity = NotificationSeverity.Success,
            Summary = "Bulk Operation Complete",
            Detail = $"Enabled {selectedCount} products in marketplace",
            Duration = 3000
        });
    }

    private async Task BulkDisable()
    {
        var selectedCount = selectedProductCount;
        if (!await PostSelected("/api/marketplace/listings/unpublish", ids => new { ProductIds = ids })) return;

        NotificationService.Notify(new NotificationMessage
        {
            Severity = NotificationSeverity.Success,
            Summary = "Bulk Operation Complete",
            Detail = $"Disabled {selectedCount} products in marketplace",
            Duration = 3000
        });
    }

    /// <summary>
    /// A percentage multiplies each selected price by 1 + value/100; a fixed amount adds the value.
    /// </summary>
    private async Task ApplyPriceAdjustment()
    {
        var selectedCount = selectedProductCount;
        if (!await PostSelected("/api/marketplace/products/prices",
            ids => new { ProductIds = ids, AdjustmentType = adjustmentType, AdjustmentValue = adjustmentValue })) return;

        NotificationService.Notify(new NotificationMessage
        {
            Severity = NotificationSeverity.Success,
            Summary = "Price Adjustment Applied",
            Detail = $"Updated prices for {selectedCount} products",
            Duration = 3000
        });
    }
}

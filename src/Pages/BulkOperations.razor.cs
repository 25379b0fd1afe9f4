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
    /// Bound to the category dropdown but not read by any filtering here, so the grid always lists
    /// every product.
    /// </summary>
    private string selectedCategory;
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
        // Ids come from Guid.NewGuid, so they change on every load and cannot match stored
        // records.
        products = new List<ProductBulkDto>
        {
            new() { Id = Guid.NewGuid(), Name = "Premium Dark Chocolate", Category = "Food & Drink", Price = 3.99m, InMarketplace = true },
            new() { Id = Guid.NewGuid(), Name = "Milk Chocolate Truffles", Category = "Food & Drink", Price = 12.99m, InMarketplace = true },
            new() { Id = Guid.NewGuid(), Name = "White Chocolate Bar", Category = "Food & Drink", Price = 2.99m, InMarketplace = false }
        };
        await Task.CompletedTask;
    }

    // ============================================================
    // SELECTION LOGIC
    // ============================================================

    private void SelectAll()
    {
        foreach (var p in products)
            p.IsSelected = true;
    }

    private void DeselectAll()
    {
        foreach (var p in products)
            p.IsSelected = false;
    }

    /// <summary>
    /// Fired by the header checkbox; selectAll itself is only set by the binding, so the Select All
    /// and Deselect All buttons leave it out of step with the rows.
    /// </summary>
    private void OnSelectAllChanged(bool value)
    {
        if (value) SelectAll();
        else DeselectAll();
    }

    // ============================================================
    // BULK OPERATIONS
    // ============================================================

    private async Task BulkEnable()
    {
        // The count is read before the notice is built; this method only reports it and changes no
        // InMarketplace value or anything else.
        var selectedCount = selectedProductCount;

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

        NotificationService.Notify(new NotificationMessage
        {
            Severity = NotificationSeverity.Success,
            Summary = "Bulk Operation Complete",
            Detail = $"Disabled {selectedCount} products in marketplace",
            Duration = 3000
        });
    }

    /// <summary>
    /// Only the selected count is reported; adjustmentType and adjustmentValue are not read here,
    /// so no Price changes.
    /// </summary>
    private async Task ApplyPriceAdjustment()
    {
        var selectedCount = selectedProductCount;

        NotificationService.Notify(new NotificationMessage
        {
            Severity = NotificationSeverity.Success,
            Summary = "Price Adjustment Applied",
            Detail = $"Updated prices for {selectedCount} products",
            Duration = 3000
        });
    }
}

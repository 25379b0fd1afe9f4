/*
 * Fetches a marketplace summary from a named HTTP client and renders it as a Radzen dashboard,
 * building the render tree in C# instead of Razor markup. Two fields drive the output. isLoading
 * and dashboardData choose between a spinner, the metric panels or an empty state.
 * LoadDashboardData sets both fields, both on first initialization and whenever the refresh button
 * is clicked. Small static helpers return RenderFragments for cards, stacks, columns, text,
 * badges, rows and grid columns, and the build methods nest these. Conversion rate and revenue per
 * sale are computed from the fetched totals at render time.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;

namespace MelnoLia.Marketplace.Trader.Pages;

/// <summary>
/// Quick action buttons and the per-listing analytics button navigate to sibling paths under this
/// same route prefix.
/// </summary>
[Route("/marketplace/trader/dashboard")]
[InteractiveServerRenderMode]
public class MarketplaceDashboard : ComponentBase
{
    /// <summary>
    /// On Radzen's twelve-column grid this is full width on small screens, half at medium and a
    /// quarter at large, so the four metric cards share one row on wide screens.
    /// </summary>
    private const string MetricColumnClass = "rz-col-12 rz-col-md-6 rz-col-lg-3";
    private const string HalfColumnClass = "rz-col-12 rz-col-md-6";

    /// <summary>
    /// Emitted as raw markup after the main stack on every render. It defines the metric-card,
    /// metric-icon, metric-content and metric-row classes that MetricCard and MetricRow reference.
    /// </summary>
    private const string PageStyles = @"<style>
    .metric-card {
        display: flex;
        gap: 1rem;
        align-items: center;
    }

    .metric-icon {
        width: 64px;
        height: 64px;
        border-radius: 12px;
        display: flex;
        align-items: center;
        justify-content: center;
        flex-shrink: 0;
    }

    .metric-content {
        flex: 1;
    }

    .metric-row {
        display: flex;
        justify-content: space-between;
        align-items: center;
        padding: 0.5rem 0;
        border-bottom: 1px solid var(--rz-border-color);
    }

    .metric-row:last-child {
        border-bottom: none;
    }
</style>";

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;
    [Inject]
    private NotificationService NotificationService { get; set; } = default!;
    [Inject]
    private ILogger<MarketplaceDashboard> Logger { get; set; } = default!;

    [Inject]
    private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Starts true so that the first render shows the spinner and a disabled refresh button before
    /// OnInitializedAsync finishes.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Null before the first successful load, and also when the first load fails, which selects the
    /// empty state. A failed refresh never assigns it, so data from an earlier load stays on
    /// screen.
    /// </summary>
    private MarketplaceDashboardDto? dashboardData;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match frames between renders.
    /// Each nested RenderFragment gets its own builder, so numbering restarts at 0 inside it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Marketplace Dashboard")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(2);
        builder.AddComponentParameter(3, "Gap", "1.5rem");
        builder.AddComponentParameter(4, "Class", "rz-p-4");
        // The page body is deferred to BuildPageContent, which runs each time the stack renders
        // its child content.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();

        builder.AddMarkupContent(6, PageStyles);
    }

    /// <summary>
    /// Always renders the header card, then exactly one of three branches: loading, dashboard or
    /// empty state.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.AddContent(0, Card(BuildHeader));

        if (isLoading)
        {
            builder.AddContent(1, Card(BuildLoading));
        }
        else if (dashboardData != null)
        {
            // Copied into a non-null local so the deferred fragment uses the instance checked
            // here, even if the field is reassigned before the fragment runs.
            var data = dashboardData;
            // Not wrapped in Card, because BuildDashboard lays out its own rows and cards.
            builder.AddContent(2, (RenderFragment)(dashboard => BuildDashboard(dashboard, data)));
        }
        else
        {
            builder.AddContent(3, Card(BuildEmptyState));
        }
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddComponentParameter(3, "AlignItems", AlignItems.Center);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenElement(0, "div");
            header.AddContent(1, Text(TextStyle.H4, "Marketplace Performance"));
            header.AddContent(2, Text(TextStyle.Body2, "Track how your products perform in the SilverSearch marketplace", "text-muted"));
            header.CloseElement();

            header.OpenComponent<RadzenButton>(3);
            header.AddComponentParameter(4, "Icon", "refresh");
            header.AddComponentParameter(5, "ButtonStyle", ButtonStyle.Light);
            // Reloads through the same method used at startup. Disabled follows isLoading, and
            // LoadDashboardData re-renders before its request, so the button is greyed out while a
            // load is in flight.
            header.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LoadDashboardData));
            header.AddComponentParameter(7, "Disabled", isLoading);
            header.AddComponentParameter(8, "title", "Refresh");
            header.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it reads no component state. It shows an indeterminate circular progress bar
    /// with a caption.
    /// </summary>
    private static void BuildLoading(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-center p-4");
        builder.OpenComponent<RadzenProgressBarCircular>(2);
        builder.AddComponentParameter(3, "ShowValue", false);
        builder.AddComponentParameter(4, "Mode", ProgressBarMode.Indeterminate);
        builder.CloseComponent();
        builder.AddContent(5, Text(TextStyle.Body2, "Loading dashboard...", "text-muted mt-2"));
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out a row of four metric cards, a row with listing-status and engagement halves, a
    /// quick actions card and, only when there are listings, the top listings grid.
    /// </summary>
    private void BuildDashboard(RenderTreeBuilder builder, MarketplaceDashboardDto data)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rz-row");
        builder.AddContent(2, Column(MetricColumnClass,
            MetricCard("visibility", "#e3f2fd", "#1976d2", "Total Views", data.TotalViews.ToString("N0"))));
        builder.AddContent(3, Column(MetricColumnClass,
            MetricCard("mouse", "#f3e5f5", "#7b1fa2", "Total Clicks", data.TotalClicks.ToString("N0"))));
        builder.AddContent(4, Column(MetricColumnClass,
            MetricCard("shopping_cart", "#e8f5e9", "#388e3c", "Sales from Marketplace", data.TotalSales.ToString("N0"))));
        builder.AddContent(5, Column(MetricColumnClass,
            MetricCard("attach_money", "#fff3e0", "#f57c00", "Revenue", "£" + data.TotalRevenue.ToString("N2"))));
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "rz-row");
        builder.AddContent(8, Column(HalfColumnClass, Card(Stack(status =>
        {
            status.AddContent(0, Text(TextStyle.H6, "Listing Status"));
            status.AddContent(1, MetricRow("Total Listings:", Strong(data.TotalListings.ToString())));
            status.AddContent(2, MetricRow("Active (Published):", Badge(BadgeStyle.Success, data.ActiveListings.ToString())));
            status.AddContent(3, MetricRow("Syncing:", Badge(BadgeStyle.Warning, data.PendingSyncListings.ToString())));
            // The Failed row appears only when the count is positive. Zero failures hides it
            // instead of showing a 0 badge.
            if (data.FailedSyncListings > 0)
            {
                status.AddContent(4, MetricRow("Failed:", Badge(BadgeStyle.Danger, data.FailedSyncListings.ToString())));
            }
        }))));
        builder.AddContent(9, Column(HalfColumnClass, Card(Stack(engagement =>
        {
            engagement.AddContent(0, Text(TextStyle.H6, "Engagement"));
            // P2 multiplies by 100, so the server value is read as a fraction. For example, 0.0345
            // shows as 3.45 percent.
            engagement.AddContent(1, MetricRow("Click-Through Rate:", Strong(data.AverageClickThroughRate.ToString("P2"))));
            // The decimal cast avoids integer division. For example, 7 sales over 200 clicks gives
            // 0.035 and shows as 3.50 percent. Zero clicks shows fixed text instead of dividing by
            // zero.
            engagement.AddContent(2, MetricRow("Conversion Rate:", Strong(data.TotalClicks > 0
                ? ((decimal)data.TotalSales / data.TotalClicks).ToString("P2")
                : "0.00%")));
            // Decimal divided by int: 1250.00 over 8 sales gives "£156.25". The zero-sales guard
            // matters because decimal division by zero throws DivideByZeroException.
            engagement.AddContent(3, MetricRow("Avg Revenue/Sale:", Strong(data.TotalSales > 0
                ? $"£{data.TotalRevenue / data.TotalSales:N2}"
                : "£0.00")));
        }))));
        builder.CloseElement();

        builder.AddContent(10, Card(Stack(actions =>
        {
            actions.AddContent(0, Text(TextStyle.H6, "Quick Actions"));
            actions.OpenComponent<RadzenStack>(1);
            actions.AddComponentParameter(2, "Orientation", Orientation.Horizontal);
            actions.AddComponentParameter(3, "Gap", "0.5rem");
            actions.AddComponentParameter(4, "Wrap", FlexWrap.Wrap);
            actions.AddAttribute(5, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.AddContent(0, QuickAction("Manage Listings", "list_alt", ButtonStyle.Primary, "/marketplace/trader/listings"));
                buttons.AddContent(1, QuickAction("View Analytics", "analytics", ButtonStyle.Light, "/marketplace/trader/analytics"));
                buttons.AddContent(2, QuickAction("Keyword Research", "search", ButtonStyle.Light, "/marketplace/advertising/keywords/research"));
                buttons.AddContent(3, QuickAction("Ad Campaigns", "campaign", ButtonStyle.Light, "/marketplace/trader/campaigns"));
            }));
            actions.CloseComponent();
        })));

        // The grid section is added only when at least one listing is present, so an empty list
        // renders no heading or table.
        if (data.TopListings.Any())
        {
            builder.AddContent(11, Card(listings =>
            {
                listings.AddContent(0, Text(TextStyle.H6, "Top Performing Listings", "mb-3"));
                listings.OpenComponent<RadzenDataGrid<TopListingDto>>(1);
                // Paging is off, so every listing the server returns is shown in one table.
                listings.AddComponentParameter(2, "Data", data.TopListings);
                listings.AddComponentParameter(3, "AllowPaging", false);
                listings.AddAttribute(4, "Columns", (RenderFragment)BuildTopListingColumns);
                listings.CloseComponent();
            }));
        }
    }

    /// <summary>
    /// Property strings must match TopListingDto property names, because the grid binds and sorts
    /// by name. Columns without a template show the bound property's raw value.
    /// </summary>
    private void BuildTopListingColumns(RenderTreeBuilder builder)
    {
        builder.AddContent(0, GridColumn("ProductName", "Product", null, listing => cell =>
        {
            cell.OpenElement(0, "div");
            cell.AddAttribute(1, "style", "display: flex; align-items: center; gap: 0.5rem;");
            // The thumbnail is added only for a non-empty URL, while the product name span is
            // always rendered.
            if (!string.IsNullOrEmpty(listing.ImageUrl))
            {
                cell.OpenElement(2, "img");
                cell.AddAttribute(3, "src", listing.ImageUrl);
                cell.AddAttribute(4, "alt", listing.ProductName);
                cell.AddAttribute(5, "style", "width: 32px; height: 32px; object-fit: cover; border-radius: 4px;");
                cell.CloseElement();
            }
            cell.OpenElement(6, "span");
            cell.AddContent(7, listing.ProductName);
            cell.CloseElement();
            cell.CloseElement();
        }));
        builder.AddContent(1, GridColumn("Price", "Price", "100px",
            listing => cell => cell.AddContent(0, "£" + listing.Price.ToString("N2"))));
        // No template is passed, so the grid shows the integer Views value directly. The same
        // applies to Clicks and Sales below.
        builder.AddContent(2, GridColumn("Views", "Views", "90px", null));
        builder.AddContent(3, GridColumn("Clicks", "Clicks", "90px", null));
        builder.AddContent(4, GridColumn("Sales", "Sales", "90px", null));
        builder.AddContent(5, GridColumn("Revenue", "Revenue", "120px",
            listing => cell => cell.AddContent(0, "£" + listing.Revenue.ToString("N2"))));
        // Action column with a null property, so it has no data binding. Its button opens the
        // analytics page with the row's Id as the listingId query parameter.
        builder.AddContent(6, GridColumn(null, "", "60px", listing => cell =>
        {
            cell.OpenComponent<RadzenButton>(0);
            cell.AddComponentParameter(1, "Size", ButtonSize.Small);
            cell.AddComponentParameter(2, "Icon", "analytics");
            cell.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Light);
            cell.AddComponentParameter(4, "Variant", Variant.Flat);
            cell.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Navigation.NavigateTo($"/marketplace/trader/analytics?listingId={listing.Id}")));
            cell.AddComponentParameter(6, "title", "View Details");
            cell.CloseComponent();
        }));
    }

    /// <summary>
    /// Shown once loading ends with no data, which includes a failure on the first load. It offers
    /// the same Manage Listings action as the quick actions card.
    /// </summary>
    private void BuildEmptyState(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-center p-4");
        builder.OpenComponent<RadzenIcon>(2);
        builder.AddComponentParameter(3, "Icon", "error_outline");
        builder.AddComponentParameter(4, "Style", "font-size: 64px; color: var(--rz-text-disabled-color);");
        builder.CloseComponent();
        builder.AddContent(5, Text(TextStyle.H6, "No Data Available", "mt-3"));
        builder.AddContent(6, Text(TextStyle.Body2, "Start by publishing products to the marketplace", "text-muted mb-3"));
        builder.AddContent(7, QuickAction("Manage Listings", "list_alt", ButtonStyle.Primary, "/marketplace/trader/listings"));
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps any fragment in a RadzenCard. Like the other static helpers, it returns a fragment
    /// that renders later and does not render immediately.
    /// </summary>
    private static RenderFragment Card(RenderFragment content) => builder =>
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Gives its content a vertical RadzenStack with a 0.5rem gap, used inside the status,
    /// engagement and actions cards.
    /// </summary>
    private static RenderFragment Stack(RenderFragment content) => builder =>
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "0.5rem");
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    };

    private static RenderFragment Column(string cssClass, RenderFragment content) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, content);
        builder.CloseElement();
    };

    /// <summary>
    /// The class parameter is added only when cssClass is given. Skipping sequence 2 is allowed,
    /// because sequence numbers only need to be in increasing order and need not be contiguous.
    /// </summary>
    private static RenderFragment Text(TextStyle style, string content, string? cssClass = null) => builder =>
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddComponentParameter(1, "TextStyle", style);
        if (cssClass != null)
        {
            builder.AddComponentParameter(2, "class", cssClass);
        }
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, content)));
        builder.CloseComponent();
    };

    /// <summary>
    /// The background and color strings are placed directly into inline styles. The label uses the
    /// Overline style and the value the H5 style inside the metric-card layout.
    /// </summary>
    private static RenderFragment MetricCard(string icon, string background, string color, string label, string value) => builder =>
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddComponentParameter(1, "class", "metric-card");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenElement(0, "div");
            card.AddAttribute(1, "class", "metric-icon");
            card.AddAttribute(2, "style", $"background: {background};");
            card.OpenComponent<RadzenIcon>(3);
            card.AddComponentParameter(4, "Icon", icon);
            card.AddComponentParameter(5, "Style", $"color: {color}; font-size: 32px;");
            card.CloseComponent();
            card.CloseElement();

            card.OpenElement(6, "div");
            card.AddAttribute(7, "class", "metric-content");
            card.AddContent(8, Text(TextStyle.Overline, label, "text-muted"));
            card.AddContent(9, Text(TextStyle.H5, value));
            card.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Places a label span and a value fragment in one metric-row div. The CSS spreads them to
    /// opposite ends and removes the border under the last row.
    /// </summary>
    private static RenderFragment MetricRow(string label, RenderFragment value) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "metric-row");
        builder.OpenElement(2, "span");
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.AddContent(4, value);
        builder.CloseElement();
    };

    private static RenderFragment Strong(string value) => builder =>
    {
        builder.OpenElement(0, "strong");
        builder.AddContent(1, value);
        builder.CloseElement();
    };

    private static RenderFragment Badge(BadgeStyle style, string text) => builder =>
    {
        builder.OpenComponent<RadzenBadge>(0);
        builder.AddComponentParameter(1, "BadgeStyle", style);
        builder.AddComponentParameter(2, "Text", text);
        builder.CloseComponent();
    };

    /// <summary>
    /// Not static, because it needs Navigation and passes this as the callback receiver, so the
    /// component is notified after the click.
    /// </summary>
    private RenderFragment QuickAction(string text, string icon, ButtonStyle style, string uri) => builder =>
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "Icon", icon);
        builder.AddComponentParameter(3, "ButtonStyle", style);
        builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo(uri)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Each optional argument is sent only when non-null, so the column keeps Radzen's defaults for
    /// anything omitted.
    /// </summary>
    private static RenderFragment GridColumn(string? property, string title, string? width, RenderFragment<TopListingDto>? template) => builder =>
    {
        builder.OpenComponent<RadzenDataGridColumn<TopListingDto>>(0);
        if (property != null)
        {
            builder.AddComponentParameter(1, "Property", property);
        }
        builder.AddComponentParameter(2, "Title", title);
        if (width != null)
        {
            builder.AddComponentParameter(3, "Width", width);
        }
        if (template != null)
        {
            builder.AddComponentParameter(4, "Template", template);
        }
        builder.CloseComponent();
    };

    protected override async Task OnInitializedAsync()
    {
        // The first render happens at this await, while isLoading is still true.
        await LoadDashboardData();
    }

    private async Task LoadDashboardData()
    {
        // Setting the flag and re-rendering before the request shows the spinner and disables
        // refresh at once, including on manual refreshes after the dashboard was shown.
        isLoading = true;
        StateHasChanged();

        try
        {
            // The request path is relative, so the "CommerceServer" client must be registered with
            // a BaseAddress.
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            // GetFromJsonAsync throws on a non-success status code or malformed JSON, and both
            // cases land in the catch below.
            dashboardData = await httpClient.GetFromJsonAsync<MarketplaceDashboardDto>(
                "/api/marketplace/dashboard");
        }
        catch (Exception ex)
        {
            // Logs the exception and shows a four-second error toast. It leaves dashboardData as
            // it was.
            Logger.LogError(ex, "Error loading dashboard data");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Failed to Load",
                Detail = "Could not load dashboard data",
                Duration = 4000
            });
        }
        finally
        {
            // The finally block clears the loading state on success and failure alike, so the
            // spinner never stays stuck after an exception.
            isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Deserialized by GetFromJsonAsync with web defaults, which match JSON property names
    /// case-insensitively.
    /// </summary>
    public class MarketplaceDashboardDto
    {
        public int TotalListings { get; set; }
        public int ActiveListings { get; set; }
        public int PendingSyncListings { get; set; }
        public int FailedSyncListings { get; set; }
        public int TotalViews { get; set; }
        public int TotalClicks { get; set; }
        public int TotalSales { get; set; }
        public decimal TotalRevenue { get; set; }
        public decimal AverageClickThroughRate { get; set; }
        /// <summary>
        /// Starts as an empty list when the JSON omits the property.
        /// </summary>
        public List<TopListingDto> TopListings { get; set; } = new();
    }

    /// <summary>
    /// One row of the top listings grid. Its property names are the strings that GridColumn binds
    /// to.
    /// </summary>
    public class TopListingDto
    {
        public Guid Id { get; set; }
        public string ProductName { get; set; } = "";
        public string? ImageUrl { get; set; }
        public decimal Price { get; set; }
        public int Views { get; set; }
        public int Clicks { get; set; }
        public int Sales { get; set; }
        public decimal Revenue { get; set; }
    }

    /// <summary>
    /// Supplies the InteractiveServer render mode through RenderModeAttribute by overriding only
    /// Mode.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => Microsoft.AspNetCore.Components.Web.RenderMode.InteractiveServer;
    }
}

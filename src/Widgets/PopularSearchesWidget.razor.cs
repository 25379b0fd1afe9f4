/*
 * Shows up to ten of the most frequent recent search queries from a search server whose base
 * address comes from configuration, with a header button that reloads the list. OnInitializedAsync
 * creates the component's own HttpClient and then calls LoadPopularSearches, which the refresh
 * button also calls. That method fills popularSearches, and on any failure it swaps in a fixed
 * sample list with zero counts and sets _errorMessage. BuildRenderTree shows a spinner while
 * isLoading is set. After that it shows the list, with the error caption beneath it when one is
 * set, or a no-data message when the list is empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using MelnoLia.AMS.Services;
using System.Net.Http.Json;

namespace MelnoLia.Marketplace.Trader.Widgets;

public class PopularSearchesWidget : ComponentBase, IDisposable
{
    [Inject] private IConfiguration Configuration { get; set; } = default!;
    [Inject] private ILogger<PopularSearchesWidget> Logger { get; set; } = default!;

    /// <summary>
    /// Created by InitializeHttpClient rather than by a factory, so this component owns it and
    /// releases it in Dispose.
    /// </summary>
    private HttpClient? _httpClient;
    private List<PopularSearchItem> popularSearches = new();
    private bool isLoading = true;
    /// <summary>
    /// Non-null only after a failed load, when the list holds the fallback sample entries. Each
    /// load clears it at the start.
    /// </summary>
    private string? _errorMessage;

    private const string WidgetStyles = """
        <style>
            .search-item {
                display: flex;
                justify-content: space-between;
                align-items: center;
                padding: 0.5rem;
                border-radius: 4px;
                transition: background 0.2s;
            }

            .search-item:hover {
                background: var(--rz-base-100);
            }

            .search-info {
                display: flex;
                align-items: center;
                gap: 0.5rem;
            }

            .search-rank {
                color: var(--rz-text-secondary-color);
                font-weight: 600;
                min-width: 20px;
            }

            .search-query {
                font-weight: 500;
            }

            .search-count {
                font-size: 0.85rem;
                color: var(--rz-text-secondary-color);
            }
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenStack>(2);
            card.AddComponentParameter(3, "Gap", "1rem");
            card.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenStack>(5);
                content.AddComponentParameter(6, "Orientation", Orientation.Horizontal);
                content.AddComponentParameter(7, "JustifyContent", JustifyContent.SpaceBetween);
                content.AddComponentParameter(8, "AlignItems", AlignItems.Center);
                content.AddAttribute(9, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<RadzenText>(10);
                    header.AddComponentParameter(11, "TextStyle", TextStyle.H6);
                    header.AddAttribute(12, "ChildContent", (RenderFragment)(title => title.AddContent(13, "Popular Searches")));
                    header.CloseComponent();

                    header.OpenComponent<RadzenButton>(14);
                    header.AddComponentParameter(15, "Icon", "refresh");
                    header.AddComponentParameter(16, "Size", ButtonSize.Small);
                    header.AddComponentParameter(17, "ButtonStyle", ButtonStyle.Light);
                    header.AddComponentParameter(18, "Variant", Variant.Flat);
                    // Passing the Task-returning method lets Blazor await it and re-render both
                    // when it first yields and when it completes. The spinner therefore shows
                    // during a refresh, and the new list replaces it.
                    header.AddComponentParameter(19, "Click",
                        EventCallback.Factory.Create<MouseEventArgs>(this, LoadPopularSearches));
                    header.CloseComponent();
                }));
                content.CloseComponent();

                if (isLoading)
                {
                    content.OpenElement(20, "div");
                    content.AddAttribute(21, "class", "text-center");
                    content.OpenComponent<RadzenProgressBarCircular>(22);
                    content.AddComponentParameter(23, "ShowValue", false);
                    content.AddComponentParameter(24, "Mode", ProgressBarMode.Indeterminate);
                    content.AddComponentParameter(25, "Size", ProgressBarCircularSize.Small);
                    content.CloseComponent();
                    content.CloseElement();
                    return;
                }

                // An empty list falls through to the no-data text further down. A non-empty list,
                // live or fallback, renders the entries and returns before that text.
                if (popularSearches.Any())
                {
                    content.OpenComponent<RadzenStack>(26);
                    content.AddComponentParameter(27, "Gap", "0.5rem");
                    content.AddAttribute(28, "ChildContent", (RenderFragment)(list =>
                    {
                        // Caps the display at ten entries even if the server returns more than the
                        // requested limit.
                        foreach (var item in popularSearches.Take(10))
                        {
                            list.OpenElement(29, "div");
                            list.AddAttribute(30, "class", "search-item");

                            list.OpenElement(31, "div");
                            list.AddAttribute(32, "class", "search-info");
                            list.OpenElement(33, "span");
                            list.AddAttribute(34, "class", "search-rank");
                            // The rank is the item's position in the full list plus one; for
                            // example, the third entry shows "3.". IndexOf finds each entry by
                            // reference because PopularSearchItem is a class with no custom
                            // equality.
                            list.AddContent(35, popularSearches.IndexOf(item) + 1);
                            list.AddContent(36, ".");
                            list.CloseElement();
                            list.OpenElement(37, "span");
                            list.AddAttribute(38, "class", "search-query");
                            list.AddContent(39, item.Query);
                            list.CloseElement();
                            list.CloseElement();

                            list.OpenElement(40, "span");
                            list.AddAttribute(41, "class", "search-count");
                            // Fallback entries carry a count of zero, so they read as "0
                            // searches".
                            list.AddContent(42, item.Count);
                            list.AddContent(43, " searches");
                            list.CloseElement();

                            list.CloseElement();
                        }
                    }));
                    content.CloseComponent();

                    // Shown under the fallback list, so the reader knows these are not live figures.
                    if (_errorMessage != null)
                    {
                        content.OpenComponent<RadzenText>(50);
                        content.AddComponentParameter(51, "TextStyle", TextStyle.Caption);
                        content.AddComponentParameter(52, "class", "text-muted");
                        content.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddContent(54, _errorMessage)));
                        content.CloseComponent();
                    }
                    return;
                }

                // Reached when the list is empty, including after a successful response with no
                // items, or a null body on the first load.
                content.OpenComponent<RadzenText>(44);
                content.AddComponentParameter(45, "TextStyle", TextStyle.Body2);
                content.AddComponentParameter(46, "class", "text-muted");
                content.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(48, "No search data available yet")));
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(49, WidgetStyles);
    }

    protected override async Task OnInitializedAsync()
    {
        InitializeHttpClient();
        await LoadPopularSearches();
    }

    private void InitializeHttpClient()
    {
        // Uses a built-in local address when the SearchServer:Url setting is absent. A value that
        // is not an absolute URI makes the Uri constructor throw UriFormatException.
        var searchServerUrl = Configuration["SearchServer:Url"] 
            ?? "http://localhost:5200";
        
        _httpClient = new HttpClient 
        { 
            BaseAddress = new Uri(searchServerUrl) 
        };
        // A request that runs past ten seconds is cancelled and surfaces as a
        // TaskCanceledException wrapping a TimeoutException, which the filtered catch in
        // LoadPopularSearches handles.
        _httpClient.Timeout = TimeSpan.FromSeconds(10);
    }

    private async Task LoadPopularSearches()
    {
        // Both fields are reset first so that a refresh shows the spinner and drops any caption
        // left from an earlier failure.
        isLoading = true;
        _errorMessage = null;

        try
        {
            // Creates the client if it does not exist yet, so the method does not depend on
            // OnInitializedAsync having created it.
            if (_httpClient == null)
            {
                InitializeHttpClient();
            }

            var response = await _httpClient!.GetAsync("/api/search/popular?limit=10&days=30");
            
            if (response.IsSuccessStatusCode)
            {
                // Deserializes with web defaults, so camelCase JSON property names map onto the
                // PascalCase properties of PopularSearchApiItem.
                var searches = await response.Content.ReadFromJsonAsync<List<PopularSearchApiItem>>();
                
                // A null body leaves popularSearches as it was, so a refresh keeps the previous
                // list and a first load shows the no-data text.
                if (searches != null)
                {
                    // Maps the server's SearchCount onto Count, producing the display model that
                    // the render code reads.
                    popularSearches = searches.Select(s => new PopularSearchItem
                    {
                        Query = s.Query,
                        Count = s.SearchCount
                    }).ToList();
                }
            }
            else
            {
                // A non-success status is handled like an outage: it is logged, given a caption,
                // and replaced with the sample list.
                Logger.LogWarning("Search server returned {StatusCode}", response.StatusCode);
                _errorMessage = "Search analytics temporarily unavailable";
                // Use fallback data
                LoadFallbackData();
            }
        }
        catch (HttpRequestException httpEx)
        {
            // GetAsync raises this for connection failures, such as the server being unreachable,
            // not for non-success status codes.
            Logger.LogWarning(httpEx, "Search server unavailable, using fallback data");
            _errorMessage = "Search analytics temporarily unavailable";
            LoadFallbackData();
        }
        catch (TaskCanceledException timeoutEx) when (timeoutEx.InnerException is TimeoutException)
        {
            // Only timeouts reach this branch, because the when filter requires an inner
            // TimeoutException. Other cancellations fall to the general catch below.
            Logger.LogWarning("Search server request timed out");
            _errorMessage = "Search analytics temporarily unavailable";
            LoadFallbackData();
        }
        catch (Exception ex)
        {
            // Anything else, such as malformed JSON from ReadFromJsonAsync, is logged as an error
            // and gets a different caption, but it still falls back to the sample list.
            Logger.LogError(ex, "Error loading popular searches");
            _errorMessage = "Unable to load popular searches";
            LoadFallbackData();
        }
        finally
        {
            // Cleared in finally so that every outcome, including the fallback, replaces the
            // spinner.
            isLoading = false;
        }
    }

    /// <summary>
    /// Each of the four callers sets _errorMessage before calling this, so these zero-count entries
    /// are always rendered with the caption beneath them.
    /// </summary>
    private void LoadFallbackData()
{
    // Fallback to sample data if search server unavailable
    popularSearches = new List<PopularSearchItem>
    {
        new() { Query = "chocolate", Count = 0 },
        new() { Query = "headphones", Count = 0 },
        new() { Query = "handbag", Count = 0 },
        new() { Query = "gift box", Count = 0 },
        new() { Query = "organic", Count = 0 }
    };
}

    public void Dispose()
    {
        // Blazor calls this when the component is removed. The null-conditional covers the case
        // where InitializeHttpClient never ran.
        _httpClient?.Dispose();
    }

    /// <summary>
    /// Display model read by BuildRenderTree, kept separate from the server's item shape.
    /// </summary>
    public class PopularSearchItem
    {
        public string Query { get; set; } = "";
        public int Count { get; set; }
    }

    /// <summary>
    /// Matches the JSON items returned by the popular-search endpoint. Only Query and SearchCount
    /// are copied into the display model.
    /// </summary>
    public class PopularSearchApiItem
    {
        public string Query { get; set; } = "";
        public int SearchCount { get; set; }
        public double AvgResultCount { get; set; }
    }
}

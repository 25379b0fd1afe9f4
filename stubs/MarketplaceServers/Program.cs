// Stand-in for the outside servers the Marketplace Trader module calls: the commerce server
// (listings, analytics, keywords, products, with the billing and ad services' plain stand-ins),
// the auth server's marketplace vetting and the search server. Every answer is computed from the
// in-memory state seeded from seed.json.
using System.Text;
using MarketplaceServers;

var builder = WebApplication.CreateBuilder(args);
var store = Store.Load(Path.Combine(builder.Environment.ContentRootPath, "seed.json"));
builder.Services.AddSingleton(store);
var app = builder.Build();
var today = DateTime.UtcNow.Date;

object ListingRow(Listing listing)
{
    var product = store.ProductOf(listing);
    var activity = store.Activity.Where(a => a.Listing == listing.Id).ToList();
    return new
    {
        listing.Id, ProductId = product.Id, ProductName = product.Name, product.Price, product.ImageUrl,
        listing.Status, listing.SyncError, ViewCount = activity.Sum(a => a.Views), ClickCount = activity.Sum(a => a.Clicks),
        SaleCount = activity.Sum(a => a.Sales), listing.QualityScore
    };
}

object Performance(IGrouping<Guid, Activity> rows) => new
{
    ListingId = rows.Key, ProductName = store.ProductOf(store.Listings.First(l => l.Id == rows.Key)).Name,
    Views = rows.Sum(a => a.Views), Clicks = rows.Sum(a => a.Clicks), Sales = rows.Sum(a => a.Sales), Revenue = rows.Sum(a => a.Revenue)
};

List<Listing> Publish(List<Guid> productIds)
{
    var published = new List<Listing>();
    foreach (var product in store.Products.Where(p => productIds.Contains(p.Id)))
    {
        var listing = store.Listings.FirstOrDefault(l => l.Product == product.Id);
        if (listing == null)
        {
            listing = new Listing(Guid.NewGuid(), product.Id, "Pending", null, product.ImageUrl == null ? 50 : 80);
            store.Listings.Add(listing);
        }
        listing.Status = "Pending";
        listing.SyncError = null;
        published.Add(listing);
    }
    return published;
}

IResult SetStatus(Guid id, string status)
{
    lock (store)
    {
        var listing = store.Listings.FirstOrDefault(l => l.Id == id);
        if (listing == null) return Results.NotFound();
        listing.Status = status;
        listing.SyncError = null;
        return Results.Ok(ListingRow(listing));
    }
}

// Commerce server: listings and the seller's figures.
app.MapGet("/api/marketplace/dashboard", () =>
{
    lock (store)
    {
        var views = store.Activity.Sum(a => a.Views);
        var clicks = store.Activity.Sum(a => a.Clicks);
        return Results.Ok(new
        {
            TotalListings = store.Listings.Count,
            ActiveListings = store.Listings.Count(l => l.Status == "Published"),
            PendingSyncListings = store.Listings.Count(l => l.Status == "Pending"),
            FailedSyncListings = store.Listings.Count(l => l.Status == "SyncFailed"),
            TotalViews = views,
            TotalClicks = clicks,
            TotalSales = store.Activity.Sum(a => a.Sales),
            TotalRevenue = store.Activity.Sum(a => a.Revenue),
            AverageClickThroughRate = views == 0 ? 0 : (decimal)clicks / views,
            TopListings = store.Activity.GroupBy(a => a.Listing)
                .OrderByDescending(g => g.Sum(a => a.Revenue)).Take(5)
                .Select(g =>
                {
                    var product = store.ProductOf(store.Listings.First(l => l.Id == g.Key));
                    return new
                    {
                        Id = g.Key, ProductName = product.Name, product.ImageUrl, product.Price, Views = g.Sum(a => a.Views),
                        Clicks = g.Sum(a => a.Clicks), Sales = g.Sum(a => a.Sales), Revenue = g.Sum(a => a.Revenue)
                    };
                }).ToList()
        });
    }
});

app.MapGet("/api/marketplace/listings", (bool includeUnpublished) =>
{
    lock (store)
    {
        var listings = store.Listings.Where(l => includeUnpublished || l.Status != "Unpublished").Select(ListingRow).ToList();
        return Results.Ok(new { Listings = listings, Total = listings.Count, Page = 1, PageSize = listings.Count, TotalPages = 1 });
    }
});

app.MapGet("/api/marketplace/products/unpublished", () =>
{
    lock (store)
    {
        return Results.Ok(store.Products.Where(p => p.Active && store.Listings.All(l => l.Product != p.Id))
            .Select(p => new { p.Id, p.Name, p.Sku, p.Price, p.ImageUrl, CategoryName = p.Category, IsActive = p.Active }).ToList());
    }
});

app.MapPost("/api/marketplace/listings/publish", (ProductIdsRequest request) =>
{
    lock (store)
    {
        var listings = Publish(request.ProductIds).Select(ListingRow).ToList();
        return Results.Ok(new { PublishedCount = listings.Count, Listings = listings });
    }
});

app.MapPost("/api/marketplace/listings/unpublish", (ProductIdsRequest request) =>
{
    lock (store)
    {
        var listings = store.Listings.Where(l => request.ProductIds.Contains(l.Product)).ToList();
        listings.ForEach(l => l.Status = "Unpublished");
        return Results.Ok(new { UnpublishedCount = listings.Count });
    }
});

app.MapPost("/api/marketplace/listings/{id:guid}/unpublish", (Guid id) => SetStatus(id, "Unpublished"));
app.MapPost("/api/marketplace/listings/{id:guid}/refresh", (Guid id) => SetStatus(id, "Pending"));

app.MapGet("/api/marketplace/products", () =>
{
    lock (store)
    {
        return Results.Ok(store.Products.Select(p => new
        {
            p.Id, p.Name, p.Category, p.Price,
            InMarketplace = store.Listings.Any(l => l.Product == p.Id && l.Status is "Published" or "Pending")
        }).ToList());
    }
});

app.MapPost("/api/marketplace/products/prices", (PriceRequest request) =>
{
    lock (store)
    {
        var products = store.Products.Where(p => request.ProductIds.Contains(p.Id)).ToList();
        foreach (var product in products)
        {
            product.Price = Math.Round(request.AdjustmentType == "percentage"
                ? product.Price * (1 + request.AdjustmentValue / 100)
                : product.Price + request.AdjustmentValue, 2);
        }
        return Results.Ok(new { UpdatedCount = products.Count });
    }
});

app.MapGet("/api/marketplace/analytics", (string? period, Guid? productId, Guid? listingId) =>
{
    lock (store)
    {
        var listing = store.Listings.FirstOrDefault(l => l.Id == listingId || l.Product == productId);
        var rows = store.ActivityWithin(Store.Days(period))
            .Where(a => (productId == null && listingId == null) || a.Listing == listing?.Id).ToList();
        return Results.Ok(new
        {
            TotalViews = rows.Sum(a => a.Views), TotalClicks = rows.Sum(a => a.Clicks),
            TotalSales = rows.Sum(a => a.Sales), TotalRevenue = rows.Sum(a => a.Revenue),
            DailyMetrics = rows.GroupBy(a => a.DaysAgo).OrderByDescending(g => g.Key).Select(g => new
            {
                Date = today.AddDays(-g.Key).ToString("yyyy-MM-dd"), Views = g.Sum(a => a.Views), Clicks = g.Sum(a => a.Clicks),
                Sales = g.Sum(a => a.Sales), Revenue = g.Sum(a => a.Revenue)
            }).ToList(),
            ProductPerformance = rows.GroupBy(a => a.Listing).Select(Performance).ToList()
        });
    }
});

app.MapGet("/api/marketplace/analytics/advanced", (string? period) =>
{
    lock (store)
    {
        var days = Store.Days(period);
        var searches = store.SearchesWithin(days).ToList();
        var rows = store.ActivityWithin(days).ToList();
        return Results.Ok(new
        {
            Searches = rows.Sum(a => a.Searches), ProductViews = rows.Sum(a => a.Views), Clicks = rows.Sum(a => a.Clicks), Purchases = rows.Sum(a => a.Sales),
            TrafficSources = rows.GroupBy(a => a.Source).Select(g => new { Source = g.Key, Count = g.Sum(a => a.Views) }).ToList(),
            TopSearchTerms = searches.GroupBy(s => s.Query).OrderByDescending(g => g.Count()).Take(5).Select(g => new
            {
                Term = g.Key, Impressions = g.Count(), ConversionRate = (decimal)g.Count(s => s.Purchased) / g.Count()
            }).ToList()
        });
    }
});

app.MapGet("/api/marketplace/competitors", () =>
{
    lock (store)
    {
        var products = store.Listings.Select(store.ProductOf).ToList();
        var categories = products.Select(p => p.Category).ToHashSet();
        var yourPrice = Math.Round(products.Average(p => p.Price), 2);
        var yourQuality = Math.Round(store.Listings.Average(l => l.QualityScore), 1);
        var yourSales = store.Activity.Sum(a => a.Sales);
        var competitors = store.OtherStores.Where(s => categories.Contains(s.Category)).GroupBy(s => s.Store).Select(g => new
        {
            StoreName = g.Key, ProductCount = g.Sum(s => s.Products),
            AvgPrice = Math.Round(g.Sum(s => s.AveragePrice * s.Products) / g.Sum(s => s.Products), 2),
            AvgQualityScore = Math.Round(g.Sum(s => s.AverageQuality * s.Products) / g.Sum(s => s.Products), 1),
            TotalSales = g.Sum(s => s.Sales)
        }).OrderByDescending(c => c.TotalSales).ToList();
        return Results.Ok(new
        {
            YourAvgPrice = yourPrice,
            MarketAvgPrice = Math.Round((competitors.Sum(c => c.AvgPrice) + yourPrice) / (competitors.Count + 1), 2),
            YourQualityScore = yourQuality,
            MarketAvgQuality = Math.Round((competitors.Sum(c => c.AvgQualityScore) + yourQuality) / (competitors.Count + 1), 1),
            YourRank = competitors.Count(c => c.TotalSales > yourSales) + 1,
            TotalCompetitors = competitors.Count,
            YourSalesVolume = yourSales,
            MarketAvgSales = (competitors.Sum(c => c.TotalSales) + yourSales) / (competitors.Count + 1),
            Competitors = competitors,
            PricePositioning = competitors.Select(c => new { c.StoreName, c.AvgPrice, QualityScore = c.AvgQualityScore })
                .Prepend(new { StoreName = "You", AvgPrice = yourPrice, QualityScore = yourQuality }).ToList()
        });
    }
});

app.MapGet("/api/marketplace/keywords/trending", (int? limit) =>
    store.Keywords.OrderByDescending(k => k.Trend).Take(limit ?? 10).Select(k => new
    {
        k.Keyword, CurrentVolume = k.Volume, k.PreviousVolume, TrendChange = Math.Round(k.Trend, 4)
    }).ToList());

app.MapGet("/api/marketplace/keywords/research", (string? seed, int? limit) =>
    store.Keywords.Where(k => k.Keyword.Contains(seed ?? "", StringComparison.OrdinalIgnoreCase) || k.Category.Contains(seed ?? "", StringComparison.OrdinalIgnoreCase))
        .OrderByDescending(k => k.Volume).Take(limit ?? 20).Select(k => new
        {
            k.Keyword, SearchVolume = k.Volume, Competition = k.Competition < 0.34m ? "low" : k.Competition < 0.67m ? "medium" : "high",
            CompetitionScore = k.Competition, SuggestedBid = Math.Round(0.20m + k.Competition * 1.80m, 2), Trend = Math.Round(k.Trend, 4),
            RelatedCategory = k.Category
        }).ToList());

// Ad service's plain stand-in: stores the campaigns it is given.
app.MapGet("/api/marketplace/campaigns", () => { lock (store) return store.Campaigns.ToList(); });
app.MapPost("/api/marketplace/campaigns", (CampaignRequest request) =>
{
    if (string.IsNullOrWhiteSpace(request.Keyword)) return Results.BadRequest(new { Error = "A keyword is required" });
    var campaign = new Campaign(Guid.NewGuid(), request.Keyword.Trim(), request.Bid, "Active", DateTime.UtcNow);
    lock (store) store.Campaigns.Add(campaign);
    return Results.Ok(campaign);
});

// Billing service's plain stand-in: takes no payment, so an unpaid tenant is refused.
app.MapGet("/api/marketplace/subscription/plans", () => store.Plans);
app.MapGet("/api/marketplace/subscription", (string tenantId) =>
{
    lock (store)
    {
        return store.Subscriptions.TryGetValue(tenantId, out var subscription) ? Results.Ok(subscription) : Results.Content("null", "application/json");
    }
});

IResult Charge(string tenantId, Guid planId, string? billingCycle)
{
    if (!store.IsPaid(tenantId)) return Results.Json(new { Error = "Payment required: no payment method could be charged" }, statusCode: 402);
    var plan = store.Plans.FirstOrDefault(p => p.Id == planId);
    if (plan == null) return Results.BadRequest(new { Error = "Unknown plan" });
    lock (store)
    {
        var subscription = store.Subscriptions.GetValueOrDefault(tenantId);
        if (subscription == null && billingCycle == null) return Results.BadRequest(new { Error = "No subscription to change" });
        subscription ??= store.Subscriptions[tenantId] = new Subscription { Id = Guid.NewGuid(), TenantId = tenantId };
        subscription.BillingCycle = billingCycle ?? subscription.BillingCycle;
        var annual = subscription.BillingCycle == "annual";
        var start = DateTime.UtcNow;
        subscription.PlanName = plan.Name;
        subscription.PlanTier = plan.Tier;
        subscription.Status = "active";
        subscription.CurrentPrice = annual ? plan.AnnualPrice : plan.MonthlyPrice;
        subscription.NextBillingDate = annual ? start.AddYears(1) : start.AddMonths(1);
        subscription.AutoRenew = true;
        subscription.MaxProducts = plan.MaxProducts;
        subscription.MaxFeaturedListings = plan.MaxFeaturedListings;
        subscription.CpcDiscountPercent = plan.CpcDiscountPercent;
        subscription.AdvancedAnalytics = plan.AdvancedAnalytics;
        subscription.CompetitorInsights = plan.CompetitorInsights;
        store.Invoices.Add(new Invoice(Guid.NewGuid(), tenantId, $"INV-{start:yyyyMMdd}-{store.Invoices.Count + 1:D4}", subscription.CurrentPrice,
            "£", "paid", start, subscription.NextBillingDate, start, "card"));
        return Results.Ok(subscription);
    }
}

app.MapPost("/api/marketplace/subscription/subscribe", (string tenantId, SubscribeRequest request) => Charge(tenantId, request.PlanId, request.BillingCycle));
app.MapPost("/api/marketplace/subscription/change", (string tenantId, SubscribeRequest request) => Charge(tenantId, request.PlanId, null));
app.MapPost("/api/marketplace/subscription/cancel", (string tenantId, CancelRequest request) =>
{
    lock (store)
    {
        var subscription = store.Subscriptions.GetValueOrDefault(tenantId);
        if (subscription == null) return Results.NotFound(new { Error = "No subscription to cancel" });
        subscription.AutoRenew = false;
        subscription.Status = "cancelled";
        return Results.Ok(subscription);
    }
});

app.MapGet("/api/marketplace/invoices", (string tenantId) => { lock (store) return store.Invoices.Where(i => i.TenantId == tenantId).ToList(); });
app.MapGet("/api/marketplace/invoices/{id:guid}/pdf", (Guid id) =>
{
    Invoice? invoice;
    lock (store) invoice = store.Invoices.FirstOrDefault(i => i.Id == id);
    if (invoice == null) return Results.NotFound();
    return Results.File(Pdf($"Invoice {invoice.InvoiceNumber}", $"Period {invoice.PeriodStart:yyyy-MM-dd} to {invoice.PeriodEnd:yyyy-MM-dd}",
        $"Amount GBP {invoice.Amount:N2} ({invoice.Status})"), "application/pdf");
});

// Auth server: marketplace vetting. Approval is the marketplace team's; nothing here approves.
app.MapGet("/api/marketplacevetting/status", (string tenantId) =>
{
    lock (store)
    {
        var application = store.Applications.GetValueOrDefault(tenantId);
        return Results.Ok(new { HasApplied = application != null, IsApproved = false, application?.ApplicationDate });
    }
});
app.MapPost("/api/marketplacevetting/apply", (string tenantId) =>
{
    lock (store)
    {
        if (store.Applications.ContainsKey(tenantId)) return Results.BadRequest(new { Error = "An application for this store is already under review" });
        store.Applications[tenantId] = new Application(DateTime.UtcNow);
        return Results.Ok(new { HasApplied = true, IsApproved = false, store.Applications[tenantId].ApplicationDate });
    }
});

// Search server: the most searched queries in the search log.
app.MapGet("/api/search/popular", (int? limit, int? days) =>
    store.SearchesWithin(days).GroupBy(s => s.Query)
        .OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Take(limit ?? 10)
        .Select(g => new { Query = g.Key, SearchCount = g.Count(), AvgResultCount = g.Average(s => s.ResultCount) }).ToList());

app.Run();

// A one-page PDF with a line of text per argument.
static byte[] Pdf(params string[] lines)
{
    var text = string.Join(" ", lines.Select((line, i) => $"BT /F1 14 Tf 72 {760 - i * 24} Td ({line.Replace("(", "\\(").Replace(")", "\\)")}) Tj ET"));
    var objects = new[]
    {
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
        $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
    };
    var pdf = new StringBuilder("%PDF-1.4\n");
    var offsets = new List<int>();
    for (var i = 0; i < objects.Length; i++)
    {
        offsets.Add(pdf.Length);
        pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
    }
    var xref = pdf.Length;
    pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
    offsets.ForEach(offset => pdf.Append($"{offset:D10} 00000 n \n"));
    pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
    return Encoding.ASCII.GetBytes(pdf.ToString());
}

record ProductIdsRequest(List<Guid> ProductIds);
record PriceRequest(List<Guid> ProductIds, string AdjustmentType, decimal AdjustmentValue);
record CampaignRequest(string? Keyword, decimal Bid);
record SubscribeRequest(Guid PlanId, string? BillingCycle);
record CancelRequest(string? Reason);

public partial class Program;

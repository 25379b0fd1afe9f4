// Stand-in for the outside servers' data: the seller's store, the marketplace around it and the
// billing and ad services' records, held in memory and seeded from seed.json at start.
using System.Text.Json;

namespace MarketplaceServers;

public record Product(Guid Id, string Name, string Sku, decimal Price, string Category, string? ImageUrl, bool Active)
{
    public decimal Price { get; set; } = Price;
}

public record Listing(Guid Id, Guid Product, string Status, string? SyncError, decimal QualityScore)
{
    public string Status { get; set; } = Status;
    public string? SyncError { get; set; } = SyncError;
}

public record Activity(Guid Listing, int DaysAgo, string Source, int Searches, int Views, int Clicks, int Sales, decimal Revenue);

public record OtherStore(string Store, string Category, int Products, decimal AveragePrice, decimal AverageQuality, int Sales);

public record CatalogueKeyword(string Keyword, string Category, int Volume, int PreviousVolume, decimal Competition)
{
    public decimal Trend => (decimal)(Volume - PreviousVolume) / PreviousVolume;
}

public record SearchLogEntry(string Query, int DaysAgo, int ResultCount, bool Purchased);

public record Plan(Guid Id, string Name, string Tier, string Description, decimal MonthlyPrice, decimal AnnualPrice,
    int MaxProducts, int MaxFeaturedListings, decimal CpcDiscountPercent, bool AdvancedAnalytics, bool CompetitorInsights, bool PrioritySupport);

public class Subscription
{
    public Guid Id { get; set; }
    public string TenantId { get; set; } = "";
    public string? PlanName { get; set; }
    public string? PlanTier { get; set; }
    public string Status { get; set; } = "";
    public string BillingCycle { get; set; } = "";
    public decimal CurrentPrice { get; set; }
    public DateTime NextBillingDate { get; set; }
    public bool AutoRenew { get; set; }
    public int MaxProducts { get; set; }
    public int MaxFeaturedListings { get; set; }
    public decimal CpcDiscountPercent { get; set; }
    public bool AdvancedAnalytics { get; set; }
    public bool CompetitorInsights { get; set; }
}

public record Invoice(Guid Id, string TenantId, string InvoiceNumber, decimal Amount, string Currency, string Status,
    DateTime PeriodStart, DateTime PeriodEnd, DateTime? PaidAt, string? PaymentMethod);

public record Application(DateTime ApplicationDate);

public record Campaign(Guid Id, string Keyword, decimal Bid, string Status, DateTime CreatedAt);

public class Store
{
    public List<Product> Products { get; set; } = new();
    public List<Listing> Listings { get; set; } = new();
    public List<Activity> Activity { get; set; } = new();
    public List<OtherStore> OtherStores { get; set; } = new();
    public List<CatalogueKeyword> Keywords { get; set; } = new();
    public List<SearchLogEntry> SearchLog { get; set; } = new();
    public List<Plan> Plans { get; set; } = new();

    public Dictionary<string, Application> Applications { get; } = new();
    public Dictionary<string, Subscription> Subscriptions { get; } = new();
    public List<Invoice> Invoices { get; } = new();
    public List<Campaign> Campaigns { get; } = new();

    /// <summary>
    /// Tenants whose payment the billing stand-in takes. Only a test's own in-process call adds
    /// one: there is no route, setting or start option for it.
    /// </summary>
    private readonly HashSet<string> paidTenants = new();

    public static Store Load(string path) =>
        JsonSerializer.Deserialize<Store>(File.ReadAllText(path), JsonSerializerOptions.Web)!;

    public void MarkPaid(string tenantId) => paidTenants.Add(tenantId);

    public bool IsPaid(string tenantId) => paidTenants.Contains(tenantId);

    public Product ProductOf(Listing listing) => Products.First(p => p.Id == listing.Product);

    public IEnumerable<Activity> ActivityWithin(int? days) =>
        Activity.Where(a => days == null || a.DaysAgo < days);

    public IEnumerable<SearchLogEntry> SearchesWithin(int? days) =>
        SearchLog.Where(s => days == null || s.DaysAgo < days);

    public static int? Days(string? period) => period switch
    {
        "Last 7 Days" => 7,
        "Last 30 Days" => 30,
        "Last 90 Days" => 90,
        _ => null
    };
}

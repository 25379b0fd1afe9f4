/*
 * Tests the popular searches widget, which takes its search server address from the
 * SearchServer:Url setting. One test points it at a live in-process server, and the other at an
 * address that cannot be reached.
 */
using MelnoLia.Marketplace.Trader.Widgets;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MelnoLia.Marketplace.Trader.Tests;

public class PopularSearchesTests : MarketplaceTest
{
    private IRenderedComponent<PopularSearchesWidget> widget = default!;

    private List<string> Rows(string searchServerUrl)
    {
        // This configuration is registered after the base constructor's empty one, and the later
        // registration is the one that resolves.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["SearchServer:Url"] = searchServerUrl }).Build());
        widget = Render<PopularSearchesWidget>();
        widget.WaitForAssertion(() => Assert.NotEmpty(widget.FindAll(".search-item")));
        // Joins each item's span texts with spaces, giving "rank. term count searches".
        return widget.FindAll(".search-item").Select(r => string.Join(" ", r.QuerySelectorAll("span").Select(s => s.TextContent))).ToList();
    }

    [Fact]
    public void ShowsTheMostSearchedQueriesFromTheSearchLog()
    {
        using var searchServer = new WebApplicationFactory<Program>();
        // UseKestrel(0) serves on a real socket at a port the operating system picks, so the
        // widget can reach it through the base address.
        searchServer.UseKestrel(0);
        // Starts under the shared StartLock, so this host is not built at the same time as
        // another.
        lock (StartLock) searchServer.StartServer();

        Assert.Equal(new[] { "1. chocolate 4 searches", "2. dark chocolate 3 searches", "3. gift box 2 searches",
            "4. truffles 2 searches", "5. handbag 1 searches" }, Rows(searchServer.ClientOptions.BaseAddress.ToString()));
    }

    [Fact]
    public void FallsBackToFiveTermsWithAMessageWhenTheSearchServerIsUnreachable()
    {
        Assert.Equal(new[] { "1. chocolate 0 searches", "2. headphones 0 searches", "3. handbag 0 searches",
            "4. gift box 0 searches", "5. organic 0 searches" }, Rows("http://127.0.0.1:1"));
        Assert.Contains("Search analytics temporarily unavailable", widget.Markup);
    }
}

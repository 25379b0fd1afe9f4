// Stand-in for the host application: loads the Marketplace Trader module once, routes its pages,
// builds the menu from its endpoints and the home page from its widgets, and signs every request in
// as the user named in settings.
using System.Security.Claims;
using System.Text.Encodings.Web;
using MelnoLia.AMS.Host.Components;
using MelnoLia.AMS.Services;
using MelnoLia.Marketplace.Trader;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Radzen;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
foreach (var name in new[] { "CommerceServer", "AuthServer" })
{
    builder.Services.AddHttpClient(name, client => client.BaseAddress = new Uri(builder.Configuration[$"{name}:Url"]!));
}
builder.Services.AddAuthentication(SignInStandIn.Scheme)
    .AddScheme<AuthenticationSchemeOptions, SignInStandIn>(SignInStandIn.Scheme, null);
builder.Services.AddAuthorization();
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddSingleton<ModuleRegistry>();

var app = builder.Build();
await app.Services.GetRequiredService<ModuleRegistry>().AddAsync(new MarketplaceTraderModule());

app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(MarketplaceTraderModule).Assembly);
app.Run();

/// <summary>
/// Sign-in stand-in: every request is the user in SignIn:User with the roles in SignIn:Roles.
/// </summary>
class SignInStandIn(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IConfiguration configuration)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string Scheme = "SignInStandIn";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var claims = new List<Claim> { new(ClaimTypes.Name, configuration["SignIn:User"] ?? "admin") };
        foreach (var role in (configuration["SignIn:Roles"] ?? "Admin").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            claims.Add(new Claim(ClaimTypes.Role, role));
        }
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme)));
    }
}

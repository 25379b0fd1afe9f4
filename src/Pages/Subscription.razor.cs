/*
 * Renders the trader's subscription page in code instead of Razor markup and drives it through the
 * billing service's HTTP endpoints. OnInitializedAsync calls LoadSubscriptionData, which fills the
 * plan list and the current subscription and clears the loading flag. BuildRenderTree reads those
 * fields and showPlans to choose which cards appear. The button callbacks open Radzen dialogs,
 * post to the billing endpoints, show a notification and reload the same fields. All state lives
 * in four private fields, which only the load method and the event handlers change. The re-render
 * after each handler comes from creating every EventCallback with this component as its receiver.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;

namespace MelnoLia.Marketplace.Trader.Pages;

/// <summary>
/// Subscription Management page
/// </summary>
[Route("/marketplace/trader/subscription")]
[SubscriptionManagement.InteractiveServerRenderMode]
public class SubscriptionManagement : ComponentBase
{
    /// <summary>
    /// Filled by property injection before OnInitializedAsync runs, so the default! values are
    /// never read by the page's own code.
    /// </summary>
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private ILogger<SubscriptionManagement> Logger { get; set; } = default!;
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

    /// <summary>
    /// Stays null until a load returns a subscription. It is also null when the service answers
    /// JSON null or the request throws on the first load. Null selects the no-subscription card and
    /// the Subscribe buttons instead of the current-plan and benefits cards.
    /// </summary>
    private SubscriptionDto? currentSubscription;
    /// <summary>
    /// Starts empty and is replaced on each load, with an empty list when the body is null. While
    /// it is empty the plans card stays hidden even when showPlans is true.
    /// </summary>
    private List<SubscriptionPlanDto> availablePlans = [];
    /// <summary>
    /// Starts true so the render that happens while OnInitializedAsync is still awaiting shows only
    /// the header and the spinner. LoadSubscriptionData clears it in its finally block.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Flipped by ShowPlanOptions and set back to false only after a successful subscribe or plan
    /// change. Cancelling leaves it as it was.
    /// </summary>
    private bool showPlans = false;

    /// <summary>
    /// The tenant the billing service keys the subscription and its invoices by.
    /// </summary>
    internal const string TenantId = "current-tenant-id";

    /// <summary>
    /// The tenant's subscription from the billing service; JSON null, for a tenant with none,
    /// gives null. The plan-gated pages read their gates from it too.
    /// </summary>
    internal static Task<SubscriptionDto?> LoadCurrentSubscription(IHttpClientFactory httpClientFactory) =>
        httpClientFactory.CreateClient("CommerceServer").GetFromJsonAsync<SubscriptionDto>(
            $"/api/marketplace/subscription?tenantId={TenantId}");

    /// <summary>
    /// Deserialized by System.Net.Http.Json with its web defaults, so camelCase JSON names bind to
    /// these properties without attributes.
    /// </summary>
    public class SubscriptionDto
    {
        public Guid Id { get; set; }
        public string TenantId { get; set; } = "";
        /// <summary>
        /// Nullable, so readers coalesce it to an empty string before it reaches GetPlanBadgeStyle
        /// or GetTierOrder.
        /// </summary>
        public string? PlanName { get; set; }
        /// <summary>
        /// Compared with plan.Tier using ordinal string equality to mark the current plan.
        /// GetTierOrder and GetPlanBadgeStyle lower-case it first.
        /// </summary>
        public string? PlanTier { get; set; }
        public string Status { get; set; } = "";
        public string BillingCycle { get; set; } = "";
        public decimal CurrentPrice { get; set; }
        /// <summary>
        /// Shown as "MMM dd, yyyy" in the current culture and passed to the cancel dialog as its
        /// NextBillingDate parameter.
        /// </summary>
        public DateTime NextBillingDate { get; set; }
        public bool AutoRenew { get; set; }
        public int MaxProducts { get; set; }
        /// <summary>
        /// The benefits card maps 0 to "None" and int.MaxValue to "Unlimited", and prints any other
        /// value as a plain number.
        /// </summary>
        public int MaxFeaturedListings { get; set; }
        /// <summary>
        /// Printed with format N0 followed by "% off", so 15.00 shows as "15% off".
        /// </summary>
        public decimal CpcDiscountPercent { get; set; }
        public bool AdvancedAnalytics { get; set; }
        public bool CompetitorInsights { get; set; }
    }

    /// <summary>
    /// One entry from the plan catalogue endpoint. It also carries PrioritySupport and the two
    /// prices, which the subscription itself does not have.
    /// </summary>
    public class SubscriptionPlanDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public string Tier { get; set; } = "";
        public string? Description { get; set; }
        /// <summary>
        /// Together with AnnualPrice this gives the savings badge. For a monthly price of 20 and an
        /// annual price of 200, 20 * 12 - 200 = 40 shows as "Save £40".
        /// </summary>
        public decimal MonthlyPrice { get; set; }
        public decimal AnnualPrice { get; set; }
        public int MaxProducts { get; set; }
        public int MaxFeaturedListings { get; set; }
        public decimal CpcDiscountPercent { get; set; }
        public bool AdvancedAnalytics { get; set; }
        public bool CompetitorInsights { get; set; }
        public bool PrioritySupport { get; set; }
    }

    /// <summary>
    /// The framework reads Mode to pick how the page is hosted. InteractiveServer keeps the
    /// component live over a server connection, so the Click callbacks built below can run.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// Sequence numbers are fixed literals at each call site so the renderer can match frames
    /// between renders. The helper methods write into the stack's child fragment, and their number
    /// ranges stay distinct inside that one fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Subscription Management")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddComponentParameter(4, "Gap", "1.5rem");
        builder.AddComponentParameter(5, "Class", "rz-p-4");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(page =>
        {
            BuildHeaderCard(page);

            // The return leaves only the lambda, so the style block added after the stack is still
            // emitted while loading.
            if (isLoading)
            {
                BuildLoadingCard(page);
                return;
            }

            // The current-plan card and the benefits card always appear together. They are swapped
            // for the no-subscription card when the load gave no subscription.
            if (currentSubscription != null)
            {
                BuildCurrentPlanCard(page, currentSubscription);
                BuildBenefitsCard(page, currentSubscription);
            }
            else
            {
                BuildNoSubscriptionCard(page);
            }

            // Both conditions must hold: the user has toggled the panel open, and the catalogue
            // has at least one plan.
            if (showPlans && availablePlans.Any())
            {
                BuildPlansCard(page);
            }
        }));
        builder.CloseComponent();

        // Raw markup is added after the stack on every render, including while loading. A style
        // element placed in the page body applies to the whole document.
        builder.AddMarkupContent(7, PageStyles);
    }

    /// <summary>
    /// Static because it reads no component state; it always produces the same title card.
    /// </summary>
    private static void BuildHeaderCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenText>(12);
            card.AddComponentParameter(13, "TextStyle", TextStyle.H4);
            card.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, "Subscription Management")));
            card.CloseComponent();

            card.OpenComponent<RadzenText>(16);
            card.AddComponentParameter(17, "TextStyle", TextStyle.Body2);
            card.AddComponentParameter(18, "class", "text-muted");
            card.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, "Manage your marketplace subscription and billing")));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows an indeterminate circular progress bar with its value hidden, because the load reports
    /// no progress.
    /// </summary>
    private static void BuildLoadingCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(30);
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenElement(32, "div");
            card.AddAttribute(33, "class", "text-center p-4");
            card.OpenComponent<RadzenProgressBarCircular>(34);
            card.AddComponentParameter(35, "ShowValue", false);
            card.AddComponentParameter(36, "Mode", ProgressBarMode.Indeterminate);
            card.CloseComponent();
            card.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// An instance method, unlike the benefits card, because its buttons bind callbacks to this
    /// component.
    /// </summary>
    private void BuildCurrentPlanCard(RenderTreeBuilder builder, SubscriptionDto subscription)
    {
        builder.OpenComponent<RadzenCard>(40);
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenStack>(42);
            card.AddComponentParameter(43, "Gap", "1rem");
            card.AddAttribute(44, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenStack>(45);
                stack.AddComponentParameter(46, "Orientation", Orientation.Horizontal);
                stack.AddComponentParameter(47, "JustifyContent", JustifyContent.SpaceBetween);
                stack.AddComponentParameter(48, "AlignItems", AlignItems.Center);
                stack.AddAttribute(49, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<RadzenText>(50);
                    header.AddComponentParameter(51, "TextStyle", TextStyle.H6);
                    header.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, "Current Plan")));
                    header.CloseComponent();

                    header.OpenComponent<RadzenBadge>(54);
                    // An empty or unrecognised tier falls through to BadgeStyle.Secondary.
                    header.AddComponentParameter(55, "BadgeStyle", GetPlanBadgeStyle(subscription.PlanTier ?? ""));
                    header.AddComponentParameter(56, "Text", subscription.PlanName);
                    header.AddComponentParameter(57, "Style", "font-size: 14px; padding: 8px 16px;");
                    header.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenElement(58, "div");
                stack.AddAttribute(59, "class", "subscription-info");

                stack.OpenElement(60, "div");
                stack.AddAttribute(61, "class", "info-row");
                stack.AddMarkupContent(62, "<span>Billing:</span>");
                stack.OpenElement(63, "strong");
                stack.AddContent(64, "£");
                // Formats N2 in the current culture, so 1234.5 shows as "1,234.50" under a culture
                // that groups with commas.
                stack.AddContent(65, subscription.CurrentPrice.ToString("N2"));
                stack.AddContent(66, " / ");
                stack.AddContent(67, subscription.BillingCycle);
                stack.CloseElement();
                stack.CloseElement();

                stack.OpenElement(68, "div");
                stack.AddAttribute(69, "class", "info-row");
                stack.AddMarkupContent(70, "<span>Next Billing Date:</span>");
                stack.OpenElement(71, "strong");
                stack.AddContent(72, subscription.NextBillingDate.ToString("MMM dd, yyyy"));
                stack.CloseElement();
                stack.CloseElement();

                stack.OpenElement(73, "div");
                stack.AddAttribute(74, "class", "info-row");
                stack.AddMarkupContent(75, "<span>Status:</span>");
                stack.OpenComponent<RadzenBadge>(76);
                stack.AddComponentParameter(77, "BadgeStyle", BadgeStyle.Success);
                stack.AddComponentParameter(78, "Text", subscription.Status);
                stack.CloseComponent();
                stack.CloseElement();

                stack.OpenElement(79, "div");
                stack.AddAttribute(80, "class", "info-row");
                stack.AddMarkupContent(81, "<span>Auto-Renew:</span>");
                stack.OpenElement(82, "strong");
                // Maps the boolean straight to "Enabled" or "Disabled".
                stack.AddContent(83, subscription.AutoRenew ? "Enabled" : "Disabled");
                stack.CloseElement();
                stack.CloseElement();

                stack.CloseElement();

                stack.OpenComponent<RadzenStack>(84);
                stack.AddComponentParameter(85, "Orientation", Orientation.Horizontal);
                stack.AddComponentParameter(86, "Gap", "1rem");
                stack.AddComponentParameter(87, "class", "mt-2");
                stack.AddAttribute(88, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<RadzenButton>(89);
                    actions.AddComponentParameter(90, "Text", "Change Plan");
                    actions.AddComponentParameter(91, "Icon", "swap_horiz");
                    actions.AddComponentParameter(92, "ButtonStyle", ButtonStyle.Primary);
                    // This button only toggles the plans panel. The actual change starts from a
                    // "Switch to This Plan" button inside the plans card.
                    actions.AddComponentParameter(93, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPlanOptions));
                    actions.CloseComponent();

                    actions.OpenComponent<RadzenButton>(94);
                    actions.AddComponentParameter(95, "Text", "Cancel Subscription");
                    actions.AddComponentParameter(96, "Icon", "cancel");
                    actions.AddComponentParameter(97, "ButtonStyle", ButtonStyle.Danger);
                    actions.AddComponentParameter(98, "Variant", Variant.Outlined);
                    // Leads to the cancel dialog; nothing is posted unless that dialog returns a
                    // non-blank reason.
                    actions.AddComponentParameter(99, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSubscription));
                    actions.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static: everything it shows comes from the subscription argument.
    /// </summary>
    private static void BuildBenefitsCard(RenderTreeBuilder builder, SubscriptionDto subscription)
    {
        builder.OpenComponent<RadzenCard>(100);
        builder.AddAttribute(101, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenText>(102);
            card.AddComponentParameter(103, "TextStyle", TextStyle.H6);
            card.AddComponentParameter(104, "class", "mb-3");
            card.AddAttribute(105, "ChildContent", (RenderFragment)(text => text.AddContent(106, "Your Benefits")));
            card.CloseComponent();

            card.OpenElement(107, "div");
            card.AddAttribute(108, "class", "benefits-grid");

            card.OpenElement(109, "div");
            card.AddAttribute(110, "class", "benefit-item");
            card.OpenComponent<RadzenIcon>(111);
            card.AddComponentParameter(112, "Icon", "inventory");
            card.CloseComponent();
            card.OpenElement(113, "div");
            card.AddMarkupContent(114, "<strong>Products</strong>");
            card.OpenElement(115, "p");
            card.AddContent(116, "Up to ");
            // Formats N0 with grouping, so 1000 shows as "Up to 1,000" under an English culture.
            card.AddContent(117, subscription.MaxProducts.ToString("N0"));
            card.CloseElement();
            card.CloseElement();
            card.CloseElement();

            card.OpenElement(118, "div");
            card.AddAttribute(119, "class", "benefit-item");
            card.OpenComponent<RadzenIcon>(120);
            card.AddComponentParameter(121, "Icon", "star");
            card.CloseComponent();
            card.OpenElement(122, "div");
            card.AddMarkupContent(123, "<strong>Featured Listings</strong>");
            card.OpenElement(124, "p");
            // 0 shows "None" and int.MaxValue shows "Unlimited"; any other value, such as 5, shows
            // "5".
            card.AddContent(125, subscription.MaxFeaturedListings == 0
                ? "None"
                : subscription.MaxFeaturedListings == int.MaxValue ? "Unlimited" : subscription.MaxFeaturedListings.ToString());
            card.CloseElement();
            card.CloseElement();
            card.CloseElement();

            card.OpenElement(126, "div");
            card.AddAttribute(127, "class", "benefit-item");
            card.OpenComponent<RadzenIcon>(128);
            card.AddComponentParameter(129, "Icon", "discount");
            card.CloseComponent();
            card.OpenElement(130, "div");
            card.AddMarkupContent(131, "<strong>CPC Discount</strong>");
            card.OpenElement(132, "p");
            card.AddContent(133, subscription.CpcDiscountPercent.ToString("N0"));
            card.AddContent(134, "% off");
            card.CloseElement();
            card.CloseElement();
            card.CloseElement();

            // The two optional items have their own fixed sequence numbers. Turning a flag on or
            // off lets the diff insert or remove just that item.
            if (subscription.AdvancedAnalytics)
            {
                card.OpenElement(135, "div");
                card.AddAttribute(136, "class", "benefit-item");
                card.OpenComponent<RadzenIcon>(137);
                card.AddComponentParameter(138, "Icon", "analytics");
                card.CloseComponent();
                card.AddMarkupContent(139, "<div><strong>Advanced Analytics</strong><p>Included</p></div>");
                card.CloseElement();
            }

            if (subscription.CompetitorInsights)
            {
                card.OpenElement(140, "div");
                card.AddAttribute(141, "class", "benefit-item");
                card.OpenComponent<RadzenIcon>(142);
                card.AddComponentParameter(143, "Icon", "insights");
                card.CloseComponent();
                card.AddMarkupContent(144, "<div><strong>Competitor Insights</strong><p>Included</p></div>");
                card.CloseElement();
            }

            card.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shown whenever the load produced no subscription, including after a failed request. Its
    /// button opens the same plans panel as "Change Plan".
    /// </summary>
    private void BuildNoSubscriptionCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(150);
        builder.AddAttribute(151, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenElement(152, "div");
            card.AddAttribute(153, "class", "text-center p-4");

            card.OpenComponent<RadzenIcon>(154);
            card.AddComponentParameter(155, "Icon", "card_membership");
            card.AddComponentParameter(156, "Style", "font-size: 64px; color: var(--rz-text-disabled-color);");
            card.CloseComponent();

            card.OpenComponent<RadzenText>(157);
            card.AddComponentParameter(158, "TextStyle", TextStyle.H6);
            card.AddComponentParameter(159, "class", "mt-3");
            card.AddAttribute(160, "ChildContent", (RenderFragment)(text => text.AddContent(161, "No Active Subscription")));
            card.CloseComponent();

            card.OpenComponent<RadzenText>(162);
            card.AddComponentParameter(163, "TextStyle", TextStyle.Body2);
            card.AddComponentParameter(164, "class", "text-muted mb-3");
            card.AddAttribute(165, "ChildContent", (RenderFragment)(text => text.AddContent(166, "Choose a plan to unlock marketplace features")));
            card.CloseComponent();

            card.OpenComponent<RadzenButton>(167);
            card.AddComponentParameter(168, "Text", "View Plans");
            card.AddComponentParameter(169, "Icon", "shopping_bag");
            card.AddComponentParameter(170, "ButtonStyle", ButtonStyle.Primary);
            card.AddComponentParameter(171, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPlanOptions));
            card.CloseComponent();

            card.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lists every loaded plan and picks one of three buttons per plan. The choice depends on
    /// whether the plan matches the current tier and whether any subscription exists.
    /// </summary>
    private void BuildPlansCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(200);
        builder.AddAttribute(201, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenText>(202);
            card.AddComponentParameter(203, "TextStyle", TextStyle.H6);
            card.AddComponentParameter(204, "class", "mb-3");
            card.AddAttribute(205, "ChildContent", (RenderFragment)(text => text.AddContent(206, "Available Plans")));
            card.CloseComponent();

            card.OpenElement(207, "div");
            card.AddAttribute(208, "class", "plans-grid");

            // Each iteration reuses the same sequence numbers, as Razor-generated loops do. With
            // no keys, the diff matches plan cards by position.
            foreach (var plan in availablePlans)
            {
                // With no subscription the left side is null, and plan.Tier defaults to a non-null
                // string. No plan is marked current, so every plan gets a Subscribe button.
                var isCurrent = currentSubscription?.PlanTier == plan.Tier;

                card.OpenElement(209, "div");
                // The extra current-plan class picks up the success border and tint from
                // PageStyles.
                card.AddAttribute(210, "class", "plan-card " + (isCurrent ? "current-plan" : ""));

                card.OpenElement(211, "div");
                card.AddAttribute(212, "class", "plan-header");
                card.OpenElement(213, "h3");
                card.AddContent(214, plan.Name);
                card.CloseElement();
                card.OpenElement(215, "div");
                card.AddAttribute(216, "class", "plan-price");
                card.OpenElement(217, "span");
                card.AddAttribute(218, "class", "price-amount");
                card.AddContent(219, "£");
                card.AddContent(220, plan.MonthlyPrice.ToString("N2"));
                card.CloseElement();
                card.AddMarkupContent(221, "<span class=\"price-period\">/month</span>");
                card.CloseElement();
                card.OpenElement(222, "div");
                card.AddAttribute(223, "class", "plan-annual");
                card.AddContent(224, "or £");
                card.AddContent(225, plan.AnnualPrice.ToString("N2"));
                card.AddContent(226, "/year ");
                card.OpenElement(227, "span");
                card.AddAttribute(228, "class", "savings-badge");
                card.AddContent(229, "Save £");
                // Computed per plan as twelve monthly prices minus the annual price, rounded by
                // N0. Monthly 19.99 and annual 199.99 gives 239.88 - 199.99 = 39.89, shown as
                // "Save £40".
                card.AddContent(230, (plan.MonthlyPrice * 12 - plan.AnnualPrice).ToString("N0"));
                card.CloseElement();
                card.CloseElement();
                card.CloseElement();

                card.OpenElement(231, "div");
                card.AddAttribute(232, "class", "plan-features");
                AddPlanFeature(card, plan.MaxProducts.ToString("N0") + " products");
                // Only 0 gets special wording ("No featured listings"). Any other value prints as
                // its number.
                AddPlanFeature(card, (plan.MaxFeaturedListings == 0 ? "No" : plan.MaxFeaturedListings.ToString()) + " featured listings");
                AddPlanFeature(card, plan.CpcDiscountPercent.ToString("N0") + "% CPC discount");
                if (plan.AdvancedAnalytics)
                {
                    AddPlanFeature(card, "Advanced analytics");
                }
                if (plan.CompetitorInsights)
                {
                    AddPlanFeature(card, "Competitor insights");
                }
                if (plan.PrioritySupport)
                {
                    AddPlanFeature(card, "Priority support");
                }
                card.CloseElement();

                // Three cases: a disabled label for the matching tier, a switch for an existing
                // subscriber, and a subscribe button for anyone without a subscription.
                if (isCurrent)
                {
                    card.OpenComponent<RadzenButton>(233);
                    card.AddComponentParameter(234, "Text", "Current Plan");
                    card.AddComponentParameter(235, "ButtonStyle", ButtonStyle.Light);
                    card.AddComponentParameter(236, "class", "w-100");
                    card.AddComponentParameter(237, "Disabled", true);
                    card.CloseComponent();
                }
                else if (currentSubscription != null)
                {
                    card.OpenComponent<RadzenButton>(238);
                    card.AddComponentParameter(239, "Text", "Switch to This Plan");
                    card.AddComponentParameter(240, "ButtonStyle", ButtonStyle.Primary);
                    // The foreach variable is a fresh variable in each iteration, so each button's
                    // lambda holds its own plan.
                    card.AddComponentParameter(241, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePlan(plan)));
                    card.AddComponentParameter(242, "class", "w-100");
                    card.CloseComponent();
                }
                else
                {
                    card.OpenComponent<RadzenButton>(243);
                    card.AddComponentParameter(244, "Text", "Subscribe");
                    card.AddComponentParameter(245, "ButtonStyle", ButtonStyle.Success);
                    // Opens the billing-cycle dialog for this plan. Nothing is posted unless that
                    // dialog returns a string.
                    card.AddComponentParameter(246, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Subscribe(plan)));
                    card.AddComponentParameter(247, "class", "w-100");
                    card.CloseComponent();
                }

                card.CloseElement();
            }

            card.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Called a varying number of times per plan card, each time with the same sequence numbers 300
    /// to 304. The check icon and the text go into one feature row.
    /// </summary>
    private static void AddPlanFeature(RenderTreeBuilder builder, string text)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "feature");
        builder.OpenComponent<RadzenIcon>(302);
        builder.AddComponentParameter(303, "Icon", "check");
        builder.CloseComponent();
        // The leading space separates the text from the icon rendered just before it.
        builder.AddContent(304, " " + text);
        builder.CloseElement();
    }

    /// <summary>
    /// A raw string literal holding the page's CSS. Its selectors target the class names set on the
    /// elements built above, such as info-row, benefit-item and plan-card.
    /// </summary>
    private const string PageStyles = """
        <style>
            .subscription-info {
                background: var(--rz-base-100);
                padding: 1.5rem;
                border-radius: 8px;
            }

            .info-row {
                display: flex;
                justify-content: space-between;
                padding: 0.75rem 0;
                border-bottom: 1px solid var(--rz-border-color);
            }

            .info-row:last-child {
                border-bottom: none;
            }

            .benefits-grid {
                display: grid;
                grid-template-columns: repeat(auto-fit, minmax(200px, 1fr));
                gap: 1.5rem;
            }

            .benefit-item {
                display: flex;
                gap: 1rem;
                align-items: flex-start;
            }

            .benefit-item strong {
                display: block;
                margin-bottom: 0.25rem;
            }

            .benefit-item p {
                margin: 0;
                color: var(--rz-text-secondary-color);
                font-size: 0.9rem;
            }

            .plans-grid {
                display: grid;
                grid-template-columns: repeat(auto-fit, minmax(280px, 1fr));
                gap: 1.5rem;
            }

            .plan-card {
                border: 2px solid var(--rz-border-color);
                border-radius: 12px;
                padding: 1.5rem;
                transition: all 0.3s ease;
            }

            .plan-card:hover {
                border-color: var(--rz-primary);
                box-shadow: 0 4px 12px rgba(0, 0, 0, 0.1);
            }

            .plan-card.current-plan {
                border-color: var(--rz-success);
                background: rgba(var(--rz-success-rgb), 0.05);
            }

            .plan-header {
                text-align: center;
                padding-bottom: 1.5rem;
                border-bottom: 1px solid var(--rz-border-color);
                margin-bottom: 1.5rem;
            }

            .plan-header h3 {
                margin: 0 0 1rem;
                font-size: 1.5rem;
            }

            .plan-price {
                display: flex;
                align-items: baseline;
                justify-content: center;
                gap: 0.25rem;
            }

            .price-amount {
                font-size: 2.5rem;
                font-weight: 700;
                color: var(--rz-primary);
            }

            .price-period {
                font-size: 1rem;
                color: var(--rz-text-secondary-color);
            }

            .plan-annual {
                margin-top: 0.5rem;
                font-size: 0.85rem;
                color: var(--rz-text-secondary-color);
            }

            .savings-badge {
                background: var(--rz-success);
                color: white;
                padding: 2px 6px;
                border-radius: 4px;
                font-size: 0.75rem;
                margin-left: 4px;
            }

            .plan-features {
                display: flex;
                flex-direction: column;
                gap: 0.75rem;
                margin-bottom: 1.5rem;
            }

            .feature {
                display: flex;
                align-items: center;
                gap: 0.5rem;
                font-size: 0.95rem;
            }
        </style>
        """;

    /// <summary>
    /// Runs once per component instance. While the await is pending, the framework renders once
    /// with isLoading still true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadSubscriptionData();
    }

    /// <summary>
    /// Fetches the plans first and the subscription second, one after the other, on clients from
    /// the same named factory entry. Any exception is logged and swallowed, so callers go on to
    /// their success path either way.
    /// </summary>
    private async Task LoadSubscriptionData()
    {
        // Marks the page as loading for any render that happens during a reload started by a
        // handler.
        isLoading = true;
        try
        {
            var httpClient = HttpClientFactory.CreateClient("CommerceServer");
            // If this request throws, the subscription is not fetched and currentSubscription
            // keeps its previous value.
            availablePlans = await httpClient.GetFromJsonAsync<List<SubscriptionPlanDto>>(
                "/api/marketplace/subscription/plans") ?? [];
            // If only this call throws, the freshly loaded plans are kept and the old subscription
            // value stays.
            currentSubscription = await LoadCurrentSubscription(HttpClientFactory);
        }
        catch (Exception ex)
        {
            // Errors reach the log only; the user just sees whichever cards the fields now select.
            Logger.LogError(ex, "Error loading subscription data");
        }
        finally
        {
            // Cleared even after a failure, so the page never stays on the spinner.
            isLoading = false;
        }
    }

    /// <summary>
    /// Both "Change Plan" and "View Plans" call this toggle. Pressing either one again hides the
    /// panel.
    /// </summary>
    private void ShowPlanOptions()
    {
        showPlans = !showPlans;
    }

    /// <summary>
    /// Runs from a plan's Subscribe button when there is no current subscription. It asks for a
    /// billing cycle, posts it, then reloads.
    /// </summary>
    private async Task Subscribe(SubscriptionPlanDto plan)
    {
        var result = await DialogService.OpenAsync<BillingCycleDialog>(
            "Choose Billing Cycle",
            new Dictionary<string, object> { { "Plan", plan } },
            new DialogOptions { Width = "500px" }
        );

        // Closing the dialog without a string result skips the request entirely and shows no
        // notification.
        if (result is string cycle)
        {
            try
            {
                // A refused answer (the billing service takes no payment) throws here and ends in
                // the failure notice below.
                var httpClient = HttpClientFactory.CreateClient("CommerceServer");
                // The anonymous body is serialized with web defaults, so the service receives
                // camelCase planId and billingCycle.
                var response = await httpClient.PostAsJsonAsync(
                    $"/api/marketplace/subscription/subscribe?tenantId={TenantId}",
                    new { PlanId = plan.Id, BillingCycle = cycle });
                // A non-success status throws here, before the success notice, and is handled by
                // the catch below.
                response.EnsureSuccessStatusCode();

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Subscription Created",
                    Detail = $"Successfully subscribed to {plan.Name} plan",
                    Duration = 4000
                });

                // Reloads before hiding the panel, so the re-render after the handler shows the
                // new subscription with the plans closed.
                await LoadSubscriptionData();
                showPlans = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error subscribing");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Subscription Failed",
                    Detail = "Failed to create subscription",
                    Duration = 4000
                });
            }
        }
    }

    /// <summary>
    /// Classifies the switch by tier order, asks for confirmation with matching wording, then posts
    /// the new plan id and reloads.
    /// </summary>
    private async Task ChangePlan(SubscriptionPlanDto plan)
    {
        // Returns without opening a dialog when no subscription is loaded.
        if (currentSubscription == null) return;

        // Silver (2) to gold (3) counts as an upgrade, while gold to bronze does not. Equal tiers,
        // or two unknown tiers both at 0, also fail the strict comparison and get the downgrade
        // wording.
        var currentTierOrder = GetTierOrder(currentSubscription.PlanTier ?? "");
        var newTierOrder = GetTierOrder(plan.Tier);
        var isUpgrade = newTierOrder > currentTierOrder;

        var message = isUpgrade
            ? $"Upgrade to {plan.Name}? You'll be charged the prorated difference immediately."
            : $"Downgrade to {plan.Name}? This will take effect at your next billing cycle.";

        // Radzen's Confirm yields a nullable bool. The dialog title and the OK button both reuse
        // the upgrade or downgrade label.
        var confirmed = await DialogService.Confirm(
            message,
            $"{(isUpgrade ? "UPGRADE" : "DOWNGRADE")} Plan",
            new ConfirmOptions { OkButtonText = isUpgrade ? "UPGRADE" : "DOWNGRADE", CancelButtonText = "Cancel" }
        );

        // Comparing to true treats a dismissed dialog (null) the same as Cancel (false).
        if (confirmed == true)
        {
            try
            {
                var httpClient = HttpClientFactory.CreateClient("CommerceServer");
                // Only the target plan id is sent; the billing cycle is not part of this request.
                var response = await httpClient.PostAsJsonAsync(
                    $"/api/marketplace/subscription/change?tenantId={TenantId}",
                    new { PlanId = plan.Id });
                response.EnsureSuccessStatusCode();

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Plan Changed",
                    Detail = $"Successfully changed to {plan.Name} plan",
                    Duration = 4000
                });

                // Reloads so the badge, benefits and current-plan marking reflect the new tier.
                await LoadSubscriptionData();
                showPlans = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error changing plan");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Plan Change Failed",
                    Detail = "Failed to change plan",
                    Duration = 4000
                });
            }
        }
    }

    /// <summary>
    /// Opens the cancel dialog, posts the returned reason, and reloads. What the service returns
    /// afterwards decides which cards remain.
    /// </summary>
    private async Task CancelSubscription()
    {
        if (currentSubscription == null) return;

        // The dialog shows the next billing date and supplies the cancellation reason as its result.
        var result = await DialogService.OpenAsync<CancelSubscriptionDialog>(
            "Cancel Subscription",
            new Dictionary<string, object> { { "NextBillingDate", currentSubscription.NextBillingDate } },
            new DialogOptions { Width = "500px" }
        );

        // Dismissing the dialog, or returning an empty or whitespace-only reason, posts nothing.
        if (result is string reason && !string.IsNullOrWhiteSpace(reason))
        {
            try
            {
                var httpClient = HttpClientFactory.CreateClient("CommerceServer");
                // The body holds only the reason, serialized as camelCase reason.
                var response = await httpClient.PostAsJsonAsync(
                    $"/api/marketplace/subscription/cancel?tenantId={TenantId}",
                    new { Reason = reason });
                response.EnsureSuccessStatusCode();

                // Shown at Info severity rather than Success; the text tells the user access lasts
                // until the period ends.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Info,
                    Summary = "Subscription Cancelled",
                    Detail = "Your subscription will remain active until the end of the billing period",
                    Duration = 4000
                });

                // Unlike subscribe and change, this leaves showPlans untouched.
                await LoadSubscriptionData();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error cancelling subscription");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Cancellation Failed",
                    Detail = "Failed to cancel subscription",
                    Duration = 4000
                });
            }
        }
    }

    /// <summary>
    /// Gives tiers their order for ChangePlan. ToLower makes the match case-insensitive, so "Gold"
    /// gives 3. An empty or unknown tier gives 0, below bronze.
    /// </summary>
    private int GetTierOrder(string tier)
    {
        return tier.ToLower() switch
        {
            "bronze" => 1,
            "silver" => 2,
            "gold" => 3,
            _ => 0
        };
    }

    /// <summary>
    /// Uses the same case-insensitive tier names as GetTierOrder. An empty or unknown tier,
    /// including a null PlanTier coalesced to an empty string, gets the Secondary style.
    /// </summary>
    private BadgeStyle GetPlanBadgeStyle(string tier)
    {
        return tier.ToLower() switch
        {
            "bronze" => BadgeStyle.Warning,
            "silver" => BadgeStyle.Info,
            "gold" => BadgeStyle.Success,
            _ => BadgeStyle.Secondary
        };
    }
}

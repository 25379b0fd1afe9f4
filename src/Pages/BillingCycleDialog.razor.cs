/*
 * Builds the billing choice by hand on a RenderTreeBuilder: an intro naming the plan, a two-item
 * radio list, and Cancel and Confirm buttons in a right-aligned row. The radio list reads
 * billingCycle as its Value and writes each pick back through ValueChanged, so the field always
 * holds the latest choice. Confirm hands that field to DialogService.Close, and Cancel closes the
 * dialog with null instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Marketplace.Trader.Pages;

/// <summary>
/// Dialog body for choosing how a plan is billed. It closes the hosting dialog with "monthly" or
/// "annual" on confirm, or with null when the customer cancels.
/// </summary>
public class BillingCycleDialog : ComponentBase
{
    [Inject] private DialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Plan is read on every render for its name and both prices, so opening the dialog without it
    /// throws a NullReferenceException at the first render.
    /// </summary>
    [Parameter]
    public SubscriptionManagement.SubscriptionPlanDto Plan { get; set; } = default!;

    /// <summary>
    /// Starts as "monthly", so pressing Confirm without touching the list returns "monthly". The
    /// radio items offer only this value and "annual".
    /// </summary>
    private string billingCycle = "monthly";

    /// <summary>
    /// Sequence numbers 0 to 32 are fixed literals, one per call site, so Blazor's diff can match
    /// frames between renders. A new frame needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenText>(3);
            stack.AddComponentParameter(4, "TextStyle", TextStyle.Body1);
            stack.AddComponentParameter(5, "ChildContent", (RenderFragment)(intro =>
            {
                intro.AddContent(6, "How would you like to pay for the ");
                intro.AddContent(7, Plan.Name);
                intro.AddContent(8, " plan?");
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenRadioButtonList<string>>(9);
            stack.AddComponentParameter(10, "Orientation", Orientation.Vertical);
            // Value and ValueChanged together make a hand-written two-way binding. Without the
            // callback, Confirm would keep sending the initial "monthly" whatever the customer
            // picks.
            stack.AddComponentParameter(11, "Value", billingCycle);
            // Because the callback's receiver is this component, Blazor re-renders it after the
            // handler runs, so the list is rebuilt with the new Value.
            stack.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                billingCycle = value;
            }));
            stack.AddComponentParameter(13, "Items", (RenderFragment)(items =>
            {
                items.OpenComponent<RadzenRadioButtonListItem<string>>(14);
                // N2 gives two decimals with the current culture's separators, so 1234.5 shows as
                // "1,234.50" under en-GB. The pound sign is fixed text in every culture.
                items.AddComponentParameter(15, "Text", $"Monthly: £{Plan.MonthlyPrice:N2} / month");
                items.AddComponentParameter(16, "Value", "monthly");
                items.CloseComponent();

                items.OpenComponent<RadzenRadioButtonListItem<string>>(17);
                items.AddComponentParameter(18, "Text", $"Annual: £{Plan.AnnualPrice:N2} / year");
                items.AddComponentParameter(19, "Value", "annual");
                items.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenStack>(20);
            stack.AddComponentParameter(21, "Orientation", Orientation.Horizontal);
            stack.AddComponentParameter(22, "Gap", "1rem");
            stack.AddComponentParameter(23, "JustifyContent", JustifyContent.End);
            stack.AddComponentParameter(24, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(25);
                buttons.AddComponentParameter(26, "Text", "Cancel");
                buttons.AddComponentParameter(27, "ButtonStyle", ButtonStyle.Light);
                // The Create overload used here takes a parameterless method, so the click's
                // MouseEventArgs is dropped before Cancel or Confirm runs.
                buttons.AddComponentParameter(28, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                buttons.CloseComponent();

                buttons.OpenComponent<RadzenButton>(29);
                buttons.AddComponentParameter(30, "Text", "Confirm");
                buttons.AddComponentParameter(31, "ButtonStyle", ButtonStyle.Success);
                buttons.AddComponentParameter(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
                buttons.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void Confirm()
    {
        DialogService.Close(billingCycle);
    }

    private void Cancel()
    {
        // Null is the cancel result, distinct from both cycle strings. The caller has to read null
        // as "no choice made".
        DialogService.Close(null);
    }
}

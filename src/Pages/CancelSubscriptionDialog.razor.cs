/*
 * Renders the body of a Radzen dialog that asks why a subscription is being cancelled, building
 * the render tree in code instead of markup. The user must pick a reason from a fixed dropdown
 * list, and picking "Other" shows a free-text box on the next render. A valid submit closes the
 * dialog through the injected DialogService and returns the reason, or the typed text when "Other"
 * was picked and the text is not blank. The keep button closes it with null. One CancelForm
 * instance holds the form state for both the render tree and the submit handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen.Blazor;
using Radzen;
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace MelnoLia.Marketplace.Trader.Pages;

public class CancelSubscriptionDialog : ComponentBase
{
    /// <summary>
    /// Whatever is passed to Close here becomes the result that the page opening the dialog
    /// receives.
    /// </summary>
    [Inject] private DialogService DialogService { get; set; } = default!;

    /// <summary>
    /// This is the single model given to EditForm. It is never replaced, so typed values survive
    /// every re-render.
    /// </summary>
    private CancelForm cancelForm = new();
    /// <summary>
    /// The subscription's next billing date, handed in by the page that opens the dialog, and shown
    /// as "MMM dd, yyyy".
    /// </summary>
    [Parameter]
    public DateTime NextBillingDate { get; set; }

    /// <summary>
    /// The "Other" entry must match the literal checked in BuildRenderTree and in Submit, or the
    /// text box and the text override both stop working.
    /// </summary>
    private List<string> reasons = new()
    {
        "Too expensive",
        "Not using enough features",
        "Switching to competitor",
        "Business closing",
        "Other"
    };

    public class CancelForm
    {
        /// <summary>
        /// The starting value "" fails Required, so the form cannot submit until a reason is
        /// selected.
        /// </summary>
        [Required(ErrorMessage = "Please select a reason")]
        public string Reason { get; set; } = "";

        public string? AdditionalComments { get; set; }
    }

    /// <summary>
    /// Sequence numbers are fixed literals for each call site, so Blazor can match old and new
    /// frames when diffing.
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
                intro.AddContent(6, "We're sorry to see you go. Please tell us why you're cancelling so we can improve our service.");
            }));
            stack.CloseComponent();

            stack.OpenComponent<EditForm>(7);
            stack.AddComponentParameter(8, "Model", cancelForm);
            // EditForm calls Submit only after the DataAnnotationsValidator finds no errors.
            stack.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            stack.AddComponentParameter(10, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(11);
                form.CloseComponent();

                form.OpenElement(12, "div");
                form.AddAttribute(13, "class", "form-group");

                form.OpenComponent<RadzenText>(14);
                form.AddComponentParameter(15, "TextStyle", TextStyle.Subtitle2);
                form.AddComponentParameter(16, "TagName", TagName.Auto);
                form.AddComponentParameter(17, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(18, "Reason for Cancellation *");
                }));
                form.CloseComponent();

                // The dropdown and the ValidationMessage share this one expression, so the "Please
                // select a reason" error is attached to the same field that the dropdown edits.
                Expression<Func<string>> reasonExpression = () => cancelForm.Reason;

                form.OpenComponent<RadzenDropDown<string>>(19);
                form.AddComponentParameter(20, "Data", reasons);
                form.AddComponentParameter(21, "Placeholder", "Select a reason");
                form.AddComponentParameter(22, "class", "w-100");
                form.AddComponentParameter(23, "Value", cancelForm.Reason);
                // The callback targets this component, so a new selection triggers a re-render.
                // That re-render is what adds or removes the "Other" text box.
                form.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    cancelForm.Reason = value;
                }));
                form.AddComponentParameter(25, "ValueExpression", reasonExpression);
                form.CloseComponent();

                form.OpenComponent<ValidationMessage<string>>(26);
                form.AddComponentParameter(27, "For", reasonExpression);
                form.CloseComponent();

                form.CloseElement();

                // The numbers 28 to 36 are used only inside this branch, so the frames stay stable
                // whether or not the box is shown.
                if (cancelForm.Reason == "Other")
                {
                    form.OpenElement(28, "div");
                    form.AddAttribute(29, "class", "form-group");

                    form.OpenComponent<RadzenTextArea>(30);
                    form.AddComponentParameter(31, "Placeholder", "Please provide more details...");
                    form.AddComponentParameter(32, "Rows", 3);
                    form.AddComponentParameter(33, "class", "w-100");
                    form.AddComponentParameter(34, "Value", cancelForm.AdditionalComments);
                    form.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                    {
                        cancelForm.AdditionalComments = value;
                    }));
                    // The expression must be typed as string while the property is nullable, so
                    // the null-forgiving operator bridges the two.
                    form.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => cancelForm.AdditionalComments!));
                    form.CloseComponent();

                    form.CloseElement();
                }

                form.OpenComponent<RadzenAlert>(37);
                form.AddComponentParameter(38, "AlertStyle", AlertStyle.Warning);
                form.AddComponentParameter(39, "Variant", Variant.Flat);
                form.AddComponentParameter(40, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(41, "Your subscription will remain active until ");
                    // The format gives an abbreviated month name for the current culture, a
                    // two-digit day and a four-digit year.
                    alert.AddContent(42, NextBillingDate.ToString("MMM dd, yyyy"));
                    alert.AddContent(43, ". You won't be charged again.");
                }));
                form.CloseComponent();

                form.OpenElement(44, "div");
                form.AddAttribute(45, "class", "button-group mt-3");

                form.OpenComponent<RadzenButton>(46);
                form.AddComponentParameter(47, "Text", "Keep Subscription");
                form.AddComponentParameter(48, "ButtonStyle", ButtonStyle.Light);
                // This button closes the dialog directly and skips validation and Submit.
                form.AddComponentParameter(49, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                form.CloseComponent();

                form.OpenComponent<RadzenButton>(50);
                // As a submit button it starts EditForm submission, which runs validation and then
                // calls Submit.
                form.AddComponentParameter(51, "ButtonType", ButtonType.Submit);
                form.AddComponentParameter(52, "Text", "Confirm Cancellation");
                form.AddComponentParameter(53, "ButtonStyle", ButtonStyle.Danger);
                form.CloseComponent();

                form.CloseElement();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();

        // Added after the stack, this style block lays out the button-group div as a right-aligned
        // flex row with a gap.
        builder.AddMarkupContent(54, "<style>\r\n    .button-group {\r\n        display: flex;\r\n        gap: 1rem;\r\n        justify-content: flex-end;\r\n    }\r\n</style>");
    }

    /// <summary>
    /// If Reason is "Other" and the comments are "Price too high", the dialog returns "Price too
    /// high". If Reason is "Other" and the comments are blank, it returns "Other". If Reason is
    /// "Too expensive", it returns that string, and any leftover comments are ignored.
    /// </summary>
    private void Submit()
    {
        string reason = cancelForm.Reason;

        if (cancelForm.Reason == "Other" && !string.IsNullOrWhiteSpace(cancelForm.AdditionalComments))
        {
            reason = cancelForm.AdditionalComments;
        }

        DialogService.Close(reason);
    }

    private void Cancel()
    {
        // Null tells the opener that no cancellation reason was given.
        DialogService.Close(null);
    }
}

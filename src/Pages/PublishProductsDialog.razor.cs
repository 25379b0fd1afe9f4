/*
 * Shows a dialog that lists products in a filterable, sortable grid, where checkboxes pick which
 * ones to publish. The selection lives in SelectedProducts, which the header and row checkbox
 * handlers replace with a fresh list on every change. The header tick, row ticks, footer count and
 * the publish button's enabled state are all read back from that property on the next render.
 * Publish closes the dialog with the selected list as its result, while Cancel closes it with
 * none.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Marketplace.Trader.Pages;

public class PublishProductsDialog : ComponentBase
{
    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Parameter]
    public List<UnpublishedProductDto> Products { get; set; } = new();

    /// <summary>
    /// The checkbox handlers never add to or remove from the list passed in. They build a new list
    /// and assign it, so a list supplied by the caller is left as it was.
    /// </summary>
    [Parameter]
    public IList<UnpublishedProductDto> SelectedProducts { get; set; } = new List<UnpublishedProductDto>();

    private RadzenDataGrid<UnpublishedProductDto>? grid;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each sequence number is a fixed literal tied to its call, which lets the renderer's diff
        // match frames between renders, so each one has to stay unique within this builder.
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<RadzenText>(3);
            content.AddComponentParameter(4, "TextStyle", TextStyle.Body2);
            content.AddComponentParameter(5, "class", "text-muted");
            content.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(7, "Select products to publish to the SilverSearch marketplace");
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenDataGrid<UnpublishedProductDto>>(8);
            content.AddComponentParameter(9, "Data", Products);
            content.AddComponentParameter(10, "AllowFiltering", true);
            content.AddComponentParameter(11, "AllowSorting", true);
            content.AddComponentParameter(12, "SelectionMode", DataGridSelectionMode.Multiple);
            content.AddComponentParameter(13, "Style", "height: 300px;");
            content.AddComponentParameter(14, "Value", SelectedProducts);
            // Row clicks do not select, so the checkboxes alone drive the selection; a row click
            // would otherwise undo the tick that reached it.
            content.AddComponentParameter(93, "AllowRowSelectOnRowClick", false);
            // This keeps the component's copy in step with selections made through the grid
            // itself. A parent re-render that passes SelectedProducts replaces this value.
            content.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<IList<UnpublishedProductDto>>(this, value =>
            {
                SelectedProducts = value;
            }));
            content.AddAttribute(16, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<UnpublishedProductDto>>(17);
                columns.AddComponentParameter(18, "Width", "40px");
                columns.AddComponentParameter(19, "Sortable", false);
                columns.AddComponentParameter(20, "Filterable", false);
                columns.AddAttribute(21, "HeaderTemplate", (RenderFragment)(header =>
                {
                    header.OpenComponent<RadzenCheckBox<bool>>(22);
                    // This compares counts only. With 5 products, 5 selected ticks the header and
                    // 3 leaves it clear. With no products both counts are 0, so the header shows
                    // ticked, and a null selection never matches a non-null product list.
                    header.AddComponentParameter(23, "Value", SelectedProducts?.Count == Products?.Count);
                    // The handlers are created with this component as receiver, so after each one
                    // runs the component re-renders, and every checkbox, the count and the publish
                    // button pick up the new selection.
                    header.AddComponentParameter(24, "Change", EventCallback.Factory.Create<bool>(this, args => ToggleSelectAll(args)));
                    header.CloseComponent();
                }));
                columns.AddAttribute(25, "Template", (RenderFragment<UnpublishedProductDto>)(product => cell =>
                {
                    cell.OpenComponent<RadzenCheckBox<bool>>(26);
                    // Contains uses default reference equality, since UnpublishedProductDto does
                    // not override Equals. A row is ticked only when that very instance is in the
                    // selection, not a different object with equal fields.
                    cell.AddComponentParameter(27, "Value", SelectedProducts?.Contains(product) ?? false);
                    cell.AddComponentParameter(28, "Change", EventCallback.Factory.Create<bool>(this, args => ToggleSelection(product, args)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<UnpublishedProductDto>>(29);
                // Property names the DTO member that the grid sorts and filters by. The Template
                // below changes only how the cell looks, so this string must match a property of
                // UnpublishedProductDto.
                columns.AddComponentParameter(30, "Property", "Name");
                columns.AddComponentParameter(31, "Title", "Product");
                columns.AddComponentParameter(32, "Sortable", true);
                columns.AddAttribute(33, "Template", (RenderFragment<UnpublishedProductDto>)(product => cell =>
                {
                    cell.OpenElement(34, "div");
                    cell.AddAttribute(35, "style", "display: flex; align-items: center; gap: 0.5rem;");
                    // A null or empty ImageUrl gets a 32px grey box with an icon instead of a
                    // picture. The two branches use separate sequence numbers, so the diff can
                    // tell them apart when a row gains or loses an image.
                    if (!string.IsNullOrEmpty(product.ImageUrl))
                    {
                        cell.OpenElement(36, "img");
                        cell.AddAttribute(37, "src", product.ImageUrl);
                        cell.AddAttribute(38, "alt", product.Name);
                        cell.AddAttribute(39, "style", "width: 32px; height: 32px; object-fit: cover; border-radius: 4px;");
                        cell.CloseElement();
                    }
                    else
                    {
                        cell.OpenElement(40, "div");
                        cell.AddAttribute(41, "style", "width: 32px; height: 32px; border-radius: 4px; background: var(--rz-base-200); display: flex; align-items: center; justify-content: center;");
                        cell.OpenComponent<RadzenIcon>(42);
                        cell.AddComponentParameter(43, "Icon", "inventory_2");
                        cell.AddComponentParameter(44, "Style", "font-size: 16px; color: var(--rz-text-disabled-color);");
                        cell.CloseComponent();
                        cell.CloseElement();
                    }
                    cell.OpenElement(45, "span");
                    cell.AddContent(46, product.Name);
                    cell.CloseElement();
                    cell.CloseElement();
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<UnpublishedProductDto>>(47);
                columns.AddComponentParameter(48, "Property", "Sku");
                columns.AddComponentParameter(49, "Title", "SKU");
                columns.AddComponentParameter(50, "Width", "120px");
                columns.AddComponentParameter(51, "Sortable", true);
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<UnpublishedProductDto>>(52);
                columns.AddComponentParameter(53, "Property", "Price");
                columns.AddComponentParameter(54, "Title", "Price");
                columns.AddComponentParameter(55, "Width", "100px");
                columns.AddComponentParameter(56, "Sortable", true);
                columns.AddAttribute(57, "Template", (RenderFragment<UnpublishedProductDto>)(product => cell =>
                {
                    cell.AddContent(58, "£");
                    // N2 follows the current culture, so 1234.5 under en-GB renders as £1,234.50.
                    // The pound sign is fixed and does not change with the culture.
                    cell.AddContent(59, product.Price.ToString("N2"));
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<UnpublishedProductDto>>(60);
                columns.AddComponentParameter(61, "Property", "CategoryName");
                columns.AddComponentParameter(62, "Title", "Category");
                columns.AddComponentParameter(63, "Width", "150px");
                columns.AddComponentParameter(64, "Sortable", true);
                columns.CloseComponent();
            }));
            content.AddComponentReferenceCapture(65, value => grid = (RadzenDataGrid<UnpublishedProductDto>)value);
            content.CloseComponent();

            content.OpenComponent<RadzenStack>(66);
            content.AddComponentParameter(67, "Orientation", Orientation.Horizontal);
            content.AddComponentParameter(68, "JustifyContent", JustifyContent.SpaceBetween);
            content.AddComponentParameter(69, "AlignItems", AlignItems.Center);
            content.AddAttribute(70, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<RadzenText>(71);
                footer.AddComponentParameter(72, "TextStyle", TextStyle.Body2);
                footer.AddComponentParameter(73, "class", "text-muted");
                footer.AddAttribute(74, "ChildContent", (RenderFragment)(text =>
                {
                    // Falling back to 0 keeps the text well-formed when either list is null, for
                    // example "0 of 12 products selected".
                    text.AddContent(75, SelectedProducts?.Count ?? 0);
                    text.AddContent(76, " of ");
                    text.AddContent(77, Products?.Count ?? 0);
                    text.AddMarkupContent(78, " products selected");
                }));
                footer.CloseComponent();

                footer.OpenComponent<RadzenStack>(79);
                footer.AddComponentParameter(80, "Orientation", Orientation.Horizontal);
                footer.AddComponentParameter(81, "Gap", "0.5rem");
                footer.AddAttribute(82, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(83);
                    buttons.AddComponentParameter(84, "Text", "Cancel");
                    buttons.AddComponentParameter(85, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddComponentParameter(86, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(87);
                    buttons.AddComponentParameter(88, "Text", "Publish Selected");
                    buttons.AddComponentParameter(89, "Icon", "publish");
                    buttons.AddComponentParameter(90, "ButtonStyle", ButtonStyle.Success);
                    // The button stays disabled while the selection is null or empty, so it cannot
                    // close the dialog with no products chosen.
                    buttons.AddComponentParameter(91, "Disabled", !(SelectedProducts?.Any() ?? false));
                    buttons.AddComponentParameter(92, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PublishSelected));
                    buttons.CloseComponent();
                }));
                footer.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Ticking the header copies all of Products into a new list, so later row toggles change the
    /// copy and never Products itself. Clearing the header swaps in a new empty list.
    /// </summary>
    private void ToggleSelectAll(bool selected)
    {
        if (selected)
        {
            SelectedProducts = new List<UnpublishedProductDto>(Products);
        }
        else
        {
            SelectedProducts = new List<UnpublishedProductDto>();
        }
    }

    private void ToggleSelection(UnpublishedProductDto product, bool selected)
    {
        // ToList copies the current selection, so the list handed in as a parameter is never
        // changed in place. A null selection starts from an empty list.
        var list = SelectedProducts?.ToList() ?? new List<UnpublishedProductDto>();
        // Both guards keep the list free of duplicates and make repeated events harmless. Ticking
        // a product that is already selected, or clearing one that is not in the list, leaves the
        // count unchanged.
        if (selected && !list.Contains(product))
        {
            list.Add(product);
        }
        else if (!selected && list.Contains(product))
        {
            list.Remove(product);
        }
        SelectedProducts = list;
    }

    /// <summary>
    /// Close is called with no argument, so the opener receives a null result instead of a product
    /// list.
    /// </summary>
    private void Cancel()
    {
        DialogService.Close();
    }

    private void PublishSelected()
    {
        // The result is the current SelectedProducts instance, the same list the footer counted on
        // the last render.
        DialogService.Close(SelectedProducts);
    }

    /// <summary>
    /// Name and Sku default to empty strings, so the grid, the image alt text and the name cell
    /// always have a string to show. ImageUrl and CategoryName may be null.
    /// </summary>
    public class UnpublishedProductDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public string Sku { get; set; } = "";
        public decimal Price { get; set; }
        public string? ImageUrl { get; set; }
        public string? CategoryName { get; set; }
        public bool IsActive { get; set; }
    }
}

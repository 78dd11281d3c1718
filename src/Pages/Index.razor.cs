/*
 * Renders the landing page as a large, centred MudBlazor grid. A narrow column holds the sign-in
 * component and a wide column holds a fixed-height embedded frame. The render tree is built by
 * hand rather than from markup.
 */
using GarnoTix.Services;
using GarnoTix.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace GarnoTix.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        [Inject]
        private GarnoTixService _service { get; set; } = null!;

        /// <summary>
        /// Sequence numbers are fixed constants per call site so Blazor's diff can match frames
        /// between renders; keep each one unique and never compute them at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "MaxWidth", MaxWidth.Large);
            builder.AddAttribute(2, "ChildContent", new RenderFragment(container =>
            {
                container.OpenComponent<MudGrid>(3);
                container.AddAttribute(4, "Justify", Justify.Center);
                container.AddAttribute(5, "ChildContent", new RenderFragment(grid =>
                {
                    grid.OpenComponent<MudItem>(6);
                    // Widths 2 and 10 add up to MudBlazor's 12-column row, so both items sit side
                    // by side on medium and larger screens.
                    grid.AddAttribute(7, "md", 2);
                    grid.AddAttribute(8, "ChildContent", new RenderFragment(item =>
                    {
                        item.OpenComponent<LoginBox>(9);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(11);
                    grid.AddAttribute(12, "md", 10);
                    grid.AddAttribute(13, "ChildContent", new RenderFragment(item =>
                    {
                        // Raw markup is emitted as one block, so the frame's attributes are fixed
                        // here and not diffed one by one.
                        item.AddMarkupContent(14, "<iframe src=\"https://portal.example/app-signin\" style=\"height:800px;\"></iframe>");
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}

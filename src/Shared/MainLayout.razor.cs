/*
 * Lays out every routed page under an app bar with a New Payment button, next to an overlay with a
 * spinner, with the page itself in MudMainContent. The button only forwards to
 * GarnoTixService.NewPayment. The overlay's visibility is read from the service at each render, so
 * the layout subscribes to OverlayChanged at start-up to render again whenever the service toggles
 * it.
 */
using GarnoTix.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace GarnoTix.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        [Inject]
        private GarnoTixService _service { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // MudBlazor's theme, popover, dialog and snackbar providers; without them,
            // autocomplete lists, dialogs and snackbars opened by pages have nowhere to render.
            builder.OpenComponent<MudThemeProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudPopoverProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(2);
            builder.CloseComponent();
            builder.OpenComponent<MudSnackbarProvider>(3);
            builder.CloseComponent();

            builder.OpenComponent<MudAppBar>(4);
            builder.AddAttribute(5, "ChildContent", new RenderFragment(appBar =>
            {
                appBar.OpenComponent<MudButton>(6);
                appBar.AddAttribute(7, "Color", Color.Inherit);
                appBar.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _service.NewPayment));
                appBar.AddAttribute(9, "ChildContent", new RenderFragment(button =>
                {
                    button.AddContent(10, "New Payment");
                }));
                appBar.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudOverlay>(11);
            builder.AddAttribute(12, "Visible", _service.Overlay);
            builder.AddAttribute(13, "DarkBackground", true);
            builder.AddAttribute(14, "ChildContent", new RenderFragment(overlay =>
            {
                overlay.OpenComponent<MudProgressCircular>(15);
                overlay.AddAttribute(16, "Indeterminate", true);
                overlay.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudMainContent>(17);
            builder.AddAttribute(18, "ChildContent", Body);
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // InvokeAsync moves the re-render onto the renderer's dispatcher, since
            // ShowHideOverlay may run on any thread.
            _service.OverlayChanged += () => InvokeAsync(StateHasChanged);
        }
    }
}

/*
 * Renders a sign-in form with a heading, an optional error alert, username and password inputs and
 * a button. Each input writes its text back into a private field through ValueChanged, and the
 * button runs Login. Login rejects blank fields without contacting the service, otherwise asks the
 * service to verify them. On success it navigates to the payment page; on failure it shows an
 * error snackbar.
 */
using GarnoTix.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace GarnoTix.Shared
{
    public class LoginBox : ComponentBase
    {
        [Inject]
        private NavigationManager _navigation { get; set; } = null!;

        [Inject]
        private ISnackbar _snackBar { get; set; } = null!;

        [Inject]
        private GarnoTixService _service { get; set; } = null!;

        /// <summary>
        /// Controls whether the inline error alert is drawn in BuildRenderTree.
        /// </summary>
        private bool ErrorLogin =false;

        private string Username = string.Empty;
        private string Password = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h5);
            builder.AddAttribute(2, "Class", "mb-5");
            builder.AddAttribute(3, "ChildContent", new RenderFragment(text =>
            {
                text.AddMarkupContent(4, "Sign In");
            }));
            builder.CloseComponent();

            if (ErrorLogin)
            {
                builder.OpenComponent<MudAlert>(5);
                builder.AddAttribute(6, "Severity", Severity.Error);
                builder.AddAttribute(7, "ChildContent", new RenderFragment(alert =>
                {
                    alert.AddMarkupContent(8, "Invalid credentials. Please check and try again");
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudStack>(9);
            builder.AddAttribute(10, "Spacing", 2);
            builder.AddAttribute(11, "AlignItems", AlignItems.Start);
            builder.AddAttribute(12, "Row", false);
            builder.AddAttribute(13, "ChildContent", new RenderFragment(stack =>
            {
                stack.OpenComponent<MudInput<string>>(14);
                stack.AddAttribute(15, "Class", "smallbox");
                stack.AddAttribute(16, "FullWidth", true);
                stack.AddAttribute(17, "InputType", InputType.Text);
                stack.AddAttribute(18, "Placeholder", "username");
                stack.AddAttribute(19, "Variant", Variant.Outlined);
                // Value passes the field in and ValueChanged passes edits out, so the field is the
                // single copy of the typed text that Login reads.
                stack.AddAttribute(20, "Value", Username);
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the assignment runs.
                stack.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Username = value; }));
                stack.CloseComponent();

                stack.OpenComponent<MudInput<string>>(23);
                stack.AddAttribute(24, "Class", "smallbox");
                stack.AddAttribute(25, "FullWidth", true);
                // Password input type masks the characters as they are typed.
                stack.AddAttribute(26, "InputType", InputType.Password);
                stack.AddAttribute(27, "Placeholder", "password");
                stack.AddAttribute(28, "Variant", Variant.Outlined);
                stack.AddAttribute(29, "Value", Password);
                stack.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Password = value; }));
                stack.CloseComponent();

                stack.OpenComponent<MudButton>(32);
                stack.AddAttribute(33, "Color", Color.Secondary);
                stack.AddAttribute(34, "Variant", Variant.Filled);
                stack.AddAttribute(35, "DropShadow", false);
                // Login takes no arguments, so the factory overload for a parameterless action is
                // used and the MouseEventArgs are dropped.
                stack.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Login));
                stack.AddAttribute(37, "ChildContent", new RenderFragment(button =>
                {
                    button.AddContent(38, "Sign In");
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The checks short-circuit left to right: a password made only of spaces fails on
        /// IsNullOrWhiteSpace and the service is never called. Only a true result from the service
        /// lets execution reach the navigation.
        /// </summary>
        private async void Login()
        {
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password) || !await _service.Login(Username, Password))
            {
                InvalidCredentials();
                return;
            }
            // The payment page shows the sub-account selector itself when none has been chosen
            // yet, so sign-in always lands on the same route.
            _navigation.NavigateTo("/pay");
        }

        private void InvalidCredentials()
        {
            // Failure is reported only through the snackbar; Username and Password keep their
            // values so the user can edit and retry.
            _snackBar.Add("Invalid credentials", Severity.Error);
        }
    }
}

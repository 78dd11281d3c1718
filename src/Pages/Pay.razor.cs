/*
 * Shows an embedded payment frame once the service holds credentials, a sub-account and a merchant
 * location, and shows the sub-account selector until a sub-account is set. On init it subscribes
 * to two service events, sets the browser title only in "browser" display mode, then builds the
 * frame address. SetupIframe fetches a token, composes the gateway query string and asks for a
 * re-render through RefreshPage. Dispose removes both handlers so the service stops calling into a
 * discarded page.
 */
using GarnoTix.Services;
using GarnoTix.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace GarnoTix.Pages
{
    [Route("/pay")]
    public class Pay : ComponentBase, IDisposable
    {
        [Inject]

        private IDialogService _dialog { get; set; } = null!;

        [Inject]
        private GarnoTixService _service { get; set; } = null!;

        public string iframeUrl = string.Empty;
        public string browserTitle = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", new RenderFragment(title =>
            {
                title.AddContent(2, browserTitle);
            }));
            builder.CloseComponent();

            // The selector replaces the frame for as long as the service has no sub-account; the
            // title is still rendered either way.
            if (_service.SubAccount == null)
            {
                builder.OpenComponent<SubAccountSelector>(3);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(4, "iframe");
            builder.AddAttribute(5, "src", iframeUrl);
            builder.AddAttribute(6, "style", "width:100%; height:1024px;");
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Handlers are attached before the first SetupIframe so later saves or new-payment
            // requests rebuild the address; Dispose must detach both.
            _service.SavedSubAccount += SetupIframe;
            _service.MakeNewPayment += MakeNewPayment;
            if (await _service.DisplayMode() == "browser")
            {
                browserTitle = "SelraDor - RetailPay";
            }

            SetupIframe();
        }

        /// <summary>
        /// Being async void, callers cannot await it, so iframeUrl may change after a render has
        /// already happened, hence the RefreshPage at the end. It does nothing when any of the
        /// three service values is null.
        /// </summary>
        private async void SetupIframe() 
        {
            if (_service.Credentials != null && _service.SubAccount != null && _service.MerchantLocation != null)
            {
                _service.ShowHideOverlay(true);

                var blzID = Guid.NewGuid();
                string token;
                try
                {
                    // On a token failure the overlay is hidden and a message box shown, leaving
                    // iframeUrl at its previous value.
                    token = await _service.GetToken((int)_service.SubAccount.Priovider_ID);
                }
                catch (Exception)
                {
                    _service.ShowHideOverlay(false);
                    await _dialog.ShowMessageBox("Error", "The payment page could not be loaded. Please try again.");
                    return;
                }

                // blzID is a new Guid on each build, so two calls for the same account still give
                // different addresses; the walk-in source is added only when SendPaymentSource
                // returns true.
                iframeUrl = $"{_service.AnyGatewayUrl}/payment/?nobrand=false&source=RetailPay&billerId={_service.Credentials.BillerID}&payerId=0&providerId={_service.SubAccount.Priovider_ID}&transactionId=0&userId={_service.Credentials.UserID}&fromAPI=true&paymenttype=CC&blzID={blzID}&anymidTransaction={token}{(SendPaymentSource() ? "&&paymentsource=walkin" : string.Empty)}&&mlocid={_service.MerchantLocation.Id}";

                _service.ShowHideOverlay(false);
                RefreshPage();
            }
        }

        private async void RefreshPage() 
        {
            // InvokeAsync runs StateHasChanged on the renderer's context, which matters when this
            // is reached from a service event raised outside it.
            await InvokeAsync(()=> 
            {
                StateHasChanged();
                return;
            });
        }

        private void MakeNewPayment() 
        {
            RefreshPage();
            SetupIframe();
        }

        private bool SendPaymentSource() 
        {
            // False only for the one excluded processor id, true for every other; it reads
            // MerchantLocation without a null check, relying on SetupIframe having checked it.
            if(_service.MerchantLocation.PaymentProcessorId == (int)paymentprocessor.PayFacto)
            {
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            _service.SavedSubAccount -= SetupIframe;
            _service.MakeNewPayment -= MakeNewPayment;
        }
    }
}

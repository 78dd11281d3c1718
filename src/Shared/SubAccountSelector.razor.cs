/*
 * Lets the user pick a sub-account and then a merchant location, and hands both to the service.
 * Sub-accounts load once at initialisation and are filtered in memory by a case-insensitive name
 * match as the user types. Picking a sub-account clears the old location state and loads its
 * locations. A null result shows a warning, exactly one location is picked automatically, and any
 * other count shows a second autocomplete. The Save button is enabled only when both choices are
 * set, and it passes them to SaveSubAccount.
 */
using GarnoTix.Models;
using GarnoTix.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Security.Cryptography;

namespace GarnoTix.Shared
{
    public class SubAccountSelector : ComponentBase
    {
        [Inject]
        private GarnoTixService _service { get; set; } = null!;

        /// <summary>
        /// Null until the user picks an entry; while null the location picker stays hidden and Save
        /// stays disabled.
        /// </summary>
        private ArrayOfSubAccountInfoSubAccountInfo SelectedSubAccount {get;set;} = null!;
        private IEnumerable<ArrayOfSubAccountInfoSubAccountInfo> SubAccounts = null!;

        /// <summary>
        /// Replaced on every sub-account change and null when the service returns null.
        /// </summary>
        private IEnumerable<ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl> locations = null!;
        private ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl selectedMerchantLocation = null!;
        /// <summary>
        /// True only when the lookup returned a non-null list whose count is not 1, including an
        /// empty list.
        /// </summary>
        private bool displayMerchantLocationMudAutoComplete =false;
        /// <summary>
        /// Set only when the location lookup returns null.
        /// </summary>
        private bool displayLocationNotFoundWarning = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "ChildContent", new RenderFragment(container =>
            {
                container.OpenComponent<MudStack>(2);
                container.AddAttribute(3, "Spacing", 2);
                container.AddAttribute(4, "AlignItems", AlignItems.End);
                container.AddAttribute(5, "ChildContent", new RenderFragment(stack =>
                {
                    stack.OpenComponent<MudAutocomplete<ArrayOfSubAccountInfoSubAccountInfo>>(6);
                    stack.AddAttribute(7, "FullWidth", true);
                    stack.AddAttribute(8, "Label", "Please select a Subaccount");
                    stack.AddAttribute(9, "Value", SelectedSubAccount);
                    // Goes through OnSelectedSubaccountChanged rather than a plain assignment so
                    // that the locations are reloaded for the new choice.
                    stack.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<ArrayOfSubAccountInfoSubAccountInfo>(this, s => OnSelectedSubaccountChanged(s)));
                    // The token is not passed on; filtering runs in memory over the list loaded at
                    // initialisation.
                    stack.AddAttribute(11, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ArrayOfSubAccountInfoSubAccountInfo>>>((value, token) => SearchSubAccount(value)));
                    stack.AddAttribute(12, "Variant", Variant.Outlined);
                    // Both the text box and the dropdown entries show the Name.
                    stack.AddAttribute(13, "ToStringFunc", new Func<ArrayOfSubAccountInfoSubAccountInfo, string>(subAccount => subAccount.Name));
                    stack.CloseComponent();

                    // Both tests are needed because BindMerchantLocations resets the flag to false
                    // until the new sub-account's locations arrive.
                    if (SelectedSubAccount != null && displayMerchantLocationMudAutoComplete)
                    {
                        stack.OpenComponent<MudAutocomplete<ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl>>(14);
                        stack.AddAttribute(15, "FullWidth", true);
                        stack.AddAttribute(16, "Label", "Please select a Merchant Location");
                        stack.AddAttribute(17, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl>>>((value, token) => SearchMerchantLocation(value)));
                        stack.AddAttribute(18, "ToStringFunc", new Func<ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl, string>(location => location.Name));
                        stack.AddAttribute(19, "Variant", Variant.Outlined);
                        stack.AddAttribute(20, "Value", selectedMerchantLocation);
                        stack.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl>(this, value => { selectedMerchantLocation = value; }));
                        stack.CloseComponent();
                    }

                    if (displayLocationNotFoundWarning)
                    {
                        stack.OpenComponent<MudAlert>(22);
                        stack.AddAttribute(23, "Severity", Severity.Warning);
                        stack.AddAttribute(24, "ChildContent", new RenderFragment(alert =>
                        {
                            alert.AddContent(25, "No Merchant Locations were found for selected Subaccount.");
                        }));
                        stack.CloseComponent();
                    }

                    stack.OpenComponent<MudButton>(26);
                    stack.AddAttribute(27, "Variant", Variant.Filled);
                    stack.AddAttribute(28, "Color", Color.Secondary);
                    // When a single location is picked automatically, Save becomes enabled without
                    // the second picker ever being shown.
                    stack.AddAttribute(29, "Disabled", SelectedSubAccount == null || selectedMerchantLocation == null);
                    stack.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSubAccount));
                    stack.AddAttribute(31, "ChildContent", new RenderFragment(button =>
                    {
                        button.AddContent(32, "Save Selection");
                    }));
                    stack.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Until this completes SubAccounts is null, and both search branches then return null.
            SubAccounts = await _service.GetSubAccounts();
        }

        private async Task<IEnumerable<ArrayOfSubAccountInfoSubAccountInfo>> SearchSubAccount(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return SubAccounts;
            }
            // Both sides are lowered before Contains, so typing "ab" matches a name such as "Cab
            // Co".
            return SubAccounts?.Where(x => x.Name.ToLower().Contains(val.ToLower()));
        }

        private void OnSelectedSubaccountChanged(ArrayOfSubAccountInfoSubAccountInfo selectedSubaccount) 
        {
            SelectedSubAccount = selectedSubaccount;
            BindMerchantLocations();
        }

        /// <summary>
        /// Clears the selection and both flags before awaiting, so nothing from the previous
        /// sub-account is shown meanwhile. Being async void, it calls StateHasChanged itself after
        /// the await on every branch.
        /// </summary>
        private async void BindMerchantLocations()
        {
            selectedMerchantLocation = null!;
            displayMerchantLocationMudAutoComplete = false;
            displayLocationNotFoundWarning = false;
            // Priovider_ID is cast to int for the service call, as Pay does when fetching its
            // token.
            locations = await _service.GetMerchantLocations((int)SelectedSubAccount.Priovider_ID);
            if (locations == null)
            {
                displayLocationNotFoundWarning = true;
                StateHasChanged();
                return;
            }
            // For one location it is picked and the picker stays hidden; for three the picker
            // shows with nothing picked; for an empty list the picker shows with no options.
            if (locations.Count() == 1) 
            {
                selectedMerchantLocation = locations.First();
                StateHasChanged();
                return;
            }
            displayMerchantLocationMudAutoComplete = true;

            StateHasChanged();
            return;
        }

        private async Task<IEnumerable<ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl>> SearchMerchantLocation(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return locations;
            }
            // Same case-insensitive containment match as SearchSubAccount, over the current
            // sub-account's locations.
            return locations?.Where(x => x.Name.ToLower().Contains(value.ToLower()));
        }

        private void SaveSubAccount()
        {
            // Repeats the button's Disabled test so that a click made while either choice is
            // missing does nothing.
            if (SelectedSubAccount != null && selectedMerchantLocation != null)
            {
                _service.SaveSubAccount(SelectedSubAccount, selectedMerchantLocation);
                return;
            }
        }
    }
}

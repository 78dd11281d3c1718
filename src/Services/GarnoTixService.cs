/*
 * Wraps the back end's HTTP endpoints and keeps the session's choices in memory. Login must
 * succeed first, because it stores the Credentials whose BillerID GetSubAccounts needs. GetList
 * parses every list from XML. SaveSubAccount and ShowHideOverlay set state and raise an event,
 * while NewPayment only raises one, so components that show this state subscribe and re-render
 * themselves.
 */
using GarnoTix.Models;
using Microsoft.JSInterop;
using System.Xml.Serialization;

namespace GarnoTix.Services
{
    public enum paymentprocessor
    {
        PayFacto = 1
    }

    // Talks to the GarnoTix back end (XML over HTTP) and holds what the signed-in user chose.
    public class GarnoTixService
    {
        private readonly HttpClient _http;
        private readonly IJSRuntime _js;

        public GarnoTixService(HttpClient http, IJSRuntime js, IConfiguration configuration)
        {
            _http = http;
            _js = js;
            // Read once here; a missing key leaves it null.
            AnyGatewayUrl = configuration["AnyGatewayUrl"]!;
        }

        public string AnyGatewayUrl { get; }
        public Credentials? Credentials { get; private set; }
        public ArrayOfSubAccountInfoSubAccountInfo? SubAccount { get; private set; }
        public ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl? MerchantLocation { get; private set; }
        public bool Overlay { get; private set; }

        /// <summary>
        /// Raised synchronously on the caller's thread, so a subscribing component must hand its
        /// re-render to its own dispatcher.
        /// </summary>
        public event Action? SavedSubAccount;
        public event Action? MakeNewPayment;
        public event Action? OverlayChanged;

        public async Task<bool> Login(string username, string password)
        {
            var response = await _http.PostAsync("login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = username, ["password"] = password }));
            // A refused sign-in returns false and leaves Credentials as they were.
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            Credentials = (Credentials?)new XmlSerializer(typeof(Credentials)).Deserialize(new StringReader(await response.Content.ReadAsStringAsync()));
            return true;
        }

        public async Task<IEnumerable<ArrayOfSubAccountInfoSubAccountInfo>> GetSubAccounts()
        {
            // Needs a prior successful Login; while Credentials is null this throws
            // NullReferenceException.
            return await GetList<ArrayOfSubAccountInfoSubAccountInfo>($"billers/{Credentials!.BillerID}/subaccounts", "ArrayOfSubAccountInfo");
        }

        public async Task<IEnumerable<ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl>?> GetMerchantLocations(int providerId)
        {
            var locations = await GetList<ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl>($"providers/{providerId}/locations", "ArrayOfPaymentAccountNEWTbl");
            // No locations come back as null rather than as an empty sequence.
            return locations.Length > 0 ? locations : null;
        }

        public Task<string> GetToken(int providerId)
        {
            // GetStringAsync throws HttpRequestException on a non-success status, so a failure
            // reaches the caller as an exception.
            return _http.GetStringAsync($"token?providerId={providerId}");
        }

        public void SaveSubAccount(ArrayOfSubAccountInfoSubAccountInfo subAccount, ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl location)
        {
            SubAccount = subAccount;
            MerchantLocation = location;
            SavedSubAccount?.Invoke();
        }

        public void NewPayment()
        {
            MakeNewPayment?.Invoke();
        }

        public void ShowHideOverlay(bool show)
        {
            Overlay = show;
            OverlayChanged?.Invoke();
        }

        public async Task<string> DisplayMode()
        {
            return await _js.InvokeAsync<string>("displayMode");
        }

        private async Task<T[]> GetList<T>(string url, string root)
        {
            // The root name is passed in and each item's element name comes from T's XmlType, so
            // <ArrayOfSubAccountInfo> holding one <SubAccountInfo> yields a one-item array; a
            // different root element makes Deserialize throw InvalidOperationException.
            return (T[])new XmlSerializer(typeof(T[]), new XmlRootAttribute(root)).Deserialize(new StringReader(await _http.GetStringAsync(url)))!;
        }
    }
}

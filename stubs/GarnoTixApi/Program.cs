// Stand-in for the GarnoTix back end and the AnyGateway payment page, which can't be had here.
// It answers GarnoTixService's calls in the back end's XML from the users, sub-accounts and merchant locations in data.xml.
using System.Net;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCors();
var app = builder.Build();
app.UseCors(cors => cors.AllowAnyOrigin().AllowAnyHeader());
var data = XElement.Load(Path.Combine(app.Environment.ContentRootPath, "data.xml"));

app.MapPost("/login", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var user = data.Elements("User").FirstOrDefault(u => (string?)u.Attribute("Name") == form["username"] && (string?)u.Attribute("Password") == form["password"]);
    return user == null ? Results.Unauthorized() : Xml(new XElement("Credentials", user.Elements()));
});
app.MapGet("/billers/{billerId}/subaccounts", (string billerId) =>
    Xml(new XElement("ArrayOfSubAccountInfo", data.Elements("SubAccountInfo").Where(s => (string?)s.Attribute("BillerID") == billerId))));
app.MapGet("/providers/{providerId}/locations", (string providerId) =>
    Xml(new XElement("ArrayOfPaymentAccountNEWTbl", data.Elements("PaymentAccountNEWTbl").Where(l => (string?)l.Attribute("ProviderID") == providerId))));
app.MapGet("/token", () => Guid.NewGuid().ToString("N"));
app.MapGet("/payment/", (HttpRequest request) => Results.Content(
    "<html><body><h1>AnyGateway payment page (stand-in)</h1><dl>"
    + string.Concat(request.Query.Select(q => $"<dt>{WebUtility.HtmlEncode(q.Key)}</dt><dd>{WebUtility.HtmlEncode(q.Value)}</dd>"))
    + "</dl></body></html>", "text/html"));

app.Run();

static IResult Xml(XElement xml) => Results.Content(xml.ToString(), "application/xml");

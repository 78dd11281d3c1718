/*
 * Starts the WebAssembly app: App mounts in #app, and scoped services, which here live as long as
 * the app, give every page the same HttpClient and GarnoTixService state.
 */
using GarnoTix;
using GarnoTix.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddMudServices();
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.Configuration["GarnoTixApiUrl"]!) });
builder.Services.AddScoped<GarnoTixService>();

await builder.Build().RunAsync();

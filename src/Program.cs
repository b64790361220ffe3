/*
 * Sets up a Blazor app with interactive server rendering, rooted at App. It reads localization
 * resources from the Resources folder, adds the services from AddBlazorModal, and registers
 * SpinnerService per circuit.
 */
using CyteNix.Extensions;
using CyteNix.Pages;
using CyteNix.Services;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddLocalization(options => options.ResourcesPath = "Resources");
builder.Services.AddBlazorModal();
builder.Services.AddScoped<SpinnerService>();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();

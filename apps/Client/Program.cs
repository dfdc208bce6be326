using System.IO;
using Garmerio.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

// StateService.CreateAssetCache writes wwwroot/_asset-cache at run time; the web root has to exist
// when the host starts, or the static-file provider serves nothing from it.
Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot"));

var builder = WebApplication.CreateBuilder(args);

// The library's and the framework's static web assets (_content/..., _framework/blazor.server.js)
// are served from the build output in every environment, not only in Development.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.Services.AddGarmerio();

var app = builder.Build();

app.UseStaticFiles();
app.UseRouting();

app.MapStaticAssets();
app.MapBlazorHub();
app.MapFallbackToPage("/_Host");

app.Run();

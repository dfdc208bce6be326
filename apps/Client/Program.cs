using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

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

// The files of an external (SCORM) course come from the API, under this site's own address: the course in
// its frame reaches the SCORM API of the page that shows it only from the same origin.
var api = new HttpClient();
app.MapGet("/external/{**path}", async (HttpContext http, string path) =>
{
    var address = app.Configuration["ApiPrefix"].TrimEnd('/') + "/external/" + string.Join("/", path.Split('/').Select(Uri.EscapeDataString));
    using var reply = await api.GetAsync(address);
    var answer = JsonConvert.DeserializeObject<APIResponse>(await reply.Content.ReadAsStringAsync(), DataService.ResponseSettings);
    if (answer?.Result is not Media file)
    {
        http.Response.StatusCode = StatusCodes.Status404NotFound;
        return;
    }
    http.Response.ContentType = new FileExtensionContentTypeProvider().TryGetContentType(file.Filename, out var type) ? type : "application/octet-stream";
    await http.Response.Body.WriteAsync(file.FileData);
});

app.MapFallbackToPage("/_Host");

app.Run();

using System;
using System.Linq;
using System.Net.Http;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;

var app = ServiceRegistration.CreateHostBuilder(args).Build();
app.MapGarmerioHost();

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

app.Run();

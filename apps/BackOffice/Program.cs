/*
 * Builds the shared host, applies its endpoint mapping and runs it.
 */
using Garmerio.Services;

var app = ServiceRegistration.CreateHostBuilder(args).Build();
app.MapGarmerioHost();
app.Run();

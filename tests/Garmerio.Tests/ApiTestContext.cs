/*
 * Gives every test class a bUnit context whose services are the library's own registration, wired
 * to a freshly built API running on an in-memory test server. The constructor starts the API and
 * registers configuration, the library's services and the server's HttpClient, in that order.
 * Tests reach the services through the State, Data and Routes properties, and the sign-in helpers
 * put a session in place first. Dispose stops the API after bUnit's own cleanup. Tests in this
 * assembly run one at a time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bunit;
using ApiServer;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Garmerio.Tests
{
    /// <summary>
    /// A bUnit context with the library's own registration, talking to a fresh API stand-in in
    /// process (its data file as shipped).
    /// </summary>
    public abstract class ApiTestContext : BunitContext
    {
        protected const string Prefix = "http://localhost/api/";
        protected readonly WebApplication Api;

        protected ApiTestContext()
        {
            // In loose mode, JS calls that were not set up return defaults instead of throwing.
            // Components can then call their chart and video helpers, and tests inspect
            // JSInterop.Invocations.
            JSInterop.Mode = JSRuntimeMode.Loose;
            // UseTestServer hosts the API in memory. The API is built anew per test instance, so
            // each test starts from the seeded data.
            Api = ApiServerApp.Build(new string[0], builder => builder.WebHost.UseTestServer());
            // Started synchronously because a constructor cannot await.
            Api.StartAsync().GetAwaiter().GetResult();
            Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { { "ApiPrefix", Prefix }, { "ClientPrefix", "http://localhost:5000/" } }).Build());
            Services.AddGarmerio();
            // Registered after AddGarmerio, so resolving a single HttpClient returns this
            // in-memory client, since the last registration wins.
            Services.AddScoped(_ => Api.GetTestClient());
        }

        protected IStateService State => Services.GetRequiredService<IStateService>();
        protected IDataService Data => Services.GetRequiredService<IDataService>();
        protected IAPIRouteService Routes => Services.GetRequiredService<IAPIRouteService>();

        /// <summary>Signs in through auth/authenticate and keeps the sign-in, as the sign-in screens do.</summary>
        protected async Task SignIn(string username, string password)
        {
            // The result is cast directly to AuthResult<UserBase>, so a failed sign-in surfaces as
            // an exception here or at the next line.
            var auth = (AuthResult<UserBase>)(await Data.GetAsync(Routes.AuthenticateUrl(), new Dictionary<string, object> { { "username", username }, { "password", password } })).Result;
            // Stores the user and token in the state service, which later requests use.
            await State.SetSignedIn(auth.User, auth.AccessToken);
        }

        /// <summary>Creates the super user, as setup does, and signs in as them.</summary>
        protected async Task SignInAsAdministrator()
        {
            // The create call's status is not checked; if it did not take, the SignIn that follows
            // is the step that fails.
            await Data.PostAsync(Routes.CreateSuperUserUrl(), new Garmerio.API.Models.User.User { Username = "adaadmin", Email = "ada@example.com", FirstName = "Ada", LastName = "Admin", Password = "Secret12!" });
            await SignIn("adaadmin", "Secret12!");
        }

        protected override void Dispose(bool disposing)
        {
            // bUnit's context is disposed first, and the API only after it.
            base.Dispose(disposing);
            if (disposing) Api.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}

/*
 * bUnit tests for the account pages: setup, signup, profile, email change, password reset and
 * username request. Each test renders a component and types into its CsTextbox inputs, by position
 * or by label. It clicks a button, then waits for text in the markup, a change of the navigation
 * URI or a change in State. Outcomes are checked again through the API with Data and Routes.
 * Mailed codes are read back with Mailbox.LastCode, and the mailbox is opened in the constructor.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Bunit;
using Garmerio.API.Models.User;
using Garmerio.Components.Authentication;
using Garmerio.Components.Backoffice;
using Garmerio.Components.FormInput;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garmerio.Tests
{
    public class AccountTests : ApiTestContext
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the mailbox is opened again before every
        /// test.
        /// </summary>
        public AccountTests() { Mailbox.Open(); }

        /// <summary>
        /// The current URI of the test's NavigationManager. Tests check a navigation with EndsWith
        /// because the URI is absolute.
        /// </summary>
        private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

        /// <summary>
        /// Fills textboxes by render order: values[i] goes to the i-th CsTextbox. A null skips that
        /// box and keeps its value, and boxes past the end of values are left alone. For example,
        /// Type(cut, null, null, "adaadmin") changes only the third box. More values than boxes
        /// would index past the list.
        /// </summary>
        private static async Task Type(IRenderedComponent<IComponent> cut, params string[] values)
        {
            var boxes = cut.FindComponents<CsTextbox>();
            for (int i = 0; i < values.Length; i++)
            {
                var box = boxes[i].Instance;
                // SetValue runs through the renderer's dispatcher, and it is awaited before i
                // moves on, so the lambda sees the current i.
                if (values[i] != null) await cut.InvokeAsync(() => box.SetValue(values[i]));
            }
        }

        /// <summary>
        /// Single throws unless exactly one textbox has this label, so labels used here must be
        /// unique on the page.
        /// </summary>
        private static async Task Fill(IRenderedComponent<IComponent> cut, string label, string value)
        {
            var box = cut.FindComponents<CsTextbox>().Single(b => b.Instance.Label == label).Instance;
            await cut.InvokeAsync(() => box.SetValue(value));
        }

        [Fact]
        public async Task SetupCreatesTheSuperUserAndSignsIn()
        {
            var cut = Render<CsSetup>();
            cut.WaitForElement("#setup-button");
            // The six values fill the boxes in order: names, username, email, then the password
            // twice.
            await Type(cut, "Ada", "Admin", "adaadmin", "ada@example.com", "Secret12!", "Secret12!");
            cut.Find("#setup-button").Click();
            cut.WaitForAssertion(() => Assert.EndsWith("/dashboard", Uri));
            Assert.True(State.IsAdministrator);
            // The API reporting 200 shows a super user now exists. The failing setup test expects
            // 404.
            Assert.Equal(200, (await Data.GetAsync(Routes.HasSuperUserUrl())).Status.Code);
        }

        [Fact]
        public async Task SetupIsLeftWhenASuperUserExists()
        {
            // Creating the super user through the API first means CsSetup finds one and leaves the
            // page.
            await Data.PostAsync(Routes.CreateSuperUserUrl(), new Garmerio.API.Models.User.User { Username = "adaadmin", Email = "ada@example.com", FirstName = "Ada", LastName = "Admin", Password = "Secret12!" });
            var cut = Render<CsSetup>();
            var history = Services.GetRequiredService<Bunit.TestDoubles.BunitNavigationManager>().History;
            // The redirect happens asynchronously. This polls the recorded history up to 50 times,
            // 50 ms apart, about 2.5 s in all, before requiring exactly one navigation, to "/".
            for (int i = 0; i < 50 && history.Count == 0; i++) await Task.Delay(50);
            Assert.Equal("/", history.Single().Uri);
            Assert.Empty(cut.FindAll("#setup-button"));
        }

        [Fact]
        public async Task SetupStopsAtTheFirstInvalidField()
        {
            var cut = Render<CsSetup>();
            cut.WaitForElement("#setup-button");
            // Two faults at once: a three-letter username and passwords that differ. Only the
            // username message is expected first.
            await Type(cut, "Ada", "Admin", "ada", "ada@example.com", "Secret12!", "Secret13!");
            cut.Find("#setup-button").Click();
            cut.WaitForAssertion(() => Assert.Contains("Must be at least 5 characters", cut.Markup));
            // Only the third box, the username, is corrected. The password mismatch is then the
            // next error reported.
            await Type(cut, null, null, "adaadmin");
            cut.Find("#setup-button").Click();
            cut.WaitForAssertion(() => Assert.Contains("Passwords do not match", cut.Markup));
            // 404 confirms that neither invalid attempt created a super user.
            Assert.Equal(404, (await Data.GetAsync(Routes.HasSuperUserUrl())).Status.Code);
        }

        [Fact]
        public async Task SignupWithTheMailedCodeSignsTheMemberIn()
        {
            var cut = Render<CsCompleteSignup>(p => p.Add(x => x.Email, "sam.okafor@example.com"));
            // "000000" serves as a wrong code. The attempt must be rejected and leave the member
            // signed out.
            await Type(cut, "000000", "samokafor", "Sam", "Okafor", "Welcome1!", "Welcome1!");
            cut.Find("#signup-button").Click();
            cut.WaitForAssertion(() => Assert.Contains("not valid", cut.Markup));
            Assert.False(State.IsAuthenticated);

            // Only the first box, the code, is replaced. The other fields keep what was typed
            // before.
            await Type(cut, "482913");
            cut.Find("#signup-button").Click();
            cut.WaitForAssertion(() => Assert.True(State.IsAuthenticated));
            Assert.Equal("samokafor", State.CurrentUser.Username);
        }

        [Fact]
        public async Task ProfileSavesNamesAndChecksPasswordAndUsername()
        {
            // An account named adaadmin is created so that changing alex's username to it
            // collides.
            await Data.PostAsync(Routes.CreateSuperUserUrl(), new Garmerio.API.Models.User.User { Username = "adaadmin", Email = "ada@example.com", FirstName = "Ada", LastName = "Admin", Password = "Secret12!" });
            await SignIn("alex", "Learn2024!");
            var cut = Render<CsProfile>();
            cut.WaitForElement("#signup-button");
            // The first box holds the first name, as the FirstName check below confirms.
            await Type(cut, "Alexandra");
            cut.Find("#signup-button").Click();
            cut.WaitForAssertion(() => Assert.Contains("Profile updated!", cut.Markup));
            // The user saved on the server is read back through the token check and cast to
            // UserBase.
            Assert.Equal("Alexandra", ((UserBase)(await Data.GetAsync(Routes.ValidateTokenUrl())).Result).FirstName);

            await Fill(cut, "New Username", "adaadmin");
            cut.Find("#change-username-button").Click();
            cut.WaitForAssertion(() => Assert.Contains("That username is already in use", cut.Markup));

            // A wrong current password comes first. Then only Current Password is corrected, and
            // the new-password boxes keep their values.
            await Fill(cut, "Current Password", "Wrong1!xx");
            await Fill(cut, "New Password", "Another2@");
            await Fill(cut, "Just In Case...", "Another2@");
            cut.Find("#change-password-button").Click();
            cut.WaitForAssertion(() => Assert.Contains("Could not verify current password", cut.Markup));
            await Fill(cut, "Current Password", "Learn2024!");
            cut.Find("#change-password-button").Click();
            cut.WaitForAssertion(() => Assert.Contains("Password changed!", cut.Markup));
            // Signing in with the new password returns 200, which shows the change was stored.
            Assert.Equal(200, (await Data.GetAsync(Routes.AuthenticateUrl(), new Dictionary<string, object> { { "username", "alex" }, { "password", "Another2@" } })).Status.Code);
        }

        [Fact]
        public async Task ASavedAvatarIsNotUploadedAgain()
        {
            // Replaces the file reader with a fake that returns one four-byte file named me.png.
            // It is registered before Render so the cropper receives it.
            Services.AddScoped<Tewr.Blazor.FileReader.IFileReaderService>(_ => new EditorTestContext.OneFileReader("me.png", new byte[] { 137, 80, 78, 71 }));
            await SignIn("alex", "Learn2024!");
            var cut = Render<CsProfile>();
            cut.WaitForElement("#signup-button");
            var avatar = cut.FindComponent<CsImageCropper>().Instance;
            await cut.InvokeAsync(() => avatar.OnInputChange(null));
            await cut.InvokeAsync(() => avatar.SaveCropInfo(new Garmerio.Models.SfImageCrop { NaturalCropMaskWidth = 4, NaturalCropMaskHeight = 4 }));
            cut.Find("#signup-button").Click();
            // Waits until the first save has stored an avatar URL.
            cut.WaitForAssertion(() => Assert.NotNull(State.CurrentUser.Avatar.Entity?.Url));
            string stored = State.CurrentUser.Avatar.Entity.Url;

            await Fill(cut, "Location", "Leeds");
            cut.Find("#signup-button").Click();
            UserBase saved;
            // Polls up to 100 times, 100 ms apart, until the second save (Location "Leeds") shows
            // on the server. An unchanged URL then shows the avatar was not uploaded again.
            for (int i = 0; (saved = (UserBase)(await Data.GetAsync(Routes.ValidateTokenUrl())).Result).Location != "Leeds" && i < 100; i++) await Task.Delay(100);
            Assert.Equal(stored, saved.Avatar.Entity.Url);
        }

        [Fact]
        public async Task EmailChangeIsConfirmedWithTheMailedCode()
        {
            await SignIn("alex", "Learn2024!");
            var profile = Render<CsProfile>();
            profile.WaitForElement("#signup-button");
            await Fill(profile, "New Email", "sam.okafor@example.com");
            // The button has no id, so it is found by its text. Single requires exactly one match.
            profile.FindAll("button").Single(b => b.TextContent.Contains("Use New Email Address")).Click();
            profile.WaitForAssertion(() => Assert.Contains("That email address is already in use", profile.Markup));
            await Fill(profile, "New Email", "alex.new@example.com");
            profile.FindAll("button").Single(b => b.TextContent.Contains("Use New Email Address")).Click();
            profile.WaitForAssertion(() => Assert.EndsWith("/profile/email", Uri));

            // bUnit only records a navigation, so the confirmation page is rendered directly.
            var confirm = Render<CsProfileChangeEmail>();
            await Type(confirm, "000000");
            confirm.Find("#changeemail-button").Click();
            confirm.WaitForAssertion(() => Assert.Contains("not valid", confirm.Markup));
            // The code mailed to the new address under this subject.
            await Type(confirm, Mailbox.LastCode("alex.new@example.com", "Confirm your new email address"));
            confirm.Find("#changeemail-button").Click();
            confirm.WaitForAssertion(() => Assert.EndsWith("/profile", Uri));
            Assert.Equal("alex.new@example.com", ((UserBase)(await Data.GetAsync(Routes.ValidateTokenUrl())).Result).Email);
        }

        [Fact]
        public async Task ForgottenPasswordIsResetWithTheMailedCode()
        {
            var request = Render<CsPasswordReset>(p => p.Add(x => x.UserType, typeof(Member)));
            await Type(request, "nobody@example.com");
            // Find takes the first button in the markup.
            request.Find("button").Click();
            request.WaitForAssertion(() => Assert.Contains("That email is not associated with any users", request.Markup));
            await Type(request, "alex.rivera@example.com");
            request.Find("button").Click();
            request.WaitForAssertion(() => Assert.EndsWith("/password/reset", Uri));

            var reset = Render<CsSubmitPasswordReset>(p => p.Add(x => x.UserType, typeof(Member)));
            // The three boxes take the mailed code, the new password and its confirmation.
            await Type(reset, Mailbox.LastCode("alex.rivera@example.com", "Reset your password"), "Fresh3#pass", "Fresh3#pass");
            reset.Find("button").Click();
            reset.WaitForAssertion(() => Assert.Contains("Your password has been changed!", reset.Markup));
            Assert.Equal(200, (await Data.GetAsync(Routes.AuthenticateUrl(), new Dictionary<string, object> { { "username", "alex" }, { "password", "Fresh3#pass" } })).Status.Code);
        }

        [Fact]
        public async Task AWrongResetCodeCanBeCorrected()
        {
            var request = Render<CsPasswordReset>(p => p.Add(x => x.UserType, typeof(Member)));
            await Type(request, "alex.rivera@example.com");
            request.Find("button").Click();
            request.WaitForAssertion(() => Assert.EndsWith("/password/reset", Uri));

            var reset = Render<CsSubmitPasswordReset>(p => p.Add(x => x.UserType, typeof(Member)));
            // A wrong code is entered first, then corrected below by replacing only the first box.
            await Type(reset, "000000", "Fresh3#pass", "Fresh3#pass");
            reset.Find("button").Click();
            reset.WaitForAssertion(() => Assert.Contains("That code is not valid", reset.Markup));
            await Type(reset, Mailbox.LastCode("alex.rivera@example.com", "Reset your password"));
            reset.Find("button").Click();
            reset.WaitForAssertion(() => Assert.Contains("Your password has been changed!", reset.Markup));
        }

        [Fact]
        public async Task ForgottenUsernameIsMailedToAKnownAddress()
        {
            var cut = Render<CsRequestUsername>(p => p.Add(x => x.UserType, typeof(Member)));
            // Clicking with the box still empty must show the required-field message.
            cut.Find("button").Click();
            cut.WaitForAssertion(() => Assert.Contains("Email is required", cut.Markup));
            await Type(cut, "nobody@example.com");
            cut.Find("button").Click();
            cut.WaitForAssertion(() => Assert.Contains("That email is not associated with any users", cut.Markup));
            await Type(cut, "alex.rivera@example.com");
            cut.Find("button").Click();
            cut.WaitForAssertion(() => Assert.Contains("Your username has been emailed to you.", cut.Markup));
        }
    }
}

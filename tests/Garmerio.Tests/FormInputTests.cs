/*
 * Tests for the form input components rendered with bUnit. The text box tests set parameters and a
 * Value, call Validate on the renderer's dispatcher, and check both the returned flag and the
 * message that appears in the rendered markup. The list box tests drive free text the same way.
 * The change tests check that an equal list selection raises no ValueChanged, and that picking a
 * calendar day keeps the chosen time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Garmerio.Components.FormInput;
using Xunit;

namespace Garmerio.Tests
{
    public class CsTextboxValidationTests : BunitContext
    {
        /// <summary>
        /// Loose mode makes JavaScript calls the components make return defaults instead of failing
        /// the test.
        /// </summary>
        public CsTextboxValidationTests() { JSInterop.Mode = JSRuntimeMode.Loose; }

        /// <summary>
        /// Value is added after the caller's parameters, so the tested value is what gets rendered;
        /// options, when given, go to the Validate overload that takes them.
        /// </summary>
        private async Task<(bool Valid, string Markup)> Validate(string value, System.Action<ComponentParameterCollectionBuilder<CsTextbox>> parameters, CsTextbox.CsTextboxOptions options = null)
        {
            var cut = Render<CsTextbox>(p => { parameters(p); p.Add(x => x.Value, value); });
            // Running Validate through InvokeAsync lets its state changes re-render, so the Markup
            // read afterwards holds the messages.
            var valid = await cut.InvokeAsync(() => options == null ? cut.Instance.Validate() : cut.Instance.Validate(options));
            return (valid, cut.Markup);
        }

        [Fact]
        public async Task EmptyRequiredFieldShowsOnlyTheRequiredText()
        {
            // MinLength is set to 3 with an empty value, and "at least" must be absent, so the
            // required message replaces any length message.
            var result = await Validate("", p => p.Add(x => x.Required, true).Add(x => x.RequiredText, "Name is required").Add(x => x.MinLength, "3"));
            Assert.False(result.Valid);
            Assert.Contains("Name is required", result.Markup);
            Assert.DoesNotContain("at least", result.Markup);
        }

        [Theory]
        [InlineData("ab", "Must be at least 3 characters")]
        [InlineData("abcdefg", "Must be fewer than 5 characters")]
        public async Task LengthOutsideTheLimitsIsInvalid(string value, string message)
        {
            // With limits 3 and 5, "ab" (2 characters) fails the minimum and "abcdefg" (7) fails
            // the maximum, each with its own text.
            var result = await Validate(value, p => p.Add(x => x.MinLength, "3").Add(x => x.MaxLength, "5"));
            Assert.False(result.Valid);
            Assert.Contains(message, result.Markup);
        }

        [Fact]
        public async Task PatternDecidesValidity()
        {
            // The pattern takes exactly six digits, so "12a456" fails on the letter while "123456"
            // passes.
            System.Action<ComponentParameterCollectionBuilder<CsTextbox>> code = p => p.Add(x => x.ValidationPattern, "^[0-9]{6,6}$").Add(x => x.ValidationText, "Must be 6 numbers");
            Assert.False((await Validate("12a456", code)).Valid);
            Assert.True((await Validate("123456", code)).Valid);
        }

        [Fact]
        public async Task ALengthErrorStandsWhenThePatternMatches()
        {
            // "ab" matches ^[a-z]+$ yet is shorter than 3, so a matching pattern does not clear
            // the length error.
            var result = await Validate("ab", p => p.Add(x => x.MinLength, "3").Add(x => x.ValidationPattern, "^[a-z]+$"));
            Assert.False(result.Valid);
            Assert.Contains("Must be at least 3 characters", result.Markup);
        }

        [Fact]
        public async Task EmailTypeChecksTheAddressFormat()
        {
            var result = await Validate("not-an-email", p => p.Add(x => x.InputType, "email"));
            Assert.False(result.Valid);
            Assert.Contains("Invalid email address format", result.Markup);
        }

        [Fact]
        public async Task MustMatchComparesExactly()
        {
            var options = new CsTextbox.CsTextboxOptions { MustMatchValue = "Secret1!", MustMatchText = "Passwords must match" };
            // "secret1!" differs from "Secret1!" only in case and still fails, so the match is
            // case-sensitive.
            var mismatch = await Validate("secret1!", p => { }, options);
            Assert.False(mismatch.Valid);
            Assert.Contains("Passwords must match", mismatch.Markup);
            Assert.True((await Validate("Secret1!", p => { }, options)).Valid);
        }
    }

    public class CsListboxValidationTests : BunitContext
    {
        public CsListboxValidationTests() { JSInterop.Mode = JSRuntimeMode.Loose; }

        [Fact]
        public async Task ARequiredListboxClearedToEmptyTextIsInvalid()
        {
            var cut = Render<CsListbox>(p => p.Add(x => x.Required, true).Add(x => x.RequiredText, "Pick one").Add(x => x.AllowFreeText, true));
            // Free text is set and then cleared, so the empty value comes from an edit rather than
            // the initial state.
            await cut.InvokeAsync(() => cut.Instance.FreeTextValue = "Night shift");
            await cut.InvokeAsync(() => cut.Instance.FreeTextValue = "");
            Assert.False(await cut.InvokeAsync(() => cut.Instance.Validate()));
            Assert.Contains("Pick one", cut.Markup);
        }

        [Fact]
        public async Task FreeTextANumberListboxCannotTakeIsInvalid()
        {
            var cut = Render<CsListbox>(p => p.Add(x => x.OptionType, typeof(int)).Add(x => x.AllowFreeText, true));
            // "twelve" cannot be read as an int for an int-typed listbox.
            await cut.InvokeAsync(() => cut.Instance.FreeTextValue = "twelve");
            Assert.False(await cut.InvokeAsync(() => cut.Instance.Validate()));
            Assert.Contains("Not a valid value", cut.Markup);
        }
    }

    public class CsFormInputChangeTests : ApiTestContext
    {
        [Fact]
        public void AListSelectionPassedBackUnchangedRaisesNoChange()
        {
            var changes = 0;
            var radios = new Dictionary<string, object> { { "One", 1 }, { "Two", 2 } };
            var cut = Render<CsListInput>(p => p.Add(x => x.Radios, radios).Add(x => x.Value, new object[] { 2 }).Add(x => x.ValueChanged, (object v) => changes++));
            var before = changes;
            // A new array holding the same 2 is passed in, and the change count must not rise.
            cut.Render(p => p.Add(x => x.Value, new object[] { 2 }));
            Assert.Equal(before, changes);
        }

        [Fact]
        public void ClickingADayKeepsTheChosenTimeUnderADayFirstCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // en-GB reads dates day first; the culture is per thread, so it is restored in
            // finally.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                DateTime? received = null;
                // The value is given in UTC for 15:15 local on 3 January.
                var cut = Render<CsDatePicker>(p => p.Add(x => x.ShowTimePicker, true).Add(x => x.Value, new DateTime(2024, 1, 3, 15, 15, 0, DateTimeKind.Local).ToUniversalTime()).Add(x => x.ValueChanged, (DateTime? v) => received = v));
                cut.Find("input[type=text]").Focus();
                // Cells marked dim are skipped, so the "10" clicked belongs to the month on show.
                cut.FindAll("[cs-calendar] td").First(td => td.TextContent == "10" && !td.ClassList.Contains("dim")).Click();
                // Converted back to local, the result should be 10 January at 15:15, with the day
                // changed and the time unchanged.
                Assert.Equal(new DateTime(2024, 1, 10, 15, 15, 0), received.Value.ToLocalTime());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}

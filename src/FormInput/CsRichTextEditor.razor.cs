/*
 * Provides a form field that edits HTML in a contenteditable div, with the browser-side work done
 * by JavaScript functions under CsRichTextEditor and JsHelpers, called through IJSRuntime. Markup
 * holds the current HTML; most toolbar buttons run a JS command on the div and then, like keyup
 * and blur, read it back through GetContent, which stores it in Markup, raises MarkupChanged,
 * ChangeEvent and OnChange, and shows or hides the placeholder. With ClickToEdit the field first
 * renders Markup read-only; RenderEditor sets editing, and the next OnAfterRenderAsync loads
 * Markup into the div and sets editorReady, which SetValue and SetFocus check before touching the
 * div. The link and table panels save the editor selection when they open and restore it before
 * inserting, because typing in their textboxes moves focus out of the editor. Validate checks
 * Required against ValueIsEmpty and marks the wrapper invalid.
 */
namespace Garmerio.Components.FormInput
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Garmerio.Components.UI;
    using Halide;

    public class CsRichTextEditor : CsFormControl
    {
		/// <summary>
		/// Each instance gets its own id. The contenteditable div uses it as its id, the
		/// placeholder div uses it plus "placeholder", and setHtml and setFocusById find the div by
		/// it, while the other JS calls take editorDiv instead.
		/// </summary>
		private Guid controlId = Guid.NewGuid();

        [Inject] protected IJSRuntime JS { get; set; }

        /// <summary>
        /// Shown as the validation message when Validate finds a Required field empty.
        /// </summary>
        [Parameter] public string RequiredText { get; set; } = "";
        /// <summary>
        /// The HTML being edited. GetContent overwrites it with the div's content on every keyup,
        /// blur and most toolbar actions, and Value reads and writes this same string.
        /// </summary>
        [Parameter] public string Markup { get; set; } = "";
        [Parameter] public bool Required { get; set; } = false;
        [Parameter] public bool NoFrame { get; set; }
        /// <summary>
        /// Optional; BuildEditor turns it into the --toolbar-scale custom property on the toolbar,
        /// and leaves the style empty when it is null.
        /// </summary>
        [Parameter] public double? ToolbarScale { get; set; }
        [Parameter] public bool SimpleMode { get; set; }
        [Parameter] public bool TableMode { get; set; }
        [Parameter] public bool ClickToEdit { get; set; }
        // CsContentProperties passes this to every field control. The editor accepts it so the
        // render does not fail on an unknown parameter, but does not use it.
        [Parameter] public bool ShowUnpublished { get; set; }
        /// <summary>
        /// Both callbacks receive the Markup string whenever GetContent, SetValue, AddLoremIpsum or
        /// AddTag notifies listeners; MarkupChanged is the one that lets a parent bind Markup
        /// two-way.
        /// </summary>
        [Parameter] public EventCallback<string> ChangeEvent { get; set; }
        [Parameter] public EventCallback<string> MarkupChanged { get; set; }

        /// <summary>
        /// Captured when BuildEditor renders the contenteditable div, so it stays default while a
        /// ClickToEdit editor is read-only; SetValue and SetFocus check editorReady before using
        /// the div.
        /// </summary>
        private ElementReference editorDiv;

        /// <summary>
        /// The panel components are captured by AddPanelTextbox and AddPanelCheckbox only once
        /// their panel renders: the link ones outside SimpleMode, the table ones only in TableMode.
        /// The handlers that use them are reached only from buttons rendered under the same
        /// conditions.
        /// </summary>
        private CsTextbox addLinkTextbox;
        private CsTextbox addLinkTooltipTextbox;
        private CsCheckbox addLinkCheckbox;

        private CsTextbox tableColumnsTextbox;
        private CsTextbox tableRowsTextbox;
        private CsCheckbox useHeaderRowCheckbox;

        /// <summary>
        /// Rendered in the cs-validation-message span of both the editor and the read-only view;
        /// set by Validate and cleared by ResetState.
        /// </summary>
        private string ErrorMessage = "";
        /// <summary>
        /// Spread onto the outer cs-richtext element. Validate adds "invalid" only after ResetState
        /// has cleared the dictionary, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

        private bool Initialized { get; set; }

        /// <summary>
        /// False while a ClickToEdit editor still shows its markup read-only. It is set by
        /// RenderEditor, or in OnParametersSetAsync when ClickToEdit is off, and never cleared, so
        /// an editor that has been shown stays in place.
        /// </summary>
        private bool editing;

        /// <summary>
        /// True once OnAfterRenderAsync has set up the editor DOM from Markup. JS calls that need
        /// the editor on the page check it first.
        /// </summary>
        private bool editorReady;

        /// <summary>
        /// Result of the last Validate; ResetState puts it back to true.
        /// </summary>
        public bool Valid { get; set; } = true;

        /// <summary>
        /// An alias for Markup, so the HTML can be passed under either parameter name.
        /// </summary>
        [Parameter]
        public string Value 
        {
            get =>
                this.Markup;

            set =>
                this.Markup = value;
        }

        /// <summary>
        /// Drives the "hidden" class on the editor's placeholder div: false while the content
        /// counts as empty by ValueIsEmpty, true otherwise. It is set during setup and after each
        /// GetContent, AddLoremIpsum and AddTag.
        /// </summary>
        public bool HidePlaceholder { get; set; }
        
        /// <summary>
        /// Eighteen opening lines; DailyRichtextPlaceholder and RandomRichtextPlaceholder pick one
        /// to show while the editor is empty.
        /// </summary>
        private string[] RichtextPlaceholders = new string[]
        {
            "There was a woman who discovered she had turned into the wrong person...",
            "Once upon a time...",
            "Boy do I have a story to tell...",
            "It all started with a teacup and a biscuit...",
            "I come from Des Moines. Somebody had to...",
            "There once was a boy from Peru...",
            "It was the day my grandmother exploded...",
            "It is a universal truth that a zombie in possession of brains must be in want of more brains...",
            "As a boy, I wanted to be a train...",
            "If this typewriter can’t do it, then it can’t be done...",
            "I write this sitting in the kitchen sink...",
            "Every summer Lin Kong returned to Goose Village to divorce his wife, Shuyu...",
            "It was a bright cold day in April, and the clocks were striking thirteen...",
            "The past is a foreign country; they do things differently there...", 
            "In a hole in the ground there lived a hobbit...",
            "A long time ago, in a galaxy far, far away...",
            "There was a boy called Eustace Clarence Scrubb, and he almost deserved it...",
            "There was no possibility of taking a walk that day..."
        };
        
        /// <summary>
        /// Ten paragraphs of filler text; the "Add Lorem Ipsum" button appends one, picked by
        /// RandomLoremIpsum, as a new paragraph.
        /// </summary>
        private string[] LoremIpsumPlaceholders = new string[]
        {
            "Ut interdum euismod tellus, ac pretium nunc pellentesque et. Vivamus interdum aliquam turpis, vitae finibus quam condimentum vel. Quisque pellentesque purus augue, vitae tristique risus finibus porttitor. Duis interdum finibus mollis. Vivamus elementum dapibus vehicula. Maecenas non mauris quis neque tristique porttitor. Integer ornare congue nisi non semper. Duis nec tellus sit amet lorem dignissim venenatis ac in urna. Praesent id lorem non mauris vulputate molestie quis ac orci. Nam gravida pulvinar malesuada. Curabitur ac dapibus turpis.",
            "Proin egestas sem enim, non congue ante suscipit ac. Vivamus sit amet pellentesque arcu. Pellentesque eget mollis augue, a dignissim arcu. Maecenas est sapien, iaculis id dui sed, fringilla vestibulum felis. Nam non leo ac ex sollicitudin suscipit eu at nibh. Vestibulum ultrices neque vitae volutpat convallis. Nulla dictum ante sed mi iaculis, sed aliquet turpis efficitur. Vivamus risus tellus, gravida ut magna sed, auctor accumsan justo.",
            "Nam ac facilisis libero. Curabitur consequat tortor lorem, condimentum mattis ex dapibus lobortis. In at ultricies ex. Donec sed enim vel nibh congue rhoncus nec vitae quam. Aliquam a est ultricies, semper libero sit amet, efficitur nisl. Suspendisse ornare, diam et scelerisque accumsan, magna neque interdum neque, sollicitudin finibus nibh sem nec lacus. Nam eget nunc lectus. Sed volutpat volutpat quam. Nulla eu augue vitae elit efficitur fermentum nec tempus odio.",
            "Aenean ac elit sem. Phasellus at pulvinar felis. Donec vitae vestibulum orci. Nullam ullamcorper est ac orci ultrices tincidunt. Donec mollis, massa sit amet maximus porta, erat dui accumsan ex, vel malesuada nisl nunc in ante. Aenean orci odio, mollis a fermentum eu, interdum at ligula. Donec tortor odio, laoreet vitae sem at, consectetur auctor metus. Integer mattis tellus id magna dignissim, nec mollis sem viverra. Donec sit amet nisl quis dui laoreet faucibus quis nec nisl. Curabitur ac nibh aliquam, vulputate quam luctus, lacinia arcu. Fusce ut tortor convallis, aliquet diam ut, volutpat orci. Cras venenatis efficitur ullamcorper.",
            "Suspendisse in lacus nec metus posuere dignissim nec sed ex. Vestibulum ante ipsum primis in faucibus orci luctus et ultrices posuere cubilia curae; Sed a lorem sem. Sed convallis turpis id odio posuere tempor a vel elit. Nulla ac est quis velit pharetra blandit. Nunc sed ullamcorper ante. Vivamus auctor egestas lorem, quis lobortis dui tincidunt sit amet. Praesent eget pulvinar velit. Donec ornare tempus convallis. Nullam fermentum dictum justo, id consectetur nunc porttitor ut. Nullam lacus lorem, pharetra a tellus eget, consectetur dapibus justo. In eu vulputate nunc. Morbi lobortis est aliquet magna sodales mollis. Pellentesque tempus neque est, eget lobortis ante tempor eget. Cras ac eros in metus ultricies tempor in a est.",
            "Proin et bibendum augue. Quisque vulputate sit amet tellus non dictum. Nam rhoncus elit odio, viverra ullamcorper dui dignissim vitae. Morbi iaculis velit diam, vitae commodo mi laoreet nec. In sed dui et erat tincidunt sagittis vel at eros. Praesent tincidunt ante at nisi efficitur accumsan vel id nisi. Integer ac fringilla sapien, ac varius risus. Cras vulputate, sem et molestie cursus, lorem enim facilisis sem, at fringilla nunc quam a tortor. Morbi et quam maximus, dignissim massa nec, accumsan mauris. Etiam lectus justo, pulvinar ullamcorper vulputate ac, ultrices eu arcu.",
            "Vestibulum ultrices dui enim, quis volutpat elit iaculis luctus. Suspendisse quam lectus, tempor in ex convallis, pulvinar imperdiet elit. Sed pellentesque magna turpis. Nunc egestas elit convallis ex fermentum rhoncus. Vivamus tristique ipsum ut tortor laoreet, vitae rhoncus velit aliquet. Nam posuere ut orci in eleifend. Nam ac arcu erat. Phasellus consectetur luctus purus ut scelerisque.",
            "Etiam bibendum massa vel nunc iaculis, vel imperdiet felis posuere. Sed vitae mollis mauris, ut egestas felis. Fusce nulla diam, efficitur nec justo convallis, volutpat dignissim elit. Curabitur faucibus dui sit amet purus eleifend, eget sagittis turpis tincidunt. Integer ut vehicula tellus. Aliquam auctor suscipit lacus a semper. Etiam elementum sollicitudin vehicula. Aenean eget libero in nisl fringilla lobortis interdum ut sem. Sed tempor quam est, ut commodo orci aliquam tempus. Duis hendrerit nulla vel nulla tristique lobortis. Curabitur volutpat turpis eu lacinia faucibus.",
            "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nulla porttitor leo semper, iaculis leo ac, semper sem. Etiam suscipit lectus tempor ante auctor bibendum. Donec sodales, nisi vel mattis pharetra, metus dui ultrices orci, ac hendrerit mauris justo sed magna. Nunc lobortis leo sed erat pharetra tristique. Duis euismod diam neque. Phasellus lobortis suscipit dui, at efficitur elit. Donec et mi sodales, porttitor ligula eu, ultrices nulla.",
            "Phasellus suscipit ligula vestibulum tortor hendrerit condimentum. Nullam egestas lobortis turpis, eget pharetra risus consequat at. Donec eu tristique mi. Nullam quis lacinia augue, sed molestie leo. Ut a quam aliquam, posuere nibh et, dapibus nisl. Aliquam nec nisi egestas, aliquet orci vel, facilisis dolor. Morbi volutpat risus nec viverra viverra. Interdum et malesuada fames ac ante ipsum primis in faucibus. Aliquam magna massa, pretium et magna vitae, luctus tincidunt lorem. Integer non nunc justo. Proin malesuada, quam et aliquet hendrerit, eros mauris sagittis metus, ut ultricies dolor arcu non urna.",
        };
        
        /// <summary>
        /// Backs addingLink; true while the link panel is open.
        /// </summary>
        private bool _addingLink;
        private bool addingLink
        {
            get =>
                this._addingLink;

            set
            {
                if (this._addingLink != value)
                {
                    this._addingLink = value;

                    // Opening the panel saves the editor selection in JS and closing it clears it,
                    // so AddSelectionHyperlink can restore the selection after focus has moved
                    // into the panel. Both run only on a real change, so setting the same value
                    // twice makes no JS call.
                    if (this._addingLink)
                    {
                        this.JS.InvokeVoidAsync("CsRichTextEditor.saveSelection", this.editorDiv);
                    }
                    else
                    {
                        this.JS.InvokeAsync<string>("CsRichTextEditor.clearSelection", this.editorDiv);
                    }
                }
            }
        }

        private bool _addingTable;
        /// <summary>
        /// Works like addingLink for the table panel: opening saves the selection that
        /// AddSelectionTable restores before inserting, and closing clears it.
        /// </summary>
        private bool addingTable
        {
            get =>
                this._addingTable;

            set
            {
                if (this._addingTable != value)
                {
                    this._addingTable = value;

                    if (this._addingTable)
                    {
                        this.JS.InvokeVoidAsync("CsRichTextEditor.saveSelection", this.editorDiv);
                    }
                    else
                    {
                        this.JS.InvokeAsync<string>("CsRichTextEditor.clearSelection", this.editorDiv);
                    }
                }
            }
        }

        public string DailyRichtextPlaceholder
        {
            get
            {
                // The pick changes once a day and is the same for every editor: the UTC day of the
                // year modulo the 18 entries. Day 40 gives 40 % 18 = 4, the fifth line, and day 58
                // wraps back to that same line.
                int index = DateTime.UtcNow.DayOfYear % this.RichtextPlaceholders.Length;

                return RichtextPlaceholders[index];
            }
        }

        public string RandomRichtextPlaceholder
        {
            get
            {
                // A fresh Random on each read picks any entry, so two reads can differ.
                var random = new Random();

                return RichtextPlaceholders[random.Next(RichtextPlaceholders.Length)];
            }
        }

        private string RandomLoremIpsum
        {
            get
            {
                // Same approach as RandomRichtextPlaceholder, over the ten filler paragraphs.
                var random = new Random();

                return LoremIpsumPlaceholders[random.Next(LoremIpsumPlaceholders.Length)];
            }
        }

        /// <summary>
        /// A ClickToEdit editor that is still read-only has no editable div to focus, so it is
        /// switched into editing instead, as a click on its markup would.
        /// </summary>
        public async Task SetFocus()
        {
            // This branch is also taken by an editor without ClickToEdit before its first
            // OnAfterRenderAsync; RenderEditor then only re-renders, and nothing is focused.
            if (!this.editorReady)
            {
                await this.RenderEditor();

                return;
            }

            // Focuses the contenteditable div, found by its controlId id.
            await this.JS.InvokeVoidAsync("JsHelpers.setFocusById", this.controlId);
        }

        /// <summary>
        /// Switches a ClickToEdit editor from its read-only markup to the editor. The editor DOM is
        /// then set up from Markup in OnAfterRenderAsync, as on a normal first render. On an editor
        /// that is already editing this only re-renders.
        /// </summary>
        public async Task RenderEditor()
        {
            this.editing = true;

            // InvokeAsync runs the re-render on the renderer's dispatcher, so this can be called
            // from outside a Blazor event handler.
            await this.InvokeAsync(this.StateHasChanged);
        }

        /// <summary>
        /// Puts validation back into its passing state: no error text, Valid true and no wrapper
        /// attributes. Called on initialization and at the start of each Validate.
        /// </summary>
        private void ResetState()
        {
            this.WrapperAttributes.Clear();
            this.ErrorMessage = "";
            this.Valid = true;
        }

        public async Task SetValue(string value)
        {
            // A null value is stored as an empty string, so ValueIsEmpty and the JS calls always
            // get a string. Dirty is set even when the new value equals the old one.
            this.Markup = value == null ? string.Empty : value;
            this.Dirty = true;

            if (this.editorReady)
            {
                // Markup is pushed into the editor the same way the first render does, and
                // GetContent then reads it back, notifies listeners and sets the placeholder.
                await this.JS.InvokeVoidAsync("CsRichTextEditor.setHtml", this.controlId, this.Markup);

                await this.GetContent();
            }
            else
            {
                // The editor is not on the page yet (ClickToEdit before the click). It picks up
                // Markup when it is first rendered, so only the listeners and the read-only view
                // are updated here.
                await this.MarkupChanged.InvokeAsync(this.Markup);

                await this.ChangeEvent.InvokeAsync(this.Markup);

                await this.OnChange.InvokeAsync(this);

                // Re-renders the read-only view with the new Markup and placeholder state.
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// Counts as empty: null, whatever IsEmpty reports for Markup, and, after trimming, four
        /// exact shapes the editor leaves behind when cleared: "&lt;br&gt;&lt;p&gt;&lt;/p&gt;",
        /// "&lt;p&gt;&lt;/p&gt;", "&lt;p&gt;&lt;br&gt;&lt;/p&gt;" and "&lt;br&gt;". GetContent,
        /// Validate, setup and the read-only view all use this one test.
        /// </summary>
        public bool ValueIsEmpty()
        {
            return this.Markup == null || this.Markup.IsEmpty() || this.Markup.Trim() == "<br><p></p>" || this.Markup.Trim() == "<p></p>" || this.Markup.Trim() == "<p><br></p>" || this.Markup.Trim() == "<br>";
        }

        /// <summary>
        /// Reads the div's innerHTML through JS and normalizes it without touching Markup or
        /// notifying anyone; GetContent, SuperClean, AddLoremIpsum and AddTag build on it.
        /// </summary>
        private async Task<string> GetContentFromEditor()
        {
            var content = await this.JS.InvokeAsync<string>("CsRichTextEditor.getInnerHtml", this.editorDiv);

            if (content.HasValue())
            {
                // Removes "<!--!-->" comments from the read HTML so they are not stored in Markup.
                content = content.Replace("<!--!-->", string.Empty);
                content = content.Trim();
                // Drops trailing empty paragraphs one per pass, so "<p>a</p><p></p><p></p>"
                // becomes "<p>a</p>". A lone "<p></p>" stops the loop, so this step never leaves
                // an empty string.
                while (content.EndsWith("<p></p>") && content != "<p></p>")
                {
                    content = content.Left(content.Length - "<p></p>".Length);
                }
            }
            else
            {
                // When nothing could be read, the div is cleared and the editor's empty shape
                // "<p><br></p>" is returned instead, which ValueIsEmpty treats as empty.
                await this.JS.InvokeVoidAsync("CsRichTextEditor.clearHtml", this.editorDiv);
                content = "<p><br></p>";
            }

            return content;
        }

        private async Task GetContent()
        {
            var content = await this.GetContentFromEditor();

            // Keyup and blur also run this when nothing was edited, so only a real difference
            // marks the field dirty.
            if (content != this.Markup)
            {
                this.Dirty = true;
            }

            this.Markup = content;

            // This has to be called here to make bindings work
            await this.MarkupChanged.InvokeAsync(this.Markup);

            // ChangeEvent gets the same string; OnChange from the base control gets the editor
            // itself.
            await this.ChangeEvent.InvokeAsync(this.Markup);

            await this.OnChange.InvokeAsync(this);

            // Listeners have already received the content as read. Only after that is an empty
            // result replaced by "<p><br></p>" in both Markup and the div, and the placeholder
            // shown.
            if (this.ValueIsEmpty())
            {
                this.Markup = "<p><br></p>";
                await this.JS.InvokeVoidAsync("CsRichTextEditor.setHtml", this.controlId, this.Markup);
                this.HidePlaceholder = false;
            }
            else
            {
                this.HidePlaceholder = true;
            }
        }

        /// <summary>
        /// Rebuilds the validation state from scratch on each call: ResetState first, then a
        /// Required field whose ValueIsEmpty is true gets Valid false, RequiredText as its message
        /// and an "invalid" attribute on the wrapper. A field that is not Required always passes.
        /// </summary>
        public override async Task<bool> Validate()
        {
            this.ResetState();

            if (this.Required && this.ValueIsEmpty())
            {
                this.Valid = false;
                this.ErrorMessage = this.RequiredText;

                this.WrapperAttributes.Add("invalid", "");
            }

            // Re-renders so the message and wrapper attribute show in either the editing or the
            // read-only view.
            StateHasChanged();

            return await Task.FromResult(this.Valid);
        }

        /// <summary>
        /// Runs a formatting command such as "bold", or "formatBlock" with "h2", on the div's
        /// selection through JS, then reads the result back through GetContent so Markup and
        /// listeners follow.
        /// </summary>
        private async Task FormatSelection(EventArgs args, string format, string value = "")
        {
            await this.JS.InvokeAsync<string>("CsRichTextEditor.formatSelection", this.editorDiv, format, value);

            await this.GetContent();
        }

        /// <summary>
        /// Reads the current HTML and passes it to Strings.CleanRteContent along with a
        /// pipe-separated list of block, list, table and basic inline tag names.
        /// </summary>
        private async Task SuperClean()
        {
            var editorContent = await this.GetContentFromEditor();

            var str = Strings.CleanRteContent(editorContent,
                "p|h1|h2|h3|h4|h5|h6|ol|ul|li|dl|dt|dd|table|tr|td|th|thead|tbody|tfoot|caption|colgroup|col|blockquote|hr|sup|sub|em|i|b|strong");

            // Entities are turned into plain spaces after cleaning, so "a&nbsp;b" becomes "a b".
            str = str.Replace("&nbsp;", " ");

            // setHtml writes by controlId, then GetContent reads the div again, so the stored
            // Markup is what the browser made of the cleaned string, and Dirty and listeners
            // follow it.
            await this.JS.InvokeVoidAsync("CsRichTextEditor.setHtml", this.controlId, str);

            await this.GetContent();
        }

        /// <summary>
        /// Called by the table panel's Insert button with the textbox values as strings and the
        /// checkbox value; all three are passed to JS unchanged.
        /// </summary>
        private async Task AddSelectionTable(EventArgs args, string cols = "3", string rows = "3", bool useHeaderRow = true)
        {
            // The selection saved when the panel opened is restored first. Focus is in the panel's
            // textboxes at this point, so without this the table would go wherever the browser's
            // selection now is.
            await this.JS.InvokeVoidAsync("CsRichTextEditor.restoreSelection", this.editorDiv);
            await this.JS.InvokeVoidAsync("CsRichTextEditor.addTable", this.editorDiv, cols, rows, useHeaderRow);

            await this.GetContent();

            // The panel fields go back to their defaults ("3", "3" and a header row) for the next
            // use, and closing the panel through addingTable clears the saved selection.
            await this.tableColumnsTextbox.SetValue(this.tableColumnsTextbox.DefaultValue);
            await this.tableRowsTextbox.SetValue(this.tableRowsTextbox.DefaultValue);
            this.useHeaderRowCheckbox.SetValue(this.useHeaderRowCheckbox.DefaultValue);

            this.addingTable = false;

            this.StateHasChanged();
        }

        /// <summary>
        /// Appends one random filler paragraph. The new HTML is built in C# and written with
        /// setHtml instead of going through GetContent, so Dirty and the listener calls are handled
        /// here directly.
        /// </summary>
        private async Task AddLoremIpsum(EventArgs args)
        {
            this.Markup = await this.GetContentFromEditor();

            // An empty editor's "<p><br></p>" is dropped first, so the filler becomes the only
            // paragraph: "<p>Lorem…</p>" rather than "<p><br></p><p>Lorem…</p>".
            if (this.ValueIsEmpty())
            {
                this.Markup = "";
            }

            this.Markup = this.Markup + "<p>" + this.RandomLoremIpsum + "</p>";

            this.HidePlaceholder = true;
            await this.JS.InvokeVoidAsync("CsRichTextEditor.setHtml", this.controlId, this.Markup);

            this.Dirty = true;

            // This has to be called here to make bindings work
            await this.MarkupChanged.InvokeAsync(this.Markup);

            await this.ChangeEvent.InvokeAsync(this.Markup);

            await this.OnChange.InvokeAsync(this);
        }

        /// <summary>
        /// Inserts an element with the given tag name at the selection through JS; the toolbar uses
        /// it for "hr". Markup is refreshed from the div before the insert and reset to an empty
        /// string when empty, then Dirty is set and listeners are notified.
        /// </summary>
        private async Task AddTag(string tag)
        {
            this.Markup = await this.GetContentFromEditor();

            if (this.ValueIsEmpty())
            {
                this.Markup = "";
            }

            this.HidePlaceholder = true;
            await this.JS.InvokeVoidAsync("CsRichTextEditor.addTag", this.editorDiv, tag);

            this.Dirty = true;

            await this.MarkupChanged.InvokeAsync(this.Markup);

            await this.ChangeEvent.InvokeAsync(this.Markup);

            await this.OnChange.InvokeAsync(this);
        }

        /// <summary>
        /// Toggles the table panel; opening saves the selection through the addingTable setter. The
        /// fields are reset to their defaults on both opening and closing.
        /// </summary>
        private async Task OpenAddTable(EventArgs args)
        {
            this.addingTable = !this.addingTable;

            await this.tableColumnsTextbox.SetValue(this.tableColumnsTextbox.DefaultValue);
            await this.tableRowsTextbox.SetValue(this.tableRowsTextbox.DefaultValue);
            this.useHeaderRowCheckbox.SetValue(this.useHeaderRowCheckbox.DefaultValue);

            this.StateHasChanged();
        }

        /// <summary>
        /// Toggles the link panel and clears its fields. When the panel opens, the fields are
        /// filled from the hyperlink at the selection so an existing link can be edited: its URL,
        /// its tooltip, and the checkbox, which is ticked only when the target is "_blank".
        /// </summary>
        private async Task OpenAddLink(EventArgs args)
        {
            this.addingLink = !this.addingLink;

            await this.addLinkTextbox.SetValue("");
            await this.addLinkTooltipTextbox.SetValue("");
            this.addLinkCheckbox.SetValue(false);

            if (this.addingLink)
            {
                await this.addLinkTextbox.SetValue(await this.JS.InvokeAsync<string>("CsRichTextEditor.getSelectionHyperlinkUrl", this.editorDiv));
                await this.addLinkTooltipTextbox.SetValue(await this.JS.InvokeAsync<string>("CsRichTextEditor.getSelectionHyperlinkTooltip", this.editorDiv));

                var selectedTarget = await this.JS.InvokeAsync<string>("CsRichTextEditor.getSelectionHyperlinkTarget", this.editorDiv);
                this.addLinkCheckbox.SetValue(selectedTarget == "_blank");
            }

            this.StateHasChanged();
        }

        /// <summary>
        /// Restores the selection saved when the panel opened, wraps it in a link through JS, then
        /// reads the result back. The Save button passes "_blank" when the New Window box is ticked
        /// and "_self" otherwise; the default values apply only to a call that omits them.
        /// </summary>
        private async Task AddSelectionHyperlink(EventArgs args, string url = "#", string tooltip = "", string target = "_self")
        {
            await this.JS.InvokeVoidAsync("CsRichTextEditor.restoreSelection", this.editorDiv);
            await this.JS.InvokeAsync<string>("CsRichTextEditor.addSelectionHyperlink", this.editorDiv, url, tooltip, target);

            await this.GetContent();

            // Clears the fields and closes the panel, which also clears the saved selection.
            await this.addLinkTextbox.SetValue("");
            await this.addLinkTooltipTextbox.SetValue("");
            this.addLinkCheckbox.SetValue(false);

            this.addingLink = false;

            this.StateHasChanged();
        }

        /// <summary>
        /// Removes the hyperlink at the selection, reads the HTML back and closes the link panel;
        /// the setter does nothing if the panel was already closed.
        /// </summary>
        private async Task RemoveSelectionHyperlink(EventArgs args)
        {
            await this.JS.InvokeVoidAsync("CsRichTextEditor.removeSelectionHyperlink", this.editorDiv);

            await this.GetContent();

            this.addingLink = false;

            this.StateHasChanged();
        }

		/// <summary>
		/// On the first render that contains the editor, the editor DOM is set up from Markup. This
		/// can only happen once editorDiv has been captured, which is after that render. Without
		/// ClickToEdit that is the first render; with it, the render after RenderEditor.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool isFirstRender)
		{
			// editorReady turns true before any JS call, so the StateHasChanged at the end, or any
			// render while these calls are awaited, does not run the setup again.
			if (this.editing && !this.editorReady)
			{
                this.editorReady = true;

                await this.JS.InvokeVoidAsync("CsRichTextEditor.setDefaults", this.editorDiv);
                await this.JS.InvokeVoidAsync("CsRichTextEditor.clearHtml", this.editorDiv);

                // Markup with no tags is taken as plain text and wrapped in a paragraph, so
                // "Hello" becomes "<p>Hello</p>". Markup that already has tags is loaded as it is.
                if (this.Markup.StripHtml() == this.Markup)
                {
                    this.Markup = "<p>" + this.Markup + "</p>";
                }

                await this.JS.InvokeVoidAsync("CsRichTextEditor.setHtml", this.controlId, this.Markup);

                // The placeholder shows only for content that ValueIsEmpty accepts, the same rule
                // GetContent applies later.
                if (this.ValueIsEmpty())
                {
                    this.HidePlaceholder = false;
                }
                else
                {
                    this.HidePlaceholder = true;
                }

                // Re-renders so the placeholder's class matches HidePlaceholder; editorReady keeps
                // this from looping.
                this.StateHasChanged();
            }
		}

		/// <summary>
		/// Initialized is set on the first call only. The editing check below runs on every
		/// parameter update, so a parent can turn ClickToEdit off at any time to show the editor.
		/// </summary>
		protected override async Task OnParametersSetAsync()
		{
			if (!this.Initialized)
			{
                this.Initialized = true;
			}

            // Once ClickToEdit is off the editor is shown, for example when the parent unit is
            // expanded.
            if (!this.ClickToEdit)
            {
                this.editing = true;
            }

			await base.OnParametersSetAsync();
		}

		/// <summary>
		/// Starts from a passing validation state before the first render.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
            this.ResetState();

            await base.OnInitializedAsync();
		}

        /// <summary>
        /// The label, help text and column layout come from CsInputLabel, with the editor passed in
        /// as its InputTemplate. Clicking the label calls SetFocus.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "cs-richtext");
            // WrapperAttributes go on the outer element, so Validate's "invalid" attribute lands
            // here.
            builder.AddMultipleAttributes(1, this.WrapperAttributes);
            builder.OpenComponent<CsInputLabel>(2);
            builder.AddAttribute(3, "Content", this.Content);
            builder.AddAttribute(4, "FieldName", this.FieldName);
            builder.AddAttribute(5, "Label", this.Label);
            builder.AddAttribute(6, "Help", this.Help);
            // SetFocus is wrapped as an EventCallback, so CsInputLabel can call it and this editor
            // re-renders afterwards.
            builder.AddAttribute(7, "SetFocus", EventCallback.Factory.Create(this, this.SetFocus));
            builder.AddAttribute(8, "Required", this.Required);
            // The label column widths and gaps for each size come from the base control and are
            // passed on unchanged.
            builder.AddAttribute(9, "HorizontalLabelColumnWidthRem", this.HorizontalLabelColumnWidthRem);
            builder.AddAttribute(10, "PhabHorizontalLabelColumnWidthRem", this.PhabHorizontalLabelColumnWidthRem);
            builder.AddAttribute(11, "TabpHorizontalLabelColumnWidthRem", this.TabpHorizontalLabelColumnWidthRem);
            builder.AddAttribute(12, "TablHorizontalLabelColumnWidthRem", this.TablHorizontalLabelColumnWidthRem);
            builder.AddAttribute(13, "NoteHorizontalLabelColumnWidthRem", this.NoteHorizontalLabelColumnWidthRem);
            builder.AddAttribute(14, "DeskHorizontalLabelColumnWidthRem", this.DeskHorizontalLabelColumnWidthRem);
            builder.AddAttribute(15, "ElasHorizontalLabelColumnWidthRem", this.ElasHorizontalLabelColumnWidthRem);
            builder.AddAttribute(16, "HorizontalColGap", this.HorizontalColGap);
            builder.AddAttribute(17, "PhabHorizontalColGap", this.PhabHorizontalColGap);
            builder.AddAttribute(18, "TabpHorizontalColGap", this.TabpHorizontalColGap);
            builder.AddAttribute(19, "TablHorizontalColGap", this.TablHorizontalColGap);
            builder.AddAttribute(20, "NoteHorizontalColGap", this.NoteHorizontalColGap);
            builder.AddAttribute(21, "DeskHorizontalColGap", this.DeskHorizontalColGap);
            builder.AddAttribute(22, "ElasHorizontalColGap", this.ElasHorizontalColGap);
            builder.AddAttribute(23, "HorizontalRowGap", this.HorizontalRowGap);
            builder.AddAttribute(24, "PhabHorizontalRowGap", this.PhabHorizontalRowGap);
            builder.AddAttribute(25, "TabpHorizontalRowGap", this.TabpHorizontalRowGap);
            builder.AddAttribute(26, "TablHorizontalRowGap", this.TablHorizontalRowGap);
            builder.AddAttribute(27, "NoteHorizontalRowGap", this.NoteHorizontalRowGap);
            builder.AddAttribute(28, "DeskHorizontalRowGap", this.DeskHorizontalRowGap);
            builder.AddAttribute(29, "ElasHorizontalRowGap", this.ElasHorizontalRowGap);
            // BuildEditor is passed as a RenderFragment, so it runs when CsInputLabel renders its
            // InputTemplate and reads this editor's state at that moment.
            builder.AddAttribute(30, "InputTemplate", (RenderFragment)this.BuildEditor);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the toolbar, the link and table panels, the placeholder, the contenteditable div
        /// and the validation message, or the read-only view before editing. Each call site has a
        /// fixed sequence number, so optional blocks keep the same numbers from render to render.
        /// </summary>
        private void BuildEditor(RenderTreeBuilder builder)
        {
            // A ClickToEdit editor shows its markup read-only until RenderEditor switches it into
            // editing. The region keeps its frames apart from the editor's in the diff.
            if (!this.editing)
            {
                builder.OpenRegion(45);
                this.BuildReadOnly(builder);
                builder.CloseRegion();

                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-toolbar", true);
            // For example, a ToolbarScale of 0.8 gives "--toolbar-scale: 0.8;"; with no value the
            // style is an empty string.
            builder.AddAttribute(2, "style", this.ToolbarScale.HasValue ? "--toolbar-scale: " + this.ToolbarScale.ToString() + ";" : "");

            // SimpleMode keeps only the text style group below, without the headings, blocks,
            // inserts, links and their panels.
            if (!this.SimpleMode)
            {
                // Each group is its own region with its own sequence number here, so the fixed
                // numbers inside AddToolbarGroup do not clash between groups.
                AddToolbarGroup(builder, 3, true,
                    ("Format selection as normal paragraph text", "fas fa-paragraph", this.FormatCallback("formatBlock", "p")),
                    ("Format selection as header 1", "fas fa-h1", this.FormatCallback("formatBlock", "h1")),
                    ("Format selection as header 2", "fas fa-h2", this.FormatCallback("formatBlock", "h2")),
                    ("Format selection as header 3", "fas fa-h3", this.FormatCallback("formatBlock", "h3")),
                    ("Format selection as header 4", "fas fa-h4", this.FormatCallback("formatBlock", "h4")));
            }

            // This is the only group rendered in SimpleMode, and it has no divider after it there.
            AddToolbarGroup(builder, 4, !this.SimpleMode,
                ("Toggle selection as bold", "fas fa-bold", this.FormatCallback("bold")),
                ("Toggle selection as italic", "fas fa-italic", this.FormatCallback("italic")),
                ("Toggle selection as underlined", "fas fa-underline", this.FormatCallback("underline")),
                ("Toggle selection as strikethrough", "fas fa-strikethrough", this.FormatCallback("strikeThrough")),
                ("Remove text styles from a selection", "fas fa-remove-format", this.FormatCallback("removeFormat")),
                ("Super clean pasted markup", "fas fa-shower", EventCallback.Factory.Create<MouseEventArgs>(this, this.SuperClean)));

            if (!this.SimpleMode)
            {
                AddToolbarGroup(builder, 5, true,
                    ("Make selection a block quote", "fas fa-quote-left", this.FormatCallback("formatBlock", "blockquote")),
                    ("Align selection left", "fas fa-align-left", this.FormatCallback("justifyLeft")),
                    ("Align selection center", "fas fa-align-center", this.FormatCallback("justifyCenter")),
                    ("Align selection right", "fas fa-align-right", this.FormatCallback("justifyRight")));

                // The table button, like the table panel below, is shown only in TableMode.
                var insertButtons = new List<(string Title, string Icon, EventCallback<MouseEventArgs> OnClick)>
                {
                    ("Insert horizontal line", "far fa-horizontal-rule", EventCallback.Factory.Create<MouseEventArgs>(this, args => this.AddTag("hr"))),
                };

                if (this.TableMode)
                {
                    insertButtons.Add(("Insert table", "fas fa-table", EventCallback.Factory.Create<MouseEventArgs>(this, args => this.OpenAddTable(args))));
                }

                insertButtons.Add(("Toggle selection as a bullet list", "fas fa-list", this.FormatCallback("insertUnorderedList")));
                insertButtons.Add(("Toggle selection as a numbered list", "fas fa-list-ol", this.FormatCallback("insertOrderedList")));

                AddToolbarGroup(builder, 6, true, insertButtons.ToArray());

                // The last group ends without a divider.
                AddToolbarGroup(builder, 7, false,
                    ("Add a hyperlink", "fas fa-link", EventCallback.Factory.Create<MouseEventArgs>(this, args => this.OpenAddLink(args))),
                    ("Remove a hyperlink", "fas fa-unlink", EventCallback.Factory.Create<MouseEventArgs>(this, args => this.RemoveSelectionHyperlink(args))),
                    ("Add Lorem Ipsum", "fas fa-flask", EventCallback.Factory.Create<MouseEventArgs>(this, args => this.AddLoremIpsum(args))));

                // Outside SimpleMode the link panel is always in the tree and only shown through
                // the "open" class, so its textboxes and checkbox exist, and are captured, before
                // OpenAddLink first uses them.
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "cs-toolbar-link", true);
                builder.AddAttribute(10, "class", "add-link-panel " + (this.addingLink ? "open" : ""));
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "cs-toolbar-link-wrapper", true);
                builder.OpenComponent<CsGrid>(13);
                builder.AddAttribute(14, "RowGap", "1rem");
                builder.AddAttribute(15, "ColGap", "3%");
                builder.AddAttribute(16, "TabpCols", "1.25fr 1.25fr 1fr");
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(panel =>
                {
                    // MinLength "0" and MaxLength "250" are passed to CsTextbox as strings; no
                    // DefaultValue is given for the link fields.
                    AddPanelTextbox(panel, 0, "http://example.com OR /page", "Link Address", null, "0", "250", textbox => this.addLinkTextbox = textbox);
                    AddPanelTextbox(panel, 1, "This is a link to...", "Link Tooltip Text", null, "0", "250", textbox => this.addLinkTooltipTextbox = textbox);
                    AddPanelCheckbox(panel, 2, "New Window?", null, checkbox => this.addLinkCheckbox = checkbox);
                    // The Save button reads the captured components at click time, so it sends
                    // whatever is typed at that moment.
                    AddPanelButton(panel, 3, "Save", EventCallback.Factory.Create<MouseEventArgs>(this, args =>
                        this.AddSelectionHyperlink(args, this.addLinkTextbox.Value, this.addLinkTooltipTextbox.Value, this.addLinkCheckbox.Value ? "_blank" : "_self")));
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                // Like the link panel, the table panel stays in the tree in TableMode and opens
                // through its class.
                if (this.TableMode)
                {
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "cs-toolbar-table", true);
                    builder.AddAttribute(20, "class", "add-table-panel " + (this.addingTable ? "open" : ""));
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "cs-toolbar-table-wrapper", true);
                    builder.OpenComponent<CsGrid>(23);
                    builder.AddAttribute(24, "RowGap", "1rem");
                    builder.AddAttribute(25, "ColGap", "3%");
                    builder.AddAttribute(26, "TabpCols", "1.25fr 1.25fr 1fr");
                    builder.AddAttribute(27, "ChildContent", (RenderFragment)(panel =>
                    {
                        // Columns and rows default to "3", with MinLength "1" and MaxLength "2"
                        // passed to CsTextbox; the header checkbox defaults to true. OpenAddTable
                        // and AddSelectionTable reset the fields to these values.
                        AddPanelTextbox(panel, 0, "# Columns", "# Columns", "3", "1", "2", textbox => this.tableColumnsTextbox = textbox);
                        AddPanelTextbox(panel, 1, "# Rows", "# Rows", "3", "1", "2", textbox => this.tableRowsTextbox = textbox);
                        AddPanelCheckbox(panel, 2, "First row header?", true, checkbox => this.useHeaderRowCheckbox = checkbox);
                        AddPanelButton(panel, 3, "Insert Table", EventCallback.Factory.Create<MouseEventArgs>(this, args =>
                            this.AddSelectionTable(args, this.tableColumnsTextbox.Value, this.tableRowsTextbox.Value, this.useHeaderRowCheckbox.Value)));
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();

            // The wrapper holds the placeholder and the editable div together; NoFrame adds the
            // "no-frame" class.
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "cs-wrapper", true);
            builder.AddAttribute(30, "class", this.NoFrame ? "no-frame" : "");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "placeholder", true);
            builder.AddAttribute(33, "id", this.controlId.ToString() + "placeholder");
            builder.AddAttribute(34, "class", this.HidePlaceholder ? "hidden" : "");
            // The daily pick keeps the placeholder text the same across renders on a given day,
            // rather than changing on each keystroke.
            builder.AddContent(35, this.DailyRichtextPlaceholder);
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "contenteditable", true);
            builder.AddAttribute(38, "id", this.controlId);
            // Every keyup and blur reads the div back through GetContent, which keeps Markup and
            // bound parents in step with typing.
            builder.AddAttribute(39, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, this.GetContent));
            builder.AddAttribute(40, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, this.GetContent));
            // The reference is captured only once this div has rendered, which is why the setup in
            // OnAfterRenderAsync has to wait until after this render.
            builder.AddElementReferenceCapture(41, element => this.editorDiv = element);
            builder.CloseElement();

            builder.CloseElement();

            // Same validation message span as in BuildReadOnly, so a switch between the views
            // keeps the error visible.
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "cs-validation-message", true);
            builder.AddContent(44, this.ErrorMessage);
            builder.CloseElement();
        }

        /// <summary>
        /// The read-only view of a ClickToEdit editor: Markup rendered as HTML in the same wrapper
        /// as the editor, with no toolbar, and the placeholder while it is empty. A click renders
        /// the editor. The validation message is kept, so Validate can still show an error.
        /// </summary>
        private void BuildReadOnly(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-wrapper", true);
            builder.AddAttribute(2, "class", this.NoFrame ? "no-frame" : "");
            // A click anywhere in the wrapper, on the placeholder or on the markup, switches to
            // editing.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.RenderEditor));

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "placeholder", true);
            // Unlike the editor, which uses HidePlaceholder, this view checks ValueIsEmpty on each
            // render.
            builder.AddAttribute(6, "class", this.ValueIsEmpty() ? "" : "hidden");
            builder.AddContent(7, this.DailyRichtextPlaceholder);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "cs-click-to-edit", true);
            // MarkupString writes Markup as raw HTML, so its tags render as elements rather than
            // as text.
            builder.AddContent(10, (MarkupString)this.Markup);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "cs-validation-message", true);
            builder.AddContent(13, this.ErrorMessage);
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps FormatSelection, with a fixed command and value, into a click callback;
        /// "formatBlock" with "h1" is what makes the header 1 button.
        /// </summary>
        private EventCallback<MouseEventArgs> FormatCallback(string format, string value = "")
        {
            return EventCallback.Factory.Create<MouseEventArgs>(this, args => this.FormatSelection(args, format, value));
        }

        /// <summary>
        /// Renders one span of icon buttons inside a region opened at the caller's sequence number,
        /// so the fixed numbers 0 to 9 used here stay apart between groups. Buttons are separated
        /// by a space, each one stacks its icon over a square, an optional divider ends the group,
        /// and a trailing space separates it from the next group.
        /// </summary>
        private static void AddToolbarGroup(RenderTreeBuilder builder, int sequence, bool withDivider, params (string Title, string Icon, EventCallback<MouseEventArgs> OnClick)[] buttons)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "cs-toolbar-group", true);

            // Every button reuses sequence numbers 3 to 7, as is usual for a loop in a render
            // tree; the diff matches buttons by position.
            for (var i = 0; i < buttons.Length; i++)
            {
                if (i > 0)
                {
                    builder.AddMarkupContent(2, " ");
                }

                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "class", "fa-stack");
                builder.AddAttribute(5, "title", buttons[i].Title);
                builder.AddAttribute(6, "onclick", buttons[i].OnClick);
                builder.AddMarkupContent(7, "<i class=\"fas fa-square fa-stack-2x\"></i> <i class=\"" + buttons[i].Icon + " fa-stack-1x\"></i>");
                builder.CloseElement();
            }

            if (withDivider)
            {
                builder.AddMarkupContent(8, " <span cs-toolbar-divider></span>");
            }

            builder.CloseElement();
            builder.AddMarkupContent(9, " ");
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one CsTextbox in a CsGridItem inside its own region and passes the component
        /// instance to capture once it exists. When defaultValue is null, no DefaultValue parameter
        /// is passed at all.
        /// </summary>
        private static void AddPanelTextbox(RenderTreeBuilder builder, int sequence, string placeholder, string label, string defaultValue, string minLength, string maxLength, Action<CsTextbox> capture)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsTextbox>(0);
                item.AddAttribute(1, "Placeholder", placeholder);
                item.AddAttribute(2, "Label", label);

                if (defaultValue != null)
                {
                    item.AddAttribute(3, "DefaultValue", defaultValue);
                }

                item.AddAttribute(4, "Scale", 0.75);
                item.AddAttribute(5, "MinLength", minLength);
                item.AddAttribute(6, "MaxLength", maxLength);
                item.AddComponentReferenceCapture(7, component => capture((CsTextbox)component));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same pattern as AddPanelTextbox for a CsCheckbox with "Yes" and "No" labels; when
        /// defaultValue has no value, no DefaultValue parameter is passed.
        /// </summary>
        private static void AddPanelCheckbox(RenderTreeBuilder builder, int sequence, string label, bool? defaultValue, Action<CsCheckbox> capture)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsCheckbox>(0);
                item.AddAttribute(1, "Label", label);
                item.AddAttribute(2, "Scale", 0.75);

                if (defaultValue.HasValue)
                {
                    item.AddAttribute(3, "DefaultValue", defaultValue.Value);
                }

                item.AddAttribute(4, "TrueLabel", "Yes");
                item.AddAttribute(5, "FalseLabel", "No");
                item.AddComponentReferenceCapture(6, component => capture((CsCheckbox)component));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a plain button in a CsGridItem with TabpColStart "1" and TabpColEnd "-1", which
        /// in CSS grid line terms span the whole row.
        /// </summary>
        private static void AddPanelButton(RenderTreeBuilder builder, int sequence, string text, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "TabpColStart", "1");
            builder.AddAttribute(2, "TabpColEnd", "-1");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(0, "button");
                item.AddAttribute(1, "onclick", onClick);
                item.AddContent(2, text);
                item.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}

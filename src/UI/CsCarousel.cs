/*
 * Wraps a carousel whose sliding is done by the CarouselHelpers script, while this component
 * renders the markup and relays calls both ways. OnInitialized settles the Id, SetParametersAsync
 * builds CSS custom properties from the supplied ShowNodes flags and fills in zero slide counts,
 * and the first OnAfterRenderAsync hands the Id, the slide counts and a reference to this instance
 * to the script. After that, the public methods send commands to the script by Id, and the script
 * calls back through the two JSInvokable methods, which raise OnSlide and OnClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Garmerio.Components.UI
{
    public class CsCarousel: ComponentBase, IDisposable
    {
        [Inject] protected IJSRuntime JS { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public int VisibleSlides { get; set; } = 1;
        [Parameter] public int DefaultSlide { get; set; }

        protected string PropertyStyles = "";

        [Parameter] public string CssClass { get; set; }

        [Parameter] public bool CorrectIncorrectMode { get; set; }

        [Parameter] public int PhabVisibleSlides { get; set; } = 0;
        [Parameter] public int TabpVisibleSlides { get; set; } = 0;
        [Parameter] public int TablVisibleSlides { get; set; } = 0;
        [Parameter] public int NoteVisibleSlides { get; set; } = 0;
        [Parameter] public int DeskVisibleSlides { get; set; } = 0;
        [Parameter] public int ElasVisibleSlides { get; set; } = 0;

        [Parameter] public bool ShowNodes { get; set; } = true;
        [Parameter] public bool PhabShowNodes { get; set; } = true;
        [Parameter] public bool TabpShowNodes { get; set; } = true;
        [Parameter] public bool TablShowNodes { get; set; } = true;
        [Parameter] public bool NoteShowNodes { get; set; } = true;
        [Parameter] public bool DeskShowNodes { get; set; } = true;
        [Parameter] public bool ElasShowNodes { get; set; } = true;

        [Parameter] public bool HideNodesForSinglePage { get; set; } = true;


        [Parameter] public EventCallback<int> OnSlide { get; set; }
        [Parameter] public EventCallback<int> OnClick { get; set; }


    public async Task SelectSlide(int index)
        {
            await JS.InvokeVoidAsync("CarouselHelpers.scrollTo", Id, index);
        }
        
    public async Task SetNodeState(int index, bool correct)
        {
            await JS.InvokeVoidAsync("CarouselHelpers.setNodeState", Id, index, correct);
        }
        
    public async Task AddSlide(string slideId)
        {
            await JS.InvokeVoidAsync("CarouselHelpers.addSlide", Id, slideId);
        }

    /// <summary>
    /// The script reaches this by the name CarouselSlide through the object reference passed to
    /// init, and the index goes to OnSlide unchanged.
    /// </summary>
    [JSInvokable("CarouselSlide")]
    public async Task CarouselSlide(int index)
        {
            await OnSlide.InvokeAsync(index);
        }

        [JSInvokable("CarouselClick")]
        public async Task CarouselClick(int index)
        {
            await OnClick.InvokeAsync(index);
        }
        /// <summary>
        /// The dispose call is started but not awaited, so Dispose returns before the script has
        /// handled it.
        /// </summary>
        public void Dispose()
        {
            JS.InvokeVoidAsync("CarouselHelpers.dispose", Id);
        }

    protected override void OnInitialized()
        {
            // The generated Id is set before the first render, so the element ids match the ones
            // the script is given.
            if (string.IsNullOrEmpty(Id))
                Id = Strings.GuidToId(Guid.NewGuid());
        }

    /// <summary>
    /// Init is sent only on the first render, so later changes to DefaultSlide or the slide counts
    /// are not passed to the script from here.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                
                // The counts sent are the ones SetParametersAsync has already filled in, since it
                // runs before the first render; VisibleSlides 2 with TablVisibleSlides 0 sends 2
                // for Tabl.
                await JS.InvokeVoidAsync(
                    "CarouselHelpers.init",
                    Id,
                    DefaultSlide,
                    DotNetObjectReference.Create(this),
                    VisibleSlides,
                    TabpVisibleSlides,
                    TablVisibleSlides,
                    ElasVisibleSlides
                );
            }
        }

    public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Cleared first because the loop only appends. The loop sees only the parameters
            // supplied in this call, so a ShowNodes flag left at its default true emits no
            // property.
            PropertyStyles = "";

            await base.SetParametersAsync(parameters);

            foreach (var c in parameters)
            {
                if (c.Name.EndsWith("ShowNodes") && c.Value.ToString().HasValue())
                {
                    // Splits the name into capitalised words, so PhabShowNodes gives Phab, Show
                    // and Nodes, and a false value gives "--cs-phab-show-nodes: 0; ". The filter
                    // above admits only the bool ShowNodes parameters, which keeps the cast valid.
                    IEnumerable<string> parts = Regex.Matches(c.Name, @"([A-Z][a-z]+)").Cast<Match>().Select(m => m.Value);

                    var css = "--cs-" + string.Join("-", parts).ToLower() + ": " + (((bool)c.Value)?"1":"0") + "; ";
                    PropertyStyles += css;
                }
            }
            
            // Drops the trailing space after the last semicolon.
            PropertyStyles = PropertyStyles.Trim();

            // Each zero count takes the count of the breakpoint before it in this chain, so a set
            // value carries forward until another is set. For example, VisibleSlides 2 and
            // TablVisibleSlides 3 give Phab 2, Tabp 2, Tabl 3, Note 3, Desk 3 and Elas 3.
            if (PhabVisibleSlides == 0) PhabVisibleSlides = VisibleSlides;
            if (TabpVisibleSlides == 0) TabpVisibleSlides = PhabVisibleSlides;
            if (TablVisibleSlides == 0) TablVisibleSlides = TabpVisibleSlides;
            if (NoteVisibleSlides == 0) NoteVisibleSlides = TablVisibleSlides;
            if (DeskVisibleSlides == 0) DeskVisibleSlides = NoteVisibleSlides;
            if (ElasVisibleSlides == 0) ElasVisibleSlides = DeskVisibleSlides;
            
        }

    /// <summary>
    /// Element ids are Id with the suffixes -inner, -roll and -nodes, and the slides from
    /// ChildContent sit inside the roll element.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "cs-carousel", true);
        __builder.AddMarkupContent(2, "\r\n    ");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "carousel-wrapper", true);
        __builder.AddAttribute(5, "class", CssClass);
        __builder.AddMarkupContent(6, "\r\n        ");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "carousel", true);
        __builder.AddAttribute(9, "id", Id + "-inner");
        __builder.AddMarkupContent(10, "\r\n            ");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "carousel-roll", true);
        __builder.AddAttribute(13, "id", Id + "-roll");
        __builder.AddMarkupContent(14, "\r\n                ");
        __builder.AddContent(15, ChildContent);
        __builder.AddMarkupContent(16, "\r\n            ");
        __builder.CloseElement();
        __builder.AddMarkupContent(17, "\r\n        ");
        __builder.CloseElement();
        __builder.AddMarkupContent(18, "\r\n        ");
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "carousel-nodes", true);
        __builder.AddAttribute(21, "id", Id + "-nodes");
        __builder.AddAttribute(22, "style", PropertyStyles);
        // The class is "correctincorrect" or "noreveal", plus " hide-single-node" when
        // HideNodesForSinglePage is set. With both flags at their defaults it is "noreveal
        // hide-single-node".
        __builder.AddAttribute(23, "class", ((CorrectIncorrectMode ? "correctincorrect" : "noreveal") + (HideNodesForSinglePage ? " hide-single-node" : "")).Trim());
        __builder.CloseElement();
        __builder.AddMarkupContent(24, "\r\n    ");
        __builder.CloseElement();
        __builder.AddMarkupContent(25, "\r\n");
        __builder.CloseElement();
    }
    }
}

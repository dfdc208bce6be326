/*
 * Renders a slide carousel whose scrolling, node indicators and slide state are handled by the
 * CarouselHelpers script, while this component supplies the markup, parameters and callbacks.
 * OnInitialized guarantees an Id, and OnAfterRenderAsync then calls init with that Id and a .NET
 * reference. The script uses that reference to call CarouselSlide and CarouselClick back.
 * SelectSlide, SetNodeState and AddSlide pass the same Id so the script can find its instance, and
 * Dispose releases it. SetParametersAsync turns passed ShowNodes flags into CSS custom properties,
 * which BuildRenderTree places on the nodes element.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Fynydd.Halide;

namespace Garmerio.Components.UI
{
    public class CarouselComponent : ComponentBase, IDisposable
    {
        [Parameter] public RenderFragment ChildContent { get; set; } = null!;

        [Parameter]
        public string? Id { get; set; }

        [Parameter]
        public int DefaultSlide { get; set; } = 0;

        [Parameter]
        public string? CssClass { get; set; }

        /// <summary>
        /// When true the nodes element gets the class correctincorrect; when false its class is
        /// empty.
        /// </summary>
        [Parameter]
        public bool CorrectIncorrectMode { get; set; } = false;

        /// <summary>
        /// Sent to the script once, as part of the first-render init call.
        /// </summary>
        [Parameter]
        public int VisibleSlides { get; set; } = 1;

        [Parameter]
        public int PhabVisibleSlides { get; set; } = 1;

        [Parameter]
        public int TabpVisibleSlides { get; set; } = 1;

        [Parameter]
        public int TablVisibleSlides { get; set; } = 1;

        [Parameter]
        public int NoteVisibleSlides { get; set; } = 1;

        [Parameter]
        public int DeskVisibleSlides { get; set; } = 1;

        [Parameter]
        public int ElasVisibleSlides { get; set; } = 1;

        /// <summary>
        /// A ShowNodes flag becomes a custom property only when the parent passes it, so a default
        /// left unpassed emits nothing; e.g. PhabShowNodes=false yields --sf-phab-show-nodes: 0;
        /// </summary>
        [Parameter]
        public bool ShowNodes { get; set; } = true;

        [Parameter]
        public bool PhabShowNodes { get; set; } = true;

        [Parameter]
        public bool TabpShowNodes { get; set; } = true;

        [Parameter]
        public bool TablShowNodes { get; set; } = true;

        [Parameter]
        public bool NoteShowNodes { get; set; } = true;

        [Parameter]
        public bool DeskShowNodes { get; set; } = true;

        [Parameter]
        public bool ElasShowNodes { get; set; } = true;

        /// <summary>
        /// Rebuilt from scratch on every parameter set and rendered as the style of the nodes
        /// element.
        /// </summary>
        protected string PropertyStyles = "";

        [Parameter]
        public EventCallback<int> OnSlide { get; set; }

        [Parameter]
        public EventCallback<int> OnClick { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; } = null!;

        /// <summary>
        /// Only usable once OnAfterRenderAsync has run, because the script instance is created
        /// there.
        /// </summary>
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
        /// Called from the script under this exact name through the reference passed to init; it
        /// only forwards the index to the parent's OnSlide callback.
        /// </summary>
        [JSInvokable("CarouselSlide")]
        public async Task CarouselSlide(int index)
        {
            await OnSlide.InvokeAsync(index);
        }

        /// <summary>
        /// Script entry point like CarouselSlide, forwarding the clicked index to OnClick.
        /// </summary>
        [JSInvokable("CarouselClick")]
        public async Task CarouselClick(int index)
        {
            await OnClick.InvokeAsync(index);
        }

        protected override void OnInitialized()
        {
            // A generated Id is assigned before the first render so element ids match the script.
            if (string.IsNullOrEmpty(Id))
                Id = Guid.NewGuid().GuidToId();
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                await JS.InvokeVoidAsync("CarouselHelpers.init", Id, DefaultSlide, DotNetObjectReference.Create(this), VisibleSlides, TabpVisibleSlides, TablVisibleSlides);
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Cleared first so that flags the parent stops passing do not linger from the previous
            // set.
            PropertyStyles = "";

            foreach (var parameter in parameters)
            {
                if (parameter.Name.EndsWith("ShowNodes") && parameter.Value.ToString().HasValue())
                {
                    // The regex keeps each capital letter followed by lowercase letters, so
                    // PhabShowNodes splits into Phab, Show, Nodes and becomes
                    // --sf-phab-show-nodes.
                    var parameterName = Regex.Matches(parameter.Name, "([A-Z][a-z]+)").Cast<Match>().Select(m => m.Value);
                    var propertyName = "--sf-" + string.Join("-", parameterName).ToLower();
                    // Every parameter ending in ShowNodes is declared as bool, so the cast holds
                    // here; true gives 1 and false gives 0.
                    var propertyValue = (bool)parameter.Value ? "1" : "0";
                    var propertyStyle = propertyName + ": " + propertyValue + "; ";
                    PropertyStyles += propertyStyle;
                }
            }

            // Removes the trailing space left by the last separator.
            PropertyStyles = PropertyStyles.Trim();

            // The styles are built from the raw ParameterView before the base call assigns the
            // values to the properties.
            await base.SetParametersAsync(parameters);
        }

        public void Dispose()
        {
            // Dispose is synchronous, so the call that lets the script release this Id's instance
            // is started but not awaited.
            JS.InvokeVoidAsync("CarouselHelpers.dispose", Id);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var nodesClass = CorrectIncorrectMode ? "correctincorrect" : "";

            // The inner, roll and nodes element ids are the Id with -inner, -roll and -nodes
            // appended, so they line up with the Id given to the script.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "carousel-wrapper", true);
            builder.AddAttribute(2, "class", CssClass);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "carousel", true);
            builder.AddAttribute(5, "id", Id + "-inner");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "carousel-roll", true);
            builder.AddAttribute(8, "id", Id + "-roll");
            builder.AddContent(9, ChildContent);
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(10, "\r\n    ");

            // Rendered with no children; it carries the show-node custom properties and the
            // correct/incorrect class.
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "carousel-nodes", true);
            builder.AddAttribute(13, "id", Id + "-nodes");
            builder.AddAttribute(14, "style", PropertyStyles);
            builder.AddAttribute(15, "class", nodesClass);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}

/*
 * Renders a form for moving one content item under a new parent chosen in an embedded tree, then
 * sends the move to the API. BuildRenderTree lays out a grid with the tree, an optional error
 * panel and a save button. The tree and the button are captured by reference, so Save can read the
 * chosen destination and set the button's label. OnParametersSetAsync records the item's current
 * parent, which both the tree and the move request use. On success Save purges the course content
 * cache, reloads the outer tree passed in as a parameter, and navigates to the item's edit page
 * under its new parent.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Components.FormInput;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components.Rendering;
using Fynydd.Halide;

namespace Garmerio.Components.Backoffice.Editor;

public class ContentMoveComponent : ComponentBase
{
	[Inject]
	protected NavigationManager NavigationManager { get; set; }
	[Inject]
	protected IStateService StateService { get; set; }
	[Inject]
	protected IDataService DataService { get; set; }
	[Inject]
	protected IClientRouteService ClientRouteService { get; set; }
	[Inject]
	protected IAPIRouteService APIRouteService { get; set; }

	[Parameter]
	public EditableContent Content { get; set; }
	[Parameter]
	public string RootContentId { get; set; }
	/// <summary>
	/// Placeholder until the reference capture in BuildButtonItem replaces it with the rendered
	/// button, which Save then passes to SetButtonState.
	/// </summary>
	private SfButtonComponent SaveButton = new SfButtonComponent();
	[Parameter]
	public TreeComponent TreeComponent { get; set; }
	private TreeComponent MoveTreeComponent { get; set; }
	private string errorMessage = "";
    private string MovingFromId { get; set; }
	private bool Saving { get; set; }
	private bool SavingError { get; set; }
	private string itemTypeName { get; set; } = "";

	private async Task Save()
	{
		// With no tree selection only the message is set; the event callback re-renders
		// afterwards, so the message shows.
		if (!MoveTreeComponent.SelectedId.HasValue)
		{
			errorMessage = "<sf-row sf-error><strong>Please choose a destination.</strong></span></sf-row>";
		}
		else if (!Saving)
		{
			// The Saving flag makes clicks during a running move do nothing; it is cleared at the
			// end of both outcomes.
			APIResponse response = new();
			Guid destinationId = MoveTreeComponent.SelectedId.Value;
			Saving = true;
			// Fallback status, replaced by the result of GetAsync below.
			response.Status = new()
			{
				Code = 0,
				Message = "Request failed after initialization"
			};

			await StateService.SetButtonState(SaveButton, "Moving Content...", "busy", () =>
			{
				StateHasChanged();
			});

			// Pauses one second after the busy label is shown before the request is sent.
			await Task.Delay(1000);

            Console.WriteLine(Content.Id.ToString() + ", " + MovingFromId + ", " + TreeComponent.SelectedId.ToString());

			response = await DataService.GetAsync
			(
				APIRouteService.MoveUrl(Content.Id.Value, MovingFromId, MoveTreeComponent.SelectedId.Value)
			);

			if (response.Status.Code == 200)
			{
				await StateService.SetButtonState(SaveButton, "Content Moved", "done", () =>
				{
					StateHasChanged();
				});

				await DataService.CachePurge("courseContent");
				await TreeComponent.Reload();

				// Goes to the edit page for the moved item, built from the root id, the
				// destination read before the request, and the item id.
				NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(RootContentId), destinationId, Content.Id));
			}
			else
			{
				// errorMessage is rendered as raw markup, so the server's message is HTML-encoded
				// first.
				errorMessage = "<sf-row sf-error><strong>There was an error during save:</strong> " + System.Net.WebUtility.HtmlEncode(response.Status.Message) + " (" + response.Status.Code + ")</span></sf-row>";
				SavingError = true;

				await StateService.SetButtonState(SaveButton, "Content Not Moved", "error", () =>
				{
					StateHasChanged();
				});
			}

			// Resets the button after either outcome, then both flags are cleared and the
			// component re-renders.
			await StateService.SetButtonState(SaveButton, () =>
			{
				StateHasChanged();
			});

			SavingError = false;
			Saving = false;
			StateHasChanged();
		}
	}

	protected override async Task OnParametersSetAsync()
	{
        // Runs on every parameter set, so the source parent follows the current Content.
        if(Content != null)
		    MovingFromId = Content.ParentId.ToString();

		await base.OnParametersSetAsync();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Nothing renders until Content is supplied.
		if (Content == null)
			return;

		builder.OpenComponent<SfGridComponent>(0);
		builder.AddAttribute(1, "RowGap", "2rem");
		builder.AddAttribute(2, "TabpRowGap", "2.25rem");
		builder.AddAttribute(3, "TabpColGap", "5%");
		builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildGridContent);
		builder.CloseComponent();
	}

	private void BuildGridContent(RenderTreeBuilder grid)
	{
		grid.OpenComponent<SfGridItemComponent>(5);
		grid.AddAttribute(6, "ChildContent", (RenderFragment)BuildTreeItem);
		grid.CloseComponent();

		// The error panel appears only once Save has set a message.
		if (Strings.HasValue(errorMessage))
		{
			grid.OpenComponent<SfGridItemComponent>(29);
			grid.AddAttribute(30, "ChildContent", (RenderFragment)(item =>
			{
				item.AddContent(31, new MarkupString(errorMessage));
			}));
			grid.CloseComponent();
		}

		grid.OpenComponent<SfGridItemComponent>(32);
		grid.AddAttribute(33, "ChildContent", (RenderFragment)BuildButtonItem);
		grid.CloseComponent();
	}

	private void BuildTreeItem(RenderTreeBuilder item)
	{
		item.OpenElement(7, "h1");
		item.AddContent(8, "Move ");
		item.AddContent(9, itemTypeName);
		item.AddContent(10, " “");
		item.AddContent(11, Content.Name);
		item.AddContent(12, "”");
		item.CloseElement();

		item.OpenElement(14, "p");
		item.AddContent(15, "Navigate the categories below and choose the destination for your ");
		item.AddContent(16, itemTypeName.ToLower());
		item.AddContent(17, ".");
		item.CloseElement();

		item.OpenElement(19, "div");
		item.AddAttribute(20, "class", "move-tree-panel");
		item.OpenComponent<TreeComponent>(21);
		item.AddAttribute(22, "MoveMode", true);
		item.AddAttribute(23, "MovingId", Content.Id.ToString());
		item.AddAttribute(24, "MovingFromId", MovingFromId);
		item.AddAttribute(25, "RootContentId", RootContentId);
		// RootContentId must be a valid Guid string, otherwise Guid.Parse throws during rendering.
		item.AddAttribute(26, "CurrentPageId", (Guid?)Guid.Parse(RootContentId));
		item.AddAttribute(27, "Unpublished", true);
		// Save reads the chosen destination from this captured instance.
		item.AddComponentReferenceCapture(28, value => MoveTreeComponent = (TreeComponent)value);
		item.CloseComponent();
		item.CloseElement();
	}

	private void BuildButtonItem(RenderTreeBuilder item)
	{
		item.OpenComponent<SfButtonComponent>(34);
		item.AddAttribute(35, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Save()));
		// The error style takes precedence over the active style when both flags are set.
		item.AddAttribute(36, "ButtonClass", SavingError ? "error" : Saving ? "active" : "");
		item.AddAttribute(37, "DefaultLabel", "Move Content");
		item.AddComponentReferenceCapture(38, value => SaveButton = (SfButtonComponent)value);
		item.CloseComponent();
	}
}

/*
 * Code-behind for a Blazor content editor that holds the edited entity, keeps its slug field in
 * step with its name, and hosts an optional custom edit component. OnParametersSetAsync assigns an
 * element id once, then either redirects when no content is given or derives ContentType from the
 * content's type name. OnNameChange reads the Slug control from ContentProperties, and
 * CustomComponent passes Content and CsContentSave on, so those child references need to be set
 * before either runs.
 */
using Garmerio.API.Models.Attributes;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.API;
using Garmerio.Core.Models;
using Garmerio.Extensions;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Editor
{
	public partial class CsContentEdit
	{
		/// <summary>
		/// Stays empty until the first parameter pass, and is then passed to
		/// JsHelpers.setContentTab after the first render.
		/// </summary>
		private string Id = "";

		[Inject] protected NavigationManager NavigationManager { get; set; }
		[Inject] protected IStateService StateService { get; set; }
		[Inject] protected IDataService DataService { get; set; }
		[Inject] protected IClientRouteService ClientRouteService { get; set; }
		[Inject] protected Shared.Services.IClientRoutes ClientRoutes { get; set; }
		[Inject] protected IAPIRouteService APIRouteService { get; set; }
		[Inject] protected IJSRuntime JS { get; set; }

		[Parameter] public string LayoutId { get; set; }
		[Parameter] public CsTree CsTree { get; set; }
		[Parameter] public string RootContentId { get; set; }
		[Parameter] public string ContentType { get; set; }
		[Parameter] public DataEntity Content { get; set; }
		[Parameter] public EventCallback StartNew { get; set; } = new EventCallback();

		private CsTextbox Title { get; set; }

		public CsContentProperties ContentProperties { get; set; }
		public CsContentSave CsContentSave { get; set; }
		public CsContentPublishStatus ContentPublishStatus { get; set; }

		public void ContentUpdated(DataEntity content)
		{
			Content = content;
			StateHasChanged();
		}

		/// <summary>
		/// Returns null for entities that are not Content. For a parent-less type marked TreeRoot,
		/// "{name}" in its template is replaced, so a template "shop/{name}" and name "Red Hat"
		/// would give "shop/" plus the slugified name.
		/// </summary>
		private string MakeSlug(string name)
		{
			string slug = null;
			if (Content is Content content)
			{
				if(((Garmerio.API.Models.Content.EditableContent)Content).ParentId == null && Content.GetType().GetCustomAttributes(typeof(TreeRoot),false).Any())
				{
					slug = Content.GetType().GetCustomAttribute<TreeRoot>().SlugTemplate.Replace("{name}", Strings.MakeSlug(name));
				}
				else
				{
					slug = Strings.MakeSlug(name);
				}
			}
			return slug;
		}

		public async Task OnNameChange(string value)
		{
			if (Content is Content content)
			{
				CsContentProperties.FormProperty slugProp = ContentProperties.Properties.FirstOrDefault(p => p.Property.Name == "Slug");
				if (slugProp != null)
				{
					// Must run before Name is overwritten: for saved content, a slug that no
					// longer matches the old name counts as hand-edited, and auto-updating is then
					// skipped.
					bool slugChanged = Content.Id.HasValue && MakeSlug(content.Name) != ((CsTextbox)slugProp.Control).Value;
					content.Name = value;
					string slug = MakeSlug(value);
					// An empty name or a null slug also leaves the slug field unchanged.
					if (!slugChanged && Strings.HasValue(value) && slug != null)
					{
						await ((CsTextbox)slugProp.Control).SetValue(slug);
					}
				}
				else
				{
					content.Name = value;
				}
				StateHasChanged();
			}
		}

		public RenderFragment CustomComponent
		{
			get
			{
				MetaData meta = Content.GetType().GetCustomAttribute<MetaData>();

				if(meta != null && meta.CustomEditComponent.HasValue())
				{
					// Scans every loaded type on each getter call and takes the first
					// ComponentBase subclass whose name matches case-insensitively and which has
					// Content and SaveComponent properties.
					Type componentType = Garmerio.Core.Models.Assemblies.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(ComponentBase)) && t.Name.ToLower() == meta.CustomEditComponent.ToLower() && t.GetProperty("Content") != null && t.GetProperty("SaveComponent") != null).FirstOrDefault();
					if (componentType != null)
					{
						return (builder) => {
							builder.OpenComponent(0, componentType);
							builder.AddAttribute(1, "Content", this.Content);
							builder.AddAttribute(2, "SaveComponent", this.CsContentSave);
							builder.CloseComponent();
						};
					}
				}
				// Renders nothing when the type has no attribute or no matching component is
				// found.
				return (builder) => { };
			}
		}

		protected async override Task OnAfterRenderAsync(bool isFirstRender)
		{
			if (isFirstRender)
			{
				await JS.InvokeVoidAsync("JsHelpers.setContentTab", Id, "content");
			}
		}

		protected async override Task OnParametersSetAsync()
		{
			await base.OnParametersSetAsync();
			if (string.IsNullOrEmpty(Id))
			{
				Id = Strings.GuidToId(Guid.NewGuid());
			}
			if(Content == null)
			{
				// Guid.Parse throws if RootContentId is not a valid Guid.
				NavigationManager.NavigateTo(ClientRoutes.EditUrl(Guid.Parse(RootContentId)));
			}
			else
			{
				ContentType = Content.GetType().Name.ToLower();
			}
		}
	}
}

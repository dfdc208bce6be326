/*
 * Displays publish status for the given editable content; Update lets other code force a re-render
 * after the content changes.
 */
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;

namespace Garmerio.Components.Backoffice.Editor {
    public partial class CourseContentPublishStatusComponent : ComponentBase {
        [Parameter]
        public EditableContent CourseContent { get; set; }

        public void Update() {
            StateHasChanged();
        }
    }
}

/*
 * Provides a shared base for form input components: parameters that bind a control to a labelled
 * field of a DataEntity, a dirty flag, and an overridable async validation hook. It also carries
 * horizontal layout settings (label column width, column gap, row gap), each as an unprefixed
 * value plus six prefixed variants. Only the unprefixed gaps have non-empty defaults; the prefixed
 * variants start at 0 or an empty string.
 */
using Garmerio.Core.Models;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Garmerio.Components.FormInput
{
    public class CsFormControl : ComponentBase
    {
        [Parameter] public string Label { get; set; } = string.Empty;

        /// <summary>
        /// The callback passes the control itself, so a handler can read Label, FieldName and
        /// Content from the sender.
        /// </summary>
        [Parameter] public EventCallback<CsFormControl> OnChange { get; set; }

        [Parameter] public DataEntity Content { get; set; }

        [Parameter] public string FieldName { get; set; } = null;

        /// <summary>
        /// A plain public field rather than a parameter; nothing in this class sets it to true, and
        /// ResetDirty only clears it.
        /// </summary>
        public bool Dirty;

        public void ResetDirty()
        {
            Dirty = false;
        }

        /// <summary>
        /// The base version always reports success through an already-completed task; derived
        /// controls override it to add real checks.
        /// </summary>
        public virtual async Task<bool> Validate()
        {
            return await Task.FromResult(true);
        }

        [Parameter]
        public string Help { get; set; } = string.Empty;

        /// <summary>
        /// Has no initializer, so like the prefixed widths it starts at 0.
        /// </summary>
        [Parameter]
        public double HorizontalLabelColumnWidthRem { get; set; }

        [Parameter]
        public double PhabHorizontalLabelColumnWidthRem { get; set; } = 0;

        [Parameter]
        public double TabpHorizontalLabelColumnWidthRem { get; set; } = 0;

        [Parameter]
        public double TablHorizontalLabelColumnWidthRem { get; set; } = 0;

        [Parameter]
        public double NoteHorizontalLabelColumnWidthRem { get; set; } = 0;

        [Parameter]
        public double DeskHorizontalLabelColumnWidthRem { get; set; } = 0;

        [Parameter]
        public double ElasHorizontalLabelColumnWidthRem { get; set; } = 0;



        /// <summary>
        /// Gaps are CSS length strings rather than numbers, so units such as "rem" are part of the
        /// value.
        /// </summary>
        [Parameter]
        public string HorizontalColGap { get; set; } = "2rem";

        [Parameter]
        public string PhabHorizontalColGap { get; set; } = "";

        [Parameter]
        public string TabpHorizontalColGap { get; set; } = "";

        [Parameter]
        public string TablHorizontalColGap { get; set; } = "";

        [Parameter]
        public string NoteHorizontalColGap { get; set; } = "";

        [Parameter]
        public string DeskHorizontalColGap { get; set; } = "";

        [Parameter]
        public string ElasHorizontalColGap { get; set; } = "";



        [Parameter]
        public string HorizontalRowGap { get; set; } = "0.75rem";

        [Parameter]
        public string PhabHorizontalRowGap { get; set; } = "";

        [Parameter]
        public string TabpHorizontalRowGap { get; set; } = "";

        [Parameter]
        public string TablHorizontalRowGap { get; set; } = "";

        [Parameter]
        public string NoteHorizontalRowGap { get; set; } = "";

        [Parameter]
        public string DeskHorizontalRowGap { get; set; } = "";

        [Parameter]
        public string ElasHorizontalRowGap { get; set; } = "";
    }
}

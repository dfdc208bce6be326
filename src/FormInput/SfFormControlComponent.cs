using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Garmerio.Components.FormInput
{
    /// <summary>
    /// Base component for all SF Form Controls
    /// </summary>
    public class SfFormControlComponent : ComponentBase
    {
        /// <summary>
        /// OnChange event for the EditForm
        /// </summary>
        [Parameter] public EventCallback<SfFormControlComponent> OnChange { get; set; }

        /// <summary>
        /// Total horizontal width of the label as a proportion of the hosting container width.
        /// </summary>
        [Parameter] public double HorizontalLabelColumnWidthPct { get; set; } = 0;

        /// <summary>
        /// Total horizontal width of the label as a proportion of the hosting container width when detecting "Phone Horizontal" device screen size.
        /// Defaults to "HorizontalLabelColumnWidthPct" if not explicitly set
        /// </summary>
        [Parameter] public double PhabHorizontalLabelColumnWidthPct { get; set; } = 0;

        /// <summary>
        /// Total horizontal width of the label as a proportion of the hosting container width when detecting "Tablet Portrait" device screen size.
        /// Defaults to "HorizontalLabelColumnWidthPct" if not explicitly set
        /// </summary>
        [Parameter] public double TabpHorizontalLabelColumnWidthPct { get; set; } = 0;

        /// <summary>
        /// Total horizontal width of the label as a proportion of the hosting container width when detecting "Tablet Landscape" device screen size.
        /// Defaults to "HorizontalLabelColumnWidthPct" if not explicitly set
        /// </summary>
        [Parameter] public double TablHorizontalLabelColumnWidthPct { get; set; } = 0;

        /// <summary>
        /// Total horizontal width of the label as a proportion of the hosting container width when detecting "Notebooks and Tablets" device screen size.
        /// Defaults to "HorizontalLabelColumnWidthPct" if not explicitly set
        /// </summary>
        [Parameter] public double NoteHorizontalLabelColumnWidthPct { get; set; } = 0;

        /// <summary>
        /// Total horizontal width of the label as a proportion of the hosting container width when detecting "Desktop Small" device screen size.
        /// Defaults to "HorizontalLabelColumnWidthPct" if not explicitly set
        /// </summary>
        [Parameter] public double DeskHorizontalLabelColumnWidthPct { get; set; } = 0;

        /// <summary>
        /// Total horizontal width of the label as a proportion of the hosting container width when detecting "Desktop Large" device screen size.
        /// Defaults to "HorizontalLabelColumnWidthPct" if not explicitly set
        /// </summary>
        [Parameter] public double ElasHorizontalLabelColumnWidthPct { get; set; } = 0;

        /// <summary>
        /// Horizontal gap between label and inputs
        /// </summary>
        [Parameter] public string HorizontalColGap { get; set; } = "2rem";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Phone Horizontal" device screen size.
        /// Defaults to "HorizontalColGap" if not explicitly set
        /// </summary>
        [Parameter] public string PhabHorizontalColGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Tablet Portrait" device screen size.
        /// Defaults to "HorizontalColGap" if not explicitly set
        /// </summary>
        [Parameter] public string TabpHorizontalColGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Tablet Landscape" device screen size.
        /// Defaults to "HorizontalColGap" if not explicitly set
        /// </summary>
        [Parameter] public string TablHorizontalColGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Notebooks and Tablets" device screen size.
        /// Defaults to "HorizontalColGap" if not explicitly set
        /// </summary>
        [Parameter] public string NoteHorizontalColGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Desktop Small" device screen size.
        /// Defaults to "HorizontalColGap" if not explicitly set
        /// </summary>
        [Parameter] public string DeskHorizontalColGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Desktop Large" device screen size.
        /// Defaults to "HorizontalColGap" if not explicitly set
        /// </summary>
        [Parameter] public string ElasHorizontalColGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs
        /// </summary>
        [Parameter] public string HorizontalRowGap { get; set; } = "0.75rem";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Phone Horizontal" device screen size.
        /// Defaults to "HorizontalRowGap" if not explicitly set
        /// </summary>
        [Parameter] public string PhabHorizontalRowGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Tablet Portrait" device screen size.
        /// Defaults to "HorizontalRowGap" if not explicitly set
        /// </summary>
        [Parameter] public string TabpHorizontalRowGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Tablet Landscape" device screen size.
        /// Defaults to "HorizontalRowGap" if not explicitly set
        /// </summary>
        [Parameter] public string TablHorizontalRowGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Notebooks and Tablets" device screen size.
        /// Defaults to "HorizontalRowGap" if not explicitly set
        /// </summary>
        [Parameter] public string NoteHorizontalRowGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Desktop Small" device screen size.
        /// Defaults to "HorizontalRowGap" if not explicitly set
        /// </summary>
        [Parameter] public string DeskHorizontalRowGap { get; set; } = "";

        /// <summary>
        /// Horizontal gap between label and inputs when detecting "Desktop Large" device screen size.
        /// Defaults to "HorizontalRowGap" if not explicitly set
        /// </summary>
        [Parameter] public string ElasHorizontalRowGap { get; set; } = "";

        /// <summary>
        /// Virtual Validation Function
        /// </summary>
        /// <returns></returns>
        public virtual async Task<bool> Validate()
        {
            // Return
            return await Task.FromResult(true);
        }
    }
}

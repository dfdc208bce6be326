/*
 * Base class for the content block components; it declares the parameters a parent can pass to any
 * block but renders nothing itself.
 */
using System;
using Microsoft.AspNetCore.Components;
using Garmerio.API.Models.Content;
using Garmerio.Components.Navigation;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsRenderComponent : ComponentBase
    {
        /// <summary>
        /// Declared as a const, so its true value is compiled into any code that reads it.
        /// </summary>
        public const bool ScrollToComplete = true;

        [Parameter]
        public CsTree CsTree { get; set; }

        [Parameter]
        public string UnitColor { get; set; } = "";

        [Parameter]
        public string SectionId { get; set; } = "";

        [Parameter]
        public EventCallback<UnitBase> OnComplete { get; set; }

        [Parameter]
        public Guid? CurrentPageId { get; set; }

        [Parameter]
        public bool PreviewMode { get; set; }
    }
}

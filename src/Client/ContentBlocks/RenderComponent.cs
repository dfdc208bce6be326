/*
 * Base class for the content-block components, declaring the parameters that SectionComponent
 * passes to every unit it renders.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.Navigation;
using Microsoft.AspNetCore.Components;
using System;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class RenderComponent : ComponentBase

    {
        #region Parameters

        [Parameter] public TreeComponent TreeComponent { get; set; }

        [Parameter] public EventCallback<UnitBase> OnComplete { get; set; }

        [Parameter] public Guid? CurrentPageId { get; set; }

        [Parameter] public string UnitColor { get; set; } = "";

        [Parameter] public string SectionId { get; set; } = "";

        /// <summary>
        /// SectionComponent reads this constant by reflection to decide whether a unit gets the
        /// "scroll" class.
        /// </summary>
        public const bool ScrollToComplete = true;
        #endregion
    }
}

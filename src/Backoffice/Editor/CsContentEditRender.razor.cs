/*
 * Declares IDisposable for the component, so the framework calls Dispose to unhook
 * LocationChanged, and holds the two query dictionaries that CheckQuery compares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using Microsoft.AspNetCore.Components;
using Halide;
using Newtonsoft.Json;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Interfaces;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Extensions;
using Garmerio.Shared.Services;
using Garmerio.Models;
using Garmerio.Components.Navigation;

namespace Garmerio.Components.Backoffice.Editor
{
	public partial class CsContentEditRender : IDisposable
	{
        private Dictionary<string, string> QueryParams = new Dictionary<string, string>();

        /// <summary>
        /// Values that CheckQuery last acted on; starts empty.
        /// </summary>
        private Dictionary<string, string> LastQueryParams = new Dictionary<string, string>();
    }
}

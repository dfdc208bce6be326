/*
 * Content names per data type from settings, "{Type}" substitution in labels, and [ShortCode]
 * property substitution in texts.
 */
using System;
using System.Collections.Generic;
using Garmerio.API.Models.Settings;
using Garmerio.Core.Models;

namespace Garmerio.Shared.Services
{
	public interface IShortCodeService
	{
		Dictionary<Type, string> GetContentNames(ContentNameSettings settings, bool forList = false);
		string ParseContentField(string value, Dictionary<Type, string> contentNames);
		string ReplaceShortCodes(string value, DataEntity[] entities);
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Settings;
using Garmerio.Core.Models;

namespace Garmerio.Shared.Services
{
	/// <summary>
	/// Content names from the settings, "{Type}" codes in field labels, and the [ShortCode]
	/// properties of entities in texts such as notifications.
	/// </summary>
	public class ShortCodeService : IShortCodeService
	{
		/// <summary>
		/// Each data type whose "{Type}Name" (or, for lists, "{Type}ListName") setting has a value.
		/// </summary>
		public Dictionary<Type, string> GetContentNames(ContentNameSettings settings, bool forList = false)
		{
			var names = new Dictionary<Type, string>();
			if (settings == null) return names;
			foreach (var type in Assemblies.GetDataTypes())
			{
				var value = settings.GetType().GetProperty(type.Name + (forList ? "ListName" : "Name"))?.GetValue(settings) as string;
				if (!string.IsNullOrEmpty(value)) names[type] = value;
			}
			return names;
		}

		/// <summary>
		/// Replaces each "{TypeName}" with that type's content name.
		/// </summary>
		public string ParseContentField(string value, Dictionary<Type, string> contentNames)
		{
			if (string.IsNullOrEmpty(value) || contentNames == null) return value;
			foreach (var name in contentNames) value = value.Replace("{" + name.Key.Name + "}", name.Value);
			return value;
		}

		/// <summary>
		/// Replaces the code of every [ShortCode] property of the given entities with its value.
		/// </summary>
		public string ReplaceShortCodes(string value, DataEntity[] entities)
		{
			if (string.IsNullOrEmpty(value)) return value;
			foreach (var entity in entities.Where(e => e != null))
			{
				foreach (var property in entity.GetType().GetProperties())
				{
					var shortCode = property.GetCustomAttribute<ShortCode>();
					if (shortCode != null && !string.IsNullOrEmpty(shortCode.Code)) value = value.Replace(shortCode.Code, property.GetValue(entity)?.ToString() ?? string.Empty);
				}
			}
			return value;
		}
	}
}

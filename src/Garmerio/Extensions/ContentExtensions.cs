/*
 * Extension that picks a display name for any DataEntity. Content and Media use Name and UserBase
 * uses FullName. Other types try a SettingsObject attribute, then a public Name property read by
 * reflection, and finally fall back to the Id as text.
 */
using Garmerio.API.Models.User;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Attributes;
using System.Reflection;

namespace Garmerio.Extensions
{
    public static class ContentExtensions
    {
        public static string GetName(this DataEntity entity)
        {
            switch (entity)
            {
                case Content content: return content.Name;
                case UserBase user: return user.FullName;
                case Media media: return media.Name;
                default:
                {
                    var so = entity.GetType().GetCustomAttribute<SettingsObject>();
                    // For example, Section "Billing" and Title "Tax" give "Billing Settings -
                    // Tax".
                    if (so != null) return so.Section + " Settings - " + so.Title;
                    PropertyInfo prop = entity.GetType().GetProperty("Name");
                    if (prop != null) return (string)prop.GetValue(entity);
                    break;
                }
            } 
            return entity.Id.ToString();
        }
    }
}

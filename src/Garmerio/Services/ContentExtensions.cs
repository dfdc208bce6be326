/*
 * Builds a small-size thumbnail URL for a DataEntity by reflection, choosing a property by
 * attribute and reading its Entity object's Url.
 */
using Garmerio.Core.Models;
using Garmerio.API.Models;
using Garmerio.API.Models.Attributes;
using System.Linq;
using System.Reflection;

namespace Garmerio.Services
{
    public static class ContentExtensions
    {
        public static string GetThumbnailUrl(this DataEntity entity)
        {
            var thumbnailProp = entity.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<SquareThumbnail>() != null);
            // A square thumbnail counts only when its field and that field's Entity are both set;
            // otherwise the card-thumbnail property is tried.
            if (thumbnailProp == null || thumbnailProp.GetValue(entity) == null || thumbnailProp.PropertyType.GetProperty("Entity").GetValue(thumbnailProp.GetValue(entity)) == null)
               thumbnailProp = entity.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<CardThumbnail>() != null);
            // An ImageField property is tried only when there is no card-thumbnail property, so an
            // empty card thumbnail yields null.
            if (thumbnailProp == null)
                thumbnailProp = entity.GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(ImageField), false).Any()).FirstOrDefault();

            if (thumbnailProp != null)
            {
                var field = thumbnailProp.GetValue(entity);
                var file = field?.GetType().GetProperty("Entity")?.GetValue(field);
                if (file != null)
                {
                    return file.GetType().GetProperty("Url")?.GetValue(file)?.ToString() + "?size=small";
                }
            }

            return null;
        }
    }
}

/*
 * Reads an item's field value by name, and returns the given default when the item has no such
 * field.
 */
using Sitecore.Data.Items;

namespace Dortenex.M.SiteCore.Integration.Components
{
    public static class ItemExtensions
    {
        public static string GetField(this Item item, string fieldName, string defaultValue)
        {
            var field = item.Fields[fieldName];
            return field == null ? defaultValue : field.Value;
        }
    }
}

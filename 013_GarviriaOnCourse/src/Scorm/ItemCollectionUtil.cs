/*
 * Static helpers that copy items from an observable item collection into an array or another
 * collection, keeping enumeration order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garviria.OnCourse.Scorm
{
    public class ItemCollectionUtil
    {
        public ItemCollectionUtil()
        {
        }

        public static Item[] ItemsToArray(ObservableCollection<Item> Items)
        {
            List<Item> result = new List<Item>();
            foreach (Item item in Items)
            {
                result.Add(item);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Adds items one at a time, so the destination raises a separate CollectionChanged for
        /// each item.
        /// </summary>
        public static void ItemsAddRange(ObservableCollection<Item> ItemsDestination, ObservableCollection<Item> ItemsSource)
        {
            foreach (Item item in ItemsSource)
            {
                ItemsDestination.Add(item);
            }
        }
    }
}

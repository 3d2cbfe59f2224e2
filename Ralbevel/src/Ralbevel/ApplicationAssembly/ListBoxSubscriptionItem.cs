/*
 * Plain data item for a subscription list entry, with flags controlling which action buttons are
 * shown.
 */
using System.Windows.Media;

namespace Ralbevel.ApplicationAssembly
{
    public class ListBoxSubscriptionItem
    {
        /// <summary>
        /// Shared by all instances, so each new item gets the next id, starting at 1, and the count
        /// is never reset here.
        /// </summary>
        public static int ElementIdCounter = 1;
        public ListBoxSubscriptionItem()
        {
            ElementId = ElementIdCounter++;
        }

        public int ElementId { get; set; }
        public string Text { get; set; }
        public Brush TextColor { get; set; }
        public int ID { get; set; }
        public bool IsButtonOpenVisible { get; set; }
        public bool IsButtonCreateVisible { get; set; }
        public bool IsButtonReactivateVisible { get; set; }
        public bool IsButtonCancelVisible { get; set; }
    }
}

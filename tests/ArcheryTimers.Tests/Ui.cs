/*
 * Gives tests user-style actions on Xamarin.Forms views: finding elements by a depth-first walk,
 * clicking buttons, activating menu items, firing tap recognizers and building list rows. Find and
 * Row are used together to inspect or act on an item as its list would show it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace ArcheryTimers.Tests
{
    /// <summary>What a user does to the views; call these on the main looper.</summary>
    public static class Ui
    {
        public static IEnumerable<Element> Descendants(Element root)
        {
            // A popup is walked through its Content and any other element through its logical
            // children. Null children are skipped.
            IEnumerable<Element> children = root is Popup popup ? new Element[] { popup.Content } : ((IElementController)root).LogicalChildren;
            foreach (var child in children.Where(c => c != null))
            {
                yield return child;
                foreach (var grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>
        /// Returns the first match in parent-before-child order. A null match takes the first T,
        /// and First throws if nothing matches.
        /// </summary>
        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
            => Descendants(root).OfType<T>().First(e => match == null || match(e));

        public static void Click(Button button) => ((IButtonController)button).SendClicked();

        public static void Activate(MenuItem item) => ((IMenuItemController)item).Activate();

        public static void Tap(View view)
        {
            // Only the first tap recognizer is fired, with the view as its sender.
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        }

        /// <summary>Builds one row of a list for the given item, as the list would.</summary>
        public static View Row(ItemsView list, object item)
        {
            // The row comes fresh from the template and is not the one on screen.
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = item;
            return row;
        }
    }
}

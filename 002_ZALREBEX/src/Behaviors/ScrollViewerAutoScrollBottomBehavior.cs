/*
 * Attached bool property that acts as a one-shot trigger: setting it to true on a ScrollViewer
 * scrolls that viewer to the end and then resets the property to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALREBEX.Behaviors
{
    public class ScrollViewerAutoScrollBottomBehavior
    {
        public static readonly DependencyProperty AutoScrollToBottomProperty = 
             DependencyProperty.RegisterAttached("AutoScrollToBottom", typeof(bool), typeof(ScrollViewerAutoScrollBottomBehavior),
            new PropertyMetadata(false, (o, e) =>
            {
                var scrollViewer = o as ScrollViewer;
                if (scrollViewer == null)
                    return;

                if ((bool)e.NewValue)
                {
                    scrollViewer.ScrollToEnd();
                    // Resetting to false lets the next true count as a change, so the callback
                    // fires again; SetCurrentValue leaves any binding on the property in place.
                    o.SetCurrentValue(AutoScrollToBottomProperty, false);
                }
            }));

        public static bool GetAutoScrollToBottom(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollToBottomProperty);
        }

        public static void SetAutoScrollToBottom(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToBottomProperty, value);
        }
    }
}

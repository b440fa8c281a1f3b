/*
 * Behavior that plays a Storyboard on a window before letting the window close. The first close is
 * cancelled and the Storyboard starts; when the Storyboard completes, the window is closed again,
 * and with the handler removed it really closes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;

namespace ZALREBEX.XAML.Behaviors
{
    public class WindowCloseAnimationBehavior : Behavior<Window>
    {
        #region Dependency Properties

        public static readonly DependencyProperty StoryboardProperty =
            DependencyProperty.Register("Storyboard",
                                        typeof(Storyboard),
                                        typeof(WindowCloseAnimationBehavior),
                                        new PropertyMetadata(null));

        public Storyboard Storyboard
        {
            get { return (Storyboard)GetValue(StoryboardProperty); }
            set { SetValue(StoryboardProperty, value); }
        }

        #endregion

        #region Behavior Members

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Closing += onWindowClosing;
        }

        #endregion

        #region Utility Methods
        private void onWindowClosing(object sender, CancelEventArgs e)
        {
            // With no Storyboard set, the window closes at once.
            if (Storyboard == null)
                return;

            e.Cancel = true;
            // Removing the handler first lets the Close() in Storyboard_Completed go through;
            // otherwise that call would be cancelled and would restart the animation endlessly.
            AssociatedObject.Closing -= onWindowClosing;
            Storyboard.Completed += Storyboard_Completed;
            Storyboard.Begin(AssociatedObject);
        }

        private void Storyboard_Completed(object sender, System.EventArgs e)
        {
            AssociatedObject.Close();
        }

        #endregion
    }
}

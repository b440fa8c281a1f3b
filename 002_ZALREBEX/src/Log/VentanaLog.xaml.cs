using ZALREBEX.Log;
using System.Windows;



namespace ZALREBEX.Log
{
    public partial class VentanaLog : Window
    {
        /// <summary>
        /// Constructor de la clase VentanaLog
        /// </summary>
        public VentanaLog()
        {
            InitializeComponent();

            DataContext = ViewModel;
            // Con AutoScroll, cada línea nueva lleva la vista al final
            ViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(VentanaLogViewModel.ContenidoLog) && ViewModel.AutoScroll)
                {
                    // Queued on the Dispatcher, so the scroll runs on the UI thread whatever
                    // thread raised PropertyChanged.
                    Dispatcher.BeginInvoke(new System.Action(() => Behaviors.ScrollViewerAutoScrollBottomBehavior.SetAutoScrollToBottom(Desplazamiento, true)));
                }
            };
        }



        /// <summary>
        /// ViewModel que conecta con la parte de ViewModel
        /// </summary>
        public VentanaLogViewModel ViewModel { get; private set; } = new VentanaLogViewModel();
   




        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var ViewModel = DataContext as VentanaLogViewModel;

            // Unless ForzarCierre is set, closing only hides the window. The same instance and its
            // contents can then be shown again.
            if ((ViewModel!=null) && !ViewModel.ForzarCierre)
            {
                    this.Hide();

                    e.Cancel = true;
            }
        }
    }
}

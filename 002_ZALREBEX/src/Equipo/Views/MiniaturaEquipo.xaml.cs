using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using ZALREBEX.Equipo.ViewModels;

namespace ZALREBEX.Equipo.Views
{
    public partial class MiniaturaEquipo : System.Windows.Controls.UserControl
    {
        public MiniaturaEquipo()
        {
            InitializeComponent();
        }

        private void Myself_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            EquipoViewModel vm = this.DataContext as EquipoViewModel;
            if (vm != null)
            {
                vm.PropertyChanged += new PropertyChangedEventHandler(VM_PropertyChanged);
            }
        }

        private void btnMute_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as EquipoViewModel)?.CmdMute.Execute(null);
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DuracionIndicadorActividad")
            {
                // PropertyChanged may be raised from a non-UI thread, and the style, trigger and
                // storyboard objects belong to the dispatcher, so the rebuild runs there.
                this.Dispatcher.Invoke(new Action(CambiaAnimacionIndicadorActividad));
            }
        }

        private void CambiaAnimacionIndicadorActividad()
        {
            // This relies on the first trigger's first enter action holding the blink storyboard.
            // Any other layout makes the method return without changing anything.
            BeginStoryboard inicioActual = IndicadorActividad.Style.Triggers[0].EnterActions[0] as BeginStoryboard;
            if (inicioActual == null)
                return;

            Storyboard storyboardActual = inicioActual.Storyboard;
            if (storyboardActual == null)
                return;

            // The storyboard is cloned because one taken from a style may be frozen and cannot be
            // edited in place.
            Storyboard storyboardNuevo = storyboardActual.Clone();
            ColorAnimation animacionActual = storyboardNuevo.Children[0] as ColorAnimation;
            if (animacionActual == null)
                return;

            ColorAnimation animacionNueva = animacionActual.Clone();
            // The new blink period is the view model's DuracionIndicadorActividad.
            animacionNueva.Duration = new Duration((this.DataContext as EquipoViewModel).DuracionIndicadorActividad);
            storyboardNuevo.Children.Clear();
            storyboardNuevo.Children.Add(animacionNueva);

            BeginStoryboard inicioNuevo = new BeginStoryboard();
            inicioNuevo.Storyboard = storyboardNuevo;
            // This swaps in the rebuilt action.
            IndicadorActividad.Style.Triggers[0].EnterActions.Clear();
            IndicadorActividad.Style.Triggers[0].EnterActions.Add(inicioNuevo);
        }
    }
}

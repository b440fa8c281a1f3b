using Microsoft.Win32;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


using ZALREBEX.Equipo.ViewModels;


namespace ZALREBEX.Equipo.Views
{
    /// <summary>
    /// Interaction logic for MiniaturaEquipoV2.xaml
    /// </summary>
    public partial class MiniaturaEquipoV2 : UserControl
    {
        public MiniaturaEquipoV2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old view model to the new one, so a card
        /// that gets a new DataContext stops reacting to the previous device.
        /// </summary>
        private void Myself_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            EquipoViewModelV2 _anterior = e.OldValue as EquipoViewModelV2;
            if (_anterior != null)
                _anterior.PropertyChanged -= VM_PropertyChanged;
            EquipoViewModelV2 _nuevo = this.DataContext as EquipoViewModelV2;
            if (_nuevo != null)
                _nuevo.PropertyChanged += VM_PropertyChanged;
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the activity duration rebuilds the pulse; other property changes are ignored
            // here.
            if(e.PropertyName=="DuracionIndicadorActividad")
            {
                // The view model may raise the event off the UI thread, and the Style and its
                // triggers can only be touched on the dispatcher thread.
                Dispatcher.Invoke(CambiaAnimacionIndicadorActividad);
            }
        }

        private void CambiaAnimacionIndicadorActividad()
        {
            // Assumes the Ellipse style declared in XAML: trigger 0 on IsVisible, with a
            // BeginStoryboard as its first enter action.
            BeginStoryboard _BeginStoryboard = IndicadorActividad.Style.Triggers[0].EnterActions[0] as BeginStoryboard;
            if (_BeginStoryboard != null)
            {
                Storyboard _Storyboard = _BeginStoryboard.Storyboard; // La animación
                if (_Storyboard != null)
                {
                    // The storyboard from the style is cloned, so the edited animation is a
                    // separate copy.
                    Storyboard _rStoryboardClonado = _Storyboard.Clone();
                    ColorAnimation _ColorAnimationClonada = _rStoryboardClonado.Children[0] as ColorAnimation;
                    if (_ColorAnimationClonada != null)
                    {
                        ColorAnimation _ColorAnimationConNuevaDuracion = _ColorAnimationClonada.Clone();
                        // DataContext must still be an EquipoViewModelV2 here, otherwise this line
                        // throws.
                        _ColorAnimationConNuevaDuracion.Duration = new Duration((DataContext as EquipoViewModelV2).DuracionIndicadorActividad); // Cambiamos la duración de la animación

                        _rStoryboardClonado.Children.Clear();
                        _rStoryboardClonado.Children.Add(_ColorAnimationConNuevaDuracion);

                        BeginStoryboard _NuevoBeginStoryboard = new BeginStoryboard();
                        _NuevoBeginStoryboard.Storyboard = _rStoryboardClonado;
                        // The applied style is sealed, so trigger 0 is rebuilt with the new
                        // BeginStoryboard in a copy of the style. Applying the copy starts the new
                        // animation if the indicator is visible; otherwise it starts the next time
                        // IsVisible becomes true.
                        IndicadorActividad.Style = MiniaturaEquipo.CopiaEstiloConInicio(IndicadorActividad.Style, _NuevoBeginStoryboard); // Ponemos la animación nueva en el trigger equivalente
                    }
                }
            }
        }
    }
}

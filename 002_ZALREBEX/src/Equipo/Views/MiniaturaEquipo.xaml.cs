/*
 * Drives an activity indicator whose colour animation lasts as long as the view model's
 * DuracionIndicadorActividad, and passes mute button clicks to the view model's CmdMute. When the
 * DataContext becomes an EquipoViewModel, the control listens for its property changes. A change
 * to that property is handled on the UI thread. There the storyboard from the first trigger of the
 * indicator's style is cloned and given a copy of its first ColorAnimation with the new duration.
 * CopiaEstiloConInicio then rebuilds the style around it.
 */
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

        /// <summary>
        /// Only an EquipoViewModel is subscribed to; any other DataContext value is ignored.
        /// </summary>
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
                // Invoke blocks until the style change has run on the dispatcher thread, because
                // WPF elements may only be changed there.
                this.Dispatcher.Invoke(new Action(CambiaAnimacionIndicadorActividad));
            }
        }

        private void CambiaAnimacionIndicadorActividad()
        {
            // If the first enter action of the first trigger is not a BeginStoryboard, the
            // indicator keeps its current style.
            BeginStoryboard inicioActual = IndicadorActividad.Style.Triggers[0].EnterActions[0] as BeginStoryboard;
            if (inicioActual == null)
                return;

            Storyboard storyboardActual = inicioActual.Storyboard;
            if (storyboardActual == null)
                return;

            // The clone can be edited, unlike the storyboard held by the sealed style.
            Storyboard storyboardNuevo = storyboardActual.Clone();
            ColorAnimation animacionActual = storyboardNuevo.Children[0] as ColorAnimation;
            if (animacionActual == null)
                return;

            ColorAnimation animacionNueva = animacionActual.Clone();
            // A TimeSpan of 0.5 seconds gives each colour cycle a Duration of 0.5 seconds.
            animacionNueva.Duration = new Duration((this.DataContext as EquipoViewModel).DuracionIndicadorActividad);
            // Any other children of the storyboard are dropped, so only the resized animation
            // remains.
            storyboardNuevo.Children.Clear();
            storyboardNuevo.Children.Add(animacionNueva);

            BeginStoryboard inicioNuevo = new BeginStoryboard();
            inicioNuevo.Storyboard = storyboardNuevo;
            // The applied style is sealed, so trigger 0 is rebuilt with the new action in a copy
            // of the style. Applying the copy starts the new animation if the indicator is
            // visible; otherwise it starts the next time IsVisible becomes true.
            IndicadorActividad.Style = CopiaEstiloConInicio(IndicadorActividad.Style, inicioNuevo);
        }

        /// <summary>
        /// Copia del estilo con la acción de entrada de su primer trigger cambiada por inicioNuevo
        /// </summary>
        internal static Style CopiaEstiloConInicio(Style estiloActual, BeginStoryboard inicioNuevo)
        {
            // The first trigger must be a property Trigger, or this cast throws; only its setters
            // and the new enter action are carried over.
            Trigger triggerActual = (Trigger)estiloActual.Triggers[0];
            Trigger triggerNuevo = new Trigger { Property = triggerActual.Property, Value = triggerActual.Value, SourceName = triggerActual.SourceName };
            foreach (SetterBase setter in triggerActual.Setters)
                triggerNuevo.Setters.Add(setter);
            triggerNuevo.EnterActions.Add(inicioNuevo);

            // Resources and setters are shared with the old style, not copied; the remaining
            // triggers keep their order after the new one.
            Style estiloNuevo = new Style(estiloActual.TargetType, estiloActual.BasedOn);
            estiloNuevo.Resources = estiloActual.Resources;
            foreach (SetterBase setter in estiloActual.Setters)
                estiloNuevo.Setters.Add(setter);
            estiloNuevo.Triggers.Add(triggerNuevo);
            for (int i = 1; i < estiloActual.Triggers.Count; i++)
                estiloNuevo.Triggers.Add(estiloActual.Triggers[i]);
            return estiloNuevo;
        }
    }
}

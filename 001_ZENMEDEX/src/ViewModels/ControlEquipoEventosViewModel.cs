/*
 * Builds the list of one device's remote events and sends one of them when its button command
 * runs. The constructor copies this device's stored event definitions that are flagged as used
 * into EventosRemotos. CmdEnviarEvento passes its parameter, the event number, to
 * EnviaEventoRemotoAsync. That method finds the matching entry and asks for confirmation when the
 * entry requires it. It then awaits the device's send call while the entry is flagged as sending.
 */
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Commands;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.ViewModels;
using ZALREBEX.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZENMEDEX.ViewModels
{
    public class ControlEquipoEventosViewModel : EquipoViewModel
    {
        private RelayCommand mCmdEnviarEvento;

        public List<EventoRemotoViewModel> EventosRemotos { get; private set; } = new List<EventoRemotoViewModel>();
        public bool TieneEventos => EventosRemotos != null && EventosRemotos.Count > 0;

        public ControlEquipoEventosViewModel() : base()
        {

        }

        public ControlEquipoEventosViewModel(EquipoBase Equipo) : base(Equipo)
        {
            // Only stored events whose serial number matches this device and that are flagged as
            // used are taken, sorted by event number, so the buttons follow event order.
            var EventosBD = DatosConfig.EventosRemotos.OrderBy(Ev => Ev.NumEvento).Where(Ev => Ev.NumSerieEquipo == Equipo.NúmeroSerie && Ev.Usado);
            if (EventosBD != null)
            {
                foreach (DatosEventoRemotoBD EvBD in EventosBD)
                {
                    EventosRemotos.Add(new EventoRemotoViewModel() { NumEvento = EvBD.NumEvento, TextoBoton = EvBD.TextoAcción, Confirmar = EvBD.Confirmar });
                }
            }
            // A plain List raises no change events, so one notification is raised after filling
            // it.
            NotifyPropertyChanged(nameof(EventosRemotos));
        }

        public RelayCommand CmdEnviarEvento
        {
            get
            {
                // The command is created on first access, and only once a device is set; with no
                // device the getter returns null, so a bound button gets no command.
                if (mCmdEnviarEvento == null && Equipo != null)
                    mCmdEnviarEvento = new RelayCommand((o) => { _ = EnviaEventoRemotoAsync(o); });
                return mCmdEnviarEvento;
            }
        }

        private async Task EnviaEventoRemotoAsync(object o)
        {
            if (Equipo == null)
                return;
            // The parameter must be a boxed int; only event numbers 1 to 8 go on to a lookup.
            int NumEvento = (int)o;
            EventoRemotoViewModel Evento = null;
            if (NumEvento > 0 && NumEvento < 9)
            {
                // If the list held the same number twice, the last match would be the one used.
                foreach (EventoRemotoViewModel Ev in EventosRemotos)
                {
                    if (Ev.NumEvento == NumEvento)
                        Evento = Ev;
                }
                if (Evento != null) // Puede ser null si está deshabilitado
                {
                    bool EnviarConfirmado = true;
                    if (Evento.Confirmar)
                    {
                        // The mouse position is relative to the main window, so the window's Left
                        // and Top are added. For example, the mouse at (100, 40) in a window at
                        // Left 200 and Top 50 gives (300, 90), which places the question near the
                        // clicked button.
                        System.Windows.Point posConfirmar = System.Windows.Input.Mouse.GetPosition(System.Windows.Application.Current.MainWindow);
                        posConfirmar.X += System.Windows.Application.Current.MainWindow.Left;
                        posConfirmar.Y += System.Windows.Application.Current.MainWindow.Top;
                        EnviarConfirmado = Avisador.PreguntaBool(string.Format(Properties.TextosConfigEquiposEventos.txtConfirmarEnvio, Evento.TextoBoton, Equipo.NombreEnPantalla), true, posConfirmar);
                    }
                    if (EnviarConfirmado)
                    {
                        // The wait cursor is set for the whole application while the send is
                        // awaited.
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        // Enviando and the wait cursor are cleared whether or not the send succeeds.
                        Evento.Enviando = true;
                        try
                        {
                            await Equipo.EnviaEventoVirtualAsync(NumEvento);
                        }
                        catch (Exception ex)
                        {
                            // A failed send is only logged, and the user sees no message from this
                            // method.
                            Logger.Log(this, ex);
                        }
                        finally
                        {
                            Evento.Enviando = false;
                            System.Windows.Input.Mouse.OverrideCursor = null;
                        }
                    }
                }
            }
        }
    }
}

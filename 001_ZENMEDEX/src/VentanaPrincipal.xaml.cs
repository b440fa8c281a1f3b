/*
 * Main window that shows one control per stored device, up to a limit, and keeps the status bar
 * and database in step with them. After the window first renders, the log window opens in
 * developer mode, a demo countdown starts if the licence is not valid, and devices are loaded.
 * Loading clears the current controls, can check device presence on the network, then builds a
 * device, view model and control for each database entry. Property changes from each device update
 * the connected count or write the changed data back to the database. Closing the window disposes
 * the view models, stops the logger and shuts the application down.
 */
using ZALREBEX.Avisos;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.ViewModels;
using ZENMEDEX.Properties;
using ZALREBEX.Licencia;
using ZALREBEX.Log;
using ZENMEDEX.ViewModels;
using ZALREBEX.Equipo.Views;
using ZENMEDEX.Views;
using AldeNia;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ZENMEDEX
{
    /// <summary>
    /// Lógica de interacción para VentanaPrincipal.xaml
    /// </summary>
    public partial class VentanaPrincipal : Window, INotifyPropertyChanged
    {
        string mTextoModoDemo;
        /// <summary>
        /// A negative value removes the limit (see CargaEquiposAsync); App replaces the default of
        /// 40 with the licence's count when the licence is valid.
        /// </summary>
        public int NumMaxEquipos { get; set; } = 40;

        #region Propiedades Use Always
        public string TextoBarraEstado
        {
            get { return mTextoBarraEstado; }
            set
            {
                if (mTextoBarraEstado != value)
                {
                    mTextoBarraEstado = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string TextoModoDemo
        {
            get { return mTextoModoDemo; }
            set
            {
                if (mTextoModoDemo != value)
                {
                    mTextoModoDemo = value;
                    NotifyPropertyChanged();
                }
            }

        }

        public bool PermisoAdmin
        {
            get
            {
                // True for both Admin and Desarrollador; a plain user or an unknown level gets
                // false.
                return App.NivelAcceso == NivelesAcceso.Admin || App.NivelAcceso == NivelesAcceso.Desarrollador;
            }
        }
        #endregion

        #region Eventos INotifypropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string Propiedad = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        #endregion

        #region Variables
        ObservableCollection<ControlEquipoEventos> ListaControles = new ObservableCollection<ControlEquipoEventos>();
        ObservableCollection<ControlEquipoEventosViewModel> ListaViewModelsEquipo = new ObservableCollection<ControlEquipoEventosViewModel>();

        string mTextoBarraEstado = Textos.txtEstadoInicializando;

        double ZoomMiniaturas = 1;
        VentanaAcercaDe ventanaAcercaDe;
        #endregion

        #region Constructor
        public VentanaPrincipal()
        {
            InitializeComponent();
            // Set explicitly because the access dialog was the first window created, and App's
            // OnMainWindowClose shutdown mode must apply to this window.
            Application.Current.MainWindow = this;

            lblSinEquipos.Visibility = Visibility.Hidden;

        }

        
        #endregion

        #region Eventos Controles
        /// <summary>
        /// Comprueba los equipos en la base de datos y carga los que encuentre
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // VLog is non-null only when logging is enabled, so the log window opens only in
            // developer mode with logging on.
            if (App.VLog != null && App.NivelAcceso == NivelesAcceso.Desarrollador)
            {
                App.VLog.Show();
            }

            if (!App.Licencia.Valida)
            {
                // Demo timer events are subscribed only without a valid licence.
                App.Licencia.SegundoPasado += Licencia_SegundoPasado;
                App.Licencia.DemoExpirada += Licencia_DemoExpirada;

                lblModoDemo.Visibility = Visibility.Visible;
                // Called once directly so the demo label shows the remaining time before the first
                // tick.
                Licencia_SegundoPasado(null, EventArgs.Empty);

            }

            CargaEquiposAsync(false);
        }

        private void Licencia_DemoExpirada(object sender, EventArgs e)
        {
            TextoModoDemo = Textos.msgDemoExpirada;
            Avisador.AvisaInfo(this, Textos.msgDemoExpirada);
            // Ends the application once the demo time runs out and the notice is closed.
            Application.Current.Shutdown();
        }

        private void Licencia_SegundoPasado(object sender, EventArgs e)
        {
            string Tiempo;
            // Hours above zero shows hours too, e.g. 1 h 5 min 3 s gives "01:05:03", while 4 min 7
            // s gives "04:07".
            if (App.Licencia.TiempoRestante.Hours > 0)
            {
                Tiempo = App.Licencia.TiempoRestante.ToString(@"hh\:mm\:ss");
            }
            else
            {
                Tiempo = App.Licencia.TiempoRestante.ToString(@"mm\:ss");
            }

            TextoModoDemo = string.Format(Textos.msgDemoProgreso, Tiempo);
        }


        /// <summary>
        /// Libera los recursos antes de salir
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Each control's view model is disposed before logging stops, so anything they log
            // while closing is still written.
            foreach (var IEquipo in ListaControles)
            {
                ((EquipoViewModel)IEquipo.DataContext).Dispose();
            }

            Logger.Log(NivelesLog.Aplicacion, "Aplicación cerrada");
            Logger.Stop();

            if (App.VLog != null)
            {
                // ForzarCierre is set before Close is called on the log window.
                App.VLog.ViewModel.ForzarCierre = true;
                App.VLog.Close();
            }

            Application.Current.Shutdown();
        }

        private async Task CargaEquiposAsync(bool ComprobarPresencia = false)
        {
            try
            {
                TextoBarraEstado = Textos.txtEstadoBuscandoEquipos;

                // Clears the current controls first, because each load adds every device again.
                EliminaEquipos();

                if (DatosConfig.Equipos.Count > 0)
                {
                    if (ComprobarPresencia)
                    {
                        await CompruebaPresenciaEquiposAsync();
                    }

                    TextoBarraEstado = Textos.txtEstadoInicializando;

                    lblSinEquipos.Visibility = Visibility.Hidden;
                    int NumEquipos = 0;
                    foreach (var IdEquipo in DatosConfig.Equipos.Values)
                    {
                        // With no limit, the counter is skipped by short-circuit. With a limit of
                        // 2 and 3 devices, the counter reaches 1 and 2 and both are added; at 3
                        // the error is shown, database entries beyond 2 are deleted, and the loop
                        // stops.
                        if ((NumMaxEquipos < 0) || (++NumEquipos <= NumMaxEquipos))
                        {
                            AgregaNuevoEquipo(IdEquipo);
                        }
                        else
                        {
                            Avisador.AvisaError(string.Format(ZALREBEX.Properties.TextosVentanaBúsqueda.ErrNumEquiposRebasado, NumMaxEquipos));
                            DatosConfig.BorraEquiposSobrantes(NumMaxEquipos);
                            break;
                        }
                    }
                }
                else
                {
                    lblSinEquipos.Visibility = Visibility.Visible;
                    TextoBarraEstado = Textos.txtEstadoSinEquipos;
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged with the method name, not shown to the user.
                OnLog(NivelesLog.Error, "Excepción: " + ex.Message);
            }
        }

        private void AgregaNuevoEquipo(DatosEquipoBD EquipoBD)
        {
            EquipoIP NuevoEquipoIP = new EquipoIP(EquipoBD);

            switch (NuevoEquipoIP.Protocolo)
            {
                case ProtocolosComunicacion.JsonRPC:
                    // The JsonRPC setting is in seconds, so the default 20 becomes 20000 ms; the
                    // UDP setting below is already in milliseconds, default 2000. Other protocols
                    // keep the driver's own timeout.
                    NuevoEquipoIP.MilisegundosTimeoutDriver = DatosConfig.ParámetroInt("JsonRPC_Timeout", 20) * 1000;
                    break;

                case ProtocolosComunicacion.UDP:
                    NuevoEquipoIP.MilisegundosTimeoutDriver = DatosConfig.ParámetroInt("DriverUDP_Timeout", 2000);
                    break;
            }

            // Connection and data changes of this device reach Equipo_PropertyChanged.
            NuevoEquipoIP.PropertyChanged += Equipo_PropertyChanged;

            ControlEquipoEventosViewModel NuevoViewModel = new ControlEquipoEventosViewModel(NuevoEquipoIP);
            // Based on the numeric value of the access level being above zero, not on the
            // PermisoAdmin property of this window.
            NuevoViewModel.PermisoAdmin = (int)App.NivelAcceso > 0;
            NuevoViewModel.OnLog += MiniaturaEquipo_OnLog;

            ControlEquipoEventos NuevoControl = new ControlEquipoEventos();
            NuevoControl.DataContext = NuevoViewModel;
            NuevoControl.Margin = new Thickness(5);
            NuevoControl.VerticalAlignment = VerticalAlignment.Top;

            // The control goes into the visible container and both tracking lists, which
            // EliminaEquipos and the status count use later.
            ContenedorEquipos.Children.Add(NuevoControl);
            ListaControles.Add(NuevoControl);
            ListaViewModelsEquipo.Add(NuevoViewModel);

            //Asigna la vista
            NuevoViewModel.View = NuevoControl;
                     
            // Started only after the view model is wired to its control and to the lists.
            NuevoViewModel.Start();
        }

        void EliminaEquipos()
        {
            //Dispose antes de eliminarlos

            ListaViewModelsEquipo.Clear();
            ListaControles.Clear();

            // Each device control in the container has its device and view model disposed, then
            // the container is emptied.
            foreach (var MiniControl in ContenedorEquipos.Children)
            {
                if (MiniControl.GetType() == typeof(ControlEquipoEventos))
                {
                    EquipoViewModel VM = ((FrameworkElement)MiniControl).DataContext as EquipoViewModel;
                    VM.Equipo.Dispose();
                    VM.Dispose();
                }
            }

            ContenedorEquipos.Children.Clear();
        }

        async Task CompruebaPresenciaEquiposAsync()
        {
            // The progress box and wait cursor stay until the presence check finishes and are
            // removed before any warning appears.
            AvisadorProgeso Espera = new AvisadorProgeso(this, Textos.NombreAplicación, Textos.msgEsperaComprobación);
            Espera.MuestraAsync();

            Mouse.OverrideCursor = Cursors.Wait;

            await BuscadorEquipos.CompruebaEquiposAsync();

            Espera.Close();
            Mouse.OverrideCursor = null;

            // If none are found, a single warning is shown; otherwise only the number of stored
            // devices not found is reported, and only if it is above zero.
            if (BuscadorEquipos.NingunoEncontrado)
            {
                Avisador.AvisaWarning(this, Textos.msgNingúnEquipoEncontrado);
            }
            else
            {
                //Equipos en BD pero no encontrados
                int NumNoEncontrados = BuscadorEquipos.EnBDNoEncontrados;
                if(NumNoEncontrados > 0)
                {
                    Avisador.AvisaWarning(string.Format(Textos.msgEquiposNoEncontrados, NumNoEncontrados));
                }
            }
        }

        void ActualizaNumEquiposConectados()
        {
            int NumConectados = 0;
            int NumErrores = 0;
            int NumEquipos = ListaControles.Count;

            // Every device that is not connected counts as an error. For example, with 5 devices
            // and 3 connected, the error text is formatted with 3 and 2.
            foreach (var IEquipo in ListaViewModelsEquipo)
            {
                if (IEquipo.Equipo.Conectado)
                {
                    ++NumConectados;
                }
                else
                {
                    ++NumErrores;
                }
            }

            string Texto;

            if (NumErrores == 0)
            {
                Texto =  string.Format(Textos.txtEstadoRunningNormal, NumConectados);
            }
            else
            {
                Texto = string.Format(Textos.txtEstadoRunningErrores, NumConectados, NumErrores);
            }

            TextoBarraEstado = Texto;
        }

        /// <summary>
        /// Only devices whose serial number is already stored are updated; the whole device list is
        /// saved on every change.
        /// </summary>
        void ActualizaEquipoEnBaseDatos(EquipoIP Equipo)
        {
            //Si el equipo ya está en la bd lo actualiza con los datos que se parezcan a los que aparecen en la miniatura
            if (DatosConfig.Equipos.ContainsKey(Equipo.NúmeroSerie))
            {
                DatosConfig.Equipos[Equipo.NúmeroSerie].Nombre = Equipo.Nombre;
                DatosConfig.Equipos[Equipo.NúmeroSerie].DirIp = Equipo.DirIP;
                DatosConfig.Equipos[Equipo.NúmeroSerie].Modo = Equipo.Modo;
                DatosConfig.Equipos[Equipo.NúmeroSerie].VersionFirmware = Equipo.VersionFirmware.ToString();
                DatosConfig.GuardaEquipos();
                Logger.Log(NivelesLog.Warning, "Actualizados cambios en BD para el equipo " + Equipo.Nombre);
            }
        }

        private void Equipo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "Conectado" refreshes the status bar; changes to name, mode, IP or firmware are
            // written to the database; other properties are ignored.
            switch (e.PropertyName)
            {
                case "Conectado":
                    ActualizaNumEquiposConectados();
                    break;

                case "Nombre":
                case "Modo":
                case "DirIP":
                case "VersionFirmware":
                    ActualizaEquipoEnBaseDatos((EquipoIP)sender);
                    break;
            }
        }

        /// <summary>
        /// async void because it is an event handler; awaiting the load keeps the button disabled
        /// until the load has finished.
        /// </summary>
        private async void BtnRefrescar_Click(object sender, RoutedEventArgs e)
        {
            // Cada carga añade todos los equipos: no se pide otra hasta que acaba la que está en marcha
            ((Button)sender).IsEnabled = false;
            await CargaEquiposAsync(true);
            ((Button)sender).IsEnabled = true;
        }

        private void LnkLogo_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's address in an external process and marks the navigation handled, so
            // the window does not navigate itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void MnuSalir_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MnuConfigEquipos_Click(object sender, RoutedEventArgs e)
        {
            var VM = new DialogoConfigEquiposEventosViewModel();
            VM.NumMaxEquipos = NumMaxEquipos;
            // The dialog gets the same device limit this window uses.
            VM.Inicializa(false);

            var Ventana = new DialogoConfigEquiposEventos();
            Ventana.DataContext = VM;
            Ventana.Owner = this;
            Ventana.ShowDialog();

            // Devices are reloaded, without a presence check, only if the dialog reports changed
            // data.
            if (VM.DatosCambiados)
            {
                CargaEquiposAsync(false);
            }
        }

        private void MnuConfigOpciones_Click(object sender, RoutedEventArgs e)
        {
            VentanaConfiguración Ventana = new VentanaConfiguración();
            Ventana.OnLog += VentanaConfiguracion_OnLog;
            Ventana.Owner = this;
            Ventana.ShowDialog();
        }

        private void MnuAcercaDe_Click(object sender, RoutedEventArgs e)
        {
            if (ventanaAcercaDe != null)
            {
                ventanaAcercaDe = null;
            }

            // A new About window is created and shown modally on each click.
            ventanaAcercaDe = new VentanaAcercaDe();
            ventanaAcercaDe.Owner = this;
            ventanaAcercaDe.ShowDialog();
        }   

        private void SldEscala_ValorCambiado(object sender, EventArgs e)
        {
            // Only the slider value is stored here.
            ZoomMiniaturas = sldZoom.ValorZoom;
        }
        #endregion

        #region Eventos Logs externos

        /// <summary>
        /// These handlers pass external log messages to the Logger unchanged.
        /// </summary>
        private void Discover_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
        {
            Logger.Log(Nivel, Mensaje);
        }

        private void Finder_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
        {
            Logger.Log(Nivel, Mensaje);
        }

        private void MiniaturaEquipo_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
        {
            Logger.Log(Nivel, Mensaje);
        }

        /// <summary>
        /// CallerMemberName fills Origen with the calling method's name, so a failure in
        /// CargaEquiposAsync is logged as "CargaEquiposAsync--&gt;Excepción: ...".
        /// </summary>
        void OnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName] string Origen = "")
        {
            string TextoOrigen;

            if (Origen != "")
            {
                TextoOrigen = Origen + "-->" + Mensaje;
            }
            else
            {
                TextoOrigen = Mensaje;
            }

            Logger.Log(Nivel, TextoOrigen);
        }

        private void VentanaConfiguracion_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
        {
            // The "Config-->" prefix marks entries from the options window.
            Logger.Log(Nivel, "Config-->" + Mensaje);
        }
        #endregion
    }
}

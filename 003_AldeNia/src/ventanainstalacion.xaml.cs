/*
 * Holds the installation window's actions. Each action runs across every device stored in
 * DatosConfig.Equipos: backing up and restoring device configuration packages, copying the
 * configuration database, setting device clocks, and broadcasting UDP commands. Each per-device
 * loop works on a clone of the stored device data. The loop builds an EquipoIP, starts it, and
 * reads or sets its configuration through its Configurador. The loops, the close handler and the
 * buttons share two fields, isWorkingBackup and stopBackup. A running loop blocks any new action,
 * and closing the window only asks the loop to stop after the current device.
 */
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.Config;
using ZALREBEX.Equipo.Config.UCI;
using Conversiones = ZALREBEX.Definiciones.Conversiones;
using ZALREBEX.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AldeNia
{
    /// <summary>
    /// Lógica de interacción para VentanaInstalacion.xaml
    /// </summary>
    public partial class VentanaInstalacion : Window
    {
        /// <summary>
        /// Public delegate field, raised only through LanzaOnLog; it stays null and logging does
        /// nothing until a subscriber is assigned.
        /// </summary>
        public OnLogEventHandler OnLog;
        /// <summary>
        /// Folder from the last backup or restore selection; ExportarConfiguracion,
        /// ImportarConfiguracion and CreaCopiaSeguridadDB read it while a loop runs, so it must be
        /// set before the loop starts.
        /// </summary>
        private string folderName = @"C:\";

        public VentanaInstalacion()
        {
            InitializeComponent();

            // Opens on the general page of the options tree, with keyboard focus on the tree.
            tviGeneral.IsSelected = true;
            trOpciones.Focus();
        }

        private async Task CargayExportaEquiposAsync()
        {
            // The folder is chosen before the busy flags are set; cancelling the dialog leaves
            // everything untouched.
            System.Windows.Forms.FolderBrowserDialog selector = new System.Windows.Forms.FolderBrowserDialog();
            if (selector.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                folderName = selector.SelectedPath;

                Mouse.OverrideCursor = Cursors.Wait;
                // The stop request is cleared here, so a cancellation left from an earlier run
                // cannot end this one.
                stopBackup = false; 
                isWorkingBackup = true;
                try
                {
                    // The database copy goes first; if it throws, the catch below ends the whole
                    // backup before any device is exported.
                    CreaCopiaSeguridadDB();
                    // One-based position shown with the total, e.g. the second of three devices
                    // shows 2 and 3.
                    int index = 1;
                    foreach (DatosEquipoBD DatosEquipo in DatosConfig.Equipos.Values)
                    {
                        // The loop works on a clone, so the EquipoIP never gets the stored entry
                        // itself.
                        DatosEquipoBD NuevosDatos = (DatosEquipoBD)DatosEquipo.Clone();

                        EquipoIP Equipo = new EquipoIP(NuevosDatos);
                        lblDescargando.Content = string.Format(Properties.TextosVentanaInstalacion.txtCreandoBackup, index, DatosConfig.Equipos.Count());
                        index++;
                        Equipo.Start();
                        // The read is awaited, so devices are processed one at a time, in
                        // dictionary order.
                        await Equipo.Configurador.LeeConfiguraciónAsync(false, true);
                        // Sin configuración leída no se escribe el paquete, que taparía uno bueno anterior
                        if (Equipo.Configurador.ConfigLeida)
                            ExportarConfiguracion(Equipo);
                        else
                            AvisaConfigNoLeida(Equipo);
                        // The stop request is only checked after a device is finished, so a cancel
                        // from the close dialog takes effect between devices.
                        if (stopBackup)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Un fallo detiene la tarea como una cancelación: se avisa del error y no del final correcto
                    stopBackup = true;
                    Avisador.AvisaError(this, ex.Message, nameof(CargayExportaEquiposAsync));
                }
                // Runs after both success and failure, so the wait cursor is always restored and
                // the busy flag cleared.
                Mouse.OverrideCursor = null;
                // A user cancel and an exception both leave stopBackup true, and both suppress the
                // completion message.
                if (!stopBackup)
                {
                    Avisador.AvisaInfo(Properties.TextosVentanaInstalacion.msgPaqueteConfigGuardadoOk);
                }
                lblDescargando.Content = Properties.TextosVentanaInstalacion.lblCrearBackup;
                isWorkingBackup = false;
            }
        }

        /// <summary>Restaura la configuración de todos los equipos desde los paquetes de una carpeta</summary>
        private async Task RestauraEquiposAsync()
        {
            // Same busy-flag and cancellation protocol as the backup loop; the folder must hold
            // packages named after the devices.
            System.Windows.Forms.FolderBrowserDialog selector = new System.Windows.Forms.FolderBrowserDialog();
            if (selector.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                folderName = selector.SelectedPath;

                Mouse.OverrideCursor = Cursors.Wait;
                stopBackup = false;
                isWorkingBackup = true;
                try
                {
                    int index = 1;
                    foreach (DatosEquipoBD DatosEquipo in DatosConfig.Equipos.Values)
                    {
                        DatosEquipoBD NuevosDatos = (DatosEquipoBD)DatosEquipo.Clone();

                        EquipoIP Equipo = new EquipoIP(NuevosDatos);
                        lblCargando.Content = string.Format(Properties.TextosVentanaInstalacion.txtCreandoBackup, index, DatosConfig.Equipos.Count());
                        index++;
                        Equipo.Start();
                        // The current configuration is read first because ImportarConfiguracion
                        // merges the package into the device's existing files.
                        await Equipo.Configurador.LeeConfiguraciónAsync(false, true);
                        // A device whose configuration can't be read is reported and skipped; the
                        // loop goes on with the next one.
                        if (Equipo.Configurador.ConfigLeida)
                            await ImportarConfiguracion(Equipo);
                        else
                            AvisaConfigNoLeida(Equipo);
                        // Checked after each device, including after ImportarConfiguracion
                        // returned early because the user declined a prompt.
                        if (stopBackup)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Un fallo detiene la tarea como una cancelación: se avisa del error y no del final correcto
                    stopBackup = true;
                    Avisador.AvisaError(this, ex.Message, nameof(RestauraEquiposAsync));
                }
                Mouse.OverrideCursor = null;
                if (!stopBackup)
                {
                    Avisador.AvisaInfo(Properties.TextosVentanaInstalacion.msgPaqueteConfigGuardadoOk);
                }
                lblCargando.Content = Properties.TextosVentanaInstalacion.lblCargarBackup;
                isWorkingBackup = false;
            }
        }

        /// <summary>Avisa de que no se ha podido leer la configuración de un equipo</summary>
        private void AvisaConfigNoLeida(EquipoIP Equipo)
        {
            // Message is the device name, a generic error text, and then each configuration error
            // on its own line.
            Avisador.AvisaError(this, Equipo.Nombre + ": " + ZALREBEX.Properties.TextosEquipoConfig.msgErroresConfig + "\n" + string.Join("\n", Equipo.Configurador.ErroresConfiguración));
        }

        /// <summary>Exporta la configuración de un equipo</summary>
        private void ExportarConfiguracion(EquipoIP Equipo)
        {
            // Selecciona y guarda los ficheros de configuración
            List<UCI_ConfigFile> Config = new List<UCI_ConfigFile>(Equipo.Configurador.FicherosConfig);

            // Intercepta la eliminación del fichero ucitrack, para no guardarlo
            for (int c = 0; c < Config.Count; c++)
            {
                // Only the first ucitrack entry is removed; the list is a copy, so the
                // Configurador's own file list keeps it.
                if (Config[c].Path == "/etc/config/ucitrack")
                {
                    Config.RemoveAt(c);
                    break;
                }
            }

            // The package records model, mode and firmware version; ImportarConfiguracion later
            // checks the model and mode against the target device.
            PaqueteConfiguracion Paquete = PaqueteConfiguracion.CreaPaquete(Equipo.Modelo.IdModelo, Equipo.Modo, Equipo.VersionFirmware, Config);

            // Named after the device, e.g. folder C:\Copias and device Sala1 give
            // C:\Copias\Sala1.edc; an existing file of that name is the one saved to again.
            Paquete.SalvaEnDisco(folderName + "\\" + Equipo.Nombre + ".edc");
        }

        /// <summary>Importa la configuración de un equipo</summary>
        private async Task ImportarConfiguracion(EquipoIP Equipo)
        {
            // Selección del fichero

            string filename = "";

            // Only the selected folder itself is searched, not its subfolders.
            foreach (var f in Directory.GetFiles(folderName, "*.edc", SearchOption.TopDirectoryOnly))
            {
                // El paquete es el de nombre igual al del equipo (Sala1.edc, no Sala10.edc)
                if (Path.GetFileNameWithoutExtension(f) == Equipo.Nombre)
                {
                    // The comparison is exact and case-sensitive, so "sala1.edc" does not match a
                    // device named Sala1.
                    filename = f;
                    break;
                }
            }
            // No matching package means the device is skipped silently, with no message.
            if (filename == "")
                return;

            // Creación del paquete
            PaqueteConfiguracion Paquete = PaqueteConfiguracion.CreaPaquete(filename);

            // An empty or null ErrorCreacion means the package was read; otherwise its text is
            // shown and nothing is imported.
            if (string.IsNullOrEmpty(Paquete.ErrorCreacion))
            {
                // Verificaciones del paquete

                // Comprobación del modelo

                if (Paquete.ModeloOrigen != Equipo.Modelo.IdModelo)
                {
                    // Both models are turned into display text only for the error message; a model
                    // mismatch always aborts this device.
                    string ModeloOrigen = DefModelos.TextoEnPantallaModelo(Paquete.ModeloOrigen, "", false);
                    string ModeloDestino = DefModelos.TextoEnPantallaModelo(Equipo.Modelo.IdModelo, "", false);

                    string MensajeError = string.Format(ZALREBEX.Properties.DialogoConfigEquipo.msgImportCfgModeloNoValido, ModeloOrigen, ModeloDestino);
                    Avisador.AvisaError(this, MensajeError, nameof(ImportarConfiguracion));
                    return;
                }

                // Comprobación del modo
                if (Paquete.ModoTrabajoOrigen != Equipo.Modo)
                {
                    string ModoOrigen = Conversiones.ModoTrabajoTraducido(Paquete.ModoTrabajoOrigen);
                    string ModoDestino = Conversiones.ModoTrabajoTraducido(Equipo.Modo);

                    // A mode mismatch is not fatal; the user may confirm importing across modes,
                    // or decline and skip the device.
                    if (!Avisador.PreguntaBool(string.Format(ZALREBEX.Properties.DialogoConfigEquipo.msgImportCfgConfirmarCambioModo, ModoOrigen, ModoDestino), true, this)) return;
                }
                else
                {
                    // With matching modes the user still confirms, seeing the file name and the
                    // package's creation date, so a restore asks once per device.
                    if (!Avisador.PreguntaBool(string.Format(ZALREBEX.Properties.DialogoConfigEquipo.msgImportCfgConfirmar, Path.GetFileName(filename), Paquete.FechaCreacion.ToShortDateString()), true, this))
                        return;
                }

                // Importación de ficheros

                // Extrae una enumeración con los ficheros actuales del paquete de configuración
                List<UCI_ConfigFile> Destino = new List<UCI_ConfigFile>();
                // Starts from the files just read from the device, not from the package.
                foreach (UCI_ConfigFile f in Equipo.Configurador.FicherosConfig)
                    Destino.Add(f);

                // Hace una copia de la enumeración de ficheros, para no editar el original mientras se trabaja con él
                List<UCI_ConfigFile> Salida = new List<UCI_ConfigFile>();
                foreach (UCI_ConfigFile f in Destino)
                    Salida.Add(f);
                // Ficheros cambiados, que hay que enviar al equipo
                List<UCI_ConfigFile> Enviar = new List<UCI_ConfigFile>();

                // Edita los ficheros de configuración
                foreach (UCI_ConfigFile f in Salida)
                {
                    #region Marcha horaria

                    // Any file whose path contains "system" is merged, not replaced. Only the
                    // timeserver section and the zonename and timezone options come from the
                    // package; every other setting of the device's file stays as it is.
                    if (f.Path.Contains("system"))
                    {
                        // Takes the first package file whose path contains "system"; if there is
                        // none, the device's file is neither changed nor sent.
                        UCI_ConfigFile FicheroOrigen = Paquete.FicherosConfig.FirstOrDefault(f2 => f2.Path.Contains("system"));
                        if (FicheroOrigen != null)
                        {
                            // The section is removed before adding the package's copy, so the file
                            // doesn't end up with the timeserver section twice.
                            f.EliminaSeccion("timeserver");
                            f.AñadeSeccion(FicheroOrigen.GetSeccion("timeserver"));

                            f.SetValorOpcion("system", "zonename", FicheroOrigen.GetValorOpcion("system", "zonename"), true);
                            f.SetValorOpcion("system", "timezone", FicheroOrigen.GetValorOpcion("system", "timezone"), true);
                            Enviar.Add(f);
                        }
                        // The system file never reaches the wholesale replacement below, even when
                        // the package has a file with the same path.
                        continue;
                    }

                    #endregion

                    // Copia ficheros en el paquete destino
                    string PathFichero = f.Path;
                    // Other files are replaced only by a package file with exactly the same path;
                    // device files not in the package are left as they are. Package files with no
                    // counterpart on the device are never sent.
                    UCI_ConfigFile FicheroDestino = Paquete.FicherosConfig.FirstOrDefault(f2 => f2.Path == PathFichero);
                    if (FicheroDestino != null)
                    {
                        Destino.Remove(f);
                        Destino.Add(FicheroDestino);
                        Enviar.Add(FicheroDestino);
                    }
                }
                // Files are sent one at a time in list order; the first failed send stops the rest
                // for this device.
                foreach (UCI_ConfigFile f in Enviar)
                {
                    if (!await Equipo.Configurador.GuardaConfigAsync(f, true))
                    {
                        Avisador.AvisaError(this, ZALREBEX.Properties.TextosEquipoConfig.errEnviandoConfig, nameof(ImportarConfiguracion));
                        return;
                    }
                }
                Avisador.AvisaInfo(this, ZALREBEX.Properties.DialogoConfigEquipo.msgImportacionOK);
            }
            else
            {
                Avisador.AvisaError(this, Paquete.ErrorCreacion, nameof(ImportarConfiguracion));
            }
        }

        /// <summary>realiza una copia de seguridad de la base de datos</summary>
        private void CreaCopiaSeguridadDB()
        {
            // The database file is overwritten in the chosen folder, under its usual file name, so
            // restoring it means picking that file.
            File.Copy(DatosConfig.FicheroConfig, System.IO.Path.Combine(folderName, DatosConfig.NombreFicheroConfig), true);
        }

        private void CargaConfiguracionLite()
        {
            System.Windows.Forms.OpenFileDialog selector = new System.Windows.Forms.OpenFileDialog
            {
                DefaultExt = "*.db",
                Filter = "Database (*.db)|*.db",
            };
            if (selector.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The confirmation comes before any copy; declining leaves the current database
                // untouched.
                if (Avisador.PreguntaBool(Properties.TextosVentanaConfiguración.msgConfirmaciónConReinicio))
                {
                    string filename = selector.FileName;

                    Mouse.OverrideCursor = Cursors.Wait;
                    // The chosen file overwrites the live configuration database, and the restart
                    // then makes the application load it.
                    File.Copy(filename, DatosConfig.FicheroConfig, true);
                    Mouse.OverrideCursor = null;

                    ReiniciaAplicacion();
                }
            }
        }

        /// <summary>
        /// Takes no folder, but uses the same busy and stop flags as the backup loops, so closing
        /// the window cancels it the same way.
        /// </summary>
        private async Task PonerHoraEquiposAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            stopBackup = false;
            isWorkingBackup = true;
            try
            {
                int index = 1;
                foreach (DatosEquipoBD DatosEquipo in DatosConfig.Equipos.Values)
                {
                    DatosEquipoBD NuevosDatos = (DatosEquipoBD)DatosEquipo.Clone();

                    EquipoIP Equipo = new EquipoIP(NuevosDatos);
                    lblSincronizando.Content = string.Format(Properties.TextosVentanaInstalacion.txtSincronizandoEquipos, index, DatosConfig.Equipos.Count());
                    index++;
                    Equipo.Start();
                    // Each device gets its own configuration connection, opened here and closed
                    // after the time is sent.
                    await Equipo.Configurador.ConectaClienteConfigAsync();
                    // The time is taken for each device just before sending, so a later device
                    // gets a slightly later UTC time.
                    DateTime FechaDesdeMenu = DateTime.UtcNow;
                    // A failed time set is reported but does not stop the loop; only an exception
                    // or a user cancel does.
                    if (!await Equipo.Configurador.SetDateTimeUTCAsync(FechaDesdeMenu))
                        Avisador.AvisaError(this, Equipo.Nombre + ": " + ZALREBEX.Properties.TextosEquipoConfig.errEnviandoConfig, nameof(PonerHoraEquiposAsync));
                    Equipo.Configurador.DesconectaClienteConfig();
                    if (stopBackup)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Un fallo detiene la tarea como una cancelación: se avisa del error y no del final correcto
                stopBackup = true;
                Avisador.AvisaError(this, ex.Message, nameof(PonerHoraEquiposAsync));
            }
            Mouse.OverrideCursor = null;
            if (!stopBackup)
            {
                Avisador.AvisaInfo(Properties.TextosVentanaInstalacion.msgSincronizacionEquiposTerminada);
            }
            lblSincronizando.Content = Properties.TextosVentanaInstalacion.lblSincronizarEquipos;
            isWorkingBackup = false;
        }

        public async System.Threading.Tasks.Task SendRemoteMessageAsync(string ipToSend, string portToSend, string messageToSend)
        {
            UdpClient sender = new UdpClient();
            // IP and port are parsed outside the try, so a malformed address or port throws to the
            // caller. Errors during the send are only written to the console.
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(ipToSend), int.Parse(portToSend));

            try
            {
                // ASCII encoding turns any non-ASCII character into '?'.
                byte[] sendBytes = Encoding.ASCII.GetBytes(messageToSend);

                await sender.SendAsync(sendBytes, sendBytes.Length, endPoint);
            }
            catch (SocketException e)
            {
                Console.WriteLine(e);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Envía un mensaje UDP por todas las interfaces operativas
        /// </summary>
        /// <param name="Mensaje"></param>
        /// <param name="Puerto"></param>
        private void EnviaPorTodasInterfaces(string Mensaje, int Puerto)
        {
            // A host with several IPv4 addresses sends the same message once from each address of
            // each eligible interface.
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (n.OperationalStatus == OperationalStatus.Up && n.SupportsMulticast && n.GetIPProperties().GetIPv4Properties() != null)
                {
                    // Loopback is skipped by comparing the interface's IPv4 index with the system
                    // loopback index.
                    int index = n.GetIPProperties().GetIPv4Properties().Index;
                    if (NetworkInterface.LoopbackInterfaceIndex != index)
                    {
                        foreach (var ua in n.GetIPProperties().UnicastAddresses)
                        {
                            if (ua.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // Binding to the interface's own address with port 0 (any free
                                // port) makes the broadcast leave from that interface.
                                using (UdpClient client = new UdpClient(new IPEndPoint(ua.Address, 0)))
                                {
                                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);

                                    IPEndPoint ep = new IPEndPoint(IPAddress.Parse("255.255.255.255"), Puerto);
                                    byte[] datos = System.Text.Encoding.ASCII.GetBytes(Mensaje);

                                    client.Send(datos, datos.Length, ep);
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool CompruebaValidez(object sender = null)
        {
            return true;
        }

        private bool LongitudTextoValida(string Valor, int MaxLong, Label LabelError)
        {
            // IsInitialized is false while the XAML loads, so validation from early control events
            // passes without touching the label.
            if (!IsInitialized) return true;

            // Empty or null text fails; e.g. with MaxLong 10, "abc" passes and an 11-character
            // text fails.
            if (!string.IsNullOrEmpty(Valor) && Valor.Length <= MaxLong)
            {
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                LabelError.ToolTip = string.Format(Properties.TextosVentanaConfiguración.msgErrorLongTexto, MaxLong.ToString());
                return false;
            }
        }

        private bool EnteroValido(string Valor, int Mínimo, int Máximo, Label LabelError)
        {
            if (!IsInitialized) return true;
            int e;
            // Bounds are inclusive; e.g. with 1 and 65535, "65535" passes and "0" or "abc" fail
            // and set the range message as the tooltip.
            if (!string.IsNullOrEmpty(Valor) && int.TryParse(Valor, out e) && e >= Mínimo && e <= Máximo)
            {
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                LabelError.ToolTip = string.Format(Properties.TextosVentanaConfiguración.msgErrorEntero, Mínimo.ToString(), Máximo.ToString());
                return false;
            }
        }

        private bool DirIpValida(string Valor, Label LabelError)
        {
            if (!IsInitialized) return true;

            Regex r = new Regex(@"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (r.Match(Valor).Success)
            {
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                LabelError.ToolTip = Properties.TextosVentanaConfiguración.msgErrorDirIP;
                return false;
            }
        }

        private void ReiniciaAplicacion()
        {
            // The new instance is started before shutting down, so the application relaunches
            // itself from its own executable.
            Process.Start(Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            if (!CompruebaValidez())
            {
                Avisador.AvisaWarning(this, ZALREBEX.Properties.TextosVentanaConfigRed.msgErrorDatos);
                return;
            }

            // Accepting only asks to restart; the window saves nothing itself before restarting.
            if (Avisador.PreguntaBool(Properties.TextosVentanaConfiguración.msgConfirmaciónConReinicio))
            {
                ReiniciaAplicacion();
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Goes through DataWindow_Closing, which cancels the close while a loop is running.
            Close();
        }

        /// <summary>Lanza el evento OnLog</summary>
        private void LanzaOnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName] string Origen = "")
        {
            // CallerMemberName fills the origin, e.g. a call from PonerHoraEquiposAsync with "x"
            // logs "PonerHoraEquiposAsync-->x"; an empty origin leaves the message as it is.
            string MensajeFinal = Origen == "" ? Mensaje : Origen + "-->" + Mensaje;
            OnLog?.Invoke(this, Nivel, MensajeFinal);
        }

        private void BtnCrearBackup_Click(object sender, RoutedEventArgs e)
        {
            // This check, like the one in every action button below, stops a second action from
            // starting while a loop runs.
            if (!isWorkingBackup)
            {
                CargayExportaEquiposAsync();
            }
        }

        private void BtnCargarBackup_Click(object sender, RoutedEventArgs e)
        {
            if (!isWorkingBackup)
            {
                RestauraEquiposAsync();
            }
        }

        private void BtnCargaConfiguracionLite_Click(object sender, RoutedEventArgs e)
        {
            if (!isWorkingBackup)
            {
                CargaConfiguracionLite();
            }
        }

        private void BtnTestInstalacion_Click(object sender, RoutedEventArgs e)
        {
            if (!isWorkingBackup)
            {
                // The test command goes to UDP port 12010 on every interface's broadcast, with no
                // confirmation.
                EnviaPorTodasInterfaces("1;general;test", 12010);
            }

        }

        private void BtnPonerHoraInstalacion_Click(object sender, RoutedEventArgs e)
        {
            if (!isWorkingBackup)
            {
                PonerHoraEquiposAsync();
            }
        }

        private void BtnReiniciarInstalacion_Click(object sender, RoutedEventArgs e)
        {
            // Reboot is refused outright during a loop, and otherwise needs confirmation before
            // the broadcast.
            if (isWorkingBackup)
            {
                return;
            }
            if (Avisador.PreguntaBool(Properties.TextosVentanaInstalacion.msgConfirmacionReinicio, false))
            {
                EnviaPorTodasInterfaces("1;general;reboot", 12010);
            }
        }

        /// <summary>
        /// True only while a per-device loop runs; it blocks the action buttons and makes closing
        /// ask for cancellation.
        /// </summary>
        bool isWorkingBackup = false;
        /// <summary>
        /// Set by the close handler or by a caught exception; each loop checks it after a device
        /// and skips its success message when set.
        /// </summary>
        bool stopBackup = false;
        private void DataWindow_Closing(object sender, CancelEventArgs e)
        {
            if (isWorkingBackup)
            {
                // Confirming only asks the loop to stop after the current device; declining lets
                // the loop go on.
                if (Avisador.PreguntaBool(Properties.TextosVentanaInstalacion.msgCancelarBackup, false))
                {
                    stopBackup = true;
                }
                // The close is cancelled either way, so the window stays open until the loop
                // finishes and the user closes it again.
                e.Cancel = true;
            }
        }

    }
}

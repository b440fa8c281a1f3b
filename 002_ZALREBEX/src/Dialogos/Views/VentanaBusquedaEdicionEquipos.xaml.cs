/*
 * Shows a dialog that lets the user build the stored list of devices from a network search, from
 * manual entry, or by editing the devices already saved. On first render it searches the network
 * and copies both the found devices and the stored devices into working lists. Every add, delete
 * or cell edit changes only the working list `EquiposBD_Temp`. The stored dictionary
 * `AccesoDatosConfig.DatosConfig.Equipos` is rebuilt and saved only in `btnAceptar_Click`. The
 * enabled state of `btnAceptar` doubles as the "unsaved changes" flag that `Window_Closing`
 * checks. With `SoloEdiciónBaseDatos` the search is skipped and only the stored devices are shown.
 */
using ZALREBEX.Avisos;
using ZALREBEX.Definiciones;
using ZALREBEX.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALREBEX.Dialogos.Views
{
    /// <summary>
    /// Lógica de interacción para VentanaBusquedaEdicionEquipos.xaml
    /// </summary>
    public partial class VentanaBusquedaEdicionEquipos : Window,INotifyPropertyChanged
    {

        /// <summary>
        /// Set to true only after a successful save in btnAceptar_Click; it is public, so whoever
        /// opened the window can read it afterwards.
        /// </summary>
        public bool DatosCambiados = false;
        private int mNumEquiposEnBD = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the property that calls this, so setters can call
        /// it without arguments.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Número de equipos que tenemos en nuestra BBDD
        /// </summary>
        public int NumEquiposEnBD
        {
            get { return mNumEquiposEnBD; }
            set
            {
                // Notifies only on a real change. It also raises the event for
                // PermisoAñadirEquipos and txtNumEquiposEnBD, because both are computed from this
                // count and have no setter to raise it themselves.
                if (mNumEquiposEnBD != value)
                {
                    mNumEquiposEnBD = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("PermisoAñadirEquipos");
                    NotifyPropertyChanged("txtNumEquiposEnBD");
                }
            }
        }

        /// <summary>
        /// Número máximo de equipos en esta edición, -1 = ilimitados
        /// </summary>
        public int NumMaxEquipos { get; set; } = -1;

        /// <summary>
        /// Indica si el número de equipos está limitado
        /// </summary>
        public bool NumEquiposLimitado => NumMaxEquipos > -1;

        /// <summary>
        /// Indica si se pueden añadir más equipos
        /// </summary>
        public bool PermisoAñadirEquipos
        {
            get
            {
                // With no limit (-1), adding is always allowed. With a limit of 5, it is allowed
                // at 4 stored devices and refused at 5.
                if (!NumEquiposLimitado)
                {
                    return true;
                }
                return NumEquiposEnBD < NumMaxEquipos;
            }
        }

        /// <summary>
        /// Texto para mostrar el número de equipos de la BD
        /// </summary>
        public string txtNumEquiposEnBD
        {
            get
            {
                // The unlimited text takes only the count. The limited text takes the count and
                // the maximum, for example (3, 10).
                if (!NumEquiposLimitado)
                {
                    return string.Format(Properties.TextosVentanaBúsqueda.txtNumEquiposEnBD, NumEquiposEnBD);
                }

                return string.Format(Properties.TextosVentanaBúsqueda.txtNumEquiposEnBDConLimite, NumEquiposEnBD, NumMaxEquipos);
            }
        }

        /// <summary>
        /// Auxiliar para tratar los equipos
        /// </summary>
        /// <param name="SoloEdiciónBaseDatos">Indica si solo estamos editando los equipos en BBDD</param>
        public VentanaBusquedaEdicionEquipos(bool SoloEdiciónBaseDatos = false)
        {
            // The add, delete and accept buttons start disabled; selection handlers and edits
            // enable them later.
            InitializeComponent();

            btnAgregar.IsEnabled = false;
            btnEliminar.IsEnabled = false;
            btnAceptar.IsEnabled = false;

            this.SoloEdiciónBaseDatos = SoloEdiciónBaseDatos;
            // In edit-only mode the found-devices list and its controls are hidden. The first two
            // columns of Grid2 collapse to zero width and the third to 10, and the window narrows
            // to 640 so that only the stored-device grid remains.
            if (SoloEdiciónBaseDatos)
            {
                lblTitulo.Content = Properties.TextosVentanaBúsqueda.lblTituloSoloEdicion;
                lblEncontrados.Visibility = Visibility.Hidden;
                listaEncontrados.Visibility = Visibility.Hidden;
                Separador.Visibility = Visibility.Hidden;
                btnAgregar.Visibility = Visibility.Hidden;
                Grid2.ColumnDefinitions[0].Width = new GridLength(0);
                Grid2.ColumnDefinitions[1].Width = new GridLength(0);
                Grid2.ColumnDefinitions[2].Width = new GridLength(10);
                Width = 640;
            }
        }

        // PAra filtrar los equipos encontrados
        private class DefEquipoAmpliada : BusquedaEquipos.DatosBasicosEquipo
        {
            /// <summary>
            /// Checkbox state for the found-devices list. It is a plain auto-property with no
            /// change notification, which is why the handlers call Items.Refresh after changing it.
            /// </summary>
            public bool Seleccionado { get; set; }
            public bool EnBaseDatos { get; set; }
            public string ModoTraducido => Conversiones.ModoTrabajoTraducido(Modo);
            public string ModeloTraducido => Definiciones.DefModelos.TextoEnPantallaModelo(Modelo, Nombre, true);
            /// <summary>
            /// Computed once in the constructor by checking the firmware against
            /// TiposAplicacion.Lite; it is not recalculated later.
            /// </summary>
            public bool VersionValida { get; set; }

            public DefEquipoAmpliada(BusquedaEquipos.IDatosBasicosEquipo E)
            {
                Modelo = E.Modelo;
                Nombre = E.Nombre;
                DirIP = E.DirIP;
                NúmeroSerie = E.NúmeroSerie;
                VersiónFirmware = E.VersiónFirmware;
                VersionValida = Equipo.VersiónFirmwareEquipo.VersiónVálida(E.VersiónFirmware, E.Modelo, TiposAplicacion.Lite);
                Modo = E.Modo;
                Simulado = E.Simulado;
                Filtros = E.Filtros;
            }
        }

        // PAra manejar los equipos de la base de datos
        private class EquipoBDAmpliada : AccesoDatosConfig.DatosEquipoBD
        {
            /// <summary>
            /// Adds only the selection flag to the stored-device record. The copy constructor
            /// copies each stored field; Encontrado is not copied and is set by the caller.
            /// </summary>
            public bool Seleccionado { get; set; }

            /// <summary>
            /// Used with object initializers when new devices are added from the search or by hand.
            /// </summary>
            public EquipoBDAmpliada()
            { }

            public EquipoBDAmpliada(AccesoDatosConfig.DatosEquipoBD E)
            {
                Alias = E.Alias;
                DirIp = E.DirIp;
                Nombre = E.Nombre;
                Modelo = E.Modelo;
                Modo = E.Modo;
                NumeroSerie = E.NumeroSerie;
                Orden = E.Orden;
                Comentario = E.Comentario;
                VersionFirmware = E.VersionFirmware;
                Simulado = E.Simulado;
                Filtros = E.Filtros;
            }
        }

        // NUevos equipos
        private List<EquipoBDAmpliada> EquiposBD_Temp;
        /// <summary>
        /// Stays null in edit-only mode, because only the search branch of Window_ContentRendered
        /// creates it; btnEliminar_Click checks for that.
        /// </summary>
        private List<DefEquipoAmpliada> EquiposEncontrados;
        private bool SoloEdiciónBaseDatos = false;

        /// <summary>
        /// Runs after the window content is shown. In search mode it waits for the network search,
        /// then fills both lists. In edit-only mode it only loads the stored devices.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            int NumEquipos = 0;
            if (!SoloEdiciónBaseDatos)
            {
                bool AlgunoNoVale = false;
                var Espera = new AvisadorProgeso(this, AccesoDatosConfig.DatosConfig.TituloDialogos, Properties.TextosVentanaBúsqueda.msgEsperaBusqueda);
                // The progress notice is not awaited, so the search starts while it is on screen;
                // it is closed once both lists are filled.
                Espera.MuestraAsync();
                Mouse.OverrideCursor = Cursors.Wait;

                await BusquedaEquipos.BuscadorEquipos.BuscaEquiposAsync();
                EquiposEncontrados = new List<DefEquipoAmpliada>();
                for (int c = 0; c < BusquedaEquipos.BuscadorEquipos.ListaEquipos.Count; c++)
                {
                    DefEquipoAmpliada D = new DefEquipoAmpliada(BusquedaEquipos.BuscadorEquipos.ListaEquipos[c]);
                    // A device reported without a serial number skips the lookup, so its
                    // EnBaseDatos stays false.
                    if (D.NúmeroSerie != null)
                    {
                        D.EnBaseDatos = AccesoDatosConfig.DatosConfig.Equipos.ContainsKey(D.NúmeroSerie);
                    }

                    EquiposEncontrados.Add(D);
                    // The same firmware check as VersionValida. One failing device is enough to
                    // show the update warning once both lists are loaded.
                    if (!Equipo.VersiónFirmwareEquipo.VersiónVálida(EquiposEncontrados[c].VersiónFirmware, EquiposEncontrados[c].Modelo, TiposAplicacion.Lite))
                    {
                        AlgunoNoVale = true;
                    }
                }
                listaEncontrados.ItemsSource = EquiposEncontrados;

                EquiposBD_Temp = new List<EquipoBDAmpliada>();
                // Cargo los equipos de la BD
                foreach (AccesoDatosConfig.DatosEquipoBD E in AccesoDatosConfig.DatosConfig.Equipos.Values)
                {
                    // With a limit, stored devices beyond it are not loaded. Example: limit 2 and
                    // 3 stored devices gives counts 1 and 2; the third raises the count to 3, it
                    // is stepped back to 2, an error is shown and the loop stops with two devices
                    // loaded.
                    if (NumEquiposLimitado)
                    {
                        if (++NumEquipos > NumMaxEquipos)
                        {
                            --NumEquipos;
                            Avisador.AvisaError(string.Format(Properties.TextosVentanaBúsqueda.ErrNumEquiposRebasado, NumMaxEquipos));
                            break;
                        }
                    }

                    // Encontrado marks a stored device whose serial number also appears in the
                    // current search results.
                    EquipoBDAmpliada eq = new EquipoBDAmpliada(E)
                    {
                        Encontrado = (BusquedaEquipos.BuscadorEquipos.ListaEquipos.Find(x => x.NúmeroSerie == E.NumeroSerie) != null)
                    };

                    EquiposBD_Temp.Add(eq);
                }

                // Setting the count through the property refreshes the bound counter text and the
                // add permission.
                NumEquiposEnBD = EquiposBD_Temp.Count;
                dgEquiposBD.ItemsSource = EquiposBD_Temp;
                Mouse.OverrideCursor = null;
                Espera.Close();
                // The warning about outdated firmware is shown only after the cursor is restored
                // and the progress notice is closed.
                if (AlgunoNoVale)
                {
                    Avisador.AvisaWarning(Properties.TextosVentanaBúsqueda.msgActualizarEquipos);
                }
            }
            else
            {
                EquiposBD_Temp = new List<EquipoBDAmpliada>();
                // Cargo los equipos de la BD
                foreach (AccesoDatosConfig.DatosEquipoBD E in AccesoDatosConfig.DatosConfig.Equipos.Values)
                {
                    // Same limit handling as in the search branch: loading stops at NumMaxEquipos
                    // and an error is shown.
                    if (NumEquiposLimitado)
                    {
                        if (++NumEquipos > NumMaxEquipos)
                        {
                            --NumEquipos;
                            Avisador.AvisaError(string.Format(Properties.TextosVentanaBúsqueda.ErrNumEquiposRebasado, NumMaxEquipos));
                            break;
                        }
                    }

                    EquipoBDAmpliada eq = new EquipoBDAmpliada(E);

                    EquiposBD_Temp.Add(eq);
                }

                NumEquiposEnBD = EquiposBD_Temp.Count;
                dgEquiposBD.ItemsSource = EquiposBD_Temp;
                // In edit-only mode the first column of the stored-device grid is hidden.
                dgEquiposBD.Columns[0].Visibility = Visibility.Hidden;
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        
        /// <summary>
        /// Enables the add button when at least one found device is checked. SelectionChanged also
        /// calls it with a null sender.
        /// </summary>
        private void cbSeleccionado_Click(object sender, RoutedEventArgs e)
        {
            int NumSeleccionados = 0;
            foreach (DefEquipoAmpliada E in listaEncontrados.Items)
            {
                if (E.Seleccionado)
                {
                    NumSeleccionados++;
                }
            }
            btnAgregar.IsEnabled = (NumSeleccionados > 0);
        }

        private void listaEncontrados_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Newly selected rows are checked only if their serial number is not already in the
            // working list, so devices already added cannot be queued again.
            foreach (DefEquipoAmpliada DefEq in e.AddedItems)
            {
                var ya = EquiposBD_Temp.Any(ebd => ebd.NumeroSerie == DefEq.NúmeroSerie);
                if (!ya)
                {
                    DefEq.Seleccionado = true;
                }
                else
                {
                    DefEq.Seleccionado = false;
                }
            }

            // Rows that leave the selection are unchecked. UnselectAll in btnAgregar_Click comes
            // through here and clears every check.
            foreach (DefEquipoAmpliada DefEq in e.RemovedItems)
            {
                DefEq.Seleccionado = false;
            }

            listaEncontrados.Items.Refresh();

            cbSeleccionado_Click(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Adds each checked found device to the working list with the next free order number, then
        /// marks it as stored and unchecks it.
        /// </summary>
        private void btnAgregar_Click(object sender, RoutedEventArgs e)
        {
            int Orden = 0;
            int NumSeleccionados = 0;
            foreach (DefEquipoAmpliada E in listaEncontrados.Items)
            {
                if (E.Seleccionado)
                {
                    NumSeleccionados++;
                }
            }

            // The whole batch is refused if it would pass the limit. Example: limit 10, 9 stored
            // and 2 checked gives 11 > 10, so nothing is added; the message for several devices is
            // used and the add button is disabled.
            if (NumEquiposLimitado && (NumSeleccionados + NumEquiposEnBD) > NumMaxEquipos)
            {
                btnAgregar.IsEnabled = false;
                if (NumSeleccionados > 1)
                {
                    Avisador.AvisaError(string.Format(Properties.TextosVentanaBúsqueda.msgErrorAgregarVariosEquipos, NumSeleccionados, NumMaxEquipos));
                }
                else
                {
                    Avisador.AvisaError(string.Format(Properties.TextosVentanaBúsqueda.msgErrorAgregarEquipo, NumMaxEquipos));
                }
                return;
            }

            // New devices are numbered after the highest existing Orden. If the maximum is 4, two
            // added devices get 5 and 6; an empty list starts at 1.
            if (EquiposBD_Temp.Count > 0)
            {
                Orden = EquiposBD_Temp.Max(x => x.Orden);
            }

            foreach (DefEquipoAmpliada DefEq in EquiposEncontrados)
            {
                // A checked device that is already in the working list is not added twice.
                if (DefEq.Seleccionado && !EquiposBD_Temp.Any(ebd => ebd.NumeroSerie == DefEq.NúmeroSerie))
                {
                    Orden++;
                    // The alias starts as the device name, the firmware version is stored as text,
                    // and Encontrado is true because the device came from the search.
                    EquipoBDAmpliada eq = new EquipoBDAmpliada()
                    {
                        Nombre = DefEq.Nombre,
                        NumeroSerie = DefEq.NúmeroSerie,
                        Alias = DefEq.Nombre,
                        DirIp = DefEq.DirIP,
                        Encontrado = true,
                        Modelo = DefEq.Modelo,
                        Modo = DefEq.Modo,
                        VersionFirmware = DefEq.VersiónFirmware.ToString(),
                        Orden = Orden,
                        Simulado = DefEq.Simulado,
                        Filtros = DefEq.Filtros
                    };

                    EquiposBD_Temp.Add(eq);
                    // Marking it stored and unchecking it changes how it appears in the found list
                    // once that list is refreshed below.
                    DefEq.EnBaseDatos = true;
                    DefEq.Seleccionado = false;
                }
            }

            NumEquiposEnBD = EquiposBD_Temp.Count;
            dgEquiposBD.Items.Refresh();
            listaEncontrados.Items.Refresh();
            // Clearing the selection raises SelectionChanged, which unchecks the rows and
            // re-evaluates the add button.
            listaEncontrados.UnselectAll();
            // An enabled accept button means there are pending changes; Window_Closing relies on
            // this.
            btnAceptar.IsEnabled = true;
        }

        private void dgEquiposBD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The delete button is usable only while at least one stored-device row is selected.
            btnEliminar.IsEnabled = (dgEquiposBD.SelectedItems.Count > 0);
        }

        private void btnEliminar_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed unless the user confirms.
            if (Avisador.PreguntaBool(Properties.TextosVentanaBúsqueda.msgConfirmacionBorrar))
            {
                foreach (EquipoBDAmpliada E in dgEquiposBD.SelectedItems)
                {
                    // A removed device that also appears in the search results goes back to not
                    // stored. In edit-only mode there are no search results to update.
                    if (EquiposEncontrados != null)
                    {
                        var Encontrado = EquiposEncontrados.Find(x => x.NúmeroSerie == E.NumeroSerie);
                        {
                            if (Encontrado != null)
                            {
                                Encontrado.EnBaseDatos = false;
                            }
                        }
                    }
                    EquiposBD_Temp.Remove(E);
                }

                NumEquiposEnBD = EquiposBD_Temp.Count();
                dgEquiposBD.Items.Refresh();
                listaEncontrados.Items.Refresh();
                btnAceptar.IsEnabled = true;
            }
        }

        /// <summary>
        /// Only committed cell edits count as changes; a cancelled edit leaves the accept button as
        /// it was.
        /// </summary>
        private void dgEquiposBD_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                btnAceptar.IsEnabled = true;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While changes are pending, closing asks for confirmation, and answering no cancels
            // the close. After a successful save the button is disabled, so the Close at the end
            // of btnAceptar_Click does not ask.
            if (btnAceptar.IsEnabled)
            {
                e.Cancel = !Avisador.PreguntaBool(Properties.TextosVentanaBúsqueda.msgConfirmSalida);
            }
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var w = new AvisadorProgeso(this, AccesoDatosConfig.DatosConfig.TituloDialogos, Properties.TextosVentanaBúsqueda.msgGuardando);
                w.MuestraAsync();

                // The stored dictionary is emptied and rebuilt from the working list in ascending
                // Orden, keyed by serial number. The add paths in this window skip serial numbers
                // already in the working list.
                AccesoDatosConfig.DatosConfig.Equipos.Clear();
                foreach (EquipoBDAmpliada eq in EquiposBD_Temp.OrderBy(x => x.Orden).ToList())
                {
                    // Only the persisted fields are copied, so Seleccionado and Encontrado are not
                    // stored.
                    AccesoDatosConfig.DatosEquipoBD E = new AccesoDatosConfig.DatosEquipoBD()
                    {
                        NumeroSerie = eq.NumeroSerie,
                        Nombre = eq.Nombre,
                        Alias = eq.Alias,
                        DirIp = eq.DirIp,
                        Modelo = eq.Modelo,
                        Modo = eq.Modo,
                        Orden = eq.Orden,
                        VersionFirmware = eq.VersionFirmware,
                        Comentario = eq.Comentario,
                        Simulado = eq.Simulado,
                        Filtros = eq.Filtros
                    };
                    AccesoDatosConfig.DatosConfig.Equipos.Add(eq.NumeroSerie, E);
                }
                AccesoDatosConfig.DatosConfig.GuardaEquipos();

                // The flags change only if GuardaEquipos returns without an exception.
                btnAceptar.IsEnabled = false;
                DatosCambiados = true;
                w.Close();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown. The accept button stays enabled, so
                // the Close below asks whether to leave with unsaved changes.
                Logger.Log(NivelesLog.Error, $"VentanaBúsqueda->btnAceptar_Click->" + ex.Message);
                Avisador.AvisaError(this, ex.Message);
            }
            // The cursor is restored and the window closes whether the save succeeded or failed.
            Mouse.OverrideCursor = null;
            this.Close();
        }

        private void btnAgregarManual_Click(object sender, RoutedEventArgs e)
        {
            Equipo.VentanaDatosConexionEquipo V = new Equipo.VentanaDatosConexionEquipo()
            {
                Owner = this,
                Title = AccesoDatosConfig.DatosConfig.TituloDialogos
            };
            V.ShowDialog();
            // Only a dialog closed with OK that returned device data is used.
            if (V.DialogResult == true && V.DatosEquipo != null)
            {
                int Orden = 0;
                bool EquipoRepetido = false;
                // The order number continues after the highest existing one. A serial number
                // already in the working list is rejected with an error instead of being added.
                if (EquiposBD_Temp.Count > 0)
                {
                    Orden = EquiposBD_Temp.Max(x => x.Orden);

                    EquipoRepetido = (EquiposBD_Temp.Find(x => x.NumeroSerie == V.DatosEquipo.NúmeroSerie) != null);
                }

                Orden++;
                if (!EquipoRepetido)
                {
                    EquipoBDAmpliada eq = new EquipoBDAmpliada
                    {
                        NumeroSerie = V.DatosEquipo.NúmeroSerie,
                        Nombre = V.DatosEquipo.Nombre,
                        DirIp = V.DatosEquipo.DirIP,
                        Modelo = V.DatosEquipo.Modelo,
                        Modo = V.DatosEquipo.Modo,
                        Orden = Orden,
                        VersionFirmware = V.DatosEquipo.VersiónFirmware.ToString(),
                        Filtros = V.DatosEquipo.Filtros
                    };
                    EquiposBD_Temp.Add(eq);
                    NumEquiposEnBD = EquiposBD_Temp.Count;
                    dgEquiposBD.Items.Refresh();
                    btnAceptar.IsEnabled = true;
                }
                else
                {
                    string Mensaje = string.Format(Properties.TextosVentanaBúsqueda.msgEquipoRepetido, V.DatosEquipo.NúmeroSerie);
                    Avisador.AvisaError(this, Mensaje);
                }
            }
        }

        /// <summary>
        /// Writes the message to the application log at the given level, with the window name as a
        /// prefix.
        /// </summary>
        private void Discover_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
        {
            Logger.Log(Nivel, $"VentanaBúsqueda->" + Mensaje);
        }
    }
}

/*
 * Backs the configuration dialog of an IP console device. Each general and emergency setting is
 * read from and written straight into an option of the "general" section of the "ipconsole"
 * configuration file through the base class helpers. Zones, groups, screens and their keys are
 * wrapped in nested view models that edit sections of the "paging_zones" and "ipconsole" files in
 * place. These collections are built lazily on first read and linked by events, so renaming or
 * removing a zone also updates the stored name list and every group that names it. Validation runs
 * through IDataErrorInfo indexers, and each change of an item's Error re-runs ValidaDialogo to
 * gather the messages for the whole dialog. Saving uploads only the files marked as changed and
 * then restarts the services they affect.
 */
namespace ZALREBEX.Equipo.Config.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using AccesoDatosConfig;

    using Avisos;

    using Commands;

    using System.Windows;

    using Definiciones;

    using Properties;

    using UCI;

    using Validacion = ZALREBEX.Validacion;

    /// <summary>
    /// ViewModel para el diálogo de configuración de Consolas SIP.
    /// </summary>
    public class DialogoConfigConsolaViewModel : DialogoConfigEquipoBaseViewModel, IDataErrorInfo
    {
        #region General

        /// <summary>
        /// Obtiene el modo de trabajo de este equipo.
        /// </summary>
        public override ModosTrabajo ModoTrabajo => ModosTrabajo.Consola;

        /// <summary>
        /// Obtiene o establece el volumen del altavoz de la consola.
        /// </summary>
        public int VolumenAltavoz
        {
            // Reads the "volume" option as an integer, with 88 passed to the helper as the
            // default.
            get => GetOpcionIntEnFichero("ipconsole", "general", "volume", 88);
            set => SetOpcionIntEnFichero("ipconsole", "general", "volume", value);
        }

        /// <summary>
        /// Obtiene o establece el idioma.
        /// </summary>
        public string Idioma
        {
            get
            {
                // ToUpper makes the match ignore case, so "es_es" also shows as Spanish. Any other
                // stored value, including an empty one, shows as English.
                return GetOpcionEnFichero("ipconsole", "general", "language").ToUpper() == "ES_ES" ? "Español" : "English";
            }

            set
            {
                // Only the exact display text "Español" keeps Spanish; every other incoming value
                // is stored as EN_GB.
                string Idioma = "ES_ES";
                if (value != "Español")
                    Idioma = "EN_GB";
                SetOpcionEnFichero("ipconsole", "general", "language", Idioma);
            }
        }

        /// <summary>
        /// Chime list cache, filled on the first read of DingDongs and kept afterwards.
        /// </summary>
        private List<string> mDingDongs;

        /// <summary>
        /// Obtiene la lista de ficheros DingDong disponibles en el equipo.
        /// </summary>
        public List<string> DingDongs
        {
            get
            {
                // Built only once Equipo is set; until then the getter returns null. Index 0
                // always holds the "not used" placeholder, so real files start at index 1, which
                // the emergency chime getters rely on. Example: device files a.wav and b.wav give
                // [placeholder, a.wav, b.wav].
                if (mDingDongs == null && Equipo != null)
                {
                    mDingDongs = new List<string> { TextosGenerales.NoUtilizadoConParentesis };
                    mDingDongs.AddRange(Equipo.Configurador.FicherosDinDon);
                }

                return mDingDongs;
            }
        }

        /// <summary>
        /// Obtiene o establece el fichero DingDong inicial.
        /// </summary>
        public string DingDongInicial
        {
            get
            {
                // Reading has a side effect. If the start chime is enabled but its file is not in
                // DingDongs, the getter writes start_enabled back to "0" and shows the
                // placeholder, so merely displaying the value switches the chime off.
                if (GetOpcionEnFichero("ipconsole", "general", "start_enabled") == "1")
                {
                    string Fichero = GetOpcionEnFichero("ipconsole", "general", "start_file");
                    if (DingDongs.Contains(Fichero))
                        return Fichero;

                    // Desactivamos el DingDong inicial porque el fichero no existe.
                    SetOpcionEnFichero("ipconsole", "general", "start_enabled", "0");
                }

                return TextosGenerales.NoUtilizadoConParentesis;
            }
            set
            {
                // The placeholder text is the only value that disables the chime, and disabling
                // leaves start_file untouched. Any other string is stored as the file name and
                // enables the chime.
                if (value == TextosGenerales.NoUtilizadoConParentesis)
                {
                    SetOpcionEnFichero("ipconsole", "general", "start_enabled", "0");
                }
                else
                {
                    SetOpcionEnFichero("ipconsole", "general", "start_enabled", "1");
                    SetOpcionEnFichero("ipconsole", "general", "start_file", value);
                }
            }
        }

        /// <summary>
        /// Obtiene o establece el fichero DingDong final.
        /// </summary>
        public string DingDongFinal
        {
            get
            {
                // Unlike DingDongInicial, the stored end_file is returned without checking it
                // against DingDongs. A missing end file is reported by ValidaDatosIniciales
                // instead.
                if (GetOpcionEnFichero("ipconsole", "general", "end_enabled") == "1")
                    return GetOpcionEnFichero("ipconsole", "general", "end_file");

                return TextosGenerales.NoUtilizadoConParentesis;
            }
            set
            {
                // Same rule as the initial chime: the placeholder clears end_enabled and keeps
                // end_file, and anything else enables the chime and stores the name.
                if (value == TextosGenerales.NoUtilizadoConParentesis)
                {
                    SetOpcionEnFichero("ipconsole", "general", "end_enabled", "0");
                }
                else
                {
                    SetOpcionEnFichero("ipconsole", "general", "end_enabled", "1");
                    SetOpcionEnFichero("ipconsole", "general", "end_file", value);
                }
            }
        }

        /// <summary>
        /// Obtiene o establece si la consola mostrará el reloj.
        /// </summary>
        public bool MostrarReloj
        {
            // Only the exact text "ON" counts as shown, so a missing or differently written value
            // reads as off. Writing always stores either "ON" or "OFF".
            get => GetOpcionEnFichero("ipconsole", "general", "clock") == "ON";
            set => SetOpcionEnFichero("ipconsole", "general", "clock", value ? "ON" : "OFF");
        }

        /// <summary>
        /// Obtiene o establece la ganancia del micrófono.
        /// </summary>
        public decimal GananciaMicrofono
        {
            // Decimal gain read from in_gain, with 6 passed as the default.
            get => GetOpcionDecimalEnFichero("ipconsole", "general", "in_gain", 6);
            set => SetOpcionDecimalEnFichero("ipconsole", "general", "in_gain", value);
        }

        /// <summary>
        /// Obtiene o establece el canal de la consola para enviar el audio del micrófono.
        /// </summary>
        public int CanalSalida
        {
            // Channel read from multicast_channel, with 1 passed as the default.
            get => GetOpcionIntEnFichero("ipconsole", "general", "multicast_channel", 1);
            set => SetOpcionIntEnFichero("ipconsole", "general", "multicast_channel", value);
        }

        /// <summary>
        /// Obtiene o establece la prioridad por defecto de la consola.
        /// </summary>
        public int PrioridadDefecto
        {
            // Priority read from general_priority, with 1 passed as the default.
            get => GetOpcionIntEnFichero("ipconsole", "general", "general_priority", 1);
            set => SetOpcionIntEnFichero("ipconsole", "general", "general_priority", value);
        }
        #endregion

        #region Modo de emergencia

        /// <summary>
        /// Obtiene o establece si el modo de emergencia está activado.
        /// </summary>
        public bool ModoEmergenciaActivo
        {
            // Active only when emerg_enabled is exactly "1".
            get => GetOpcionEnFichero("ipconsole", "general", "emerg_enabled") == "1";
            set
            {
                // Before the flag is written, each empty emergency option gets a default:
                // bing4.wav for both chimes and priority 0. This happens whether the mode is being
                // turned on or off, so the mode never ends up enabled with these three options
                // empty.
                if (string.IsNullOrEmpty(GetOpcionEnFichero("ipconsole", "general", "start_emerg_file")))
                {
                    SetOpcionEnFichero("ipconsole", "general", "start_emerg_file", "bing4.wav");
                }

                if (string.IsNullOrEmpty(GetOpcionEnFichero("ipconsole", "general", "end_emerg_file")))
                {
                    SetOpcionEnFichero("ipconsole", "general", "end_emerg_file", "bing4.wav");
                }

                if (string.IsNullOrEmpty(GetOpcionEnFichero("ipconsole", "general", "emerg_priority")))
                {
                    SetOpcionIntEnFichero("ipconsole", "general", "emerg_priority", 0);
                }

                SetOpcionEnFichero("ipconsole", "general", "emerg_enabled", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Obtiene o establece el DingDong inicial de emergencia.
        /// </summary>
        public string DingDongInicialEmergencia
        {
            get
            {
                // Fallback order when start_emerg_file is empty: bing4.wav if the device has it,
                // then the first real chime at DingDongs[1], then an empty string. Example: device
                // files [a.wav, c.wav] give the list [placeholder, a.wav, c.wav], so a.wav is
                // returned. The fallback is only shown, never written.
                if (!string.IsNullOrEmpty(GetOpcionEnFichero("ipconsole", "general", "start_emerg_file")))
                    return GetOpcionEnFichero("ipconsole", "general", "start_emerg_file");
                else if (DingDongs.Contains("bing4.wav"))
                    return "bing4.wav";
                else if (DingDongs.Count > 1)
                    return DingDongs[1];

                return "";
            }
            set
            {
                // Choosing the placeholder is ignored, so an emergency chime cannot be switched
                // off here and the previous file stays stored.
                if (value != TextosGenerales.NoUtilizadoConParentesis)
                {
                    SetOpcionEnFichero("ipconsole", "general", "start_emerg_file", value);
                }
            }
        }

        /// <summary>
        /// Obtiene o establece el DingDong final de emergencia.
        /// </summary>
        public string DingDongFinalEmergencia
        {
            get
            {
                // Same fallback order as the initial emergency chime, reading end_emerg_file
                // instead.
                if (!string.IsNullOrEmpty(GetOpcionEnFichero("ipconsole", "general", "end_emerg_file")))
                    return GetOpcionEnFichero("ipconsole", "general", "end_emerg_file");
                else if (DingDongs.Contains("bing4.wav"))
                    return "bing4.wav";
                else if (DingDongs.Count > 1)
                    return DingDongs[1];

                return "";
            }
            set
            {
                // As with the initial emergency chime, the placeholder leaves the stored
                // end_emerg_file unchanged.
                if (value != TextosGenerales.NoUtilizadoConParentesis)
                {
                    SetOpcionEnFichero("ipconsole", "general", "end_emerg_file", value);
                }
            }
        }

        /// <summary>
        /// Obtiene o establece la prioridad de emergencia.
        /// </summary>
        public int PrioridadEmergencia
        {
            // Default 0, the same value ModoEmergenciaActivo writes when the option is empty.
            get => GetOpcionIntEnFichero("ipconsole", "general", "emerg_priority", 0);
            set => SetOpcionIntEnFichero("ipconsole", "general", "emerg_priority", value);
        }
        #endregion

        #region Zonas y Grupos

        /// <summary>
        /// Datos de cada una de las zonas.
        /// </summary>
        public class ZonaViewModel : NotifyPropertyChangedBase, IDataErrorInfo
        {
            #region Propiedades

            /// <summary>
            /// The zone name lives only in memory here. The stored name list in paging_zones is
            /// kept up to date by the outer view model, through OnNombreCambiado and the collection
            /// events.
            /// </summary>
            private string mNombre;
            private bool mEnGrupoSeleccionado;
            private string mError;

            /// <summary>
            /// Static, so every zone shares it. It points at the outer Zonas collection so a zone
            /// can compare its name with its siblings, and the Zonas getter reassigns it whenever
            /// the collection is rebuilt.
            /// </summary>
            public static IEnumerable<ZonaViewModel> ListaPadre { get; set; }

            /// <summary>
            /// These events are static too, so one set of handlers in the outer view model hears
            /// changes from every zone.
            /// </summary>
            public static event EventHandler OnErrorCambiado;

            public static event EventHandler OnEnGrupoCambiado;

            public static event NombreCambiadoEventHandler OnNombreCambiado;
            #endregion

            #region Delegados y eventos

            /// <summary>
            /// Carries both names so handlers can find the entries still stored under the old one.
            /// </summary>
            public delegate void NombreCambiadoEventHandler(ZonaViewModel sender, string NombreAnterior, string NuevoNombre);
            #endregion

            #region Getters y Setters

            public string Nombre
            {
                get => mNombre;
                set
                {
                    // Assigning the same name raises nothing. On a real change, the event fires
                    // before NotifyPropertyChanged, so the handler has updated the stored list and
                    // group references by the time bindings refresh.
                    if (mNombre != value)
                    {
                        string NombreAnterior = mNombre;
                        mNombre = value;

                        OnNombreCambiado?.Invoke(this, NombreAnterior, value);

                        NotifyPropertyChanged("Nombre");
                    }
                }
            }

            public bool EnGrupoSeleccionado
            {
                get => mEnGrupoSeleccionado;
                set
                {
                    // Raised only on a real change; the outer handler then adds this zone to, or
                    // removes it from, the selected group.
                    if (mEnGrupoSeleccionado != value)
                    {
                        mEnGrupoSeleccionado = value;
                        OnEnGrupoCambiado?.Invoke(this, EventArgs.Empty);

                        NotifyPropertyChanged("EnGrupoSeleccionado");
                    }
                }
            }

            public string Error
            {
                get => mError;
                set
                {
                    // Only a changed text raises OnErrorCambiado. This is what ends the chain of
                    // re-validations started by ValidaDialogo once every zone's error has settled.
                    if (mError != value)
                    {
                        mError = value;
                        NotifyPropertyChanged("Error");

                        OnErrorCambiado?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            #endregion

            /// <summary>
            /// The property name is ignored; every query validates Nombre. The length check comes
            /// first (19 passed as the limit), and only if it passes is the name compared with
            /// every other zone in ListaPadre. Example: two zones named "Hall" both get the
            /// repeated-name message. The result is also stored in Error, so a query alone can
            /// raise OnErrorCambiado.
            /// </summary>
            public string this[string NombrePropiedad]
            {
                get
                {
                    string Res = "";

                    Res = Validacion.ValidaLongitudTexto(Nombre, 19, false);

                    if (string.IsNullOrEmpty(Res))
                    {
                        foreach (ZonaViewModel Item in ListaPadre)
                        {
                            if (!Item.Equals(this))
                            {
                                if (Item.Nombre == Nombre)
                                {
                                    Res = Properties.Validacion.msgErrorRepetidos;
                                    break;
                                }
                            }
                        }
                    }

                    Error = Res;
                    return Res;
                }
            }
        }

        /// <summary>
        /// Set for the whole run of BuscaNuevasZonas, so a second request made while a search is
        /// running returns at once.
        /// </summary>
        public bool buscandoZonas;

        private ObservableCollection<ZonaViewModel> mZonas;

        /// <summary>
        /// Obtiene o establece la colección de zonas.
        /// </summary>
        public ObservableCollection<ZonaViewModel> Zonas
        {
            get
            {
                // Stays null while no paging_zones file is loaded, and the build is tried again on
                // the next read.
                if (mZonas == null && GetFichero("paging_zones") != null)
                {
                    mZonas = new ObservableCollection<ZonaViewModel>();
                    // The static wiring happens before any zone is created, so the initial names
                    // already go through OnNombreCambiado with a null previous name. The handler
                    // acts only after Inicializado, and only on entries stored under that previous
                    // name.
                    ZonaViewModel.ListaPadre = mZonas;
                    ZonaViewModel.OnErrorCambiado += ZonaViewModel_ErrorCambiado;
                    ZonaViewModel.OnEnGrupoCambiado += ZonaViewModel_EnGrupoCambiado;
                    ZonaViewModel.OnNombreCambiado += ZonaViewModel_OnNombreCambiado;

                    // Extraemos la lista de Zonas
                    List<string> ListaZonas = GetListaEnFichero("paging_zones", "zones", "name");

                    // The names come from the "name" list option of the "zones" section, in stored
                    // order.
                    if (ListaZonas != null)
                    {
                        foreach (string i in ListaZonas)
                        {
                            ZonaViewModel Zona = new ZonaViewModel
                            {
                                Nombre = i,
                            };

                            mZonas.Add(Zona);
                        }
                    }

                    // Subscribed only after the initial zones are added, so loading does not
                    // rewrite the stored list.
                    mZonas.CollectionChanged += Zonas_CollectionChanged;
                }

                return mZonas;
            }
            set
            {
                mZonas = value;
                NotifyPropertyChanged("Zonas");
            }
        }

        /// <summary>
        /// Keeps the file and the groups in step with a rename, but only once the dialog is
        /// initialized. The old entry is removed and the new one appended, so a renamed zone moves
        /// to the end of the stored list. Example: list [A, B], rename A to C, result [B, C]. A
        /// group holding "A|B" ends as "B|C", because each BindingList change rewrites its zones
        /// option.
        /// </summary>
        private void ZonaViewModel_OnNombreCambiado(ZonaViewModel sender, string NombreAnterior, string NuevoNombre)
        {
            if (Inicializado)
            {
                // Actualiza los datos en la sección.
                UCI_Section SeccZonas = GetFichero("paging_zones").GetSeccion("zones");
                if (SeccZonas.GetList("name").Contains(NombreAnterior))
                {
                    SeccZonas.QuitaElementoLista("name", NombreAnterior);
                    SeccZonas.AñadeElementoLista("name", NuevoNombre);
                }

                // Actualiza las referencias de los grupos
                foreach (GrupoViewModel g in Grupos)
                {
                    if (g.Zonas.Contains(NombreAnterior))
                    {
                        g.Zonas.Remove(NombreAnterior);
                        g.Zonas.Add(NuevoNombre);
                    }
                }
            }
        }

        /// <summary>
        /// Runs for any change once initialized. Removals first drop the removed names from every
        /// group. Then the whole "name" list is cleared and rebuilt from the collection in its
        /// current order, which also covers additions. Example: removing B from [A, B, C] turns
        /// group "A|B" into "A" and the stored list into [A, C].
        /// </summary>
        private void Zonas_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (Inicializado)
            {
                // Clear raises Reset, not Remove, so CmdEliminaZonas removes the zones one by one
                // to have their names taken out of the groups.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    // Elimina también las Zonas que estén en los grupos
                    foreach (var z in e.OldItems)
                    {
                        ZonaViewModel Zona = z as ZonaViewModel;

                        foreach (GrupoViewModel g in Grupos)
                        {
                            if (g.Zonas.Contains(Zona.Nombre))
                            {
                                g.Zonas.Remove(Zona.Nombre);
                            }
                        }
                    }
                }

                // Actualiza los datos en la sección.
                UCI_Section SeccZonas = GetFichero("paging_zones").GetSeccion("zones");
                SeccZonas.BorraLista("name");

                foreach (ZonaViewModel z in Zonas)
                {
                    SeccZonas.AñadeElementoLista("name", z.Nombre);
                }
            }
        }

        /// <summary>
        /// Passes the zone as requester, so ValidaDialogo re-checks every other item but not the
        /// zone whose error just changed.
        /// </summary>
        private void ZonaViewModel_ErrorCambiado(object sender, EventArgs e)
        {
            ValidaDialogo(sender);
        }

        /// <summary>
        /// Mirrors the zone's check box into the selected group's zone list. Both branches test
        /// membership first, so setting the check boxes from GrupoSeleccionado leaves the list
        /// unchanged and adds no duplicates.
        /// </summary>
        private void ZonaViewModel_EnGrupoCambiado(object sender, EventArgs e)
        {
            if (GrupoSeleccionado != null)
            {
                ZonaViewModel Zona = sender as ZonaViewModel;

                if (Zona.EnGrupoSeleccionado && !mGrupoSeleccionado.Zonas.Contains(Zona.Nombre))
                {
                    mGrupoSeleccionado.Zonas.Add(Zona.Nombre);
                }

                if (!Zona.EnGrupoSeleccionado && mGrupoSeleccionado.Zonas.Contains(Zona.Nombre))
                {
                    mGrupoSeleccionado.Zonas.Remove(Zona.Nombre);
                }
            }
        }

        /// <summary>
        /// Obtiene si está visible el control para la busqueda de nuevas Zonas.
        /// </summary>
        public bool VisibilidadBuscarZonas
        {
            get {

                // True for a major version above 1 or a minor version above 7. Example: 1.8 and
                // 2.0 show the control, 1.7 hides it.
                if (Equipo.VersionFirmware.Mayor > 1 || Equipo.VersionFirmware.Menor > 7)
                    return true;

                return false;

            }
        }

        private RelayCommand mCmdBuscaNuevasZonas;

        /// <summary>
        /// Obtiene el comando para buscar nuevas zonas en la consola.
        /// </summary>
        public RelayCommand CmdBuscaNuevasZonas
        {
            get
            {
                if (mCmdBuscaNuevasZonas == null)
                {
                    // The returned Task is discarded; BuscaNuevasZonas catches its own exceptions.
                    mCmdBuscaNuevasZonas = new RelayCommand(
                        o =>
                        {
                            BuscaNuevasZonas();
                        });
                }

                return mCmdBuscaNuevasZonas;
            }
        }

        /// <summary>
        /// Busca nuevas zonas en la consola.
        /// </summary>
        /// <returns></returns>
        public async Task BuscaNuevasZonas()
        {
            // Returns at once while another search is running.
            if (buscandoZonas == true)
                return;

            buscandoZonas = true;
            // The wait cursor is cleared on every path: by AddNewZones on success, and by the else
            // and catch branches otherwise.
            Mouse.OverrideCursor = Cursors.Wait;
            // The search request is awaited inside the try block, so an exception from it still
            // reaches the reset below.
            try
            {
                string res = await Equipo.BuscaZonasConsolaAsync();
                // An empty reply or "NIL", in any letter case, is treated as a connection error.
                // Any other reply means the search started; after a fixed 8 s pause the zone list
                // is read back.
                if ((!string.IsNullOrEmpty(res)) && (res.ToUpper() != "NIL"))
                {
                    // Espera 8 segundos y recupera el listado de Zonas
                    await Task.Delay(8000);

                    res = await Equipo.LeeZonasConsolaAsync();

                    // Añade las zonas que no existan
                    AddNewZones(res);
                }
                else
                {
                    Mouse.OverrideCursor = null;
                    Avisador.AvisaError(TextosMiniaturaEquipo.txtErrorConexionConsola, false);
                }
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                // Exceptions are only written to the console, and the user sees no message on this
                // path.
                Console.WriteLine(e.Message);
            }

            // Reached after success, error or a caught exception, so a new search can start
            // afterwards.
            buscandoZonas = false;
        }

        /// <summary>
        /// Añade las nuevas zonas al gestor.
        /// </summary>
        /// <param name="consoleMessage"></param>
        private void AddNewZones(string consoleMessage)
        {
            // Clears the wait cursor set by BuscaNuevasZonas, since this is where the successful
            // search ends.
            Mouse.OverrideCursor = null;

            /*
             
             Formato del mensaje que se recibe de Firmware de Consola: 
             NAMELISTALL:110 100 1.002.01 MEDIA H400 IPC11-WCS 48:A4:72:E0:0F:E9;
             group1;
             group2;
             group3;
             group4;
             group5;
             group6;
             Original;
             New;
             Se;
             Vende;
             
             */

            // Reemplazamos los saltos de linea ('\n') por ';' 
            consoleMessage = consoleMessage.Replace("\n", ";");
            // Newlines become separators before splitting. Example:
            // "NAMELISTALL:x;\ngroup1;\nNew;" becomes "NAMELISTALL:x;;group1;;New;" and splits
            // into [NAMELISTALL:x, "", group1, "", New, ""]. With more than two pieces the last
            // one is dropped, and RemoveAll below removes the header and the empty pieces, leaving
            // [group1, New].
            List<string> nuevasZonas = consoleMessage.Split(';').ToList();

            // El string debe llevar el mínimo como una zona con lo que tendrá más de 2 items en el array
            if (nuevasZonas.Count > 2)
            {
                // Elimina el último elemento
                nuevasZonas.RemoveAt(nuevasZonas.Count - 1);
            }

            // Blank pieces and the header are removed wherever they sit, so this also catches a
            // trailing empty piece the count check left in place.
            nuevasZonas.RemoveAll(z => string.IsNullOrWhiteSpace(z) || z.StartsWith("NAMELISTALL:"));

            // Elimina todas aquellas zonas que ya existan
            foreach (var z in Zonas)
            {
                // For each existing zone, at most the first matching new name is removed. The
                // break ends the inner loop right after the removal, before the modified list is
                // enumerated again. A name repeated in the reply is therefore removed once per
                // existing zone with that name.
                foreach (var newZ in nuevasZonas)
                {
                    if (z.Nombre == newZ)
                    {
                        nuevasZonas.Remove(newZ);
                        break;
                    }
                }
            }

            // Añade aquellas zonas que no existen en la colección
            var diferencia = nuevasZonas;

            // The NAMELISTALL header piece and the empty pieces were dropped above, so only the
            // real names are added as zones.
            if (diferencia.Count > 0)
            {
                foreach (string z in diferencia)
                {
                    ZonaViewModel nuevaZona = new ZonaViewModel
                    {
                        Nombre = z,
                    };

                    // Each Add raises Zonas_CollectionChanged, which rewrites the stored name list
                    // after every new zone.
                    Zonas.Add(nuevaZona);
                }
            }
        }

        private RelayCommand mCmdEliminaZonas;

        /// <summary>
        /// Obtiene el comando para borrar todas las zonas.
        /// </summary>
        public RelayCommand CmdEliminaZonas
        {
            get
            {
                if (mCmdEliminaZonas == null)
                {
                    mCmdEliminaZonas = new RelayCommand(
                        o =>
                        {
                            // Each removal rewrites the stored name list, so after the loop the
                            // "name" list in paging_zones is empty and every group has lost these
                            // zone names.
                            while (Zonas.Count > 0)
                            {
                                Zonas.RemoveAt(Zonas.Count - 1);
                            }
                        });
                }

                return mCmdEliminaZonas;
            }
        }
        #endregion

        #region Grupos

        /// <summary>
        /// Datos de cada uno de los grupos.
        /// </summary>
        public class GrupoViewModel : NotifyPropertyChangedBase, IDataErrorInfo
        {
            #region Propiedades

            /// <summary>
            /// A static display list shared by all groups, built once from resource texts.
            /// </summary>
            private static List<string> mTipos;

            /// <summary>
            /// A working copy of the pipe-separated zones option; once built, every change to it is
            /// written back to the section.
            /// </summary>
            private BindingList<string> mZonas;

            private string mError;

            /// <summary>
            /// The group's section in paging_zones. Nombre, TipoEnFichero and Zonas read and write
            /// its options directly.
            /// </summary>
            public UCI_Section SeccGrupo { get; set; }

            /// <summary>
            /// Static, as in ZonaViewModel. The outer Grupos getter sets it so each group can check
            /// its name against the others.
            /// </summary>
            public static IEnumerable<GrupoViewModel> ListaPadre { get; set; }

            public static event NombreCambiadoEventHandler OnNombreCambiado;

            public static event EventHandler ErrorCambiado;
            #endregion

            #region Delegados y eventos

            public delegate void NombreCambiadoEventHandler(GrupoViewModel sender, string NuevoNombre);
            #endregion

            #region Getters y Setters
            /// <summary>
            /// The name lives only in the section's "name" option; without a section it reads ""
            /// and writes are dropped. The setter raises no PropertyChanged; the outer handler only
            /// marks the data as changed.
            /// </summary>
            public string Nombre
            {
                get
                {
                    if (SeccGrupo != null)
                        return SeccGrupo.GetValorOpcion("name");

                    return "";
                }
                set
                {
                    if (SeccGrupo != null)
                    {
                        SeccGrupo.SetValorOpcion("name", value, true);

                        OnNombreCambiado?.Invoke(this, value);
                    }
                }
            }

            public static List<string> Tipos
            {
                get
                {
                    if (mTipos == null)
                    {
                        mTipos = new List<string>
                        {
                            DialogoConfigEquipo.txtTipoGrupoFisico,
                            DialogoConfigEquipo.txtTipoGrupoFuncional,
                            DialogoConfigEquipo.txtTipoGrupoServicios,
                        };
                    }

                    return mTipos;
                }
            }

            public string TextoTipo
            {
                get
                {
                    switch (TipoEnFichero)
                    {
                        case "Physical": return DialogoConfigEquipo.txtTipoGrupoFisico;
                        case "Functional": return DialogoConfigEquipo.txtTipoGrupoFuncional;
                        case "Services": return DialogoConfigEquipo.txtTipoGrupoServicios;
                    }

                    // Type values other than the three known ones show as physical.
                    return DialogoConfigEquipo.txtTipoGrupoFisico;
                }
                // Reverse mapping: any text other than the functional or services text, null
                // included, is stored as "Physical".
                set
                {
                    string NewTipoEnFichero = "Physical";

                    if (value == DialogoConfigEquipo.txtTipoGrupoFuncional)
                        NewTipoEnFichero = "Functional";
                    else if (value == DialogoConfigEquipo.txtTipoGrupoServicios)
                        NewTipoEnFichero = "Services";

                    TipoEnFichero = NewTipoEnFichero;
                }
            }

            public string TipoEnFichero
            {
                // Without a section, reads as "Physical" and ignores writes.
                get => SeccGrupo != null ? SeccGrupo.GetValorOpcion("type") : "Physical";
                set
                {
                    if (SeccGrupo != null)
                    {
                        SeccGrupo.SetValorOpcion("type", value, true);
                    }
                }
            }

            public BindingList<string> Zonas
            {
                get
                {
                    if (mZonas == null)
                    {
                        mZonas = new BindingList<string>();
                        // Built from the zones option split on '|'. An empty option gives no
                        // entries, and SeccGrupo must not be null here.
                        foreach (string z in SeccGrupo.GetValorOpcion("zones").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            mZonas.Add(z);
                        }

                        // Subscribed after the initial fill, so loading does not write the option
                        // back.
                        mZonas.ListChanged += Zonas_ListChanged;
                    }

                    return mZonas;
                }
            }
            #endregion

            /// <summary>
            /// Rewrites the whole option on every list change. Example: ["Z1","Z2"] plus Z3 gives
            /// "Z1|Z2|Z3", and removing every entry gives "".
            /// </summary>
            private void Zonas_ListChanged(object sender, ListChangedEventArgs e)
            {
                SeccGrupo.SetValorOpcion("zones", string.Join("|", mZonas), true);
            }

            /// <summary>
            /// Constructor por defecto de <see cref="GrupoViewModel"/>.
            /// </summary>
            public GrupoViewModel()
            {
                // Builds a detached section named "" of type "group", with type Physical and empty
                // name and zones. It enters the file only when the group is added to Grupos, whose
                // CollectionChanged handler inserts it.
                UCI_Section SeccFrame = new UCI_Section
                {
                    Name = "",
                    Type = "group",
                };

                // Opciones por defecto
                SeccFrame.AñadeOpcion("type", "Physical");
                SeccFrame.AñadeOpcion("name", "");
                SeccFrame.AñadeOpcion("zones", "");

                SeccGrupo = SeccFrame;
            }

            /// <summary>
            /// Constructor de <see cref="GrupoViewModel"/>.
            /// </summary>
            /// <param name="Secc"><see cref="UCI_Section"/> del grupo.</param>
            public GrupoViewModel(UCI_Section Secc)
            {
                // Wraps a section already in the file; the Grupos getter uses this path.
                SeccGrupo = Secc;
            }

            public string Error
            {
                get
                {
                    return mError;
                }
                set
                {
                    // Unlike the zone's Error, no PropertyChanged is raised here. The static
                    // ErrorCambiado alone triggers ValidaDialogo, which then refreshes the group
                    // through NotifyPropertyChanged("").
                    if (mError != value)
                    {
                        mError = value;
                        ErrorCambiado?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Same rules as the zone indexer: the property name is ignored, and Nombre must pass
            /// the length check (19) and differ from every other group's name.
            /// </summary>
            public string this[string NombrePropiedad]
            {
                get
                {
                    string Res = "";

                    Res = Validacion.ValidaLongitudTexto(Nombre, 19, false);

                    if (string.IsNullOrEmpty(Res))
                    {
                        foreach (GrupoViewModel Item in ListaPadre)
                        {
                            if (!Item.Equals(this))
                            {
                                if (Item.Nombre == Nombre)
                                {
                                    Res = Properties.Validacion.msgErrorRepetidos;
                                    break;
                                }
                            }
                        }
                    }

                    Error = Res;
                    return Res;
                }
            }
        }

        private ObservableCollection<GrupoViewModel> mGrupos;

        /// <summary>
        /// Typed copy of the selection; GrupoSeleccionado exposes it as object.
        /// </summary>
        private GrupoViewModel mGrupoSeleccionado;

        /// <summary>
        /// Obtiene o establece la colección de grupos.
        /// </summary>
        public ObservableCollection<GrupoViewModel> Grupos
        {
            get
            {
                // Groups are the sections of type "group" in paging_zones, in file order. The
                // collection is rebuilt only after ActualizaTrasImportacion sets the field back to
                // null.
                if (mGrupos == null && GetFichero("paging_zones") != null)
                {
                    var SeccionesGruposWCS = from s in GetFichero("paging_zones").Sections where s.Type == "group" select s;
                    mGrupos = new ObservableCollection<GrupoViewModel>();
                    GrupoViewModel.ListaPadre = mGrupos;
                    GrupoViewModel.ErrorCambiado += GrupoViewModel_ErrorCambiado;
                    GrupoViewModel.OnNombreCambiado += GrupoViewModel_OnNombreCambiado;

                    foreach (UCI_Section s in SeccionesGruposWCS)
                    {
                        GrupoViewModel Pantalla = new GrupoViewModel(s);
                        mGrupos.Add(Pantalla);
                    }

                    // Subscribed after loading, so sections already in the file are not added
                    // again.
                    mGrupos.CollectionChanged += Grupos_CollectionChanged;
                }

                return mGrupos;
            }
        }

        /// <summary>
        /// Only Add and Remove are mirrored into the file. An added group brings its section in
        /// unless it is already there, and a removed group takes its section out.
        /// </summary>
        private void Grupos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                UCI_ConfigFile Fich = GetFichero("paging_zones");

                foreach (var nuevo in e.NewItems)
                {
                    GrupoViewModel g = nuevo as GrupoViewModel;

                    if (!Fich.Sections.Contains(g.SeccGrupo))
                    {
                        Fich.AñadeSeccion(g.SeccGrupo);
                    }
                }
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                UCI_ConfigFile Fich = GetFichero("paging_zones");

                foreach (var viejo in e.OldItems)
                {
                    GrupoViewModel g = viejo as GrupoViewModel;

                    if (Fich.Sections.Contains(g.SeccGrupo))
                    {
                        Fich.EliminaSeccion(g.SeccGrupo);
                    }
                }
            }
        }

        /// <summary>
        /// Only marks the dialog and the paging_zones file as changed; the setter has already
        /// written the new name into the section.
        /// </summary>
        private void GrupoViewModel_OnNombreCambiado(GrupoViewModel sender, string NuevoNombre)
        {
            if (Inicializado)
            {
                DatosCambiados = true;
                GetFichero("paging_zones").SetDatosCambiados();
            }
        }

        private void GrupoViewModel_ErrorCambiado(object sender, EventArgs e)
        {
            ValidaDialogo(sender);
        }

        /// <summary>
        /// Typed as object so any selected item from a bound list can be assigned. Only an exact
        /// GrupoViewModel is kept; anything else, null included, clears the selection. On
        /// selection, each zone's check box is set from the group's zone list, which fires
        /// ZonaViewModel_EnGrupoCambiado without changing that list.
        /// </summary>
        public object GrupoSeleccionado
        {
            get => mGrupoSeleccionado;
            set
            {
                if (value != null && value.GetType() == typeof(GrupoViewModel))
                {
                    mGrupoSeleccionado = value as GrupoViewModel;

                    if (mGrupoSeleccionado != null)
                    {
                        foreach (ZonaViewModel z in Zonas)
                        {
                            z.EnGrupoSeleccionado = mGrupoSeleccionado.Zonas.Contains(z.Nombre);
                        }
                    }
                }
                else
                {
                    mGrupoSeleccionado = null;
                }

                // Sent whether the selection was set or cleared, so the zone list, the header and
                // the selection flag re-read in both cases.
                NotifyPropertyChanged("Zonas");
                NotifyPropertyChanged("HayGrupoSeleccionado");
                NotifyPropertyChanged("HdrEnGrupoSeleccionado");
            }
        }

        /// <summary>
        /// Obtiene si hay un grupo seleccionado.
        /// </summary>
        public bool HayGrupoSeleccionado
        {
            get => mGrupoSeleccionado != null;
        }

        /// <summary>
        /// Empty while nothing is selected; otherwise the resource format is filled with the
        /// selected group's name.
        /// </summary>
        public string HdrEnGrupoSeleccionado
        {
            get
            {
                if (!HayGrupoSeleccionado)
                    return "";

                return string.Format(DialogoConfigEquipo.hdrEnGrupoConNombre, ((GrupoViewModel)GrupoSeleccionado).Nombre);
            }
        }

        #endregion

        #region Pantallas de la consola

        private ObservableCollection<PantallaViewModel> mPantallas;

        /// <summary>
        /// Datos de cada una de las pantallas.
        /// </summary>
        [DebuggerDisplay("{Titulo}")]
        public class PantallaViewModel : NotifyPropertyChangedBase, IDataErrorInfo
        {
            /// <summary>
            /// The frame section in ipconsole for this screen; assigning it rebuilds the six keys.
            /// </summary>
            private UCI_Section mSeccPantalla;
            private bool mEditando;
            private RelayCommand mCmdTeclaSiguiente;
            private RelayCommand mCmdTeclaAnterior;
            private string mError;
            /// <summary>
            /// The outer view model. It gives access to the shared Zonas and Grupos, and through it
            /// the keys reach Pantallas and the device's message files.
            /// </summary>
            public DialogoConfigConsolaViewModel Padre { get; set; }
            public ObservableCollection<ZonaViewModel> Zonas
            {
                get
                {
                    if (Padre != null)
                    {
                        return Padre.Zonas;
                    }

                    return null;
                }
            }

            public ObservableCollection<GrupoViewModel> Grupos
            {
                get
                {
                    if (Padre != null)
                    {
                        return Padre.Grupos;
                    }

                    return null;
                }
            }

            public UCI_Section SeccPantalla
            {
                get => mSeccPantalla;
                set
                {
                    // A new section rebuilds all six keys, then notifies with an empty name so
                    // every binding re-reads.
                    if (mSeccPantalla != value)
                    {
                        mSeccPantalla = value;
                        CargaDatos();
                        NotifyPropertyChanged("");
                    }
                }
            }

            /// <summary>
            /// Índice de la pantalla 1-10.
            /// </summary>
            public int Indice
            {
                // Taken from the section name; a name that is not an integer gives -1.
                get
                {
                    int Indice;
                    if (SeccPantalla != null && int.TryParse(SeccPantalla.Name, out Indice))
                        return Indice;

                    return -1;
                }
            }

            public bool Activada
            {
                // The "enabled" option read as 1/0; false without a section.
                get => SeccPantalla != null && SeccPantalla.GetValorOpcionUnoCero("enabled");
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcionUnoCero("enabled", value, true);
                        NotifyPropertyChanged("Activada");
                    }
                }
            }

            public string Titulo
            {
                get
                {
                    if (SeccPantalla != null)
                        return SeccPantalla.GetValorOpcion("title");

                    return "";
                }
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcion("title", value, true);
                        NotifyPropertyChanged("Titulo");
                    }
                }
            }

            public bool FuenteComprimida
            {
                // Only "condensed" counts, and writing stores "condensed" or "normal". The key
                // text limit depends on this flag: 14 characters when condensed, 10 otherwise.
                get => SeccPantalla != null && SeccPantalla.GetValorOpcion("font") == "condensed";
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcion("font", value ? "condensed" : "normal", true);
                        NotifyPropertyChanged("FuenteComprimida");
                    }
                }
            }

            public bool Editando
            {
                get => mEditando;
                set
                {
                    if (mEditando != value)
                    {
                        mEditando = value;
                        NotifyPropertyChanged("Editando");
                    }
                }
            }

            /// <summary>
            /// Always six slots, which stay null until CargaDatos runs.
            /// </summary>
            public TeclaViewModel[] Teclas { get; set; } = new TeclaViewModel[6];

            /// <summary>
            /// 1-based index of the key being edited, while TeclaViewModel.Indice is 0-based. It is
            /// -1 until CargaDatos sets it to 1.
            /// </summary>
            private int mIdxTeclaEditando = -1;
            public int IdxTeclaEditando
            {
                get => mIdxTeclaEditando;
                set
                {
                    if (mIdxTeclaEditando != value)
                    {
                        mIdxTeclaEditando = value;

                        // Exactly one key is marked as being edited. Example: index 3 marks the
                        // key whose Indice is 2.
                        foreach (TeclaViewModel k in Teclas)
                        {
                            k.Editando = (k.Indice == (mIdxTeclaEditando - 1));
                        }

                        NotifyPropertyChanged("IdxTeclaEditando");
                        NotifyPropertyChanged("TeclaEditando");
                    }
                }
            }

            public TeclaViewModel TeclaEditando
            {
                get
                {
                    // Converts the 1-based index back to the array slot. Example: 1 gives
                    // Teclas[0].
                    if (Teclas != null)
                        return Teclas[IdxTeclaEditando - 1];

                    return null;
                }
            }

            public RelayCommand CmdTeclaSiguiente
            {
                get
                {
                    if (mCmdTeclaSiguiente == null)
                    {
                        // The can-execute checks here and in CmdTeclaAnterior keep the index
                        // within 1..6.
                        mCmdTeclaSiguiente = new RelayCommand(
                            o =>
                            {
                                IdxTeclaEditando++;
                            },
                            o => IdxTeclaEditando < 6);
                    }

                    return mCmdTeclaSiguiente;
                }
            }

            public RelayCommand CmdTeclaAnterior
            {
                get
                {
                    if (mCmdTeclaAnterior == null)
                    {
                        mCmdTeclaAnterior = new RelayCommand(
                            o =>
                            {
                                IdxTeclaEditando--;
                            },
                            o => IdxTeclaEditando > 1);
                    }

                    return mCmdTeclaAnterior;
                }
            }

            /// <summary>
            /// An instance event, unlike those of zones and groups. The Pantallas getter subscribes
            /// each screen individually, and the screen also re-raises its keys' errors through it.
            /// </summary>
            public event EventHandler ErrorCambiado;

            public string Error
            {
                get
                {
                    return mError;
                }
                set
                {
                    if (mError != value)
                    {
                        mError = value;
                        ErrorCambiado?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Only "Titulo" is validated (19 passed as the limit). Any other property name gives
            /// "" and so clears Error.
            /// </summary>
            public string this[string NombrePropiedad]
            {
                get
                {
                    string Res = "";

                    if (NombrePropiedad == "Titulo")
                    {
                        Res = Validacion.ValidaLongitudTexto(Titulo, 19, false);
                    }

                    Error = Res;
                    return Res;
                }
            }

            /// <summary>
            /// Without a section nothing is created. Each key gets this screen's section, its
            /// 0-based position and this screen as parent, and then the first key is selected for
            /// editing.
            /// </summary>
            private void CargaDatos()
            {
                if (SeccPantalla != null)
                {
                    for (int i = 0; i < 6; ++i)
                    {
                        Teclas[i] = new TeclaViewModel(SeccPantalla, i, this);
                        Teclas[i].ErrorCambiado += Tecla_ErrorCambiado;
                    }

                    IdxTeclaEditando = 1;
                }
            }

            /// <summary>
            /// Key errors are forwarded as this screen's error, so ValidaDialogo receives the
            /// screen as requester and skips both the screen and its keys.
            /// </summary>
            private void Tecla_ErrorCambiado(object sender, EventArgs e)
            {
                ErrorCambiado?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Obtiene o establece la colección de pantallas.
        /// </summary>
        public ObservableCollection<PantallaViewModel> Pantallas
        {
            get
            {
                // Stays null while no ipconsole file is loaded.
                if (mPantallas == null && GetFichero("ipconsole") != null)
                {
                    mPantallas = new ObservableCollection<PantallaViewModel>();

                    // Screens are the "frame" sections of ipconsole, in file order.
                    var SeccionesPantSecns = from s in GetFichero("ipconsole").Sections where s.Type == "frame" select s;

                    if (SeccionesPantSecns != null)
                    {
                        foreach (UCI_Section s in SeccionesPantSecns)
                        {
                            // Padre is assigned before SeccPantalla in the initializer, so the
                            // keys created by SeccPantalla's setter already reach the outer model.
                            PantallaViewModel Pantalla = new PantallaViewModel
                            {
                                Padre = this,
                                SeccPantalla = s,
                            };

                            Pantalla.ErrorCambiado += Pantalla_ErrorCambiado;

                            mPantallas.Add(Pantalla);
                        }
                    }

                    // Arregla los punteros a pantalla en teclas de enlace.
                    foreach (PantallaViewModel p in Pantallas)
                    {
                        // mPantallas is already assigned here, so the k.Pantallas lookup that
                        // comes back through this getter returns the collection instead of
                        // building it again. Link targets are stored as screen titles. Each LINK
                        // key's title is matched against the loaded screens and written back
                        // through PantallaDestino, and a title with no matching screen yields
                        // null, which that setter ignores.
                        foreach (TeclaViewModel k in p.Teclas)
                        {
                            if (k.TipoAccionEnFichero == "LINK")
                            {
                                // The option name equals the key's IdTec plus "frame", the same
                                // option PantallaDestino reads.
                                string TituloPantalla = p.SeccPantalla.GetValorOpcion($"softkey_{k.Indice}_frame");
                                PantallaViewModel Pantalla = k.Pantallas.FirstOrDefault(r => r.Titulo == TituloPantalla);
                                k.PantallaDestino = Pantalla;
                            }
                        }
                    }
                }

                return mPantallas;
            }
        }

        /// <summary>
        /// Passes the screen as requester, so ValidaDialogo skips that screen and its keys and
        /// re-checks everything else.
        /// </summary>
        private void Pantalla_ErrorCambiado(object sender, EventArgs e)
        {
            ValidaDialogo(sender);
        }

        /// <summary>
        /// 1-based index of the screen being edited, starting at 1.
        /// </summary>
        private int mIdxPantallaEditando = 1;
        public int IdxPantallaEditando
        {
            get => mIdxPantallaEditando;
            set
            {
                if (mIdxPantallaEditando != value)
                {
                    // Every screen is unmarked before the target is marked. The value must lie
                    // within 1..Pantallas.Count to index the collection, and the commands keep it
                    // within 1..10.
                    foreach (PantallaViewModel p in Pantallas)
                    {
                        p.Editando = false;
                    }

                    Pantallas[value - 1].Editando = true;

                    mIdxPantallaEditando = value;

                    NotifyPropertyChanged("IdxPantallaEditando");
                    NotifyPropertyChanged("PantallaEditando");
                }
            }
        }

        public PantallaViewModel PantallaEditando
        {
            get
            {
                // Returns null when the index points past the loaded screens, for example index 5
                // with four screens.
                if (Pantallas == null || Pantallas.Count < IdxPantallaEditando)
                    return null;

                return Pantallas[IdxPantallaEditando - 1];
            }
        }

        private RelayCommand mCmdPantallaSiguiente;
        public RelayCommand CmdPantallaSiguiente
        {
            get
            {
                if (mCmdPantallaSiguiente == null)
                {
                    // Together with CmdPantallaAnterior, bounds navigation to screens 1..10.
                    mCmdPantallaSiguiente = new RelayCommand(
                        o =>
                        {
                            IdxPantallaEditando++;
                        },
                        o =>
                        {
                            return IdxPantallaEditando < 10;
                        });
                }

                return mCmdPantallaSiguiente;
            }
        }

        private RelayCommand mCmdPantallaAnterior;
        public RelayCommand CmdPantallaAnterior
        {
            get
            {
                if (mCmdPantallaAnterior == null)
                {
                    mCmdPantallaAnterior = new RelayCommand(
                        o =>
                        {
                            IdxPantallaEditando--;
                        },
                        o =>
                        {
                            return IdxPantallaEditando > 1;
                        });
                }

                return mCmdPantallaAnterior;
            }
        }

        private RelayCommand mCmdPantallaInicial;
        public RelayCommand CmdPantallaInicial
        {
            get
            {
                if (mCmdPantallaInicial == null)
                {
                    // Jumps to the first screen. It does nothing when already at 1, because the
                    // setter ignores an unchanged value.
                    mCmdPantallaInicial = new RelayCommand(
                        o =>
                        {
                            IdxPantallaEditando = 1;
                        });
                }

                return mCmdPantallaInicial;
            }
        }

        /// <summary>
        /// Datos de cada una de las teclas de una pantalla.
        /// </summary>
        public class TeclaViewModel : NotifyPropertyChangedBase, IDataErrorInfo
        {
            #region Datos iniciales

            /// <summary>
            /// Display lists built once per key instance from resource texts.
            /// </summary>
            private List<string> mTiposAccion;

            private List<string> mTiposDestino;

            /// <summary>
            /// Obtiene o establece la sección referente a la pantalla del botón.
            /// </summary>
            public UCI_Section SeccPantalla { get; set; }

            /// <summary>
            /// The owning screen; Padre.Padre reaches the outer view model.
            /// </summary>
            public DialogoConfigConsolaViewModel.PantallaViewModel Padre { get; set; }

            /// <summary>
            /// Índice del botón 0-5.
            /// </summary>
            public int Indice { get; private set; }

            /// <summary>
            /// Cabecera del identificador de la tecla en la sección de esta pantalla.
            /// </summary>
            public string IdTec { get; private set; }

            #endregion

            public bool Activada
            {
                // Every key option shares the IdTec prefix. For key 2 this reads
                // "softkey_2_enabled".
                get => SeccPantalla != null && SeccPantalla.GetValorOpcionUnoCero(IdTec + "enabled");
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcionUnoCero(IdTec + "enabled", value, true);
                        NotifyPropertyChanged("Activada");
                    }
                }
            }

            public string Texto
            {
                get
                {
                    if (SeccPantalla != null)
                        return SeccPantalla.GetValorOpcion(IdTec + "text");

                    return "";
                }
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcion(IdTec + "text", value, true);
                        NotifyPropertyChanged("Texto");
                    }
                }
            }

            public List<string> TiposAccion
            {
                get
                {
                    if (mTiposAccion == null)
                    {
                        mTiposAccion = new List<string>
                        {
                            DialogoConfigEquipo.txtTipoAccionSeleccionDestino,
                            DialogoConfigEquipo.txtTipoAccionEnvioMensaje,
                            DialogoConfigEquipo.txtTipoAccionEnlace,
                        };
                    }

                    return mTiposAccion;
                }
            }
            /// <summary>
            /// An unknown stored type shows as destination selection.
            /// </summary>
            public string TipoAccion
            {
                get
                {
                    switch (TipoAccionEnFichero)
                    {
                        case "PAGING": return DialogoConfigEquipo.txtTipoAccionSeleccionDestino;
                        case "PAGING_MSG": return DialogoConfigEquipo.txtTipoAccionEnvioMensaje;
                        case "LINK": return DialogoConfigEquipo.txtTipoAccionEnlace;
                    }

                    return DialogoConfigEquipo.txtTipoAccionSeleccionDestino;
                }
                // Any unmatched text is stored as "PAGING". The empty-name notification refreshes
                // the Es flags, Icono and priority visibility, which all derive from the stored
                // type.
                set
                {
                    string NewTipoAccion = "PAGING";

                    if (value == DialogoConfigEquipo.txtTipoAccionEnvioMensaje)
                        NewTipoAccion = "PAGING_MSG";
                    else if (value == DialogoConfigEquipo.txtTipoAccionEnlace)
                        NewTipoAccion = "LINK";

                    TipoAccionEnFichero = NewTipoAccion;
                    NotifyPropertyChanged("");
                }
            }

            public string TipoAccionEnFichero
            {
                // Without a section, reads as "PAGING" and ignores writes.
                get => SeccPantalla != null ? SeccPantalla.GetValorOpcion(IdTec + "type") : "PAGING";
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcion(IdTec + "type", value, true);
                        NotifyPropertyChanged("TipoAccion");
                    }
                }
            }

            /// <summary>
            /// Flags derived from the stored codes. A zone or group selection also needs the PAGING
            /// action, so a LINK key with paging_type ZONE is not a zone selection.
            /// </summary>
            public bool EsSeleccionDestino => TipoAccionEnFichero == "PAGING";
            public bool EsSeleccionZona => EsSeleccionDestino && TipoDestinoEnFichero == "ZONE";
            public bool EsSeleccionGrupo => EsSeleccionDestino && TipoDestinoEnFichero == "GROUP";
            public bool EsMensajePregrabado => TipoAccionEnFichero == "PAGING_MSG";
            public bool EsEnlace => TipoAccionEnFichero == "LINK";
            /// <summary>
            /// Special priority is offered for destination selection and prerecorded messages, but
            /// not for links.
            /// </summary>
            public bool PrioridadEspecialSeleccionable => EsMensajePregrabado || EsSeleccionDestino;
            public bool PrioridadEspecial
            {
                get => SeccPantalla != null && SeccPantalla.GetValorOpcionUnoCero(IdTec + "special_priority");
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcionUnoCero(IdTec + "special_priority", value, true);
                        // Notifies with an empty name so PrioridadEspecialVisible is re-read as
                        // well.
                        NotifyPropertyChanged("");
                    }
                }
            }

            public int Prioridad
            {
                get
                {
                    // 1 is passed as the reader's fallback, and 1 is also returned when there is
                    // no section.
                    if (SeccPantalla != null)
                        return SeccPantalla.GetValorOpcionInt(IdTec + "priority", 1).Value;

                    return 1;
                }
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcionInt(IdTec + "priority", value, true);
                        NotifyPropertyChanged("Prioridad");
                    }
                }
            }

            /// <summary>
            /// Visible only when the action allows special priority and it is switched on.
            /// </summary>
            public bool PrioridadEspecialVisible => PrioridadEspecialSeleccionable && PrioridadEspecial;

            public List<string> TiposDestino
            {
                get
                {
                    if (mTiposDestino == null)
                    {
                        mTiposDestino = new List<string>
                        {
                            DialogoConfigEquipo.txtZona,
                            DialogoConfigEquipo.txtGrupo,
                            DialogoConfigEquipo.txtLlamadaGeneral,
                        };
                    }

                    return mTiposDestino;
                }
            }
            public string TipoDestino
            {
                get
                {
                    // An unknown stored destination shows as zone.
                    switch (TipoDestinoEnFichero)
                    {
                        case "ZONE": return DialogoConfigEquipo.txtZona;
                        case "GROUP": return DialogoConfigEquipo.txtGrupo;
                        case "GENERAL": return DialogoConfigEquipo.txtLlamadaGeneral;
                    }

                    return DialogoConfigEquipo.txtZona;
                }
                set
                {
                    // Any unmatched text is stored as "ZONE".
                    string NewTipoDestino = "ZONE";

                    if (value == DialogoConfigEquipo.txtGrupo)
                        NewTipoDestino = "GROUP";
                    else if (value == DialogoConfigEquipo.txtLlamadaGeneral)
                        NewTipoDestino = "GENERAL";

                    TipoDestinoEnFichero = NewTipoDestino;
                    NotifyPropertyChanged("");
                }
            }
            public string TipoDestinoEnFichero
            {
                // Without a section, reads as "ZONE" and ignores writes.
                get => SeccPantalla != null ? SeccPantalla.GetValorOpcion(IdTec + "paging_type") : "ZONE";
                set
                {
                    if (SeccPantalla != null)
                    {
                        SeccPantalla.SetValorOpcion(IdTec + "paging_type", value, true);
                        NotifyPropertyChanged("TipoDestino");
                    }
                }
            }

            public ObservableCollection<ZonaViewModel> Zonas
            {
                get
                {
                    if (Padre != null)
                    {
                        return Padre.Zonas;
                    }

                    return null;
                }
            }

            public ZonaViewModel Zona
            {
                get
                {
                    // The zone is stored by name in softkey_N_zone. The first zone with that name
                    // is returned, or null once no zone carries it.
                    if (Zonas != null && SeccPantalla != null)
                        return Zonas.FirstOrDefault(z => z.Nombre == SeccPantalla.GetValorOpcion(IdTec + "zone"));

                    return null;
                }
                set
                {
                    // Null is ignored, so the stored zone cannot be cleared through this setter.
                    if (SeccPantalla != null && value != null)
                    {
                        SeccPantalla.SetValorOpcion(IdTec + "zone", value.Nombre, true);
                        NotifyPropertyChanged("");
                    }
                }
            }

            public ObservableCollection<GrupoViewModel> Grupos
            {
                get
                {
                    if (Padre != null)
                    {
                        return Padre.Grupos;
                    }

                    return null;
                }
            }

            public GrupoViewModel Grupo
            {
                get
                {
                    // Same lookup by name as Zona, using softkey_N_group against the outer Grupos.
                    if (Grupos != null && SeccPantalla != null)
                        return Grupos.FirstOrDefault(g => g.Nombre == SeccPantalla.GetValorOpcion(IdTec + "group"));

                    return null;
                }
                set
                {
                    if (SeccPantalla != null && value != null)
                    {
                        SeccPantalla.SetValorOpcion(IdTec + "group", value.Nombre, true);
                        NotifyPropertyChanged("");
                    }
                }
            }

            /// <summary>
            /// Null when the key has no parent screen; otherwise the message file list from the
            /// device configurator.
            /// </summary>
            public List<string> FicherosMensaje => Padre?.Padre.Equipo.Configurador.FicherosMensaje;

            public string FicheroMensaje
            {
                get
                {
                    if (SeccPantalla != null)
                        return SeccPantalla.GetValorOpcion(IdTec + "filename");

                    return "";
                }
                set
                {
                    // Null is ignored, so the stored file name cannot be cleared here.
                    if (SeccPantalla != null && value != null)
                    {
                        SeccPantalla.SetValorOpcion(IdTec + "filename", value, true);
                        NotifyPropertyChanged("FicheroMensaje");
                    }
                }
            }

            public ObservableCollection<PantallaViewModel> Pantallas
            {
                get
                {
                    if (Padre != null)
                    {
                        // The outer model's screens, reached through the screen's parent.
                        return Padre.Padre.Pantallas;
                    }

                    return null;
                }
            }

            public PantallaViewModel PantallaDestino
            {
                get
                {
                    // The target is stored as a title. The first screen with that title is
                    // returned, and null results when no screen has it.
                    if (Pantallas != null && SeccPantalla != null)
                        return Pantallas.FirstOrDefault(p => p.Titulo == SeccPantalla.GetValorOpcion(IdTec + "frame"));

                    return null;
                }
                set
                {
                    if (SeccPantalla != null && value != null)
                    {
                        // The title is written, not the index, so the link is resolved by whatever
                        // title the target screen has at read time.
                        SeccPantalla.SetValorOpcion(IdTec + "frame", value.Titulo, true);
                        NotifyPropertyChanged("PantallaDestino");
                    }
                }
            }

            public System.Windows.Media.Imaging.BitmapImage Icono
            {
                get
                {
                    // Picks an embedded image by action type, and for PAGING also by destination
                    // type. Any other combination returns null.
                    System.Windows.Media.Imaging.BitmapImage res = null;

                    if (TipoAccionEnFichero == "PAGING")
                    {
                        if (TipoDestinoEnFichero == "ZONE")
                            res = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/GARTEZA;component/Recursos/IconosPantallaConsola/char0051.png"));
                        else if (TipoDestinoEnFichero == "GROUP")
                            res = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/GARTEZA;component/Recursos/IconosPantallaConsola/char0052.png"));
                        else if (TipoDestinoEnFichero == "GENERAL")
                            res = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/GARTEZA;component/Recursos/IconosPantallaConsola/char0059.png"));
                    }
                    else if (TipoAccionEnFichero == "PAGING_MSG")
                    {
                        res = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/GARTEZA;component/Recursos/IconosPantallaConsola/char0050.png"));
                    }
                    else if (TipoAccionEnFichero == "LINK")
                    {
                        res = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/GARTEZA;component/Recursos/IconosPantallaConsola/char005a.png"));
                    }

                    return res;
                }
            }

            private bool mEditando;
            public bool Editando
            {
                get => mEditando;
                set
                {
                    if (mEditando != value)
                    {
                        mEditando = value;
                        NotifyPropertyChanged("Editando");
                    }
                }
            }

            private RelayCommand mCmdSelecciona;
            public RelayCommand CmdSelecciona
            {
                get
                {
                    if (mCmdSelecciona == null)
                    {
                        // Selects this key in the parent, converting the 0-based Indice to the
                        // 1-based IdxTeclaEditando: key 4 becomes index 5. The command is disabled
                        // for the key already being edited.
                        mCmdSelecciona = new RelayCommand(
                            o =>
                            {
                                if (Padre != null)
                                    Padre.IdxTeclaEditando = Indice + 1;
                            },
                            o => !Editando);
                    }

                    return mCmdSelecciona;
                }
            }

            #region Errores

            /// <summary>
            /// An instance event that the screen subscribes to in CargaDatos and forwards as its
            /// own.
            /// </summary>
            public event EventHandler ErrorCambiado;

            private string mError;
            public string Error
            {
                get
                {
                    return mError;
                }
                set
                {
                    if (mError != value)
                    {
                        mError = value;
                        ErrorCambiado?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Leaves SeccPantalla and Padre null, so properties return their defaults and writes
            /// are ignored.
            /// </summary>
            public TeclaViewModel()
            {

            }

            public TeclaViewModel(UCI_Section SeccPantalla, int IndiceTecla, PantallaViewModel Padre)
            {
                Indice = IndiceTecla;
                // Example: index 0 gives the prefix "softkey_0_".
                IdTec = $"softkey_{IndiceTecla}_";
                this.Padre = Padre;
                this.SeccPantalla = SeccPantalla;
            }

            /// <summary>
            /// Ignores the property name and checks Texto: 14 characters with the condensed font,
            /// 10 otherwise. The third argument here is true, while names and titles pass false.
            /// Padre must be set, since the limit is read from it.
            /// </summary>
            public string this[string NombrePropiedad]
            {
                get
                {
                    int tamMaximo = Padre.FuenteComprimida ? 14 : 10;

                    Error = Validacion.ValidaLongitudTexto(Texto, tamMaximo, true);
                    return Error;
                }
            }
            #endregion
        }

        /// <summary>
        /// The dialog-level error, which only serves to trigger validation when it changes.
        /// </summary>
        private string mError;

        public string Error
        {
            get
            {
                return mError;
            }
            set
            {
                // Any change re-runs the full dialog validation.
                if (value != mError)
                {
                    mError = value;
                    ValidaDialogo();
                }
            }
        }

        /// <summary>
        /// Has no checks of its own and always returns "". The first query changes Error from null
        /// to "" and so runs one full ValidaDialogo; later queries change nothing.
        /// </summary>
        public string this[string NombrePropiedad]
        {
            get
            {
                string Res = "";
                Error = Res;
                return Res;
            }
        }
        #endregion

        /// <summary>
        /// Obtiene el identificador del equipo para el LOG.
        /// </summary>
        public override string LogId => "DiagCfgConsola";

        public DialogoConfigConsolaViewModel()
        {
            // No se controlan los tiempos de espera para reiniciar el equipo.
            TiempoEsperaTrasCambiosConfig = 0;
        }

        /// <summary>
        /// With no requester, every item is checked; with a requester, that item is skipped, so its
        /// freshly changed error does not re-enter here. Each indexer query also updates that
        /// item's Error, which can start further ValidaDialogo calls for other items, and these
        /// stop once no Error text changes.
        /// </summary>
        private void ValidaDialogo(object Solicitante = null)
        {
            // The list is rebuilt from scratch on each run.
            ErroresEnDialogo.Clear();
            if (Zonas != null)
            {
                foreach (ZonaViewModel Z in Zonas)
                {
                    if ((Solicitante == null) || (!Z.Equals(Solicitante)))
                    {
                        // Errores en la zona
                        string ErrorZona = Z["Nombre"];
                        if (!string.IsNullOrEmpty(ErrorZona))
                            AñadeErrorEnDialogo(string.Format(DialogoConfigEquipo.msgErrNombreZona, Z.Nombre, ErrorZona));
                        // The empty-name notification makes the zone's error bindings re-read.
                        Z.NotifyPropertyChanged("");
                    }
                }
            }

            if (Grupos != null)
            {
                foreach (GrupoViewModel G in Grupos)
                {
                    if ((Solicitante == null) || (!G.Equals(Solicitante)))
                    {
                        // Errores en la grupo
                        string ErrorGrupo = G["Nombre"];
                        if (!string.IsNullOrEmpty(ErrorGrupo))
                            AñadeErrorEnDialogo(string.Format(DialogoConfigEquipo.msgErrNombreGrupo, G.Nombre, ErrorGrupo));
                        G.NotifyPropertyChanged("");
                    }
                }
            }

            // Errores de las pantallas y de las teclas.
            if (Pantallas != null)
            {
                foreach (PantallaViewModel P in Pantallas)
                {
                    if ((Solicitante == null) || (!P.Equals(Solicitante)))
                    {
                        // Errores en la pantalla
                        string ErrorPantalla = P["Titulo"];
                        if (!string.IsNullOrEmpty(ErrorPantalla))
                            AñadeErrorEnDialogo(string.Format(DialogoConfigEquipo.msgErrTituloPantalla, P.Titulo, ErrorPantalla));

                        foreach (TeclaViewModel T in P.Teclas)
                        {
                            // Errores en las teclas
                            string ErrorTecla = T["Texto"];
                            if (!string.IsNullOrEmpty(ErrorTecla))
                                AñadeErrorEnDialogo(string.Format(DialogoConfigEquipo.msgErrTextoTecla, T.Texto, ErrorTecla));
                            T.NotifyPropertyChanged("");
                        }

                        P.NotifyPropertyChanged("");
                    }
                }
            }

            // The flag follows whatever the list holds after this run.
            HayErroresEnDialogo = (ErroresEnDialogo.Count > 0);

            NotifyPropertyChanged("");
        }

        /// <summary>
        /// Duplicates are dropped. Two zones both named "Hall" produce the same formatted message,
        /// so it appears once.
        /// </summary>
        private void AñadeErrorEnDialogo(string NuevoError)
        {
            if (!ErroresEnDialogo.Contains(NuevoError))
            {
                ErroresEnDialogo.Add(NuevoError);
            }
        }

        /// <summary>
        /// Valida que los datos iniciales sean válidos.
        /// </summary>
        /// <returns>Si los datos iniciales son válidos o no.</returns>
        internal override bool ValidaDatosIniciales()
        {
            // The chime checks below read the file and the device's list directly. They do not go
            // through DingDongInicial, whose getter would switch the start chime off.
            ValidaDialogo();

            // Chime files that are on but missing from the device are added directly, without
            // setting HayErroresEnDialogo: they are reported here but do not disable accepting,
            // because picking another chime runs no validation that would enable it again.
            if (GetOpcionEnFichero("ipconsole", "general", "start_enabled") == "1")
            {
                // Comprueba si existe el fichero DingDong Inicial
                string fichero = GetOpcionEnFichero("ipconsole", "general", "start_file");
                if (!Equipo.Configurador.FicherosDinDon.Contains(fichero))
                {
                    ErroresEnDialogo.Add(string.Format(DialogoConfigEquipo.msgErrFicheroNoExiste, fichero));
                }
            }

            if (GetOpcionEnFichero("ipconsole", "general", "end_enabled") == "1")
            {
                // Comprueba si existe el fichero DingDong Final
                string fichero = GetOpcionEnFichero("ipconsole", "general", "end_file");
                if (!Equipo.Configurador.FicherosDinDon.Contains(fichero))
                {
                    ErroresEnDialogo.Add(string.Format(DialogoConfigEquipo.msgErrFicheroNoExiste, fichero));
                }
            }

            // Validation errors and missing chime files are shown together in one message, one per
            // line, and the method returns false.
            if (ErroresEnDialogo.Count > 0)
            {
                string Mensaje = DialogoConfigEquipo.msgErrorDatosEnEquipo + "\r\n";
                Mensaje += string.Join("\r\n", ErroresEnDialogo);

                Mouse.OverrideCursor = null;
                Avisador.AvisaError(View, Mensaje);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Actualiza los datos de la ventana después de una importación de configuración.
        /// </summary>
        internal override bool ActualizaTrasImportacion()
        {
            // Elimina las propiedades que puedan estar en caché.
            mZonas = null;
            // Zones, groups and screens are rebuilt lazily when bindings re-read after the
            // empty-name notification below.
            mGrupos = null;
            mPantallas = null;

            // The NTP server cache is cleared along with the others.
            mServidoresNTP = null;

            NotifyPropertyChanged("");
            // The result tells whether the newly loaded data passed validation.
            return ValidaDatosIniciales();
        }

        internal override async Task RecargaConfigAsync()
        {
            // The base reload runs first, so the caches are rebuilt from the reloaded files.
            await base.RecargaConfigAsync();

            ActualizaTrasImportacion();
        }

        #region Guardar

        /// <summary>
        /// GuardaConfiguracionEnEquipo is called without await, so GuardaDatos returns at its first
        /// pending await while the upload continues.
        /// </summary>
        public override void GuardaDatos()
        {
            // Guarda la configuración en el equipo.
            GuardaConfiguracionEnEquipo();
        }

        /// <summary>
        /// Envía los datos modificados guardados en la estructura FicherosConfig hacia el equipo.
        /// </summary>
        public async Task GuardaConfiguracionEnEquipo()
        {
            // Services collected from all changed files, each kept once.
            List<string> ServiciosAfectados = new List<string>();

            // Creamos el aviso de envío de datos al equipo.
            AvisadorProgeso Espera = new AvisadorProgeso(DatosConfig.TituloDialogos, Properties.TextosEquipoConfig.msgEnviandoConfig, -1);
            // The progress dialog is started without being awaited, and Close below ends it.
            _ = Espera.MuestraAsync();
            Mouse.OverrideCursor = Cursors.Wait;

            bool ProblemasGuardando = false;

            // Hay que controlar que esta pantalla no espere en caso de reinicio tras enviar datos.
            TiempoEsperaTrasCambiosConfig = 0;

            // Actualiza la hora global.
            await ActualizaEstadoClienteNTPAsync();

            // Envía los datos al equipo.
            foreach (var F in FicherosConfigTemporales)
            {
                if (F.DatosCambiados)
                {
                    // A failed upload marks the save as failed, but the loop carries on with the
                    // remaining files and still collects their services.
                    if (!await Equipo.Configurador.GuardaConfigAsync(F, true))
                    {
                        ProblemasGuardando = true;
                    }

                    // Maps file names to the keys ServiciosAfectados expects: shairport_sync
                    // becomes airplay and paging_zones becomes ipconsole. Example: changes to both
                    // ipconsole and paging_zones look up the same key, and the duplicate check
                    // keeps each service once.
                    string s = System.IO.Path.GetFileName(F.Path);

                    if (s == "shairport_sync")
                    {
                        s = "airplay";
                    }
                    if (s == "paging_zones")
                    {
                        s = "ipconsole";
                    }

                    foreach (string ServAfect in Equipo.Configurador.ServiciosAfectados(s))
                    {
                        if (!ServiciosAfectados.Contains(ServAfect))
                        {
                            ServiciosAfectados.Add(ServAfect);
                        }
                    }
                }
            }

            // Notifica al equipo que se han guardado los cambios.
            if (!ProblemasGuardando)
            {
                // Reinicia el servicio solo en caso de que haya habido cambios en los ficheros.
                if (ServiciosAfectados.Count > 0)
                {
                    // Reached only when every upload succeeded and at least one service was
                    // collected; each service is restarted in turn.
                    foreach (string s in ServiciosAfectados)
                    {
                        await Equipo.ReiniciarServicioAsync(s);

                        // Any restart sets a 15 s wait; otherwise it stays 0.
                        TiempoEsperaTrasCambiosConfig = 15;
                    }
                }
            }

            Mouse.OverrideCursor = null;
            Espera.Close();

            if (ProblemasGuardando)
            {
                Avisador.AvisaError(Properties.TextosEquipoConfig.errEnviandoConfig, false);
            }

            // The event is raised only when a restart happened, that is, when the wait is
            // non-zero.
            if (TiempoEsperaTrasCambiosConfig != 0)
            {
                LanzaOnConfiguraciónEnviada();
            }
        }
        #endregion
    }
}

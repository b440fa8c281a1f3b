using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Commands;
using ZALREBEX.Definiciones;
using ZALREBEX.Dialogos;
using ZALREBEX.Dialogos.View;
using ZALREBEX.Equipo;
using ZALREBEX.Log;
using ZALREBEX.ViewModel;
using ZALREBEX.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ZALREBEX.Dialogos.ViewModels
{
    /// <summary>
    /// View model for the device configuration dialog. It edits a working copy, EquiposBD_Temp, and
    /// DatosConfig.Equipos is only replaced when GuardaDatos runs.
    /// </summary>
    public class DialogoConfigEquiposViewModel : DialogoConfigBaseViewModel
    {
        #region Variables
        private bool mComprobacionTerminada;
        private bool mBuscarAlInicio = true;
        private bool mBtnBuscarHabilitado;
        private string mTxtNumEquipos;
        #endregion


        /// <summary>
        /// Esta propiedad indica si hay que buscar equipos al activarse el diálogo
        /// </summary>
        public bool BuscarAlInicio
        {
            get => mBuscarAlInicio;
            set
            {
                if (mBuscarAlInicio != value)
                {
                    mBuscarAlInicio = value;
                    NotifyPropertyChanged(nameof(BuscarAlInicio));
                }
            }
        }

        /// <summary>
        /// Esta propiedad indica si ya se ha comprobado el estado de los equipos
        /// </summary>
        public bool ComprobacionTerminada
        {
            get => mComprobacionTerminada;
            set
            {
                if (mComprobacionTerminada != value)
                {
                    mComprobacionTerminada = value;
                    NotifyPropertyChanged(nameof(ComprobacionTerminada));
                }
            }
        }

        /// <summary>
        /// Esta propiedad indica si se se puede activar el botón de buscar equipos
        /// </summary>
        public bool BtnBuscarHabilitado
        {
            get => mBtnBuscarHabilitado;
            set
            {
                if (mBtnBuscarHabilitado != value)
                {
                    mBtnBuscarHabilitado = value;
                    NotifyPropertyChanged(nameof(BtnBuscarHabilitado));
                }
            }
        }

        public string TxtNumEquipos
        {
            get => mTxtNumEquipos;
            set
            {
                if (mTxtNumEquipos != value)
                {
                    mTxtNumEquipos = value;
                    NotifyPropertyChanged(nameof(TxtNumEquipos));
                }
            }
        }

        public string NombreAplicación { get; set; } = DatosConfig.TituloDialogos;

        public ObservableCollection<DatosEquipoBD> EquiposBD_Temp { get; private set; } = new ObservableCollection<DatosEquipoBD>();
        /// <summary>
        /// Only filled when the search runs at start; if BuscarAlInicio is false it stays null and
        /// is not read.
        /// </summary>
        List<DefEquipoAmpliada> EquiposEncontrados;

        /// <summary>
        /// Comando que elimina los equipos de la configuración
        /// </summary>
        private RelayCommand mCmdBorrarEquipos;
        public RelayCommand CmdBorrarEquipos
        {
            get
            {
                if (mCmdBorrarEquipos == null)
                {
                    mCmdBorrarEquipos = new RelayCommand(
                        (o) =>
                        {
                            BorrarEquipos(o);
                        },
                        (o) =>
                        {
                            return CmdBorrarCanExecute(o);
                        });

                }
                return mCmdBorrarEquipos;
            }
        }

        /// <summary>
        /// Comando que ejecuta la búsqueda de equipos
        /// </summary>
        private RelayCommand mCmdBuscarEquipos;
        public RelayCommand CmdBuscarEquipos
        {
            get
            {
                if (mCmdBuscarEquipos == null)
                {
                    mCmdBuscarEquipos = new RelayCommand(
                        (o) =>
                        {
                            BuscarEquipos();
                        });

                }
                return mCmdBuscarEquipos;
            }
        }

        /// <summary>
        /// Comando que agrega un equipo de forma manual
        /// </summary>
        private RelayCommand mCmdAgregarEquipoManual;
        public RelayCommand CmdAgregarEquipoManual
        {
            get
            {
                if (mCmdAgregarEquipoManual == null)
                {
                    mCmdAgregarEquipoManual = new RelayCommand(
                        (o) =>
                        {
                            AgregarEquipoManual();
                        });

                }
                return mCmdAgregarEquipoManual;
            }
        }

        public override string LogId { get; } = "DialogoConfigEquiposViewModel";

        /// <summary>
        /// Esta propiedad determina el número máximo de equipos que puede tener la BD. Si es -1 es que no limita
        /// </summary>
        public int NumMaxEquipos { get; set; } = -1;

        /// <summary>
        /// El constructor solo está para poder heredar de él, el viewmodel se puede usar sin invocar ningún constructor
        /// </summary>
        public DialogoConfigEquiposViewModel() : base()
        {
            LogId = "DialogoConfigEquiposViewModel";
        }

        /// <summary>
        /// Este método debe invocarse para lanzar la búsqueda de equipos. Se ha hecho así por el async para no tener que esperar a ejecutar en diálogo
        /// </summary>
        public async Task Inicializa(bool BuscarAlInicio = true)
        {
            this.BuscarAlInicio = BuscarAlInicio;

            if (BuscarAlInicio) // Si es false lo vamos a hacer en otro método para agilizar la velocidad de carga
            {

                AvisadorProgeso Espera = new AvisadorProgeso(View, TextosGenerales.msgEsperaBusqueda, -1);

                Espera.MuestraAsync();
                Mouse.OverrideCursor = Cursors.Wait;

                await BuscadorEquipos.BuscaEquiposAsync();

                // The found list is rebuilt on each call, so repeated searches do not add up.
                EquiposEncontrados = new List<DefEquipoAmpliada>();
                for (int c = 0; c < BuscadorEquipos.ListaEquipos.Count; c++)
                {
                    DefEquipoAmpliada nuevo = new DefEquipoAmpliada(BuscadorEquipos.ListaEquipos[c], TiposAplicacion.ProVieja);

                    if (nuevo.NúmeroSerie != null)
                    {
                        // A device is marked as stored by its serial number, which is the key of
                        // DatosConfig.Equipos.
                        nuevo.EnBaseDatos = DatosConfig.Equipos.ContainsKey(nuevo.NúmeroSerie);
                    }

                    EquiposEncontrados.Add(nuevo);
                }

                Mouse.OverrideCursor = null;
                Espera.Close();
            }

            // Añadimos los equipos que ya estén configurados. Si están en la lista de equipos encontrados como "Encontrados" los ponemos
            foreach (DatosEquipoBD e in DatosConfig.Equipos.Values)
            {
                // With a limit set, stored devices past the maximum are not loaded into the
                // working list, and a later save drops them. For example, with 5 stored and a
                // limit of 3, only the first 3 taken from the dictionary are kept.
                if (NumMaxEquipos > 0 && EquiposBD_Temp.Count >= NumMaxEquipos)
                {
                    break;
                }

                // A clone is edited so that changes, and the Encontrado flag, do not reach the
                // stored configuration before it is saved.
                DatosEquipoBD NuevoEq = (DatosEquipoBD)e.Clone();

                if (BuscarAlInicio) // Solo busca si está seleccionado este ajuste
                {
                    // The Encontrado flag is only set when the search ran; otherwise it keeps the
                    // value cloned from the stored device.
                    NuevoEq.Encontrado = EquiposEncontrados.Find(x => { return x.NúmeroSerie == NuevoEq.NumeroSerie; }) != null;
                }

                EquiposBD_Temp.Add(NuevoEq);
                
                // The handler is attached only to devices loaded here. Devices added later by
                // search or by hand do not raise DatosCambiados on their own edits.
                NuevoEq.PropertyChanged += Equipo_PropertyChanged;
            }

            ActualizaTextoNumEquipos();


            Inicializado = true;

            ComprobacionTerminada = true;
            BtnBuscarHabilitado = true;
        }

        private void Equipo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DatosCambiados = true;
        }

        /// <summary>
        /// The argument must be an IList of DatosEquipoBD, as the selected items of the list are.
        /// Any failure is logged and the list is left unchanged.
        /// </summary>
        private void BorrarEquipos(object EquiposSeleccionados)
        {
            // Preguntamos antes
            if (Avisador.PreguntaBool(TextosVentanaBúsqueda.msgConfirmacionBorrar, true, null))
            {
                try
                {
                    // Convertimos la lista de seleccionados
                    IEnumerable<DatosEquipoBD> Lista = ((System.Collections.IList)EquiposSeleccionados).Cast<DatosEquipoBD>();

                    // The selection is copied first because removing items from EquiposBD_Temp can
                    // change the selected-items list while it is being enumerated.
                    List<DatosEquipoBD> Borrar = new List<DatosEquipoBD>();
                    foreach (DatosEquipoBD e in Lista)
                    {
                        Borrar.Add(e);
                    }

                    // Ahora borramos todos los equipos seleccionados
                    foreach (DatosEquipoBD e in Borrar)
                    {
                        EquiposBD_Temp.Remove(e);
                    }

                    DatosCambiados = true;
                }
                catch (Exception ex)
                {
                    Logger.Log(this, ex, nameof(BorrarEquipos));
                }
            }
        }

        private bool CmdBorrarCanExecute(object EquiposSeleccionados)
        {
            try
            {
                // Deleting is only allowed with at least one item selected. A null or non-list
                // argument disables the command.
                if (EquiposSeleccionados != null && ((System.Collections.IList)EquiposSeleccionados).Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Log(this, e, nameof(CmdBorrarCanExecute));
                return false;
            }
        }

        /// <summary>
        /// Async void because it runs from a command. The search button stays disabled until the
        /// dialog has closed and its results are merged.
        /// </summary>
        private async void BuscarEquipos()
        {
            // Bloqueamos el botón de buscar mientras esté la ventana abierta o el proceso en marcha
            BtnBuscarHabilitado = false;

            // Ejecutamos la búsqueda
            DialogoConfigBuscarEquiposViewModel ViewModel = new DialogoConfigBuscarEquiposViewModel()
            {
                NumerosSerieEnBD= new List<string>(),
                MaxNumEquipos= NumMaxEquipos
            };

            // The search dialog gets the serial numbers of the working list, not of the saved
            // configuration, so devices added but not yet saved count as stored.
            foreach (DatosEquipoBD Eq in EquiposBD_Temp)
            {
                ViewModel.NumerosSerieEnBD.Add(Eq.NumeroSerie);
            }

            DialogoConfigBuscarEquipos View = new DialogoConfigBuscarEquipos();

            await ViewModel.Inicializa();
            View.DataContext = ViewModel;
            View.ShowDialog();

            // Recuperamos el resultado y lo añadimos 
            if (ViewModel.DatosGuardados)
            {
                int NuevoNum = 0;
                if (EquiposBD_Temp.Count > 0)
                {
                    // New devices are numbered after the highest current Orden. For example, with
                    // Orden values 1, 2 and 7, the next two get 8 and 9.
                    NuevoNum = EquiposBD_Temp.Max(x => x.Orden);
                }

                // Copiamos los seleccionados
                foreach (DefEquipoAmpliada E in ViewModel.EquiposEncontrados)
                {
                    // Devices already in the list are skipped, so a search never adds a duplicate
                    // serial number.
                    if (E.Seleccionado && !E.EnBaseDatos)
                    {
                        NuevoNum++;

                        DatosEquipoBD NuevoEquipo = new DatosEquipoBD()
                        {
                            Nombre = E.Nombre,
                            NumeroSerie = E.NúmeroSerie,
                            Alias = E.Nombre,
                            DirIp = E.DirIP,
                            Encontrado = true,
                            Modelo = E.Modelo,
                            Modo = E.Modo,
                            VersionFirmware = E.VersiónFirmware.ToString(),
                            Orden = NuevoNum,
                            Simulado = E.Simulado,
                            Filtros = E.Filtros
                        };

                        EquiposBD_Temp.Add(NuevoEquipo);
                    }
                }

                DatosCambiados = true;
            }


            ActualizaTextoNumEquipos();

            BtnBuscarHabilitado = true;
        }

        public override void GuardaDatos()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                AvisadorProgeso Espera = new AvisadorProgeso(View, TextosGenerales.msgGuardando, -1);
                Espera.MuestraAsync();
                // The stored dictionary is rebuilt in Orden order, so the insertion order follows
                // the list order. Duplicate or null serial numbers throw here; the error is
                // reported, the dictionary keeps what was added before the failure and the
                // progress notice stays open.
                DatosConfig.Equipos.Clear();
                foreach (DatosEquipoBD Eq in EquiposBD_Temp.OrderBy(x => x.Orden).ToList())
                {
                    DatosConfig.Equipos.Add(Eq.NumeroSerie, Eq);
                }
                DatosConfig.GuardaEquipos();
                Espera.Close();
            }
            catch (Exception e)
            {
                Avisador.AvisaError(e.Message, false);
            }

            // The cursor is reset outside the try so it is cleared on success and on failure.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Muestra la ventana de equipo manual para que se puedan configurar los datos de conexión de un equipo a mano y lo añade a la lista.
        /// </summary>
        private void AgregarEquipoManual()
        {
            // Invocamos la ventana de captura de datos del equipo
            VentanaDatosConexionEquipo V = new VentanaDatosConexionEquipo();

            V.Owner = View;
            V.Title = NombreAplicación;

            V.ShowDialog();

            // The device is only added if the window was accepted and returned device data.
            if (V.DialogResult == true && V.DatosEquipo != null)
            {
                // Copiamos los datos del equipo en la lista y activamos que hay datos cambiados
                int NuevoNum = 0;
                bool YaEstaba = false;
                if (EquiposBD_Temp.Count > 0)
                {
                    NuevoNum = EquiposBD_Temp.Max(x => x.Orden);
                    // A serial number that is already in the list is rejected with an error rather
                    // than added twice.
                    YaEstaba = EquiposBD_Temp.ToList().Find(x => x.NumeroSerie == V.DatosEquipo.NúmeroSerie) != null;
                }
                // The next Orden is computed even when the device is rejected; in that case the
                // value is not used.
                NuevoNum++;
                // With a limit set, a full list takes no more devices, as the search does not.
                if (NumMaxEquipos > 0 && EquiposBD_Temp.Count >= NumMaxEquipos)
                {
                    Avisador.AvisaError(string.Format(TextosVentanaBúsqueda.ErrNumEquiposRebasado, NumMaxEquipos), false);
                }
                else if (!YaEstaba)
                {
                    EquiposBD_Temp.Add(new DatosEquipoBD()
                    {
                        NumeroSerie = V.DatosEquipo.NúmeroSerie,
                        Nombre = V.DatosEquipo.Nombre,
                        DirIp = V.DatosEquipo.DirIP,
                        Modelo = V.DatosEquipo.Modelo,
                        Modo = V.DatosEquipo.Modo,
                        VersionFirmware = V.DatosEquipo.VersiónFirmware.ToString(),
                        Orden = NuevoNum,
                        Filtros = V.DatosEquipo.Filtros
                    });
                    DatosCambiados = true;
                }
                else
                {
                    Avisador.AvisaError(string.Format(TextosVentanaBúsqueda.msgEquipoRepetido, V.DatosEquipo.NúmeroSerie), false);
                }
            }

            ActualizaTextoNumEquipos();
        }

        private void ActualizaTextoNumEquipos()
        {
            string TextoInfo;
            if (NumMaxEquipos > 0)
            {
                // The count is taken from the working list, so it shows the pending total, not
                // what is saved.
                TextoInfo = string.Format(TextosVentanaBúsqueda.txtNumEquiposEnBDConLimite, EquiposBD_Temp.Count.ToString(), NumMaxEquipos.ToString());
            }
            else
            {
                TextoInfo = string.Format(TextosVentanaBúsqueda.txtNumEquiposEnBD, EquiposBD_Temp.Count.ToString());
            }

            TxtNumEquipos = TextoInfo;
        }

    }
}

/*
 * Backs a dialog that runs a device search, lists each device found and lets the user tick which
 * to add, counting them against an optional limit. The caller fills NumerosSerieEnBD and
 * MaxNumEquipos, then awaits Inicializa before showing the view. Inicializa runs
 * BuscadorEquipos.BuscaEquiposAsync, wraps each result in DefEquipoAmpliada, marks those whose
 * serial number is already listed, and builds the count texts. Each later selection change goes
 * through CmdSeleccionCambiada, which recounts and flags the dialog as changed. GuardaDatos stores
 * nothing; the caller reads EquiposEncontrados once the dialog closes.
 */
using ZALREBEX.Avisos;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Commands;
using ZALREBEX.Definiciones;
using ZALREBEX.ViewModel;
using ZALREBEX.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZALREBEX.AccesoDatosConfig;

namespace ZALREBEX.Dialogos.ViewModels
{
    public class DialogoConfigBuscarEquiposViewModel : DialogoConfigBaseViewModel
    {
        private string mTituloDialogo = TextosVentanaBúsqueda.lblTituloSoloBusqueda;
        /// <summary>
        /// Título del diálogo, en caso de que deba cambiar
        /// </summary>
        public string TituloDialogo
        {
            get => mTituloDialogo;
            set
            {
                if (mTituloDialogo != value)
                {
                    mTituloDialogo = value;
                    NotifyPropertyChanged(nameof(TituloDialogo));
                }
            }
        }

        /// <summary>
        /// Must be non-null before Inicializa whenever a found device has a serial number, since it
        /// is searched for each one.
        /// </summary>
        public List<string> NumerosSerieEnBD { get; set; }

        ObservableCollection<DefEquipoAmpliada> mEquiposEncontrados = new ObservableCollection<DefEquipoAmpliada>();
        public ObservableCollection<DefEquipoAmpliada> EquiposEncontrados
        {
            get => mEquiposEncontrados;
            private set
            {
                mEquiposEncontrados = value;
            }
        }

        /// <summary>
        /// Número máximo de equipos que se podrá registrar
        /// </summary>
        public int MaxNumEquipos { get; set; } = -1;

        private bool mLimiteEquiposSuperado;
        public bool LimiteEquiposSuperado
        {
            get => mLimiteEquiposSuperado;
            set
            {
                if (mLimiteEquiposSuperado != value)
                {
                    mLimiteEquiposSuperado = value;
                    NotifyPropertyChanged(nameof(LimiteEquiposSuperado));
                }
            }
        }

        public string TxtLimiteEquipos { get; set; }

        private string mTxtNumEquiposSupervisados;
        public string TxtNumEquiposSupervisados
        {
            get => mTxtNumEquiposSupervisados;
            set
            {
                if (mTxtNumEquiposSupervisados != value)
                {
                    mTxtNumEquiposSupervisados = value;
                    NotifyPropertyChanged(nameof(TxtNumEquiposSupervisados));
                }
            }
        }

        public int NumEquiposSeleccionados
        {
            // Devices already stored count even when unticked: three found, one already stored and
            // one newly ticked gives 2.
            get => EquiposEncontrados.Count(e => e.Seleccionado || e.EnBaseDatos);
        }

        public override string LogId { get; } = "DialogoConfigBuscarEquiposViewModel";

        private bool mNadaEncontrado;
        public bool NadaEncontrado 
        {
            get => mNadaEncontrado; 
            set
            {
                if(mNadaEncontrado != value)
                {
                    mNadaEncontrado = value;
                    NotifyPropertyChanged(nameof(NadaEncontrado));
                }
            }
        }

        private RelayCommand mCmdSeleccionCambiada;
        public RelayCommand CmdSeleccionCambiada
        {
            get
            {
                if (mCmdSeleccionCambiada == null)
                {
                    mCmdSeleccionCambiada = new RelayCommand(
                        (o) =>
                        {
                            // The count getter raises no change notification, so the displayed
                            // text is rebuilt here on every selection change.
                            ActualizaTextoNumEquipos();
                            DatosCambiados = true;
                        });
                }
                return mCmdSeleccionCambiada;
            }
        }

        /// <summary>
        /// El constructor solo está para poder heredar de él, el viewmodel se puede usar sin invocar ningún constructor
        /// </summary>
        public DialogoConfigBuscarEquiposViewModel() : base()
        {
        }

        /// <summary>
        /// Este método debe invocarse para lanzar la búsqueda de equipos. Se ha hecho así por el async para no tener que esperar a ejecutar en diálogo
        /// </summary>
        public async Task Inicializa()
        {
            bool AlgunoNoVale = false;

            AvisadorProgeso Espera = new AvisadorProgeso(View, TextosGenerales.msgEsperaBusqueda, -1);

            // MuestraAsync is not awaited, so the notice stays up while the search below runs; it
            // and the wait cursor are cleared after the loop.
            Espera.MuestraAsync();
            Mouse.OverrideCursor = Cursors.Wait;

            await BuscadorEquipos.BuscaEquiposAsync();

            if (BuscadorEquipos.ListaEquipos.Count > 0)
            {
                for (int c = 0; c < BuscadorEquipos.ListaEquipos.Count; c++)
                {

                    // Each device is wrapped as ProVieja unless the configured application type is
                    // RemoteEventSender, which is then used for all of them.
                    TiposAplicacion TipoAplicacion = TiposAplicacion.ProVieja;
                    if (DatosConfig.Version.TipoAplicacion == TiposAplicacion.RemoteEventSender)
                    {
                        TipoAplicacion = TiposAplicacion.RemoteEventSender;
                    }

                    DefEquipoAmpliada nuevo = new DefEquipoAmpliada(BuscadorEquipos.ListaEquipos[c], TipoAplicacion);

                    // Devices without a serial number are not checked against NumerosSerieEnBD, so
                    // they count only if ticked.
                    if (nuevo.NúmeroSerie != null)
                    {
                        nuevo.EnBaseDatos = NumerosSerieEnBD.Contains(nuevo.NúmeroSerie);
                    }

                    EquiposEncontrados.Add(nuevo);
                    if (!nuevo.VersionValida)
                    {
                        AlgunoNoVale = true;
                    }
                }
            }
            else
            {
                // Only ever set to true here; a search with results leaves it unchanged.
                NadaEncontrado = true;
            }

            Mouse.OverrideCursor = null;
            Espera.Close();

            // A single warning covers every device with an invalid version, and it appears only
            // after the progress notice has closed.
            if (AlgunoNoVale)
            {
                Avisador.AvisaWarning(TextosVentanaBúsqueda.msgActualizarEquipos);
            }

            // Built even when MaxNumEquipos is -1, so the text then shows -1. It raises no
            // notification, which works because the caller assigns the DataContext only after
            // Inicializa.
            TxtLimiteEquipos = string.Format(TextosVentanaBúsqueda.errLimiteEquipos, MaxNumEquipos.ToString());

            ActualizaTextoNumEquipos();

            Inicializado = true;

        }

        private void ActualizaTextoNumEquipos()
        {
            string TextoInfo;
            // A limit of zero or less means no limit. With limit 2 and 3 counted,
            // LimiteEquiposSuperado and HayErroresEnDialogo both become true. Without a limit
            // neither flag is touched, so they keep their earlier values.
            if (MaxNumEquipos > 0)
            {
                TextoInfo = string.Format(TextosVentanaBúsqueda.txtNumEquiposEnBDConLimite, NumEquiposSeleccionados.ToString(), MaxNumEquipos.ToString());
                LimiteEquiposSuperado = NumEquiposSeleccionados > MaxNumEquipos;
                HayErroresEnDialogo = LimiteEquiposSuperado;
            }
            else
            {
                TextoInfo = string.Format(TextosVentanaBúsqueda.txtNumEquiposEnBD, NumEquiposSeleccionados.ToString());
            }

            TxtNumEquiposSupervisados = TextoInfo;
        }

        public override void GuardaDatos()
        {
            // Este diálogo no tiene nada para guardar
        }
    }
}

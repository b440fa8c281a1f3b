using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo.ViewModels;
using ZALREBEX.Equipo.Views;
using ZALREBEX.Log;
using ZALREBEX.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace ZALREBEX.Sinoptico.Interaccion.Acciones
{
    //--------------------------------------------------------------------------------------
    // Funciones que ejecutarán las diferentes acciones
    public static class GestorAccionesIndicador
    {
        /// <summary>
        /// Opens a modal window centred on the main window. The call blocks until the user closes
        /// it.
        /// </summary>
        internal static void AbrirMiniaturaEquipo(string NumSerieEquipo)
        {
            var VM = BuscaViewModelEquipo(NumSerieEquipo);
            if (VM != null)
            {
                MiniaturaEquipoV2 M = new MiniaturaEquipoV2() { DataContext = VM };
                VentanaMiniaturaUnEquipo V = new VentanaMiniaturaUnEquipo();
                V.PonMiniatura(M);
                V.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                V.Owner = Application.Current.MainWindow;
                V.ShowDialog();
            }
        }
        /// <summary>
        /// The async call is not awaited, so this returns before the page opens and its errors do
        /// not reach this method.
        /// </summary>
        private static void AbrirVentanaWebPlayerEquipo(string NumSerieEquipo)
        {
            var VM = BuscaViewModelEquipo(NumSerieEquipo);
            if (VM != null)
            {
                VM.AbrePaginaWebPlayerAsync();
            }
        }
        /// <summary>
        /// The test is started without awaiting it, the same as the web player action.
        /// </summary>
        private static void PruebaInternaBocina(string NumSerieEquipo)
        {
            var VM = BuscaViewModelEquipo(NumSerieEquipo);
            if (VM != null)
            {
                VM.EnviaTestAltavoz160XAsync();
            }
        }
        //-------------------------------------------------------------------------------
        private static EquipoViewModelV2 BuscaViewModelEquipo(string NumSerieEquipo)
        {
            // Returns the first view model whose device matches the serial number. This throws if
            // ListaViewModelsEquipos has not been assigned.
            EquipoViewModelV2 VM = ListaViewModelsEquipos.FirstOrDefault(
                v => v.Equipo.NúmeroSerie == NumSerieEquipo);
            // A missing device is both logged and shown to the user. Callers then receive null and
            // do nothing.
            if (VM == null)
            {
                Logger.Log(NivelesLog.Error, $"No se encuentra el equipo con número de serie {NumSerieEquipo} al intentar ejecutar la acción asociada a un indicador");
                Avisador.AvisaError(String.Format(TextosGenerales.errEquipoNoEncontradoPorNumSerie, NumSerieEquipo));
            }
            return VM;
        }
        //--------------------------------------------------------------------------------------
        // Lista de Tipos de Acciones posibles
        public static List<DefAccionIndicador> AccionesPosibles { get; } = new List<DefAccionIndicador>()
        {
            new DefAccionIndicador()
            {
                // No ModelosValidos is set, so this action keeps the default of all models.
                TipoAccion = TiposAccion.AbrirMiniaturaEquipo,
                ClaveBD = "AbrirMiniaturaEquipo",
                NombreEnPantalla = TextosSinopticoInteraccion.AccionAbrirMiniaturaEquipo,
                Callback = (string NumSerieEquipo) => { AbrirMiniaturaEquipo(NumSerieEquipo); }
            },
            new DefAccionIndicador()
            {
                TipoAccion = TiposAccion.AbrirwebPlayerEquipo,
                ModelosValidos = DefModelos.ConModoCliente,
                ClaveBD = "AbrirwebPlayerEquipo",
                NombreEnPantalla = TextosSinopticoInteraccion.AccionAbrirWebPlayerEquipo,
                Callback = (string NumSerieEquipo) => { AbrirVentanaWebPlayerEquipo(NumSerieEquipo); }
            },
            new DefAccionIndicador()
            {
                TipoAccion = TiposAccion.PruebaInternaBocina,
                ModelosValidos = DefModelos.Bocinas,
                ClaveBD = "PruebaInternaBocina",
                NombreEnPantalla = TextosSinopticoInteraccion.AccionPruebaInternaBocina,
                Callback = (string NumSerieEquipo) => { PruebaInternaBocina(NumSerieEquipo); }
            }
        };
        //-------------------------------------------------------------------------------
        // variables usadas para gestionar VM de los equipos
        public static ObservableCollection<EquipoViewModelV2> ListaViewModelsEquipos { get; set; }
        /// <summary>
        /// Holds every action currently subscribed to indicator events, so that the next rebuild
        /// can unsubscribe them.
        /// </summary>
        public static List<AccionIndicador> ListaAcciones { get; set; } = new List<AccionIndicador>();
        //-------------------------------------------------------------------------------
        public static Sinoptico Sinoptico { get; set; }
        /// <summary>
        /// Función para crear todas las acciones a partir de los
        /// indicadores en el sinóptico.
        /// Cada vez que se reciban los datos de una configuración, hay que llamar a esta función
        /// </summary>
        public static void CreaAccionesIndicadores()
        {
            // si no están creados los viewModels, no hacemos nada
            if (Sinoptico == null || ListaViewModelsEquipos == null)
                return;
            // creamos las acciones
            foreach (var A in ListaAcciones)
            {
                // desvinculamos los eventos
                A.DesvinculaEventos();
            }
            // Old actions must be unsubscribed before clearing. Otherwise the indicators, which
            // outlive the configuration, would keep firing stale callbacks.
            ListaAcciones.Clear();
            // iteramos por las acciones guardadas en la BD
            foreach (var A in DatosConfig.AccionesSinoptico)
            {
                // hay que buscar el indicador por su identificador
                var ind = Sinoptico.BuscaIndicador(A.IdIndicador);
                // A missing indicator is logged and its action skipped. The rest of the
                // configuration is still processed.
                if (ind != null)
                {
                    // puede haber definición definida para este indicador
                    var Evento = Conversiones.TipoEventoIndicadorFromDB(A.TipoEvento);
                    // An unknown event is already logged by the conversion, so it is skipped here
                    // without another message.
                    if (Evento != TiposEventosIndicador.Desconocido)
                    {
                        // buscamos el tipo de acción
                        var DefAcc = AccionesPosibles.Find(D => D.ClaveBD == A.TipoAccion);
                        // ClaveBD is matched exactly and case-sensitively, unlike the event names.
                        if (DefAcc != null)
                        {
                            // creamos la acción
                            var Acc = new AccionIndicador(DefAcc, ind, Evento, A.Parametro);
                            // añadimos la acción a la lista de acciones generadas
                            ListaAcciones.Add(Acc);
                        }
                        else
                        {
                            // Records with an action key not present in AccionesPosibles end up
                            // here.
                            Logger.Log(NivelesLog.Error, $"Acción '{A.TipoAccion}' no contemplado");
                        }
                    }
                }
                else
                {
                    Logger.Log(NivelesLog.Error, $"Indicador con Id={A.IdIndicador} no encontrado");
                }
            }
        }
        //-------------------------------------------------------------------------------
        /// <summary>
        /// Comprueba que se pueda aplicar una acción a un equipo
        /// Es necesario comprobarlo en la interfaz de usuario para el equipo seleccionado
        /// al configurar acciones para los indicadores
        /// </summary>
        /// <returns>Vacío si la acción se puede realizar, o texto de error señalando el problema</returns>
        public static string AccionValidaParaEquipo(DefAccionIndicador DefAcc,string NumSerieEquipo)
        {
            // An empty string means the action is valid. Any other value is an error text ready to
            // show.
            string Error = "";
            EquipoViewModelV2 VM =  ListaViewModelsEquipos.FirstOrDefault(v => v.Equipo.NúmeroSerie == NumSerieEquipo);
            if (VM != null)
            {
                // The model check only runs when the device's view model is found. A missing
                // device gives its own error instead.
                if (!DefAcc.ModelosValidos.Contains(VM.Equipo.Modelo.IdModelo))
                    Error = String.Format(TextosSinoptico.errAccionNoValidaParaEquipo, DefAcc.NombreEnPantalla, VM.Equipo.NombreEnPantalla);
            } else
                Error = String.Format(TextosGenerales.errEquipoNoEncontradoPorNumSerie, NumSerieEquipo);
            return Error;
        }
    }
}

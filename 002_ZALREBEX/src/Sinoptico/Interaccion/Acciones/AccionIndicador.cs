using ZALREBEX.Definiciones;
using System;

namespace ZALREBEX.Sinoptico.Interaccion.Acciones
{
    /// <summary>
    /// Binds one configured action to one indicator event. It stays subscribed until
    /// DesvinculaEventos is called.
    /// </summary>
    public class AccionIndicador
    {
        public Indicador Indicador { get; set; }
        public TiposEventosIndicador Evento { get; set; }
        public TiposAccion TipoAccion { get; set; }
        public string Parametro { get; set; }
        public CallbackAccionIndicador_del Callback { get; set; }
        /// <summary>
        /// Parametro carries the device serial number that the callback receives.
        /// </summary>
        public AccionIndicador(DefAccionIndicador DefAcc, Indicador Ind, TiposEventosIndicador Evento, string Parametro = "")
        {
            Indicador = Ind;
            this.Evento = Evento;
            TipoAccion = DefAcc.TipoAccion;
            this.Parametro = Parametro;
            Callback = DefAcc.Callback;
            // vinculamos el evento que ejecutará la acción
            switch(Evento)
            {
                // Any event other than Clic or DobleClic subscribes nothing, so the action can
                // never run.
                case TiposEventosIndicador.Clic:
                    Indicador.OnClicked += new EventHandler(EjecutaAccion);
                    break;
                case TiposEventosIndicador.DobleClic:
                    Indicador.OnDobleClick += new EventHandler(EjecutaAccion);
                    break;
            }
        }
        //--------------------------------------------------------------------------------------
        /// <summary>
        /// Anula la vinculación de eventos. Importante hacerlo 
        /// cambiar la configuración del sinóptico, porque los indicadores siguen existiendo
        /// después de eliminar la configuración. Si no se hiciera, el handler de evento
        /// seguiría ejecutándose aunque no existiera la configuración.
        /// </summary>
        public void DesvinculaEventos()
        {
            // Removal with a new delegate works because delegates compare equal on the same target
            // and method. This only takes effect if Evento has not changed since the constructor,
            // since it selects which event gets unsubscribed.
            switch (Evento)
            {
                case TiposEventosIndicador.Clic:
                    Indicador.OnClicked -= new EventHandler(EjecutaAccion);
                    break;
                case TiposEventosIndicador.DobleClic:
                    Indicador.OnDobleClick -= new EventHandler(EjecutaAccion);
                    break;
            }

        }
        //--------------------------------------------------------------------------------------
        // función a usar cuando se cree el evento en WindowForms
        public void EjecutaAccion(object sender, EventArgs e)
        {
            // With no callback the click is ignored without error.
            Callback?.Invoke(Parametro);
        }

    }
}

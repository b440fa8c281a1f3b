namespace GARDEMEX
{
    /// <summary>
    /// Monitor de conexiones del envío (textos TextosGenerales.lblClientes y lblEquiposConectados).
    /// Sus llamadores solo lo arrancan y lo paran con el envío y no dicen qué cuenta ni cómo:
    /// tiene solo esos miembros.
    /// </summary>
    class MonitorConexiones
    {
        /// <summary>
        /// Arranca con el envío.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Para con el envío.
        /// </summary>
        public void Stop()
        {
        }
    }
}

namespace ZALREBEX.Definiciones
{
    /// <summary>
    /// Capacidades de un modelo de equipo, de las que salen las listas de DefModelos.
    /// </summary>
    public class clsModelo
    {
        public IdsModelo IdModelo { get; private set; }

        /// <summary>Mando remoto (1212).</summary>
        public bool EsMando => IdModelo == IdsModelo.Mod_1212;

        /// <summary>Consola (1211).</summary>
        public bool EsConsola => IdModelo == IdsModelo.Mod_1211;

        /// <summary>Altavoces IP de la serie 160X, con su test de altavoz.</summary>
        public bool EsBocina => IdModelo == IdsModelo.Mod_1601 || IdModelo == IdsModelo.Mod_1602 ||
                                IdModelo == IdsModelo.Mod_1603 || IdModelo == IdsModelo.Mod_1604;

        /// <summary>Los 160X informan del estado de su altavoz.</summary>
        public bool TieneSupAltavoz => EsBocina;

        /// <summary>Amplificadores: informan de fallo de amplificador.</summary>
        public bool TieneDetFalloAmpli => IdModelo == IdsModelo.Mod_10205 || IdModelo == IdsModelo.Mod_10206 ||
                                          IdModelo == IdsModelo.Mod_1370 || IdModelo == IdsModelo.Mod_136X;

        /// <summary>Interfaces con entradas y salidas (1111, 1113).</summary>
        public bool TieneIOs => IdModelo == IdsModelo.Mod_1111 || IdModelo == IdsModelo.Mod_1113;

        /// <summary>Todos salvo consola y mando pueden trabajar como cliente de audio.</summary>
        public bool TieneModoCliente => !EsConsola && !EsMando;

        /// <summary>Programador de eventos (scheduler): todos salvo el mando.</summary>
        public bool TieneProgramador => !EsMando;

        /// <summary>Cliente y servidores NTP configurables: todos salvo el mando.</summary>
        public bool TieneServidorNTP => !EsMando;

        public clsModelo(IdsModelo IdModelo)
        {
            this.IdModelo = IdModelo;
        }
    }
}

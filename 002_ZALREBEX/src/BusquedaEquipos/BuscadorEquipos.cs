using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Definiciones;
using ZALREBEX.Log;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ZALREBEX.BusquedaEquipos
    {
    /// <summary>
    /// Busca los equipos, es model, pero ha de trabajar en un hilo aparte
    /// </summary>
    static public class BuscadorEquipos
        {
        #region Campos
        // Tiempo de espera ZeroConf
        public static int TiempoEsperaZeroConf { get; set; } = DatosConfig.ParámetroInt("ZeroConf_TiempoEspera", 2);

		// Reintentos de ZeroConf
		public static int ReintentosZeroConf { get; set; } = DatosConfig.ParámetroInt("ZeroConf_Reintentos", 2);

		// Tiempo entre reintentos de ZeroConf
		public static int TiempoReintentosZeroConf { get; set; } = DatosConfig.ParámetroInt("ZeroConf_TiempoReintentos", 2);

        // Tiempo de espera UDPFinder
		public static int TiempoEsperaUDPFinder { get; set; } = DatosConfig.ParámetroInt("UDPFinder_TiempoEsperaQueryAll", 4000);

        // Dir IP de envío de UDPFInder
		public static string DirEnvioUDPFInder { get; set; } = DatosConfig.ParámetroString("UDPFinder_DirIpEnvío", "255.255.255.255");

        // Búsquedas activas
		public static bool BuscarPorZeroConf { get; set; } = DatosConfig.ParámetroBool("BuscarPorZeroConf", true);
		public static bool BuscarPorUDPFinder { get; set; } = DatosConfig.ParámetroBool("BuscarPorUDPFinder", true);

		/// <summary>
		/// Lista de equipos que han contestado a las llamadas
		/// </summary>
		public static List<DatosBasicosEquipo> ListaEquipos { get; } = new List<DatosBasicosEquipo>();
        #endregion

        #region Propiedades
        /// <summary>
        /// Número de equipos encontrados
        /// </summary>
        public static int NumEncontrados { get { return ListaEquipos.Count; } }

        /// <summary>
        /// Indica si no se ha encontrado ningún equipo
        /// </summary>
        public static bool NingunoEncontrado { get { return NumEncontrados == 0; } }

        /// <summary>
        /// Count of stored records whose serial number was not among those found in the last check.
        /// It is reset at the start of every CompruebaEquiposAsync overload.
        /// </summary>
        public static int EnBDNoEncontrados { get; private set; }

        /// <summary>
        /// Count of stored records changed by the last check. It is reset together with
        /// EnBDNoEncontrados.
        /// </summary>
        public static int EnBDActualizados { get; private set; }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Busca todos los equipos conectados y los deja en ListaEquipos
        /// </summary>
        public static async Task BuscaEquiposAsync()
            {
            // La idea: navegar según Zeroconf por las interfaces de red y buscar los equipos, luego complementar con UDPFinder la búsqueda de los que falten en zeroConf

            // Desenteramos todos los equipos de la lista
            ListaEquipos.Clear();

            // Creamos los dos objetos de descubrimiento
            ZeroConfDiscover Discover = new ZeroConfDiscover(TiempoEsperaZeroConf,ReintentosZeroConf,TiempoReintentosZeroConf);
            // Log events from each discovery object are forwarded with a prefix, so the log shows
            // which method produced each message.
            Discover.OnLog += Discover_OnLog;

            UDPFinder Finder = new UDPFinder();
            Finder.TiempoEsperaQueryAll = TiempoEsperaUDPFinder;
            Finder.TimeOutGetNetConfig = TiempoEsperaUDPFinder;
            Finder.DirIpEnvío = DirEnvioUDPFInder;
            Finder.OnLog += Finder_OnLog;

            // Los invocamos para que busquen los equipos "1 thread por objeto"
            var Tarea1 = BuscarPorZeroConf ? Discover.BuscaEquiposAsync() : Task.CompletedTask;
            // Both searches are started before either is awaited, so they run at the same time.
            // The total wait is roughly the slower of the two timeouts, not their sum.
            var Tarea2 = BuscarPorUDPFinder ? Finder.ConsultaEquiposAsync() : Task.CompletedTask;

            // Esperamos que todos finalicen antes de seguir
            // El ConfigureAwait false evita que reingresemos al contexto original, con lo que añadimos tiempo a la ejecución en los Tasks. Contraproducente si no necesitamos reingresar (que es lo que creo que
            // ocurre aquí
            await Task.WhenAll(Tarea1, Tarea2).ConfigureAwait(false);

            // Añadimos ahora los equipos de ZeroCong a la lista si es que se han encontrado
            if (Discover.EquiposEncontrados.Count > 0)
                {
                // ZeroConf results go in first. When a serial number is reported by both methods,
                // the ZeroConf copy is the one kept, with Simulado and Filtros from UDPFinder.
                foreach (DatosEquipoZeroConf EquipoZeroConf in Discover.EquiposEncontrados)
                    {
                    ListaEquipos.Add(new DatosBasicosEquipo()
						{
						DirIP = EquipoZeroConf.DirIP,
						Modelo = EquipoZeroConf.Modelo,
						Modo = EquipoZeroConf.Modo,
						Nombre = EquipoZeroConf.Nombre,
						NúmeroSerie = EquipoZeroConf.NúmeroSerie,
						VersiónFirmware = EquipoZeroConf.VersiónFirmware
						});
                    }
                }

            // Ahora añadimos los encontrados en UDPFinder si es que se han encontrado algunos
            if (Finder.Equipos.Count > 0)
                {
                foreach (DatosEquipoUdpFinder EquipoUDPFinder in Finder.Equipos)
                    {
                    // Comprobamos primero que no estén ya en la lista (puede ser si están en el mmismo segmento de red)
                    bool Encontrado = false;
					// An empty list cannot hold a match, so the lookup is skipped and the device
					// counts as new.
					if (ListaEquipos.Count > 0)
						{
						// Devices are matched by serial number only. Any other field may differ
						// between the two methods.
						IDatosBasicosEquipo EquipoZero = ListaEquipos.FirstOrDefault(E => E.NúmeroSerie == EquipoUDPFinder.NúmeroSerie);
						Encontrado = EquipoZero != null;
						if (Encontrado)
							{
							// Simulado y Filtros sólo los da UDPFinder
							EquipoZero.Simulado = EquipoUDPFinder.Simulado;
							EquipoZero.Filtros = EquipoUDPFinder.Filtros;
							// Vamos a ver si devuelven datos diferentes
							if (EquipoZero.DirIP != EquipoUDPFinder.DirIP || EquipoZero.Modelo != EquipoUDPFinder.Modelo || EquipoZero.Modo != EquipoUDPFinder.Modo || EquipoZero.Nombre != EquipoUDPFinder.Nombre ||
                                EquipoZero.NúmeroSerie != EquipoUDPFinder.NúmeroSerie || EquipoZero.VersiónFirmware != EquipoUDPFinder.VersiónFirmware
								)
								{
								// A conflict is only logged. The ZeroConf data already in the list
								// stays, and the other UDPFinder data is dropped.
								Log(NivelesLog.Error, "El equipo con número de serie '" + EquipoZero.NúmeroSerie + "' devuelve datos diferentes por Zeroconf y UDPFinder");
								}
							}
						}

                    if (!Encontrado)
                        {
                        ListaEquipos.Add(new DatosBasicosEquipo()
							{
							DirIP = EquipoUDPFinder.DirIP,
							Modelo = EquipoUDPFinder.Modelo,
							Modo = EquipoUDPFinder.Modo,
							Nombre = EquipoUDPFinder.Nombre,
							NúmeroSerie = EquipoUDPFinder.NúmeroSerie,
							VersiónFirmware = EquipoUDPFinder.VersiónFirmware,
                            Simulado = EquipoUDPFinder.Simulado,
							Filtros = EquipoUDPFinder.Filtros
							});
                        }
                    }
                }

            // These are the raw counts from each method before merging. A device seen by both is
            // counted twice here, so the sum can exceed NumEncontrados.
            Log(NivelesLog.Info, String.Format("Encontrados {0} equipos por ZeroConf y {1} por UDPFinder", Discover.EquiposEncontrados.Count, Finder.Equipos.Count));

            // Disposed only after its results have been copied into new DatosBasicosEquipo
            // objects.
            Finder.Dispose();
            }

        /// <summary>
        /// Busca equipos y actualiza los datos de los equipos encontrados, contando los que no encuentra
        /// </summary>
        public static async Task CompruebaEquiposAsync()
        {
            // Desenteramos todos los equipos de la red
            await BuscaEquiposAsync();

            // The records are written back only if at least one of them changed in this pass.
            bool EquiposModificados = false;

            // Reseteamos los contadores de control de equipos encontrados y dados de alta en la base de datos
            EnBDNoEncontrados = 0;
            EnBDActualizados = 0;

            // Ahora iteramos sobre los equipos conocidos para actualizar sus datos en la base de datos (y así aplicarlo a la ventana)
            foreach (DatosEquipoBD EquipoBD in DatosConfig.Equipos.Values)
                {
                // Vamos a ver si su número de serie está entre los encontrados
                DatosBasicosEquipo EquipoEncontrado = ListaEquipos.FirstOrDefault(e => e.NúmeroSerie == EquipoBD.NumeroSerie);
                // A stored record with no match on the network is left as it is and only counted.
                if (EquipoEncontrado != null)
                {
                    bool DatosDiferentes = false;
                    // Comprobemos ahora todos los datos y actualizamos lo que proceda
                    if (EquipoEncontrado.Nombre != EquipoBD.Nombre)
                    {
                        EquipoBD.Nombre = EquipoEncontrado.Nombre;
                        DatosDiferentes = true;
                    }
                    if (EquipoEncontrado.DirIP != EquipoBD.DirIp)
                    {
                        EquipoBD.DirIp = EquipoEncontrado.DirIP;
                        DatosDiferentes = true;
                    }
                    if (EquipoEncontrado.Modo != EquipoBD.Modo)
                    {
                        EquipoBD.Modo = EquipoEncontrado.Modo;
                        DatosDiferentes = true;
                    }
                    // The stored firmware version is a string, so the found version is compared
                    // and saved as its ToString() text.
                    if (EquipoEncontrado.VersiónFirmware.ToString() != EquipoBD.VersionFirmware)
                    {
                        EquipoBD.VersionFirmware = EquipoEncontrado.VersiónFirmware.ToString();
                        DatosDiferentes = true;
                    }
                    if (EquipoEncontrado.Modelo != EquipoBD.Modelo)
                    {
                        EquipoBD.Modelo = EquipoEncontrado.Modelo;
                        DatosDiferentes = true;
                    }
                    // Ponemos un log si ha habido actualización y marcamos que hay equipos movidos
                    if (DatosDiferentes)
                    {
                        // Logged once per record, however many of its fields changed.
                        Logger.Log(NivelesLog.Info, "Los datos del equipo N.S='" + EquipoBD.NumeroSerie + "' se han actualizado en la base de datos");
                        EquiposModificados = true;
                        EnBDActualizados++;
                    }
                }
                else
                    {
                    EnBDNoEncontrados++;
                    }
                }

            // Actualizamos el archivo si ha habido equipos movidos
            if (EquiposModificados)
                DatosConfig.GuardaEquipos();
            }

        /// <summary>
        /// Busca equipos y actualiza los datos de los equipos encontrados, contando los que no encuentra
        /// </summary>
        public static async Task CompruebaEquiposAsync(int indiceInicial, int zonasMostradas)
            {
            // Desenteramos todos los equipos de la red
            await BuscaEquiposAsync();

            bool EquiposModificados = false;

            // Reseteamos los contadores de control de equipos encontrados y dados de alta en la base de datos
            EnBDNoEncontrados = 0;
            EnBDActualizados = 0;

            // Ahora iteramos sobre los equipos conocidos para actualizar sus datos en la base de datos (y así aplicarlo a la ventana)
            int i = indiceInicial;
            // This processes stored positions indiceInicial up to indiceInicial + zonasMostradas -
            // 1. For example, 10 and 5 cover positions 10 to 14. A zero or negative zonasMostradas
            // processes nothing.
            while (i < indiceInicial + zonasMostradas)
                {
                // Comprobamos que no nos marquemos una operación que no hay
                if (i >= DatosConfig.Equipos.Values.Count)
                    break;

                // The position follows the enumeration order of DatosConfig.Equipos.Values.
                // ElementAt walks that sequence from the start on each pass.
                DatosEquipoBD EquipoBD = DatosConfig.Equipos.Values.ElementAt(i);

                // Vamos a ver si su número de serie está entre los encontrados
                DatosBasicosEquipo EquipoEncontrado = ListaEquipos.FirstOrDefault(e => e.NúmeroSerie == EquipoBD.NumeroSerie);
                if (EquipoEncontrado != null)
                    {
                    bool DatosDiferentes = false;
                    // Comprobemos ahora todos los datos y actualizamos lo que proceda
                    if (EquipoEncontrado.Nombre != EquipoBD.Nombre)
                        {
                        EquipoBD.Nombre = EquipoEncontrado.Nombre;
                        DatosDiferentes = true;
                        }
                    if (EquipoEncontrado.DirIP != EquipoBD.DirIp)
                        {
                        EquipoBD.DirIp = EquipoEncontrado.DirIP;
                        DatosDiferentes = true;
                        }
                    if (EquipoEncontrado.Modo != EquipoBD.Modo)
                        {
                        EquipoBD.Modo = EquipoEncontrado.Modo;
                        DatosDiferentes = true;
                        }
                    if (EquipoEncontrado.VersiónFirmware.ToString() != EquipoBD.VersionFirmware)
                        {
                        EquipoBD.VersionFirmware = EquipoEncontrado.VersiónFirmware.ToString();
                        DatosDiferentes = true;
                        }
                    if (EquipoEncontrado.Modelo != EquipoBD.Modelo)
                        {
                        EquipoBD.Modelo = EquipoEncontrado.Modelo;
                        DatosDiferentes = true;
                        }
                    // Ponemos un log si ha habido actualziación y marcamos que hay equipos movidos
                    if (DatosDiferentes)
                        {
                        Logger.Log(NivelesLog.Info, "Los datos del equipo N.S='" + EquipoBD.NumeroSerie + "' se han actualizado en la base de datos");
                        EquiposModificados = true;
                        EnBDActualizados++;
                        }
                    }
                else
                    {
                    EnBDNoEncontrados++;
                    }

                i++;
                }

            // Actualizamos el archivo si ha habido equipos movidos
            if (EquiposModificados)
                DatosConfig.GuardaEquipos();
            }

        /// <summary>
        /// Busca equipos y actualiza los datos de los equipos encontrados, contando los que no encuentra
        /// </summary>
        public static async Task CompruebaEquiposAsync(string filtro, int numeroPagina,int zonasMostradas)
            {
            // Desenteramos todos los equipos de la red
            await BuscaEquiposAsync();

            bool EquiposModificados = false;

            // Reseteamos los contadores de control de equipos encontrados y dados de alta en la base de datos
            EnBDNoEncontrados = 0;
            EnBDActualizados = 0;

            // Ahora iteramos sobre los equipos conocidos para actualizar sus datos en la base de datos (y así aplicarlo a la ventana)
            int EquiposOmitidos = 0;
            foreach (DatosEquipoBD EquipoBD in DatosConfig.Equipos.Values)
                {
                // Only records with filtro among their comma-separated Filtros take part in paging.
                // Non-matching records do not advance the count.
                if (EquipoBD.Filtros.Split(',').Contains(filtro))
                    {
                    // numeroPagina starts at 1. With page 3 and 10 per page, the first 20 matches
                    // are skipped, the 21st to 30th are checked, and the loop stops once 30
                    // matches have been counted.
                    if (EquiposOmitidos >= numeroPagina * zonasMostradas)
                        break;
                    // Matches that belong to earlier pages are counted and skipped without looking
                    // them up.
                    if (EquiposOmitidos < ((numeroPagina - 1) * zonasMostradas))
                        {
                        EquiposOmitidos++;
                        continue;
                        }

                    // Vamos a ver si su número de serie está entre los encontrados
                    DatosBasicosEquipo EquipoEncontrado = ListaEquipos.FirstOrDefault(e => e.NúmeroSerie == EquipoBD.NumeroSerie);
                    if (EquipoEncontrado != null)
						{
						bool DatosDiferentes = false;
                        // Comprobemos ahora todos los datos y actualizamos lo que proceda
                        if (EquipoEncontrado.Nombre != EquipoBD.Nombre)
							{
							EquipoBD.Nombre = EquipoEncontrado.Nombre;
                            DatosDiferentes = true;
							}
                        if (EquipoEncontrado.DirIP != EquipoBD.DirIp)
							{
							EquipoBD.DirIp = EquipoEncontrado.DirIP;
                            DatosDiferentes = true;
							}
						if (EquipoEncontrado.Modo != EquipoBD.Modo)
							{
							EquipoBD.Modo = EquipoEncontrado.Modo;
                            DatosDiferentes = true;
							}
						if (EquipoEncontrado.VersiónFirmware.ToString() != EquipoBD.VersionFirmware)
							{
							EquipoBD.VersionFirmware = EquipoEncontrado.VersiónFirmware.ToString();
                            DatosDiferentes = true;
							}
                        if (EquipoEncontrado.Modelo != EquipoBD.Modelo)
                            {
                            EquipoBD.Modelo = EquipoEncontrado.Modelo;
                            DatosDiferentes = true;
                            }
                        // Ponemos un log si ha habido actualziación y marcamos que hay equipos movidos
                        if (DatosDiferentes)
                            {
                            Logger.Log(NivelesLog.Info, "Los datos del equipo N.S='" + EquipoBD.NumeroSerie + "' se han actualizado en la base de datos");
                            EquiposModificados = true;
                            EnBDActualizados++;
                            }
						}
					else
						{
						EnBDNoEncontrados++;
						}

                    // Processed matches are counted as well, so the stop test above sees the total
                    // number of matches reached so far.
                    EquiposOmitidos++;
                    }
                }

            // Actualizamos el archivo si ha habido equipos movidos
            if (EquiposModificados)
                DatosConfig.GuardaEquipos();
            }
        #endregion

        #region Gestión de eventos
        static void Discover_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
            {
            // The prefix stacks with the one added in Log, so ZeroConf messages end up as
            // "BuscadorEquipos->ZeroConf->...".
            Log(Nivel, "ZeroConf->" + Mensaje);
            }

        static void Finder_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
            {
            Log(Nivel, "UDPFinder->" + Mensaje);
            }
        #endregion

		#region Log
		// Log propio de la clase
		static void Log(NivelesLog Nivel, string Mensaje)
            {
            // Every message from this class goes to the common Logger with its own prefix.
            Logger.Log(Nivel, "BuscadorEquipos->" + Mensaje);
            }
		#endregion
		}
    }

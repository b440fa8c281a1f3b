/*
 * Finds network devices that advertise the "_netsound._tcp.local." mDNS service through the
 * Zeroconf library, and turns each host that answers into a device record. ZeroConfDiscover
 * empties its list and resolves the service with its stored scan time, retry count and retry
 * delay. It then builds one DatosEquipoZeroConf per host and reports progress through the optional
 * OnLog event. Each record starts from the host's IP address and display name, then lets the
 * service's first property set override firmware version, serial number, model, work mode and
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zeroconf;
using ZALREBEX.Equipo;
using ZALREBEX.Definiciones;

namespace ZALREBEX.BusquedaEquipos
{
    //Nota: Se identifican los Equipos por la función "MDNS Discovery" de los mismos, dando como resultado el siguiente registro, por ejemplo:

    //Type: _netsound._tcp.local.
    //        Name: 000000103b319d54._netsound._tcp.local.
    //        Port: 80
    //        Priority: 00
    //        Weight: 00
    //        Properties:
    //            Version: 0.5.10
    //            ETC1: f00fffe20001
    //            IAC1: 010500
    //            URL: http://192.168.1.38
    //            HA: false
    //            mode: SLC
    //            model: Tentacle
    //            sn: 000000103b319d54
    // Registros de resultados: [ 000000103b319d54._netsound._tcp.local.|192.168.1.38]

    public class DatosEquipoZeroConf : IDatosBasicosEquipo
    {
        public string DirIP { get; set; }
        public string Nombre { get; set; }

        public string NúmeroSerie { get; set; }
        public VersiónFirmwareEquipo VersiónFirmware { get; set; }
        public IdsModelo Modelo { get; set; }
        public ModosTrabajo Modo { get; set; }
        public bool Simulado { get; set; }
        /// <summary>
        /// Holds the first property set of the service; it is read only inside the host constructor
        /// and stays null with the empty constructor.
        /// </summary>
        private IReadOnlyDictionary<string, string> Propiedades;

        public string Filtros { get; set; } = "";

        public DatosEquipoZeroConf()
        {

        }

        public DatosEquipoZeroConf(IZeroconfHost InfoEquipo)
        {
            this.DirIP = InfoEquipo.IPAddress;
            this.Nombre = InfoEquipo.DisplayName;
            // Assumes the host reports this exact service key with at least one property set; any
            // later property sets are ignored.
            this.Propiedades = InfoEquipo.Services["_netsound._tcp.local."].Properties[0];
            if (Propiedades.ContainsKey("Version"))
            {
                var ver = Propiedades["Version"];
                this.VersiónFirmware = new VersiónFirmwareEquipo(ver);
            }
            // Runs after "Version", so swver wins when both exist. The text after the first 'S' in
            // any case is kept, so "s1.2.3" becomes "1.2.3". Without an 'S', IndexOf gives -1 and
            // Substring(0) keeps the whole string.
            if(Propiedades.ContainsKey("swver"))
            {
                string ver = Propiedades["swver"];
                var num = ver.ToUpper().IndexOf('S');
                this.VersiónFirmware = new VersiónFirmwareEquipo(ver.Substring(num + 1));
            }
            if(Propiedades.ContainsKey("sn"))
            {
                this.NúmeroSerie = Propiedades["sn"];
            }
            // The match is case-sensitive. The model guessed here can be replaced by a "model"
            // property below. The name is cut to the text after the first "on ", so "device 1111
            // on Sala" becomes "Sala".
            if(Nombre.Contains("device"))
            {
                if(Nombre.Contains("device 1111"))
                {
                    this.Modelo = IdsModelo.Mod_1111;
                }
                if(Nombre.Contains("device 1113"))
                {
                    this.Modelo = IdsModelo.Mod_1113;
                }
                var num = Nombre.IndexOf("on ");
                if (num != -1)
                {
                    this.Nombre = Nombre.Substring(num + 3).Trim();
                }
            }
            // Placed after the name-based guess so that an explicit model property takes priority.
            if (Propiedades.ContainsKey("model"))
            {
                this.Modelo = DefModelos.StringToIdModelo(Propiedades["model"]);
            }
            if (Propiedades.ContainsKey("mode"))
            {
                this.Modo = Definiciones.Conversiones.ParseModoTrabajo(Propiedades["mode"]);
            }
            // Placed last, so a "name" property replaces both the display name and any "on "
            // trimming.
            if (Propiedades.ContainsKey("name"))
            {
                this.Nombre = Propiedades["name"];
            }

        }
    }

    public class ZeroConfDiscover
    {
        /// <summary>
        /// Cleared when each search starts and filled in the order the resolver returns hosts.
        /// </summary>
        public List<DatosEquipoZeroConf> EquiposEncontrados { get; set; } = new List<DatosEquipoZeroConf>();

        public const int TiempoEsperaDefecto = 2;
        public const int NumReintentosDefecto = 2;
        public const int TiempoReintentoDefecto = 2;

        /// <summary>
        /// These are kept in the units ZeroconfResolver.ResolveAsync takes: a TimeSpan scan time, a
        /// retry count and a delay in milliseconds.
        /// </summary>
        private System.TimeSpan Espera;
        private int Reintentos;
        private int MilisegundosReintento;

        public event Log.OnLogEventHandler OnLog;

        public ZeroConfDiscover(int SegundosEspera=TiempoEsperaDefecto, int Reintentos=NumReintentosDefecto, int SegundosReintento=TiempoReintentoDefecto)
        {
            this.Espera = System.TimeSpan.FromSeconds(SegundosEspera);
            this.Reintentos = Reintentos;
            // With the default of 2 seconds this gives 2000 ms.
            this.MilisegundosReintento = SegundosReintento * 1000;
        }

        public async Task BuscaEquiposAsync()
        {
            LanzaOnLog(Log.NivelesLog.LowDebug, "Iniciada búsqueda equipos por ZeroConf");
            //antes de nada solo para asegurar borramos la lista
            EquiposEncontrados.Clear();
            // ConfigureAwait(false) lets the rest of the method, including filling the list and
            // raising OnLog, run away from the caller's context.
            var Resultados = await ZeroconfResolver.ResolveAsync("_netsound._tcp.local.", Espera, Reintentos, MilisegundosReintento).ConfigureAwait(false);
            LanzaOnLog(Log.NivelesLog.Debug, String.Format("Encontrados {0} equipos por ZeroConf", Resultados.Count));
            foreach (IZeroconfHost Host in Resultados)
            {
                EquiposEncontrados.Add(new DatosEquipoZeroConf(Host));
                LanzaOnLog(Log.NivelesLog.LowDebug, "Encontrado: [" + Host.DisplayName + "]-[" + Host.IPAddress + "]");
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name, so a message reads
        /// "ZeroConfDiscover-&gt;BuscaEquiposAsync-&gt;text". Nothing is sent when no handler is
        /// subscribed.
        /// </summary>
        private void LanzaOnLog(Log.NivelesLog Nivel, string Texto, [System.Runtime.CompilerServices.CallerMemberName]string NombreFunción = "")
        {
            if (OnLog != null)
            {
                OnLog(this, Nivel, "ZeroConfDiscover->" + NombreFunción + "->" + Texto);
            }
        }


    }
}

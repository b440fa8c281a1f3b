using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.Drivers;
using ZALREBEX.Extensiones;
using ZALREBEX.Log;

namespace ZALREBEX.BusquedaEquipos
{
    /// <summary>
    /// Búsqueda de equipos por UDP con las mismas tramas que DriverUDP ("NNNN;finder;comando;parámetros" al puerto 12010),
    /// enviadas a DirIpEnvío (broadcast en la instalación). Cada equipo contesta "NNNN;clave=valor;..." con sus datos
    /// (serialnumber, name, model, mode, version, ip, mac, mask, gateway, dns, proto, simulated, filters).
    /// </summary>
    public class UDPFinder : IDisposable
    {
        private const string ServicioFinder = "finder";
        private const int EsperaDefecto = 2000;
        private UdpClient Cliente;
        private int IdComando;

        /// <summary>
        /// Milisegundos que se recogen respuestas a la consulta general
        /// </summary>
        public int TiempoEsperaQueryAll { get; set; } = EsperaDefecto;
        /// <summary>
        /// Milisegundos que se espera la respuesta de un equipo concreto
        /// </summary>
        public int TimeOutGetNetConfig { get; set; } = EsperaDefecto;
        /// <summary>
        /// Dirección a la que se envían las consultas; vacía es broadcast
        /// </summary>
        public string DirIpEnvío { get; set; } = "255.255.255.255";
        public List<DatosEquipoUdpFinder> Equipos { get; } = new List<DatosEquipoUdpFinder>();

        public event OnLogEventHandler OnLog;

        /// <summary>
        /// Pregunta a todos los equipos y deja en Equipos los que contestan (uno por número de serie)
        /// </summary>
        public async Task ConsultaEquiposAsync()
        {
            Equipos.Clear();
            foreach (DatosEquipoUdpFinder E in await PreguntaAsync(TiempoEsperaQueryAll, false, "query_all").ConfigureAwait(false))
            {
                if (!Equipos.Any(e => e.NúmeroSerie == E.NúmeroSerie))
                {
                    Equipos.Add(E);
                }
            }
            LanzaOnLog(NivelesLog.Debug, "Encontrados " + Equipos.Count + " equipos");
        }

        /// <summary>
        /// Datos de red del equipo con ese número de serie, o null si no contesta
        /// </summary>
        public DatosEquipoUdpFinder ConsultaEquipo(string NúmeroSerie)
        {
            return PreguntaAsync(TimeOutGetNetConfig, true, "query", NúmeroSerie).Result.FirstOrDefault(e => e.NúmeroSerie == NúmeroSerie);
        }

        /// <summary>
        /// Envía al equipo su nueva configuración de red. Devuelve true si el equipo la confirma
        /// </summary>
        public bool CambiaDatosRedEquipo(string NúmeroSerie, DatosEquipoUdpFinder Datos)
        {
            return PreguntaAsync(TimeOutGetNetConfig, true, "set_net", NúmeroSerie, "proto=" + Datos.Protocolo, "ip=" + Datos.DirIP, "mask=" + Datos.MáscaraSubred,
                "gateway=" + Datos.Gateway, "dns=" + Datos.DNSServer).Result.Any(e => e.NúmeroSerie == NúmeroSerie);
        }

        /// <summary>
        /// Envía la orden y recoge las respuestas con su mismo identificador hasta agotar Espera (o la primera si SoloUna)
        /// </summary>
        private async Task<List<DatosEquipoUdpFinder>> PreguntaAsync(int Espera, bool SoloUna, string Comando, params string[] Parámetros)
        {
            var Respuestas = new List<DatosEquipoUdpFinder>();
            if (Espera <= 0) { Espera = EsperaDefecto; }
            string Id = (IdComando++ % 10000).ToString("0000");
            try
            {
                Cliente?.Dispose();
                Cliente = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
                string Destino = string.IsNullOrEmpty(DirIpEnvío) ? "255.255.255.255" : DirIpEnvío;
                byte[] Trama = Encoding.UTF8.GetBytes(string.Join(";", new[] { Id, ServicioFinder, Comando }.Concat(Parámetros)));
                await Cliente.SendAsync(Trama, Trama.Length, new IPEndPoint(IPAddress.Parse(Destino), DriverUDP.PuertoAPI)).ConfigureAwait(false);
                DateTime Fin = DateTime.UtcNow.AddMilliseconds(Espera);
                while (!(SoloUna && Respuestas.Count > 0))
                {
                    TimeSpan Queda = Fin - DateTime.UtcNow;
                    if (Queda <= TimeSpan.Zero) { break; }
                    var Recibir = Cliente.ReceiveAsync();
                    if (await Task.WhenAny(Recibir, Task.Delay(Queda)).ConfigureAwait(false) != Recibir) { break; }
                    UdpReceiveResult R = await Recibir.ConfigureAwait(false);
                    string[] Partes = Encoding.UTF8.GetString(R.Buffer).Split(new[] { ';' }, 2);
                    if (Partes.Length == 2 && Partes[0] == Id)
                    {
                        Respuestas.Add(InterpretaRespuesta(Partes[1], R.RemoteEndPoint.Address.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                LanzaOnLog(NivelesLog.Error, "Excepción en '" + Comando + "': " + ex.Message);
            }
            return Respuestas;
        }

        private static DatosEquipoUdpFinder InterpretaRespuesta(string Respuesta, string DirOrigen)
        {
            var V = new Dictionary<string, string>();
            foreach (var P in Respuesta.InterpretaParejasValores(';', '='))
            {
                V[P.Key] = P.Value;
            }
            string Valor(string Clave) => V.ContainsKey(Clave) ? V[Clave] : "";
            return new DatosEquipoUdpFinder()
            {
                NúmeroSerie = Valor("serialnumber"),
                Nombre = Valor("name"),
                Modelo = DefModelos.StringToIdModelo(Valor("model")),
                Modo = Conversiones.ParseModoTrabajo(Valor("mode")),
                VersiónFirmware = new VersiónFirmwareEquipo(Valor("version")),
                DirIP = Valor("ip") == "" ? DirOrigen : Valor("ip"),
                DirMAC = Valor("mac"),
                MáscaraSubred = Valor("mask"),
                Gateway = Valor("gateway"),
                DNSServer = Valor("dns"),
                Protocolo = Valor("proto"),
                Simulado = Valor("simulated") == "1",
                Filtros = Valor("filters")
            };
        }

        private void LanzaOnLog(NivelesLog Nivel, string Mensaje)
        {
            OnLog?.Invoke(this, Nivel, Mensaje);
        }

        public void Dispose()
        {
            Cliente?.Dispose();
            Cliente = null;
        }
    }
}

// Sustituto del paquete Zeroconf (no servido en el registro): sólo lo que usa
// ZALREBEX.BusquedaEquipos (ZeroconfResolver.ResolveAsync, IZeroconfHost, IService).
// Envía una consulta mDNS PTR y lee las respuestas (PTR, SRV, TXT, A). El destino es el grupo
// mDNS 224.0.0.251:5353 salvo que la variable de entorno ZEROCONF_DESTINO dé otro "ip:puerto".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Zeroconf
{
    public interface IService
    {
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    /// <summary>
    /// The service objects of the Zeroconf package also carry the service name and port; this one
    /// holds only the TXT properties.
    /// </summary>
    internal class Servicio : IService
    {
        public List<IReadOnlyDictionary<string, string>> Propiedades { get; } = new List<IReadOnlyDictionary<string, string>>();
        public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties => Propiedades;
    }

    internal class Host : IZeroconfHost
    {
        public string DisplayName { get; set; }
        public string IPAddress { get; set; }
        public Dictionary<string, IService> Servicios { get; } = new Dictionary<string, IService>();
        public IReadOnlyDictionary<string, IService> Services => Servicios;
    }

    public static class ZeroconfResolver
    {
        const ushort TipoA = 1, TipoPTR = 12, TipoTXT = 16, TipoSRV = 33;

        /// <summary>
        /// Pregunta por el servicio (p.e. "_netsound._tcp.local.") y recoge respuestas durante scanTime.
        /// Si nadie contesta lo repite hasta retries veces, esperando retryDelayMilliseconds entre intentos.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, int retries = 2, int retryDelayMilliseconds = 2000)
        {
            // Unlike the Zeroconf package, this ResolveAsync takes no callback or cancellation
            // token, so callers see hosts only in the list returned after all scans end.
            var Hosts = new Dictionary<string, Host>();
            for (int Intento = 0; Intento < Math.Max(1, retries) && Hosts.Count == 0; Intento++)
            {
                if (Intento > 0) { await Task.Delay(retryDelayMilliseconds).ConfigureAwait(false); }
                // One socket bound to any local address sends a single query and the operating
                // system picks the interface, whereas the Zeroconf package sends its query on each
                // network interface.
                using (var Udp = new UdpClient(new IPEndPoint(System.Net.IPAddress.Any, 0)))
                {
                    byte[] Consulta = CreaConsulta(protocol);
                    await Udp.SendAsync(Consulta, Consulta.Length, Destino()).ConfigureAwait(false);
                    DateTime Fin = DateTime.UtcNow + scanTime;
                    while (true)
                    {
                        TimeSpan Queda = Fin - DateTime.UtcNow;
                        if (Queda <= TimeSpan.Zero) { break; }
                        var Recibir = Udp.ReceiveAsync();
                        if (await Task.WhenAny(Recibir, Task.Delay(Queda)).ConfigureAwait(false) != Recibir) { break; }
                        try
                        {
                            UdpReceiveResult R = await Recibir.ConfigureAwait(false);
                            Interpreta(R.Buffer, R.RemoteEndPoint.Address.ToString(), protocol, Hosts);
                        }
                        catch (Exception) { } // paquete que no es DNS o socket cerrado: se ignora
                    }
                }
            }
            return Hosts.Values.ToList();
        }

        static IPEndPoint Destino()
        {
            string Env = Environment.GetEnvironmentVariable("ZEROCONF_DESTINO");
            if (!string.IsNullOrEmpty(Env))
            {
                int Pos = Env.LastIndexOf(':');
                return new IPEndPoint(System.Net.IPAddress.Parse(Env.Substring(0, Pos)), int.Parse(Env.Substring(Pos + 1)));
            }
            return new IPEndPoint(System.Net.IPAddress.Parse("224.0.0.251"), 5353);
        }

        static byte[] CreaConsulta(string Nombre)
        {
            var B = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            EscribeNombre(B, Nombre);
            B.AddRange(new byte[] { 0, (byte)TipoPTR, 0x80, 1 }); // clase IN con bit QU (respuesta unicast)
            return B.ToArray();
        }

        /// <summary>
        /// Escribe un nombre DNS en etiquetas (sin compresión).
        /// </summary>
        static void EscribeNombre(List<byte> B, string Nombre)
        {
            foreach (string Etiqueta in Nombre.TrimEnd('.').Split('.'))
            {
                byte[] E = Encoding.UTF8.GetBytes(Etiqueta);
                B.Add((byte)E.Length);
                B.AddRange(E);
            }
            B.Add(0);
        }

        static string LeeNombre(byte[] D, ref int Pos)
        {
            var Partes = new List<string>();
            int Seguir = -1;
            for (int Saltos = 0; Saltos < 64; Saltos++)
            {
                int Long = D[Pos];
                if (Long == 0) { Pos++; break; }
                if ((Long & 0xC0) == 0xC0)
                {
                    if (Seguir < 0) { Seguir = Pos + 2; }
                    Pos = ((Long & 0x3F) << 8) | D[Pos + 1];
                    continue;
                }
                Partes.Add(Encoding.UTF8.GetString(D, Pos + 1, Long));
                Pos += Long + 1;
            }
            if (Seguir >= 0) { Pos = Seguir; }
            return string.Join(".", Partes) + ".";
        }

        static int Lee16(byte[] D, int Pos) => (D[Pos] << 8) | D[Pos + 1];

        static void Interpreta(byte[] D, string DirOrigen, string Protocolo, Dictionary<string, Host> Hosts)
        {
            if (D.Length < 12 || (D[2] & 0x80) == 0) { return; } // sólo respuestas
            int Pos = 12;
            for (int i = Lee16(D, 4); i > 0; i--) { LeeNombre(D, ref Pos); Pos += 4; }
            int NumRegistros = Lee16(D, 6) + Lee16(D, 8) + Lee16(D, 10);
            var Instancias = new List<string>();
            var Destinos = new Dictionary<string, string>();
            var Textos = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            var Direcciones = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < NumRegistros; i++)
            {
                string Nombre = LeeNombre(D, ref Pos);
                int Tipo = Lee16(D, Pos);
                int Long = Lee16(D, Pos + 8);
                int Datos = Pos + 10;
                Pos = Datos + Long;
                switch (Tipo)
                {
                    case TipoPTR:
                        int P = Datos;
                        if (string.Equals(Nombre, Protocolo, StringComparison.OrdinalIgnoreCase)) { Instancias.Add(LeeNombre(D, ref P)); }
                        break;
                    case TipoSRV:
                        int S = Datos + 6;
                        Destinos[Nombre] = LeeNombre(D, ref S);
                        break;
                    case TipoTXT:
                        var Txt = new Dictionary<string, string>();
                        for (int T = Datos; T < Datos + Long && D[T] > 0; T += D[T] + 1)
                        {
                            string Par = Encoding.UTF8.GetString(D, T + 1, D[T]);
                            int Igual = Par.IndexOf('=');
                            if (Igual > 0) { Txt[Par.Substring(0, Igual)] = Par.Substring(Igual + 1); } else { Txt[Par] = ""; }
                        }
                        Textos[Nombre] = Txt;
                        break;
                    case TipoA:
                        if (Long == 4) { Direcciones[Nombre] = new System.Net.IPAddress(new[] { D[Datos], D[Datos + 1], D[Datos + 2], D[Datos + 3] }).ToString(); }
                        break;
                }
            }
            foreach (string Instancia in Instancias)
            {
                string Objetivo;
                string Dir = Destinos.TryGetValue(Instancia, out Objetivo) && Direcciones.ContainsKey(Objetivo) ? Direcciones[Objetivo] : DirOrigen;
                var H = new Host { DisplayName = Instancia.Substring(0, Instancia.IndexOf('.')), IPAddress = Dir };
                var Srv = new Servicio();
                Srv.Propiedades.Add(Textos.ContainsKey(Instancia) ? Textos[Instancia] : new Dictionary<string, string>());
                H.Servicios[Protocolo] = Srv;
                Hosts[Dir + "|" + Instancia] = H;
            }
        }
    }
}

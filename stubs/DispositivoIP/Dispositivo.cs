// Stand-in del equipo de audio IP (altavoz, consola...), que es hardware. Contesta en 127.0.0.1 lo que mandan los
// drivers de ZALREBEX: las tramas UDP "NNNN;servicio;comando;parámetros" (puerto 12010) y las del buscador UDPFinder,
// el login y las llamadas JSON-RPC por HTTP (/cgi-bin/luci/rpc/auth y /egi) y la consulta mDNS del servicio
// _netsound._tcp.local. Guarda el estado que cambian las órdenes (salidas, eventos, volúmenes, hora, red) y contesta desde él.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace DispositivoIP
{
    public class Dispositivo : IDisposable
    {
        #region Estado
        public string NúmeroSerie { get; set; } = "30001A2B";
        public string Nombre { get; set; } = "Altavoz-Prueba";
        public string Modelo { get; set; } = "1601";
        public string Modo { get; set; } = "client";
        public string Versión { get; set; } = "1.8.2";
        public string DirIP { get; set; } = "127.0.0.1";
        public string Máscara { get; set; } = "255.0.0.0";
        public string Gateway { get; set; } = "127.0.0.1";
        public string Dns { get; set; } = "";
        public string Protocolo { get; set; } = "dhcp";
        public string Mac { get; set; } = "00:11:22:33:44:55";
        public string Zona { get; set; } = "ON";
        public string UrlManual { get; set; } = "https://127.0.0.1/manual";
        public string ZonasPaging { get; set; } = "";
        /// <summary>Filtros que da al buscador UDPFinder</summary>
        public string Filtros { get; set; } = "";
        public bool WebPlayer { get; private set; }
        /// <summary>Equipo que no contesta a las tramas UDP</summary>
        public bool Mudo { get; set; }
        public int Reinicios { get; private set; }
        public TimeSpan ZonaHoraria { get; set; } = TimeSpan.FromHours(1);
        private TimeSpan DesfaseHora = TimeSpan.Zero;

        public int PuertoUdp { get; set; } = 12010;
        public int PuertoHttp { get; set; } = 80;
        public int PuertoMdns { get; set; } = 15353;

        /// <summary>Órdenes recibidas, "servicio;comando;parámetros"</summary>
        public ConcurrentQueue<string> Órdenes { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> Eventos { get; } = new ConcurrentQueue<string>();
        public ConcurrentDictionary<string, string> Salidas { get; } = new ConcurrentDictionary<string, string>();
        public ConcurrentDictionary<string, string> Entradas { get; } = new ConcurrentDictionary<string, string>();
        public ConcurrentDictionary<string, int> Volúmenes { get; } = new ConcurrentDictionary<string, int>(new Dictionary<string, int> { { "Gen", 50 }, { "player", 40 } });
        private readonly ConcurrentDictionary<string, bool> Sesiones = new ConcurrentDictionary<string, bool>();
        #endregion

        private UdpClient Udp, Mdns;
        private HttpListener Http;

        /// <summary>
        /// La clave del usuario admin sale del número de serie, como en el equipo real
        /// </summary>
        public string PasswordAdmin
        {
            get
            {
                int n = int.Parse(NúmeroSerie.Substring(NúmeroSerie.Length - 4), NumberStyles.HexNumber);
                return "admin" + (1000 + n % 1000 + 100 + n % 100 + 10 + n % 10);
            }
        }

        public void Arranca()
        {
            Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, PuertoUdp));
            // Listens for mDNS only by unicast, on loopback and PuertoMdns (15353 by default). It
            // never joins the multicast group on port 5353 that mDNS uses, so a client must send
            // its query straight to this port.
            Mdns = new UdpClient(new IPEndPoint(IPAddress.Loopback, PuertoMdns));
            Http = new HttpListener();
            Http.Prefixes.Add("http://127.0.0.1:" + PuertoHttp + "/");
            Http.Start();
            Task.Run(() => EscuchaUdpAsync(Udp, Trama =>
            {
                string[] P = Encoding.UTF8.GetString(Trama).Split(';');
                string R = P.Length >= 3 && !Mudo ? Ejecuta(P[1], P[2], P.Skip(3).ToArray()) : null;
                return R == null ? null : Encoding.UTF8.GetBytes(P[0] + ";" + R);
            }));
            Task.Run(() => EscuchaUdpAsync(Mdns, RespuestaMdns));
            Task.Run(EscuchaHttpAsync);
        }

        /// <summary>
        /// Invalida las sesiones JSON-RPC abiertas: la siguiente llamada recibe 403
        /// </summary>
        public void CaducaSesiones() => Sesiones.Clear();

        public void Dispose()
        {
            Udp?.Close();
            Mdns?.Close();
            Http?.Close();
        }

        #region Órdenes
        public string Ejecuta(string Servicio, string Comando, string[] Par)
        {
            Órdenes.Enqueue(Servicio + ";" + Comando + ";" + string.Join(";", Par));
            string P0 = Par.Length > 0 ? Par[0] : "";
            switch (Servicio + ";" + Comando)
            {
                case "general;status":
                    return $"serialnumber:{NúmeroSerie};model:{Modelo};mode:{Modo};name:{Nombre};version:{Versión};amplifier:OK;zone:{Zona};supervisor:Initialized:0;mixer:Initialized:0;";
                case "general;output":
                    if (P0.StartsWith("EVENT_")) { Eventos.Enqueue(P0); }
                    // La zona es un solo estado: el que da 'status', cambia 'zone_on' y lee 'input'
                    else if (P0 == "ZONE") { Zona = Par.Length > 1 ? Par[1] : "ON"; }
                    else { Salidas[P0] = Par.Length > 1 ? Par[1] : "ON"; }
                    return "OK";
                case "mixer;zone_on":
                    Zona = P0;
                    return "OK";
                case "mixer;volume":
                    Volúmenes[P0] = int.Parse(Par[1]);
                    return "OK";
                case "general;input":
                    return P0 == "ZONE" ? Zona : Entradas.TryGetValue(P0, out string E) ? E : "OFF";
                case "general;get_all_inputs":
                    return string.Concat(Entradas.Select(e => e.Key + "=" + e.Value + ";"));
                case "general;get_all_volumes":
                    return string.Concat(Volúmenes.Select(v => (v.Key == "Gen" ? "GEN" : v.Key.ToUpper()) + "VOL=" + v.Value + ";"));
                case "general;reboot":
                    Reinicios++;
                    return "restarting...";
                case "general;webplayer_start":
                    if (WebPlayer) { return "webplayer already started"; }
                    WebPlayer = true;
                    return "webplayer started";
                case "general;get_manual":
                    return UrlManual;
                case "general;get_paging_zones":
                case "general;read_paging_zones":
                case "general;find_remote_zones":
                    return ZonasPaging;
                case "general;get_set_date":
                    return Fecha(P0);
                case "finder;query_all":
                    return DatosRed();
                case "finder;query":
                    return P0 == NúmeroSerie ? DatosRed() : null;
                case "finder;set_net":
                    if (P0 != NúmeroSerie) { return null; }
                    // Con DHCP se queda con los datos de red que tiene: aquí no hay servidor DHCP que le dé otros
                    foreach (string Dato in Par.Skip(1).Where(d => d.StartsWith("proto=") || !Par.Contains("proto=dhcp")))
                    {
                        string[] KV = Dato.Split(new[] { '=' }, 2);
                        switch (KV[0])
                        {
                            case "proto": Protocolo = KV[1]; break;
                            case "ip": DirIP = KV[1]; break;
                            case "mask": Máscara = KV[1]; break;
                            case "gateway": Gateway = KV[1]; break;
                            case "dns": Dns = KV[1]; break;
                        }
                    }
                    return DatosRed();
                default:
                    return "OK";
            }
        }

        private string DatosRed()
        {
            return $"serialnumber={NúmeroSerie};name={Nombre};model={Modelo};mode={Modo};version={Versión};ip={DirIP};mac={Mac};mask={Máscara};gateway={Gateway};dns={Dns};proto={Protocolo};filters={Filtros}";
        }

        /// <summary>
        /// Como 'date': "-R -u" da la hora UTC, "-R" la local con su desfase, "-s 'a-m-d h:m:s'" pone la hora local
        /// </summary>
        private string Fecha(string Parámetros)
        {
            if (Parámetros.StartsWith("-s "))
            {
                DateTime Local = DateTime.ParseExact(Parámetros.Substring(3).Trim('\''), "yyyy-M-d H:m:s", CultureInfo.InvariantCulture);
                DesfaseHora = Local - ZonaHoraria - DateTime.UtcNow;
            }
            TimeSpan Zona = Parámetros.Contains("-u") ? TimeSpan.Zero : ZonaHoraria;
            DateTime Hora = DateTime.UtcNow + DesfaseHora + Zona;
            return Hora.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + (Zona < TimeSpan.Zero ? "-" : "+") + Zona.ToString("hhmm");
        }
        #endregion

        #region Red
        private async Task EscuchaUdpAsync(UdpClient Cliente, Func<byte[], byte[]> Contesta)
        {
            while (true)
            {
                try
                {
                    UdpReceiveResult R = await Cliente.ReceiveAsync();
                    byte[] Respuesta = Contesta(R.Buffer);
                    if (Respuesta != null) { await Cliente.SendAsync(Respuesta, Respuesta.Length, R.RemoteEndPoint); }
                }
                catch (ObjectDisposedException) { return; }
                catch (Exception) { if (Cliente.Client == null) { return; } }
            }
        }

        private async Task EscuchaHttpAsync()
        {
            while (Http.IsListening)
            {
                HttpListenerContext Ctx;
                try { Ctx = await Http.GetContextAsync(); }
                catch (Exception) { return; }
                // Cada petición aparte: una que se queda a medias no para a las demás
                _ = Task.Run(() => AtiendeHttp(Ctx));
            }
        }

        private void AtiendeHttp(HttpListenerContext Ctx)
        {
            // Una conexión por petición, como uhttpd con CGI: el cliente no reutiliza una conexión que se está cerrando
            Ctx.Response.KeepAlive = false;
            try
            {
                JObject Peticion = JObject.Parse(new StreamReader(Ctx.Request.InputStream).ReadToEnd());
                string Método = (string)Peticion["method"];
                string[] Par = Peticion["params"]?.Type == JTokenType.Array ? Peticion["params"].Select(t => (string)t).ToArray() : new string[0];
                object Resultado;
                if (Ctx.Request.Url.AbsolutePath.EndsWith("/auth"))
                {
                    Resultado = null;
                    if (Método == "login" && Par.Length == 2 && Par[0] == "admin" && Par[1] == PasswordAdmin)
                    {
                        string Clave = Guid.NewGuid().ToString("N");
                        Sesiones[Clave] = true;
                        Resultado = Clave;
                    }
                }
                else if (!Sesiones.ContainsKey(Ctx.Request.QueryString["auth"] ?? ""))
                {
                    Ctx.Response.StatusCode = 403;
                    Ctx.Response.Close();
                    return;
                }
                else if (Método == "ipc_command")
                {
                    string[] Partes = Par[0].Split('-');
                    Resultado = Ejecuta(Partes[0], Partes[1], Partes.Skip(2).ToArray());
                }
                else
                {
                    Resultado = Ejecuta("general", Método, Par);
                }
                byte[] Datos = Encoding.UTF8.GetBytes(new JObject { ["id"] = Peticion["id"], ["jsonrpc"] = "2.0", ["result"] = Resultado == null ? null : JToken.FromObject(Resultado) }.ToString());
                Ctx.Response.ContentType = "application/json";
                Ctx.Response.OutputStream.Write(Datos, 0, Datos.Length);
            }
            catch (Exception) { Ctx.Response.StatusCode = 500; }
            try { Ctx.Response.Close(); } catch (Exception) { }
        }

        /// <summary>
        /// Contesta a la pregunta PTR por _netsound._tcp.local con los registros PTR, SRV, TXT y A del equipo
        /// </summary>
        private byte[] RespuestaMdns(byte[] Q)
        {
            int Pos = 12;
            var Etiquetas = new List<string>();
            while (Pos < Q.Length && Q[Pos] != 0) { Etiquetas.Add(Encoding.UTF8.GetString(Q, Pos + 1, Q[Pos])); Pos += Q[Pos] + 1; }
            string Servicio = string.Join(".", Etiquetas);
            // Only the first question's name is read, and neither the question count nor the
            // question type is checked. Any query naming _netsound._tcp.local gets all four
            // records, whereas an mDNS responder answers according to the type that was asked.
            if (!string.Equals(Servicio, "_netsound._tcp.local", StringComparison.OrdinalIgnoreCase)) { return null; }
            string Instancia = NúmeroSerie + "." + Servicio, Host = NúmeroSerie + ".local";
            var B = new List<byte> { Q[0], Q[1], 0x84, 0, 0, 0, 0, 4, 0, 0, 0, 0 };
            Registro(B, Servicio, 12, NombreDns(Instancia));
            Registro(B, Instancia, 33, new byte[] { 0, 0, 0, 0, 0, 80 }.Concat(NombreDns(Host)).ToArray());
            Registro(B, Instancia, 16, Cadenas(new[] { "Version=" + Versión, "sn=" + NúmeroSerie, "model=" + Modelo, "mode=" + Modo, "name=" + Nombre }).ToArray());
            Registro(B, Host, 1, IPAddress.Parse(DirIP).GetAddressBytes());
            return B.ToArray();
        }

        // Cada texto precedido de su longitud: etiquetas de un nombre DNS y cadenas de un registro TXT
        private static List<byte> Cadenas(IEnumerable<string> Textos)
        {
            var B = new List<byte>();
            foreach (string T in Textos)
            {
                byte[] Bytes = Encoding.UTF8.GetBytes(T);
                B.Add((byte)Bytes.Length);
                B.AddRange(Bytes);
            }
            return B;
        }

        private static byte[] NombreDns(string Texto)
        {
            List<byte> B = Cadenas(Texto.Split('.'));
            B.Add(0);
            return B.ToArray();
        }

        private static void Registro(List<byte> B, string NombreRegistro, int Tipo, byte[] Datos)
        {
            B.AddRange(NombreDns(NombreRegistro));
            B.AddRange(new byte[] { 0, (byte)Tipo, 0, 1, 0, 0, 0, 120, (byte)(Datos.Length >> 8), (byte)Datos.Length });
            B.AddRange(Datos);
        }
        #endregion

        /// <summary>
        /// Arranca el equipo solo: DispositivoIP [número de serie] [puerto HTTP]
        /// </summary>
        public static void Main(string[] args)
        {
            using (var D = new Dispositivo())
            {
                if (args.Length > 0) { D.NúmeroSerie = args[0]; }
                if (args.Length > 1) { D.PuertoHttp = int.Parse(args[1]); }
                D.Arranca();
                Console.WriteLine($"Equipo {D.NúmeroSerie} en 127.0.0.1 (UDP {D.PuertoUdp}, HTTP {D.PuertoHttp}, mDNS {D.PuertoMdns}). Intro para terminar.");
                Console.ReadLine();
            }
        }
    }
}

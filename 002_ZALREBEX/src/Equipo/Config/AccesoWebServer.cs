using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using HtmlAgilityPack;

namespace ZALREBEX.Equipo.Config
{
    /// <summary>
    /// Clase para el acceso al Web Server del servicio de configuración de los equipos.
    /// </summary>
    public static class AccesoWebServer
    {
        /// <summary>
        /// Se conecta a la dirección IP indicada y lee la página de configuración. Habrá que analizar posteriormente el HTML recibido
        /// </summary>
        /// <param name="DirIP">La dirección IP del equipo.</param>
        /// <param name="PathPagina">La página que hay que leer</param>
        /// <returns>El string obtenido o un string vacío si ha habido alguna excepción.</returns>
        public static async Task<string> LeePaginaWebAsync(string DirIP, string PathPagina)
        {
            // Stays empty when the page does not carry the load-configuration marker or when any
            // step throws, so an empty result covers both "not a device" and "failed".
            String HtmlString = "";

            using (HttpClient Cli = new HttpClient())
            {
                try
                {
                    Cli.BaseAddress = new Uri("Http://" + DirIP);

                    HttpResponseMessage response = await Cli.GetAsync("http://" + DirIP);
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();

                    // Only a page containing this marker is treated as a device; any other answer
                    // returns the empty string without a login attempt.
                    if (responseBody.Contains("EGI - Load Configuration Interface"))
                    {
                        // Estamos en un programa del equipo
                        response = await Cli.GetAsync(@"/cgi-bin/luci");

                        // A 403 on the configuration root means no session yet; any other status
                        // skips the login and goes straight to the requested page.
                        if (response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            // Es necesario hacer la autenticación.

                            var Parametros = new List<KeyValuePair<string, string>>();
                            Parametros.Add(new KeyValuePair<string, string>("luci_username", "root"));
                            Parametros.Add(new KeyValuePair<string, string>("luci_password", SEC2.P2b()));

                            using (var Content = new FormUrlEncodedContent(Parametros))
                            {
                                // The login POST shares this client, so any session cookie it sets
                                // is sent on the following GET of PathPagina.
                                response = await Cli.PostAsync("/cgi-bin/luci/", Content);
                            }

                            response.EnsureSuccessStatusCode();
                        }

                        // Estamos autenticados y listos para tomar los datos de la página de configuración
                        response = await Cli.GetAsync(PathPagina);
                        response.EnsureSuccessStatusCode();

                        HtmlString = await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception e)
                {
                    // Every failure, including a non-success status, ends here and is only logged;
                    // the caller sees just the empty string.
                    Log.Logger.Log(Log.NivelesLog.Error, "LeePaginaWebAsync()->" + e.Message);
                }
            }

            return HtmlString;
        }

        /// <summary>
        /// Extrae la cadena del número de serie del string recibido mediante Http.
        /// Si no encuentra el número de serie devuelve string vacío.
        /// </summary>
        public static String ExtraeNumeroSerie(string HtmlString)
        {
            // A missing node makes SelectSingleNode return null, and the resulting exception is
            // logged and leaves this empty.
            String NumSerie = "";

            using (HttpClient Cli = new HttpClient())
            {
                try
                {
                    HtmlAgilityPack.HtmlDocument HtmlDoc = new HtmlAgilityPack.HtmlDocument();

                    HtmlDoc.LoadHtml(HtmlString);

                    // Corresponde a la línea 
                    //  <div class="cbi-value-field" id="cbi-system-system-serialnumber"><div class="">000123456789</div></div>
                    NumSerie = HtmlDoc.DocumentNode.SelectSingleNode(@"//*[@id='cbi-system-system-serialnumber']/div").InnerText.Replace("\n", "").Replace("\t", "").Replace(" ", "");
                }
                catch (Exception e)
                {
                    Log.Logger.Log(Log.NivelesLog.Error, "ExtraeNumeroSerieAsync()->" + e.Message);
                }
            }

            return NumSerie;
        }

        public static String ExtraeVersionFirmware(string HtmlString)
        {
            String SpiritVersion = "";

            using (HttpClient Cli = new HttpClient())
            {
                try
                {
                    HtmlAgilityPack.HtmlDocument HtmlDoc = new HtmlAgilityPack.HtmlDocument();

                    HtmlDoc.LoadHtml(HtmlString);

                    // Corresponde a la línea 
                    //  <div class="cbi-value-field" id="cbi-system-system-_version"><div class="">S22.03.07.02</div></div>
                    SpiritVersion = HtmlDoc.DocumentNode.SelectSingleNode(@"//*[@id='cbi-system-system-_version']/div").InnerText.Replace("\n", "").Replace("\t", "").Replace(" ", "");

                    // Eliminamos el primer carácter
                    int Indice = SpiritVersion.IndexOf("S");
                    // Without an "S", IndexOf gives -1 and Substring(0) keeps the whole text.
                    SpiritVersion = SpiritVersion.Substring(Indice + 1);
                }
                catch (Exception e)
                {
                    // Reset so that a failure after the node was read still returns empty, never a
                    // half-processed version.
                    SpiritVersion = "";
                    Log.Logger.Log(Log.NivelesLog.Error, "ExtraeNumeroSerieAsync()->" + e.Message);
                }
            }

            return SpiritVersion;
        }
    }
}

using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Net;

namespace ZALREBEX.Equipo.Drivers
{
    // Utilidades referentes a IP
    public static class UtilidadesIP
    {
        // https://www.codeproject.com/Tips/175164/Getting-MAC-Address-from-IP-Address
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP", ExactSpelling = true)]
        public static extern int SendARP(int DestIP, int SrcIP, [Out] byte[] pMacAddr, ref int PhyAddrLen);

        /// <summary>
        /// Always returns a string: six bytes as hyphen-separated hex pairs, or "ERROR: " plus the
        /// exception message if parsing fails.
        /// </summary>
        public static string MacAddress(string DirIP)
        {
            try
            {
                // Obtengo la MAC con un arp
                IPAddress destIp = IPAddress.Parse(DirIP);

                // Six bytes is an Ethernet hardware address; the length is passed by ref so
                // SendARP can report how many bytes it wrote.
                const int MAC_LENGTH = 6;
                byte[] macAddr = new byte[MAC_LENGTH];
                int macAddrLen = macAddr.Length;

                // esta función devuelve la 0 en caso de éxito
                SendARP((int)destIp.Address, 0, macAddr, ref macAddrLen);

                // SendARP's result code is ignored, so a failed lookup returns
                // "00-00-00-00-00-00".
                return BitConverter.ToString(macAddr, 0, 6);
            }
            catch (Exception errorXD)
            {
                return "ERROR: " + errorXD.Message;
            }
        }

        // Hago un ping para obtener pérdidas de paquete y latencia para mostrar en el formulario
        public static PingReply RespuestaAPing(string Destino)
        {
            Ping pingSender = new Ping();

            PingReply RespuestaPing = null;

            try
            {
                // The timeout is in milliseconds; a timed-out ping still returns a reply with a
                // non-success status.
                RespuestaPing = pingSender.Send(Destino, 1000); // tiempo de espera una respuesta: 1seg
            }
            catch (PingException)
            {
            }
            finally
            {
                // ya terminé, dejo de hacer ping
                if (pingSender != null) pingSender.Dispose();
            }

            // Null only when Send threw PingException; other exceptions propagate to the caller.
            return RespuestaPing;
        }
    }
}

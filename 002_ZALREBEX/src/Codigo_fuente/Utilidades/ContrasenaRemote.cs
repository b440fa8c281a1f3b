/*
 * Derives a four-digit string from a device name and a dotted IPv4 address. The name's ASCII byte
 * sum, where non-ASCII characters count as '?', is added to four differently weighted sums of the
 * address octets. CovertToOneNumber then reduces each sum to a single digit, and the four digits
 * are concatenated in order.
 */
using System;

namespace ZALREBEX.Codigo_fuente.Utilidades
{
    static class ContrasenaRemote
    {
        public static string PassDevice(string deviceName, string deviceIP)
        {
            // Needs at least four dot-separated integers, or the indexing below throws; any parts
            // after the fourth are ignored.
            string[] parseados = deviceIP.Split('.');
            var ipAdress = new System.Collections.Generic.List<int>();
            foreach (var tmp in parseados)
                ipAdress.Add(int.Parse(tmp, System.Globalization.CultureInfo.CurrentCulture));

            int sumDeviceName = 0;
            foreach (var value in System.Text.Encoding.ASCII.GetBytes(deviceName))
                sumDeviceName += value;

            int p1 = CovertToOneNumber(ipAdress[0] + ipAdress[1] + ipAdress[2] + ipAdress[3] + sumDeviceName);
            int p2 = CovertToOneNumber(((ipAdress[0] + ipAdress[1]) * 2) + ipAdress[2] + ipAdress[3] + sumDeviceName);
            int p3 = CovertToOneNumber(ipAdress[0] + ((ipAdress[1] + ipAdress[2]) * 2) + ipAdress[3] + sumDeviceName);
            int p4 = CovertToOneNumber((ipAdress[0] * 2) + ipAdress[1] + ipAdress[2] + (ipAdress[3] * 2) + sumDeviceName);

            return p1.ToString(System.Globalization.CultureInfo.CurrentCulture) + p2.ToString(System.Globalization.CultureInfo.CurrentCulture) + p3.ToString(System.Globalization.CultureInfo.CurrentCulture) + p4.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        private static int CovertToOneNumber(int number)
        {
            // For example, 502 gives a rounded root of 22, plus 71, plus 5, which is 98; digit
            // sums then give 17 and finally 8, since the loop runs until one digit remains.
            number = (int)Math.Round(Math.Sqrt(number), 0) + (number / 7) + (number % 7);

            while(number > 9)
            {
                number = AllDigitSum(number);
            }
            return number;
        }

        private static int AllDigitSum(int n) => n == 0 ? 0 : n % 10 + AllDigitSum(n / 10);
    }
}

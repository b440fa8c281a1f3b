using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ZALREBEX.Licencia
{
    /// <summary>
    /// Clave estable de este ordenador, que el usuario envía para pedir su licencia.
    /// Sale del identificador de la instalación del sistema (MachineGuid en Windows, /etc/machine-id
    /// en Linux), resumido con SHA-256 y escrito en BASE36.
    /// </summary>
    public static class HardwareInfo
    {
        public static string ClaveOrdenador()
        {
            byte[] Resumen;
            using (SHA256 Sha = SHA256.Create())
            {
                Resumen = Sha.ComputeHash(Encoding.UTF8.GetBytes(IdentificadorMaquina()));
            }
            return BASE36.Encode(BitConverter.ToUInt64(Resumen, 0));
        }

        private static string IdentificadorMaquina()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (RegistryKey Clave = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    object Guid = Clave?.GetValue("MachineGuid");
                    if (Guid != null) return Guid.ToString();
                }
            }
            foreach (string Fichero in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(Fichero)) return File.ReadAllText(Fichero).Trim();
            }
            return Environment.MachineName;
        }
    }
}

/*
 * Holds licence data and runs a timed demo mode when no valid licence is found. A licence is text
 * with four fields separated by '|' (application, name, equipment count, client count).
 * GeneraLicencia encrypts that text to a file, and InterpretaLicencia parses it back after
 * HelperLicencias decrypts it. If the licence is missing or names another application, the
 * two-argument constructor starts a one-second DispatcherTimer whose ticks raise SegundoPasado,
 * MinutoPasado and finally DemoExpirada. MinutosModoDemo is static, so a value set by one instance
 * is seen by all of them.
 */
using ZALREBEX.Definiciones;
using ZALREBEX.Log;
using System;

namespace ZALREBEX.Licencia
{
    public class Licencia
    {
        public const int NumEquiposDemoPro = 30;
        public const int NumClientesDemoPro = 3;

        public const int TiempoDemoPro = 15;

        public string Nombre { get; set; } = "Demo";
        public string Aplicación { get; set; } = "ZALREBEX_Lite";
        public int NumeroEquipos { get; set; } = 40;
        public int NumeroClientes { get; set; } = -1;
        public bool Valida { get; set; }
        public static int MinutosModoDemo { get; set; } = 15;

        DateTime Inicio;

        public bool TiempoDemoExpirado { get; set; }

        public TimeSpan TiempoEjecucion
        {
            get
            {
                try
                {
                    return DateTime.Now - Inicio;
                }
                catch
                {
                    return TimeSpan.MinValue;
                }
            }
        }
        public TimeSpan TiempoRestante
        {
            get
            {
                try
                {
                    // Example: with MinutosModoDemo at 15 and 600 seconds elapsed, 900 - 600
                    // leaves 300 seconds; past 900 seconds the result goes negative, which the
                    // tick handler treats as expiry.
                    return new TimeSpan(0, MinutosModoDemo, 0) - TiempoEjecucion;
                }
                catch
                {
                    return TimeSpan.MaxValue;
                }
            }
        }
        private System.Windows.Threading.DispatcherTimer TimerTiempoDemo = new System.Windows.Threading.DispatcherTimer();
        public event EventHandler DemoExpirada;
        public event EventHandler SegundoPasado;
        public event EventHandler MinutoPasado;

        public Licencia()
        {
        }

        public Licencia(string NombreFichero, string NombreAppValida)
        {
            Inicio = DateTime.Now;

            string ClaveOrdenador = HardwareInfo.ClaveOrdenador();
            string strLicencia = null;

            if (!string.IsNullOrEmpty(NombreFichero))
            {
                if (System.IO.File.Exists(NombreFichero))
                {
                    strLicencia = HelperLicencias.DecryptTextFromFile(NombreFichero, ClaveOrdenador);
                }
            }

            if (strLicencia != null)
            {
                InterpretaLicencia(strLicencia);
                // A licence that decrypts but names a different application is still invalid and
                // falls into demo mode below.
                Valida = Aplicación == NombreAppValida;
            }
            else
            {
                Valida = false;
            }

            if (!Valida)
            {
                // Only the Pro server demo gets reduced limits; any other application keeps the
                // property defaults of 40 equipment and -1 clients.
                if (NombreAppValida == "ZALREBEX_Pro_Server")
                {
                    NumeroClientes = NumClientesDemoPro;
                    NumeroEquipos = NumEquiposDemoPro;
                    MinutosModoDemo = TiempoDemoPro;
                }
                // The timer raises Tick on the dispatcher of the thread that created this
                // instance, so handlers of all three events run there.
                TimerTiempoDemo.Interval = TimeSpan.FromSeconds(1);
                TimerTiempoDemo.Tick += new EventHandler(TimerTiempoDemo_Tick);
                TimerTiempoDemo.Start();
            }
        }

        int SegundosPasados;

        private void TimerTiempoDemo_Tick(object sender, EventArgs e)
        {
            SegundoPasado?.Invoke(this, EventArgs.Empty);
            SegundosPasados++;
            // MinutoPasado fires on every 60th tick, counted from ticks rather than read from the
            // clock.
            if (SegundosPasados == 60)
            {
                SegundosPasados = 0;
                MinutoPasado?.Invoke(this, EventArgs.Empty);
            }
            if (TiempoRestante < TimeSpan.Zero)
            {
                // Stopping the timer first means DemoExpirada fires only once.
                TimerTiempoDemo.Stop();
                TiempoDemoExpirado = true;
                DemoExpirada?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads a licence with a key supplied by the caller. It neither sets Inicio nor starts the
        /// demo timer, and Valida stays false when the decrypted text is null or empty.
        /// </summary>
        public Licencia(string NombreFichero, string ClaveOrdenador, string NombreAppValida)
        {
            string strLicencia = null;

            if (!string.IsNullOrEmpty(NombreFichero))
            {
                strLicencia = HelperLicencias.DecryptTextFromFile(NombreFichero, ClaveOrdenador);
            }

            if (!string.IsNullOrEmpty(strLicencia))
            { 
                InterpretaLicencia(strLicencia);
                Valida = Aplicación == NombreAppValida;
            }
        }

        public bool GeneraLicencia(string NombreFichero, string ClaveOrdenador)
        {
            // Example: the default values produce the text "ZALREBEX_Lite|Demo|40|-1".
            return HelperLicencias.EncryptTextToFile(string.Format("{0}|{1}|{2}|{3}", Aplicación, Nombre, NumeroEquipos, NumeroClientes), NombreFichero, ClaveOrdenador);
        }
        private void InterpretaLicencia(string strLicencia)
        {
            // Fields missing from the end keep their current values, and a non-numeric count makes
            // int.Parse throw FormatException.
            string[] Parámetros = strLicencia.Split('|');
            if (Parámetros.Length > 0)
                Aplicación = Parámetros[0];
            if (Parámetros.Length > 1)
                Nombre = Parámetros[1];
            if (Parámetros.Length > 2)
                NumeroEquipos = int.Parse(Parámetros[2]);
            if (Parámetros.Length > 3)
                NumeroClientes = int.Parse(Parámetros[3]);
        }
    }
}

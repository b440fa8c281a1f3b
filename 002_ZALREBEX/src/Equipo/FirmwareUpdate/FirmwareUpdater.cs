/*
 * Runs an update package on a device over SSH. ActualizaAsync waits on a shared semaphore,
 * connects, and hands control to EjecutaProcesoAsync. That method walks the package's command
 * lines, keeps a stack of conditional blocks, and substitutes %Name% placeholders with the user's
 * option and parameter values before each command runs in EjecutaComandoAsync. Setting Paquete
 * resets those values to the package defaults, so it must come before the user edits them. Status
 * and progress go out through PropertyChanged, log lines through OnLog, failures through OnError
 * and the end through OnTerminado; Dispose cancels a run and silences OnTerminado.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo.SSH_SCP;
using ZALREBEX.Log;

namespace ZALREBEX.Equipo.FirmwareUpdate
{
    /// <summary>
    /// Aplica un paquete de actualización a un equipo: ejecuta su proceso (PaqueteActualización.Comandos)
    /// por SSH, con los valores de opciones y parámetros que ha elegido el usuario.
    /// </summary>
    public class FirmwareUpdater : INotifyPropertyChanged, IDisposable
    {
        #region Eventos
        public event PropertyChangedEventHandler PropertyChanged;
        public event OnErrorEventHandler OnError;
        public event OnLogEventHandler OnLog;
        public event EventHandler OnTerminado;
        /// <summary>
        /// Raised by VERIFICARVERSION without pausing the run; the result comes back through
        /// VersiónVerificada.
        /// </summary>
        public event EventHandler OnVerificarVersion;
        #endregion

        #region Propiedades
        PaqueteActualización mPaquete;
        /// <summary>
        /// Al asignar el paquete, las opciones y parámetros toman sus valores por defecto.
        /// </summary>
        public PaqueteActualización Paquete
        {
            get => mPaquete;
            set
            {
                // New dictionaries replace the old ones, so values chosen for a previous package
                // are dropped; a null package leaves both empty.
                mPaquete = value;
                ValoresOpcionesBool = new Dictionary<string, bool>();
                ValoresParametrosInt = new Dictionary<string, int>();
                if (mPaquete != null)
                {
                    // Keyed by name, the same names the process lines use in conditions and %Name%
                    // placeholders.
                    foreach (OpcionBool O in mPaquete.OpcionesBool.Values) ValoresOpcionesBool[O.Nombre] = O.ValorPorDefecto;
                    foreach (ParametroInt P in mPaquete.ParametrosInt.Values) ValoresParametrosInt[P.Nombre] = P.ValorInicial;
                }
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(PaqueteValido));
                NotifyPropertyChanged(nameof(Aplicable));
            }
        }

        DatosBasicosEquipo mDatosEquipo;
        public DatosBasicosEquipo DatosEquipo
        {
            get => mDatosEquipo;
            set
            {
                mDatosEquipo = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(Aplicable));
            }
        }

        /// <summary>
        /// Conecta con el equipo por su IP; si no, por su nombre.
        /// </summary>
        public bool AccederPorIP { get; set; }

        bool mUsuarioQuiereAplicar;
        public bool UsuarioQuiereAplicar
        {
            get => mUsuarioQuiereAplicar;
            set { mUsuarioQuiereAplicar = value; NotifyPropertyChanged(); }
        }

        public bool PaqueteValido => Paquete != null && Paquete.Correcto;

        /// <summary>
        /// El paquete es válido para el modelo, número de serie y versión del equipo.
        /// </summary>
        public bool Aplicable
        {
            get
            {
                if (!PaqueteValido || DatosEquipo == null) return false;
                // A null list means no restriction; the model id is compared in its string form.
                if (Paquete.ModelosAplicables != null && !Paquete.ModelosAplicables.Contains(DefModelos.IdModeloToString(DatosEquipo.Modelo))) return false;
                if (Paquete.NumerosSerieAplicalbles != null && !Paquete.NumerosSerieAplicalbles.Contains(DatosEquipo.NúmeroSerie)) return false;
                // Versions matter only when a bound exists. With only a minimum set, a device with
                // no known version or one below it is rejected, and equality with either bound
                // passes.
                if (Paquete.VersionMinima == null && Paquete.VersionMaxima == null) return true;
                if (DatosEquipo.VersiónFirmware == null) return false;
                if (Paquete.VersionMinima != null && DatosEquipo.VersiónFirmware < Paquete.VersionMinima) return false;
                if (Paquete.VersionMaxima != null && DatosEquipo.VersiónFirmware > Paquete.VersionMaxima) return false;
                return true;
            }
        }

        bool mErrorDetectado;
        public bool ErrorDetectado
        {
            get => mErrorDetectado;
            private set { mErrorDetectado = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Edited by the user between setting Paquete and ActualizaAsync; a condition naming a key
        /// missing here throws KeyNotFoundException, which ends the run as an error.
        /// </summary>
        public Dictionary<string, bool> ValoresOpcionesBool { get; private set; } = new Dictionary<string, bool>();
        public Dictionary<string, int> ValoresParametrosInt { get; private set; } = new Dictionary<string, int>();

        string mEstado = "";
        /// <summary>
        /// Texto del paso en curso (mensajes MUESTRA del proceso) o del resultado.
        /// </summary>
        public string Estado
        {
            get => mEstado;
            private set { mEstado = value; NotifyPropertyChanged(); }
        }

        double mProgreso;
        /// <summary>
        /// Avance de la barra de progreso, de 0 a 100.
        /// </summary>
        public double Progreso
        {
            get => mProgreso;
            private set { mProgreso = value; NotifyPropertyChanged(); }
        }
        #endregion

        #region Variables
        /// <summary>
        /// Non-null only while ActualizaAsync is connected and running; its finally block clears
        /// it.
        /// </summary>
        ClienteSshScp Cliente;
        /// <summary>
        /// Cancelled only by Dispose; this is how the catch blocks and the final event tell a
        /// closed assistant from an ordinary cancellation of Token.
        /// </summary>
        CancellationTokenSource CanceladorPropio = new CancellationTokenSource();
        /// <summary>
        /// Generation counter for the progress animation: each MUESTRA and each end of
        /// ActualizaAsync bump it, and a running AvanzaProgresoAsync stops once its Id no longer
        /// matches.
        /// </summary>
        int NumMuestra = 0;
        #endregion

        #region Actualización
        /// <summary>
        /// Ejecuta el proceso del paquete en el equipo. El semáforo limita las actualizaciones en paralelo.
        /// Al final, incluso tras un error, lanza OnTerminado, salvo si se ha llamado a Dispose.
        /// </summary>
        public async Task ActualizaAsync(SemaphoreSlim Semaforo, CancellationToken Token)
        {
            ErrorDetectado = false;
            Estado = "En espera";
            Progreso = 0;
            try
            {
                // Either the caller's Token or Dispose cancels both the wait for a slot and the
                // process.
                using (CancellationTokenSource Cancelador = CancellationTokenSource.CreateLinkedTokenSource(Token, CanceladorPropio.Token))
                {
                    // The wait sits outside the inner try, so a cancellation while waiting skips
                    // Release and never hands back a slot that was not taken.
                    await Semaforo.WaitAsync(Cancelador.Token);
                    try
                    {
                        Estado = "Conectando";
                        LanzaOnLog(NivelesLog.Info, "Inicio de la actualización a la versión " + Paquete.Version);
                        Cliente = new ClienteSshScp(AccederPorIP ? DatosEquipo.DirIP : DatosEquipo.Nombre, false);
                        await Cliente.ConectaAsync();
                        // ConectaAsync may return without a connection, so the state is checked
                        // and turned into an error.
                        if (!Cliente.Conectado) throw new Exception("No se ha podido conectar con el equipo");
                        await EjecutaProcesoAsync(Cancelador.Token);
                        Progreso = 100;
                        LanzaOnLog(NivelesLog.Info, "Proceso de actualización ejecutado");
                    }
                    finally
                    {
                        // The slot is freed before the client is closed, on success, error or
                        // cancellation alike.
                        Semaforo.Release();
                        Cliente?.Dispose();
                        Cliente = null;
                    }
                }
            }
            catch (Exception exc) when (!(exc is OperationCanceledException) && !CanceladorPropio.IsCancellationRequested)
            {
                // Only real failures reach here, neither a cancellation nor anything after
                // Dispose, and these are the only ones reported through OnError.
                ErrorDetectado = true;
                Estado = "Error: " + exc.Message;
                LanzaOnLog(NivelesLog.Error, exc.Message);
                OnError?.Invoke(this, exc.Message);
            }
            catch (Exception)
            {
                // Cancellations and anything thrown after Dispose end here; ErrorDetectado is set
                // too, but OnError is not raised.
                ErrorDetectado = true;
                Estado = "Cancelado";
                LanzaOnLog(NivelesLog.Warning, "Actualización cancelada");
            }
            // Stops any progress animation still running from the last MUESTRA.
            NumMuestra++;
            // Tras Dispose (cierre del asistente) ya no se avisa a nadie
            if (!CanceladorPropio.IsCancellationRequested) OnTerminado?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Interpreta las líneas del proceso. SI/SINO miran una opción, SICERO/SINOCERO un parámetro;
        /// FINSI o FINSINO cierran el último bloque abierto. Un bloque dentro de otro que no se ejecuta
        /// tampoco se ejecuta.
        /// </summary>
        internal async Task EjecutaProcesoAsync(CancellationToken Token)
        {
            // Holds one entry per open block, true when its commands run. Example: SI A with A
            // true pushes true; a nested SINO B with B true pushes false, so later lines are
            // skipped until FINSI pops it and A's block is active again.
            Stack<bool> Bloques = new Stack<bool>();
            foreach (LineaComando Linea in Paquete.Comandos)
            {
                Token.ThrowIfCancellationRequested();
                // A line runs only when no open block is false, so a condition inside a skipped
                // block pushes false whatever its value, which keeps each FINSI paired with its
                // block.
                bool Activo = !Bloques.Contains(false);
                // Placeholders are substituted in each parameter first; Texto rejoins them with
                // commas for the commands that take a whole line.
                string[] Parametros = (Linea.Parametros ?? new string[0]).Select(SustituyeValores).ToArray();
                string Texto = string.Join(",", Parametros);
                // Command names are matched regardless of case.
                switch (Linea.Comando.ToUpper())
                {
                    case "SI":
                        Bloques.Push(Activo && ValoresOpcionesBool[Parametros[0]]);
                        break;
                    case "SINO":
                        Bloques.Push(Activo && !ValoresOpcionesBool[Parametros[0]]);
                        break;
                    case "SICERO":
                        Bloques.Push(Activo && ValoresParametrosInt[Parametros[0]] == 0);
                        break;
                    case "SINOCERO":
                        Bloques.Push(Activo && ValoresParametrosInt[Parametros[0]] != 0);
                        break;
                    case "FINSI":
                    case "FINSINO":
                        // FINSI and FINSINO are interchangeable and close whichever block is on
                        // top; either one with no block open stops the run.
                        if (Bloques.Count == 0) throw new Exception("'" + Linea.Comando + "' sin bloque abierto");
                        Bloques.Pop();
                        break;
                    default:
                        if (Activo) await EjecutaComandoAsync(Linea.Comando.ToUpper(), Parametros, Texto, Token);
                        break;
                }
            }
        }

        private async Task EjecutaComandoAsync(string Comando, string[] Parametros, string Texto, CancellationToken Token)
        {
            switch (Comando)
            {
                case "CARGA":
                    LanzaOnLog(NivelesLog.Debug, "Carga de " + Parametros[0] + " en " + Parametros[1]);
                    // Parametros[0] names the file inside the package and Parametros[1] the path
                    // on the device. The source is the in-memory copy or the temporary file,
                    // depending on how the package was unpacked, and the stream is closed after
                    // the upload.
                    Stream Fichero;
                    if (Paquete.DescomprimirEnMemoria)
                    {
                        Fichero = new MemoryStream(Paquete.FicherosEnMemoria[Parametros[0]].ToArray());
                    }
                    else Fichero = File.OpenRead(Paquete.FicherosEnTemporal[Parametros[0]]);
                    using (Fichero)
                    {
                        await Cliente.SubeFicheroAsync(Fichero, Parametros[1]);
                    }
                    break;
                case "EJECUTA":
                    // No se espera su fin (p. ej. un reinicio que corta la conexión): se le da un momento
                    // para arrancar y se ignora su resultado.
                    LanzaOnLog(NivelesLog.Debug, "Ejecuta: " + Texto);
                    // The delay uses the token, but WhenAny never throws, so a cancellation here
                    // is acted on only at the next line's ThrowIfCancellationRequested.
                    await Task.WhenAny(Cliente.EjecutaComandoAsync(Texto), Task.Delay(2000, Token));
                    break;
                case "EJECUTAYESPERA":
                    LanzaOnLog(NivelesLog.Debug, "Ejecuta y espera: " + Texto);
                    // Awaited without the token; a non-zero return code ends the run as an error
                    // that carries the command, the code and its error text.
                    ResultadoComando Resultado = await Cliente.EjecutaComandoAsync(Texto);
                    if (Resultado.CodigoRetorno != 0)
                    {
                        throw new Exception(string.Format("El comando '{0}' ha terminado con el código {1}: {2}", Texto, Resultado.CodigoRetorno, Resultado.Error));
                    }
                    break;
                case "MUESTRA":
                    Estado = Paquete.Mensajes[Parametros[0]].Texto;
                    int Segundos = 0;
                    // The optional second parameter is a duration in seconds; when it is missing
                    // or unparsable it stays 0, and the bar stays at 0.
                    if (Parametros.Length > 1) int.TryParse(Parametros[1], out Segundos);
                    // Taking a new Id stops any earlier animation, and the new one starts without
                    // await so the process goes on at once. With 30 seconds the bar climbs about
                    // 1.7 per half-second tick and reaches 100 after 30 s, unless a later MUESTRA
                    // or the end of the run stops it.
                    int Id = ++NumMuestra;
                    Progreso = 0;
                    if (Segundos > 0) AvanzaProgresoAsync(Id, Segundos);
                    break;
                case "VERIFICARVERSION":
                    LanzaOnLog(NivelesLog.Debug, "Pendiente de verificar la versión");
                    OnVerificarVersion?.Invoke(this, EventArgs.Empty);
                    break;
                default:
                    // Unknown commands are logged and skipped rather than treated as errors.
                    LanzaOnLog(NivelesLog.Warning, "Comando no reconocido: " + Comando);
                    break;
            }
        }

        /// <summary>
        /// Avanza la barra durante los segundos indicados por MUESTRA, hasta el siguiente MUESTRA o el final.
        /// </summary>
        private async Task AvanzaProgresoAsync(int Id, int Segundos)
        {
            DateTime Inicio = DateTime.Now;
            // Progress comes from elapsed time rather than a tick count, so late ticks cause no
            // drift; the check after the delay keeps a stale loop from overwriting a bar that a
            // newer MUESTRA has just reset.
            while (Id == NumMuestra && Progreso < 100)
            {
                await Task.Delay(500);
                if (Id == NumMuestra) Progreso = Math.Min(100, (DateTime.Now - Inicio).TotalSeconds * 100 / Segundos);
            }
        }

        /// <summary>
        /// Cambia %Nombre% por el valor de la opción (1/0) o del parámetro de ese nombre.
        /// </summary>
        internal string SustituyeValores(string Texto)
        {
            // Options are replaced first, as 1 or 0, then parameters. Option Borrar true and
            // parameter Puerto 22 turn "x %Borrar% %Puerto%" into "x 1 22"; placeholders with no
            // matching name are left as written.
            foreach (KeyValuePair<string, bool> O in ValoresOpcionesBool) Texto = Texto.Replace("%" + O.Key + "%", O.Value ? "1" : "0");
            foreach (KeyValuePair<string, int> P in ValoresParametrosInt) Texto = Texto.Replace("%" + P.Key + "%", P.Value.ToString());
            return Texto;
        }

        /// <summary>
        /// Resultado de la verificación de versión pedida por VERIFICARVERSION.
        /// </summary>
        public void VersiónVerificada(bool Correcta)
        {
            // Only updates Estado, the log and ErrorDetectado; neither OnError nor OnTerminado is
            // raised from here.
            if (Correcta)
            {
                Estado = "Versión " + Paquete.Version + " verificada";
                LanzaOnLog(NivelesLog.Info, Estado);
            }
            else
            {
                ErrorDetectado = true;
                Estado = "No se ha verificado la versión " + Paquete.Version;
                LanzaOnLog(NivelesLog.Error, Estado);
            }
        }

        public void Dispose()
        {
            // Cancelling first makes a running ActualizaAsync end through the cancellation branch
            // and skip OnTerminado.
            CanceladorPropio.Cancel();
            Cliente?.Dispose();
        }
        #endregion

        #region Funciones privadas
        /// <summary>
        /// CallerMemberName fills in the name of the calling property.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        private void LanzaOnLog(NivelesLog Nivel, string Mensaje)
        {
            OnLog?.Invoke(this, Nivel, Mensaje);
        }
        #endregion
    }
}

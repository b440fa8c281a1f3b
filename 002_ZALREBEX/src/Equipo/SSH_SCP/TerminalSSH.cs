using System;
using System.Text;
using Renci.SshNet;
using System.IO;
using System.Threading;
using Renci.SshNet.Common;

namespace ZALREBEX.Equipo.SSH_SCP
{
    /// <summary>
    /// Permite crear un terminal SSH
    /// </summary>
    public class TerminalSSH : IDisposable
    {
        public bool Iniciado { get; private set; }

        private readonly Stream StreamExtendedOuput = new PipeStream();

        private readonly Stream StreamOutput = new PipeStream();

        private readonly Stream StreamInput = new PipeStream();

        private readonly StreamWriter outputStreamWriter;


        private SshClient ClienteSSH;
        private Shell shell;

        private Thread TareaRecepción;

        public delegate void DatosRecibidosEventHandler(object sender, string Datos);

        /// <summary>
        /// Evento para cuando se reciban datos del servidor
        /// </summary>
        public event DatosRecibidosEventHandler DatosRecibidos;

        /// <summary>
        /// Constructor para un terminal SSH
        /// </summary>
        /// <param name="ClienteSSH"> Cliente que contiene la configuración necesaria para conectarse a un servidor por SSH</param>
        /// <param name="port">Puerto, por defecto es 22 (no se utiliza)</param>
        public TerminalSSH(SshClient ClienteSSH, int port = 22)
        {
            this.ClienteSSH = ClienteSSH;
            // AutoFlush makes each written line reach the shell input pipe at once, with no
            // explicit Flush call.
            this.outputStreamWriter = new StreamWriter(StreamInput)
            {
                AutoFlush = true
            };
        }
        /// <summary>
        /// Inicia la sesión del terminal SSH.
        /// </summary>
        public void Conectar()
        {
            // An already connected client is reused rather than connected again.
            if (!ClienteSSH.IsConnected)
            {
                ClienteSSH.Connect();
            }
            // Must be true before the reader thread starts, or its loop would exit at once.
            this.Iniciado = true;
            // The reader starts before the shell so output produced as the shell starts is picked
            // up.
            TareaRecepción = new Thread(new ThreadStart(ProcesoLectura));
            TareaRecepción.IsBackground = true;
            TareaRecepción.Start();
            this.shell = ClienteSSH.CreateShell(StreamInput, StreamOutput, StreamExtendedOuput);
            this.shell.Start();
        }

        public void EnviaTexto(string text)
        {
            outputStreamWriter.WriteLine(text);

        }

        private void ProcesoLectura()
        {
            while (this.Iniciado)
            {
                // Bytes pending in the output pipe; zero means nothing to read yet.
                long length = StreamOutput.Length - StreamOutput.Position;


                if (length > 0)
                {
                    byte[] buffer = new byte[length];
                    StreamOutput.Read(buffer, (int)StreamOutput.Position, (int)length);

                    string Datos = Encoding.UTF8.GetString(buffer);

                    if (Datos != string.Empty)
                    {
                        // Raised on the reader thread, not the caller's thread, so handlers must
                        // marshal to a UI thread themselves.
                        this.DatosRecibidos?.Invoke(this, Datos);
                    }
                }
                else
                {
                    // With no pending output the loop polls every 100 ms instead of blocking.
                    Thread.Sleep(100);
                }
            }

        }

        public void Dispose()
        {
            // Clearing the flag ends the reader loop after its current pass.
            this.Iniciado = false;
            if (TareaRecepción != null && TareaRecepción != Thread.CurrentThread)
            {
                // Espera acotada: un manejador de DatosRecibidos que espere al hilo que llama a
                // Dispose no debe bloquearlo para siempre.
                TareaRecepción.Join(1000);
            }
            if (this.shell != null)
            {
                if (this.shell.IsStarted)
                {
                    this.shell.Stop();
                }
                this.shell.Dispose();
            }
            outputStreamWriter.Dispose();
            StreamOutput.Dispose();
            StreamExtendedOuput.Dispose();
        }
    }
}

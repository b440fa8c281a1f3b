/*
 * Tests AudioStreamer sending audio over RTP to a UDP socket on the loopback interface. EscribeWav
 * writes a PCM WAV with a known sample pattern, and Receptor opens a receiving socket on a free
 * port. Each test checks the received packets and the Enviando flag. The tests cover a full send,
 * an early Stop, and sends that fail to start.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GARDEMEX;
using Xunit;

namespace ZALREBEX.Tests
{
    public class GardemexTests
    {
        /// <summary>
        /// Escribe un WAV PCM 16 bits, 44,1 kHz, mono, cuya muestra i vale i * 7.
        /// </summary>
        private static string EscribeWav(int Muestras)
        {
            // Header values: sizes of 36 plus data bytes and of samples times 2, format 1 (PCM), 1
            // channel, 44100 Hz, byte rate 88200, block align 2, and 16 bits.
            string Fichero = Path.Combine(Path.GetTempPath(), "gardemex_" + Path.GetRandomFileName() + ".wav");
            using (var W = new BinaryWriter(File.Create(Fichero)))
            {
                W.Write("RIFF".ToCharArray()); W.Write(36 + Muestras * 2); W.Write("WAVEfmt ".ToCharArray());
                W.Write(16); W.Write((short)1); W.Write((short)1); W.Write(44100); W.Write(44100 * 2); W.Write((short)2); W.Write((short)16);
                W.Write("data".ToCharArray()); W.Write(Muestras * 2);
                // The short cast wraps once i passes 4681; for example, i=5000 gives 35000, stored
                // as -30536.
                for (int i = 0; i < Muestras; i++)
                    W.Write((short)(i * 7));
            }
            return Fichero;
        }

        private static UdpClient Receptor(out int Puerto)
        {
            // Port 0 lets the operating system choose a free port. The 5000 ms timeout makes
            // Receive throw rather than block forever if nothing arrives.
            var Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            Udp.Client.ReceiveTimeout = 5000;
            Puerto = ((IPEndPoint)Udp.Client.LocalEndPoint).Port;
            return Udp;
        }

        [Fact]
        public void EnviaFicheroMulticast_EnviaRtpL16ConPayload11YTermina()
        {
            // A quarter second of audio is 11025 samples.
            string Wav = EscribeWav(44100 / 4);
            using (var Udp = Receptor(out int Puerto))
            {
                var Streamer = new AudioStreamer();
                var Hilo = new Thread(() => Streamer.EnviaFicheroMulticast(Wav, "127.0.0.1", Puerto));
                Hilo.Start();

                IPEndPoint Origen = null;
                byte[] Paquete = Udp.Receive(ref Origen);
                // The RTP version is in the top two bits of byte 0 and the payload type is in the
                // low seven bits of byte 1. The samples start after the 12-byte fixed header, in
                // big-endian order, although the WAV stored them little-endian.
                Assert.Equal(2, Paquete[0] >> 6);          // RTP versión 2
                Assert.Equal(11, Paquete[1] & 0x7F);       // L16 mono 44,1 kHz
                Assert.True(Paquete.Length > 12 + 200);
                for (int i = 0; i < 100; i++)              // muestras big-endian tal cual se escribieron
                    Assert.Equal((short)(i * 7), (short)((Paquete[12 + 2 * i] << 8) | Paquete[13 + 2 * i]));

                // The whole send must end within 10 s and clear Enviando.
                Assert.True(Hilo.Join(10000));
                Assert.False(Streamer.Enviando);
            }
            File.Delete(Wav);
        }

        [Fact]
        public void Stop_NadaMasEmpezar_TerminaElEnvio()
        {
            // The file lasts 8 s, so ending within 3 s of Stop shows Stop cut the send short. The
            // loop waits up to 5 s for sending to begin, so Stop is not called before the send
            // starts.
            string Wav = EscribeWav(44100 * 8);
            using (var Udp = Receptor(out int Puerto))
            {
                var Streamer = new AudioStreamer { IntervaloRefrescoProgreso = 100 };
                var Hilo = new Thread(() => Streamer.EnviaFicheroMulticast(Wav, "127.0.0.1", Puerto));
                Hilo.Start();
                var Reloj = Stopwatch.StartNew();
                while (!Streamer.Enviando && Reloj.ElapsedMilliseconds < 5000)
                    Thread.Sleep(1);

                Streamer.Stop();

                Assert.True(Hilo.Join(3000));              // el fichero dura 8 s
                Assert.False(Streamer.Enviando);
            }
            File.Delete(Wav);
        }

        [Fact]
        public void EnvioQueNoArranca_NoQuedaEnviando()
        {
            using (var Udp = Receptor(out int Puerto))
            {
                var Streamer = new AudioStreamer();
                // With a missing file the call returns on this thread, and Enviando must be false.
                Streamer.EnviaFicheroMulticast(Path.Combine(Path.GetTempPath(), "gardemex_no_existe.wav"), "127.0.0.1", Puerto);
                Assert.False(Streamer.Enviando);

                // Un dispositivo de entrada que no se puede abrir
                Streamer.EnviaEntradaAudio("no-existe", "127.0.0.1:" + Puerto);
                // After EnviaEntradaAudio, the test polls for up to 5 s until Enviando drops.
                var Reloj = Stopwatch.StartNew();
                while (Streamer.Enviando && Reloj.ElapsedMilliseconds < 5000)
                    Thread.Sleep(10);
                Assert.False(Streamer.Enviando);
            }
        }
    }
}

/*
 * Shows and changes the network settings of one device, found by serial number. The constructor
 * fills the fields from its arguments, then asks the device for its current settings through
 * UDPFinder and overwrites the fields with the answer. The Inicializada flag keeps the change
 * handlers from reacting while the window is being built. When the user applies, static fields are
 * checked against an IPv4 pattern and the user confirms. A DatosEquipoUdpFinder is then sent for
 * that serial number, and the window closes with ConfiguraciónCambiada set. Every log line goes
 * out through the OnLog event.
 */
using ZALREBEX.AccesoDatosConfig;
using Microsoft.Win32;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Avisos;
using ZALREBEX.Log;
using ZALREBEX.Properties;
using Newtonsoft.Json.Linq;
using NodaTime;
using Renci.SshNet;
using Microsoft.VisualStudio.Threading;
using System.Management;
using System.Windows.Interop;
using System.Runtime.CompilerServices;

namespace ZALREBEX.Equipo
{
    /// <summary>
    /// Lógica de interacción para VentanaConfigRed.xaml
    /// </summary>
    public partial class VentanaConfigRed : Window
    {
        /// <summary>
        /// Stays false until the constructor has filled the fields, so the text and selection
        /// handlers ignore the values set during construction.
        /// </summary>
        private bool Inicializada;
        private string mNumeroSerie;
        /// <summary>
        /// Set by LeeConfiguracion and read by btnCambiar_Click, so the change goes to the same
        /// serial number that was read.
        /// </summary>
        private string NumSerie;
        /// <summary>
        /// True when the device did not answer or reading threw; the caller can check it after
        /// construction.
        /// </summary>
        public bool ErrorConsulta { get; private set; }
        /// <summary>
        /// Only becomes true after CambiaDatosRedEquipo returns without an exception.
        /// </summary>
        public bool ConfiguraciónCambiada { get; set; }    // indica si se ha cambiado la configuración
        public event Log.OnLogEventHandler OnLog;   // evento salida log

        public VentanaConfigRed(string NumeroSerie, string Alias, string Modelo, string Nombre, string DirIpActual)
        {
            InitializeComponent();
            
            lblAlias.Content = Alias; tbModelo.Text = Modelo;
            tbNombre.Text = Nombre; tbDirIpActual.Text = DirIpActual;
            tbDirIp.Text = DirIpActual; tbDNS.Text = ""; tbGateway.Text = ""; tbMask.Text = "";
            mNumeroSerie = NumeroSerie;
            // Set after the text boxes are filled, so those assignments do not enable btnCambiar,
            // but before SelectedIndex, so the selection change below can.
            Inicializada = true;
            btnCambiar.IsEnabled = false;
            cbModoIP.SelectedIndex = 0;
            LeeConfiguracion(mNumeroSerie);
            HabilitaControles();
        }

        private void HabilitaControles()
        {
            if (Inicializada)
            {
                // Index 0 is dhcp, so the address fields are hidden; Hidden keeps their layout
                // space, so the window does not resize when the mode changes.
                Visibility VisibilidadControles = (cbModoIP.SelectedIndex == 0) ? (System.Windows.Visibility.Hidden) : (System.Windows.Visibility.Visible);
                lblDirIp.Visibility = VisibilidadControles;
                tbDirIp.Visibility = VisibilidadControles;
                lblMascara.Visibility = VisibilidadControles;
                tbMask.Visibility = VisibilidadControles;
                lblGateway.Visibility = VisibilidadControles;
                tbGateway.Visibility = VisibilidadControles;
                lblDNS.Visibility = VisibilidadControles;
                tbDNS.Visibility = VisibilidadControles;
            }
        }


        private bool TextoDirIpVálido(string Texto)
        {
            System.Text.RegularExpressions.Regex ExpRegular = new System.Text.RegularExpressions.Regex(@"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            return ExpRegular.Match(Texto).Success;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            ConfiguraciónCambiada = false;
            Close();
        }

        private void cbModoIP_SelectionChanged(object sender, SelectionChangedEventArgs e)    // Protocolo dhcp o static
        {
            if (Inicializada)
            {
                btnCambiar.IsEnabled = true;
                HabilitaControles();
            }
        }

        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Inicializada)
            {
                btnCambiar.IsEnabled = true;
                ((TextBox)sender).ClearValue(BackgroundProperty);
            }
        }

        private void LeeConfiguracion(string NumeroSerie)
        {
            NumSerie = NumeroSerie;
            try
            {
                // The lookup is synchronous, so the window does not appear until the device
                // answers or the wait runs out.
                UDPFinder UF = new UDPFinder();
                UF.TiempoEsperaQueryAll = DatosConfig.ParámetroInt("UDPFinder_TiempoEsperaQueryAll", -1);
                UF.TimeOutGetNetConfig = DatosConfig.ParámetroInt("UDPFinder_TiempoEsperaQueryAll", -1);
                UF.DirIpEnvío = DatosConfig.ParámetroString("UDPFinder_DirIpEnvío", "");
                // The wait cursor is cleared on the normal path, and the catch below also resets
                // OverrideCursor if ConsultaEquipo throws.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                DatosEquipoUdpFinder DatosEquipo = UF.ConsultaEquipo(NumeroSerie);
                UF.Dispose();
                Mouse.OverrideCursor = null;
                if (DatosEquipo != null)
                {
                    // Any protocol other than "dhcp" is shown as static (index 1).
                    if (DatosEquipo.Protocolo == "dhcp") cbModoIP.SelectedIndex = 0; else cbModoIP.SelectedIndex = 1;
                    tbDirIp.Text = DatosEquipo.DirIP;
                    tbMask.Text = DatosEquipo.MáscaraSubred;
                    tbGateway.Text = DatosEquipo.Gateway;
                    tbDNS.Text = DatosEquipo.DNSServer;
                    tbNombre.Text = DatosEquipo.Nombre;
                    tbDirIpActual.Text = DatosEquipo.DirIP;
                    // The assignments above run with Inicializada already true, so any change
                    // handlers they fire would enable the button. This resets it so that freshly
                    // read settings count as unchanged.
                    btnCambiar.IsEnabled = false;
                }
                else
                {
                    Avisador.AvisaWarning(string.Format(TextosVentanaConfigRed.msgEquipoNoEncontrado, NumeroSerie));
                    LanzaOnLog(Log.NivelesLog.Warning, "No se ha podido localizar por UDPfinder el equipo con nº de serie " + NumeroSerie, "");
                    // The fields keep the values passed to the constructor in this case.
                    ErrorConsulta = true;
                }
            }
            catch (Exception e) { Mouse.OverrideCursor = null; ErrorConsulta = true; LanzaOnLog(NivelesLog.Error, "Excepción inesperada: " + e.Message, "LeeConfiguracion"); }
        }

        private void btnCambiar_Click(object sender, RoutedEventArgs e)
        {
            bool HayError = false;
            // Only static mode is checked; dhcp sends no address fields, so nothing needs
            // validating.
            if (cbModoIP.SelectedIndex == 1)
            {
                if (!TextoDirIpVálido(tbDirIp.Text)) { HayError = true; tbDirIp.Background = new SolidColorBrush(Colors.LightPink); }

                if (!TextoDirIpVálido(tbMask.Text)) { HayError = true; tbMask.Background = new SolidColorBrush(Colors.LightPink); }

                if (!TextoDirIpVálido(tbGateway.Text)) { HayError = true; tbGateway.Background = new SolidColorBrush(Colors.LightPink); }

                // DNS is optional; it is checked only when not empty.
                if ((tbDNS.Text != "") && !TextoDirIpVálido(tbDNS.Text)) { HayError = true; tbDNS.Background = new SolidColorBrush(Colors.LightPink); }
            }

            if (!HayError)
            {
                // If the user declines, nothing is sent and the window stays open with its fields
                // unchanged.
                if (Avisador.PreguntaBool(TextosVentanaConfigRed.msgConfirmación, false, null))
                {
                    string DatosCambio=""; 
                    UDPFinder UF = new UDPFinder();
                    // Misma dirección y espera que en LeeConfiguracion: el cambio va adonde se leyó el equipo
                    UF.TimeOutGetNetConfig = DatosConfig.ParámetroInt("UDPFinder_TiempoEsperaQueryAll", -1);
                    UF.DirIpEnvío = DatosConfig.ParámetroString("UDPFinder_DirIpEnvío", "");
                    DatosEquipoUdpFinder DatosEquipo = new DatosEquipoUdpFinder();
                    if (cbModoIP.SelectedIndex == 0)
                    {
                        DatosEquipo.Protocolo = "dhcp";
                        DatosCambio = "Proto=dhcp";
                    }
                    else
                    {
                        DatosEquipo.Protocolo = "static";
                        DatosEquipo.DirIP = tbDirIp.Text;
                        DatosEquipo.MáscaraSubred = tbMask.Text;
                        DatosEquipo.Gateway = tbGateway.Text;
                        DatosEquipo.DNSServer = tbDNS.Text;
                        DatosCambio = "Proto=static," + "DirIP=" + DatosEquipo.DirIP + ",Mask=" + DatosEquipo.MáscaraSubred + ",Gw=" + DatosEquipo.Gateway + ",Dns=" + DatosEquipo.DNSServer;
                    }
                    LanzaOnLog(NivelesLog.Info, "Enviada orden cambio configuración de red al equipo con NumeroSerie=" + NumSerie + ": [" + DatosCambio+"]", "");
                    try
                    {
                        UF.CambiaDatosRedEquipo(NumSerie, DatosEquipo);
                    }
                    catch (Exception ex)
                    {
                        LanzaOnLog(NivelesLog.Error, "Excepción inesperada: " + ex.Message, "btnCambiar_Click");
                        // Returns before ConfiguraciónCambiada is set and before Close, so the
                        // window stays open; finally still disposes the finder.
                        return;
                    }
                    finally
                    {
                        UF.Dispose();
                    }
                    ConfiguraciónCambiada = true;
                    Close();
                }
            }
            else
            {
                Avisador.AvisaError(TextosVentanaConfigRed.msgErrorDatos, false);
                // The button stays disabled until a field or the mode is changed again.
                btnCambiar.IsEnabled = false;
            }
        }

        /// <summary>
        /// The callers here pass Caller explicitly, so "" gives no prefix, while a name gives, for
        /// example, "LeeConfiguracion--&gt;Excepción inesperada: ...". Nothing is sent if no one is
        /// subscribed to OnLog.
        /// </summary>
        private void LanzaOnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName] string Caller = "")
        {
            string MsgLog = "";
            if (Caller != "") MsgLog = Caller + "-->";
            MsgLog += Mensaje;
            OnLog?.Invoke(this, Nivel, MsgLog);
        }
    }
}

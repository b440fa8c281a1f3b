/*
 * Help window that loads a user manual URL in the inherited browser, titled with the device alias
 * and name. If navigating or showing throws, it logs the exception, warns the user and closes
 * itself.
 */
using System;
using ZALREBEX.Avisos;
using ZALREBEX.Log;
using P = ZALREBEX.Properties;
namespace ZALREBEX.Equipo
{
    public class VentanaWebAyuda : VentanaWebBrowser
    {
        public VentanaWebAyuda()
        {
            InitializeComponent();
            HideScriptErrors(Browser, true);
        }

        public void Abre(string UrlManual,string AliasEquipo, string NombreEquipo)
        {
            try
            {
                TituloVentana = string.Format(P.TextosVentanaWebAyuda.TituloVentana, (AliasEquipo+ " - [" + NombreEquipo + "]"));
                Browser.Navigate(UrlManual);
                this.Show();
                LanzaOnLog(NivelesLog.Info, "Manual usuario abierto");
            }
            catch (Exception e)
            {
                LanzaOnLog(NivelesLog.Error, $"Excepción: '{e.Message}'");
                // The warning uses the same label as the title: alias A1 and name N1 give "A1 -
                // [N1]".
                Avisador.AvisaError(String.Format(P.TextosVentanaWebAyuda.msErrorAcceso, (AliasEquipo + " - [" + NombreEquipo + "]")), false);
                Close();
            }
        }

    }
}

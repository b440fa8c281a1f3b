/*
 * Base WPF window that hosts a WebBrowser control, exposes its title label as TituloVentana and
 * passes log messages out through the OnLog event. Construction silences script error dialogs by
 * using reflection to set the Silent property on the browser's underlying COM object. If that
 * object does not exist yet, the call is retried on the control's Loaded event. Derived windows
 * report through LanzaOnLog, which prefixes the calling member's name.
 */
using ZALREBEX.Log;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ZALREBEX.Equipo
{
	/// <summary>
	/// Lógica de interacción para VentanaWebBrowser.xaml
	/// </summary>
	public partial class VentanaWebBrowser : Window
	{
		// ---------------------------------------------------------------------------
		protected bool Abierto { get; set; }

		// ---------------------------------------------------------------------------
		public string TituloVentana
		{
			get { return lblTituloVentana.Content.ToString(); }
			set { lblTituloVentana.Content = value; }
		}

		// ---------------------------------------------------------------------------
		public VentanaWebBrowser()
		{
			InitializeComponent();
			HideScriptErrors(Browser, true);
		}

		// ---------------------------------------------------------------------------
		public void HideScriptErrors(WebBrowser wb, bool hide)
		{
			try
			{
				// This reads a private field of WPF's WebBrowser. If the field is not found, the
				// method returns without changing anything.
				var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2",BindingFlags.Instance | BindingFlags.NonPublic);
				if (fiComWebBrowser == null)
				{
					return;
				}

				var objComWebBrowser = fiComWebBrowser.GetValue(wb);
				if (objComWebBrowser == null)
				{
					// The COM object is created later, so the same call is repeated once the
					// control has loaded.
					wb.Loaded += (o, s) => HideScriptErrors(wb, hide);
					return; //In case we are to early
				}
				objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
			}
			catch (Exception ex)
			{
				LanzaOnLog(NivelesLog.Error, $"Excepción: '{ex.Message}'");
			}
		}

		//=============================================================================== 
		/// <summary>
		/// evento OnLogEventHandler
		/// </summary>
		public event OnLogEventHandler OnLog;

		//===============================================================================
		/// <summary>
		/// lanza evento OnLogEventHandler
		/// </summary>
		/// <param name="Nivel"></param>
		/// <param name="Mensaje"></param>
		/// <param name="Origen"></param>
		protected void LanzaOnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName] string Origen = "")
		{
			// For example, Origen "Abre" with Mensaje "Web abierta" yields "Abre->Web abierta". An
			// empty Origen leaves the message unchanged.
			var OrigenCodigo = Origen != "" ? Origen + "->" + Mensaje : Mensaje;
			OnLog?.Invoke(this, Nivel, OrigenCodigo);
		}
	}
}

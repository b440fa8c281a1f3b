using System.Windows;
using System.Windows.Controls;

namespace ZALREBEX.Controles
{
	/// <summary>
	/// Lógica de interacción para BotónMute.xaml
	/// </summary>
	public partial class BotónMute : UserControl
	{
		public static readonly DependencyProperty IsMutedProperty =
			DependencyProperty.Register("IsMuted", typeof(bool), typeof(BotónMute), new FrameworkPropertyMetadata(false));


		public bool IsMuted
		{
			get { return (bool)GetValue(IsMutedProperty); }
			set { SetValue(IsMutedProperty, value); }
		}

		public event RoutedEventHandler Click;

		/// <summary>
		/// Sets a square image; the getter reports only Width.
		/// </summary>
		public double TamañoImagen 
		{
			get 
			{ 
				return Imagen.Width; 
			}
			set 
			{ 
				Imagen.Width=value; 
				Imagen.Height=value;
			}
		}
		public BotónMute()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Re-raised with this control as sender, so handlers never see the inner button.
		/// </summary>
		private void Btn_Click(object sender, RoutedEventArgs e)
		{
			if(Click!=null)
				Click(this, e);
		}
	}
}

/*
 * A user control that draws a speaker icon matching IsMuted and re-raises its inner button's click
 * as its own Click event, with the control as sender. Each change of IsMuted rebuilds the icon
 * through MuestraEstado.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZALREBEX.Controles
{
	/// <summary>
	/// Lógica de interacción para BotónMute.xaml
	/// </summary>
	public partial class BotónMute : UserControl
	{
		/// <summary>
		/// Defaults to false; the change callback redraws the icon with the new value.
		/// </summary>
		public static readonly DependencyProperty IsMutedProperty =
			DependencyProperty.Register("IsMuted", typeof(bool), typeof(BotónMute), new FrameworkPropertyMetadata(false, (d, e) => (d as BotónMute).MuestraEstado((bool)e.NewValue)));


		public bool IsMuted
		{
			get { return (bool)GetValue(IsMutedProperty); }
			set { SetValue(IsMutedProperty, value); }
		}

		public event RoutedEventHandler Click;

		/// <summary>
		/// Setting assigns one size to both width and height, keeping the image square; the getter
		/// reports the width only.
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
			// The change callback does not run for the default value, so the first icon is drawn
			// here.
			MuestraEstado(IsMuted);
		}

		/// <summary>
		/// Dibuja un altavoz: con un aspa roja si está silenciado, con sus ondas si no.
		/// </summary>
		private void MuestraEstado(bool Silenciado)
		{
			DrawingGroup Dibujo = new DrawingGroup();
			// A transparent 16x16 square fixes the drawing's bounds, so the icon keeps the same
			// size and position with the cross or the waves.
			Dibujo.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 16, 16))));
			Dibujo.Children.Add(new GeometryDrawing(Brushes.Black, null, Geometry.Parse("M1,5 L4,5 L8,1 L8,15 L4,11 L1,11 Z")));
			if (Silenciado)
				Dibujo.Children.Add(new GeometryDrawing(null, new Pen(Brushes.Red, 2), Geometry.Parse("M10,5 L15,11 M15,5 L10,11")));
			else
				Dibujo.Children.Add(new GeometryDrawing(null, new Pen(Brushes.Black, 1.5), Geometry.Parse("M10,5 Q12,8 10,11 M12,3 Q16,8 12,13")));
			Imagen.Source = new DrawingImage(Dibujo);
		}

		private void Btn_Click(object sender, RoutedEventArgs e)
		{
			if(Click!=null)
				Click(this, e);
		}
	}
}

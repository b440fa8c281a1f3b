/*
 * A WPF user control that shows a status as a colored circle. Setting the Icono dependency
 * property triggers its change callback, which calls MuestraIcono to rebuild the image. The border
 * setters push their values straight onto the Fondo element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZALREBEX.Controles {
    public partial class IconoEstado : UserControl {
        //Definición de las properties de dependencia
        public static readonly DependencyProperty IconoProperty = DependencyProperty.Register(
            "Icono",
            typeof(Iconos),
            typeof(Controles.IconoEstado),
            new FrameworkPropertyMetadata(Iconos.Desconocido, (d, e) => (d as IconoEstado).MuestraIcono((Iconos)e.NewValue)));

        /// <summary>
        /// Desconocido has no case in MuestraIcono and falls to the light gray default, as does any
        /// undefined numeric value.
        /// </summary>
        public enum Iconos {
            Desconocido,
            NoEncontrado,
            Error,
            Warning,
            WarningInterno,
            Reiniciando,
            Ok
        }
        public Iconos Icono {
            get { return (Iconos)GetValue(IconoProperty); }
            set { SetValue(IconoProperty, value); }
        }

        /// <summary>
        /// Getters return these fields; only a setter copies a value onto Fondo.
        /// </summary>
        private SolidColorBrush mColorBorde = new SolidColorBrush(Colors.Gray);
        private SolidColorBrush mColorfondo = new SolidColorBrush(Colors.White);
        private int mGrosorBorde = 2;

        public SolidColorBrush ColorBorde {
            get { return mColorBorde; }
            set { mColorBorde = value; Fondo.BorderBrush = value; }
        }

        public SolidColorBrush Colorfondo{
            get { return mColorfondo; }
            set { mColorfondo = value; Fondo.Background = value; }
        }

        public int GrosorBorde {
            get { return mGrosorBorde; }
            set { mGrosorBorde = value; Fondo.BorderThickness = new Thickness(value); }
        }
        public IconoEstado() {
            InitializeComponent();
            // The change callback fires only when Icono changes, so without this call the default
            // Desconocido would never be drawn.
            MuestraIcono(Icono);
        }

        /// <summary>
        /// Dibuja el estado como un círculo del color que le corresponde.
        /// </summary>
        private void MuestraIcono(Iconos NuevoIcono) {
            Color C;
            switch (NuevoIcono) {
                case Iconos.Ok: C = Colors.LimeGreen; break;
                case Iconos.Warning: C = Colors.Gold; break;
                case Iconos.WarningInterno: C = Colors.Orange; break;
                case Iconos.Error: C = Colors.Red; break;
                case Iconos.Reiniciando: C = Colors.DodgerBlue; break;
                case Iconos.NoEncontrado: C = Colors.DimGray; break;
                default: C = Colors.LightGray; break;
            }
            // A circle centered at (8,8) with radius 8 is 16 units wide; the 1-unit black pen
            // widens the drawn bounds to about 17.
            Imagen.Source = new DrawingImage(new GeometryDrawing(new SolidColorBrush(C), new Pen(Brushes.Black, 1), new EllipseGeometry(new Point(8, 8), 8, 8)));
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Globalization;

namespace ZALREBEX.Sinoptico
{
    /// <summary>
    /// Herramientas de dibujo para los proyectos de CiclonDobleViewer, CiclonDobleVisorFix y Pic518Editor que viene siendo
    /// un acceso a las clases de wpf, pero evitando recargar el código de cada programa.
    /// </summary>
    public static class Dibujo
    {
        #region creación de elementos sin añadir a la imagen
        /// <summary>
        /// Crea una elipse para el recuadro de los CFLs del CiclonMimico, un círculo si el ancho y el alto son iguales y una elipse
        /// si son distintos.
        /// </summary>
        /// <param name="Centro">Punto 2D medido desde la esquina superior izquierda de la imagen en la que se quiere dibujar.</param>
        /// <param name="Diametro">Diámetro horizontal del círculo.</param>
        /// <param name="ColorRelleno">Color de relleno del círculo.</param>
        /// <param name="ColorContorno">Color del círculo de contorno ("rugosidad").</param>
        /// <param name="GrosorContorno">Número de pixeles que debe ocupar el contorno.</param>
        /// <returns></returns>
        public static Ellipse CreaCirculo(Point Centro, double Diametro, Color ColorRelleno, Color ColorContorno, double GrosorContorno)
        {
            // The margin moves the top-left corner by half the diameter so that Centro ends up in
            // the middle; for example Centro (100,50) and Diametro 20 give a margin of (90,40).
            // This relies on left and top alignment.
            Ellipse e = new Ellipse
            {
                Width = Diametro,
                Height = Diametro,
                Fill = new SolidColorBrush(ColorRelleno),
                Stroke = new SolidColorBrush(ColorContorno),
                StrokeThickness = GrosorContorno,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(Centro.X - Diametro / 2, Centro.Y - Diametro / 2, 0, 0)
            };
            return e;
        }

        /// <summary>
        /// Crea un objeto Path de wpf con los datos indicados en formato de texto para geometría wpf.
        /// </summary>
        /// <param name="L1"></param>
        /// <param name="L2"></param>
        /// <param name="Color"></param>
        /// <param name="Grosor"></param>
        /// <returns></returns>
        public static Path CreaLinea(Point L1, Point L2, Color Color, double Grosor)
        {
            Path p = new Path
            {
                Stroke = new SolidColorBrush(Color),
                StrokeThickness = Grosor
            };
            // Invariant culture keeps the decimal point as "."; with a comma-decimal culture 1,5
            // would be read by the geometry parser as two separate numbers. The resulting text
            // looks like "M10,20L30,40".
            string Path = "M" + L1.X.ToString(CultureInfo.InvariantCulture) + "," + L1.Y.ToString(CultureInfo.InvariantCulture) + "L" + L2.X.ToString(CultureInfo.InvariantCulture) + "," + L2.Y.ToString(CultureInfo.InvariantCulture);
            p.Data = Geometry.Parse(Path);

            return p;
        }

        /// <summary>
        /// Crea un objeto Label con los datos indicados.
        /// </summary>
        /// <param name="Texto"></param>
        /// <param name="Centro"></param>
        /// <param name="ColorTexto"></param>
        /// <param name="ColorFondo"></param>
        /// <param name="Tamaño"></param>
        /// <returns></returns>
        public static Label CreaTexto(string Texto, Point Centro, Color ColorTexto, Color ColorFondo, double Tamaño)
        {
            Label l = new Label
            {
                Content = Texto,
                Foreground = new SolidColorBrush(ColorTexto),
                Background = new SolidColorBrush(ColorFondo),
                FontSize = Tamaño,
                Padding = new Thickness(0)
            };
            l.HorizontalAlignment = HorizontalAlignment.Left;
            l.VerticalAlignment = VerticalAlignment.Top;
            // Measuring with unlimited space gives the natural size of the text before layout, and
            // that size is needed to centre the label; for example a 60x20 label at Centro
            // (100,50) gets a margin of (70,40).
            l.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            l.Margin = new Thickness(Centro.X - l.DesiredSize.Width / 2, Centro.Y - l.DesiredSize.Height / 2, 0, 0);
            return l;
        }
        #endregion

        #region creación de elementos insertadon en capas de imagen
        /// <summary>
        /// Crea una elipse muy pequeña (simula un punto) con el diámetro y color indicados.
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Diametro"></param>
        /// <param name="Color"></param>
        public static void DibujaPunto(Point P, double Diametro, Color Color, CapaVisual CapaDestino)
        {
            // A transparent outline of zero thickness makes the dot exactly Diametro across.
            Ellipse e = CreaCirculo(P, Diametro, Color, Colors.Transparent, 0);
            CapaDestino.Añade(e);
        }
        /// <summary>
        /// Crea una elipse para el recuadro de los CFLs del CiclonMimico, un círculo si el ancho y el alto son iguales y una elipse
        /// si son distintos.
        /// </summary>
        /// <param name="Centro">Punto 2D medido desde la esquina superior izquierda de la imagen en la que se quiere dibujar.</param>
        /// <param name="Diametro">Diámetro horizontal del círculo.</param>
        /// <param name="ColorRelleno">Color de relleno del círculo.</param>
        /// <param name="ColorContorno">Color del círculo de contorno ("rugosidad").</param>
        /// <param name="GrosorContorno">Número de pixeles que debe ocupar el contorno.</param>
        /// <param name="CapaDestino">Objeto de la clase CapaVisual en el que se insertará el círculo dibujado..</param>
        public static void DibujaCirculo(Point Centro, double Diametro, Color ColorRelleno, Color ColorContorno, double GrosorContorno, CapaVisual CapaDestino)
        {
            CapaDestino.Añade(CreaCirculo(Centro, Diametro, ColorRelleno, ColorContorno, GrosorContorno));
        }

        /// <summary>
        /// Dibuja una linea sobre la capa indicada.
        /// </summary>
        /// <param name="L1">Inicio de la línea.</param>
        /// <param name="L2">Fin de la línea.</param>
        /// <param name="Color">Color de la línea.</param>
        /// <param name="Grosor">Grosor de la línea.</param>
        /// <param name="CapaDestino"></param>
        public static void DibujaLinea(Point L1, Point L2, Color Color, double Grosor, CapaVisual CapaDestino)
        {
            Path p = CreaLinea(L1, L2, Color, Grosor);
            CapaDestino.Añade(p);
        }

        /// <summary>
        /// Dibuja el texto indicado sobre la capa indicada.
        /// </summary>
        /// <param name="Texto"></param>
        /// <param name="Centro"></param>
        /// <param name="ColorTexto"></param>
        /// <param name="ColorFondo"></param>
        /// <param name="Tamaño"></param>
        /// <param name="CapaDestino"></param>
        public static void DibujaTexto(string Texto, Point Centro, Color ColorTexto, Color ColorFondo, double Tamaño, CapaVisual CapaDestino)
        {
            Label l = CreaTexto(Texto, Centro, ColorTexto, ColorFondo, Tamaño);
            CapaDestino.Añade(l);

        }
        #endregion
    }
}

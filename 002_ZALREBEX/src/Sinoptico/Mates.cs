using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZALREBEX.Sinoptico
{
    /// <summary>
    /// Cálculos de utilidad para cálculos geométricos
    /// </summary>
    public static class Mates
    {
        /// <summary>
        /// Determina si una recta que pasa por Punto y es perpendicular a la recta definida por L1 y L2 pasa por dentro del segmento
        /// definido por L1 y L2. Si es así el punto de proyección lo guarda en la variable Proy y devuelve cierto.
        /// </summary>
        /// <param name="L1">Punto 1 de la recta.</param>
        /// <param name="L2">Punto 2 de la recta.</param>
        /// <param name="Punto">Punto que se quiere proyectar perpendicularmente sobre la recta.</param>
        /// <param name="Proy">Si el punto Proy cae sobre el segmento de la recta formado por los puntos L1 y L2, devuelve su localización.</param>
        /// <returns>Cierto si el punto proyección cae dentro del segmento definido por L1 y L2.</returns>
        public static bool ProyeccionEnSegmento(Point L1, Point L2, Point Punto, out Point Proy)
        {
            Point V1 = new Point();
            Point V2 = new Point();
            Point I = new Point();
            Proy = new Point();
            // Se calcula el vector de l1 a l2.
            V1.X = L2.X - L1.X;
            V1.Y = L2.Y - L1.Y;
            // Se calcula el vector de l1 a Punto
            V2.X = Punto.X - L1.X;
            V2.Y = Punto.Y - L1.Y;

            // Hay que tener en cuenta las rectas horizontales o verticales
            //      Si es horizontal tiene pendiente = 0
            //      Si es vertical tiene pendiente = ∞ (división por 0)
            double Pendiente = (V1.Y / V1.X);

            // Si son horizontales:
            if (Pendiente == 0)
            {
                // El punto de proyección será equivalente a L1, en Y, pero en X debe ser la coordenada de Punto.
                Proy.X = V2.X + L1.X;
                Proy.Y = L1.Y;

                // The range check depends on direction: with V1.X = -10 the segment covers V2.X
                // from -10 to 0.
                if (V1.X > 0)
                {
                    return ((V2.X >= 0) && (V2.X <= V1.X));
                }
                return ((V2.X <= 0) && (V2.X >= V1.X));
            }
            else
            {
                if (double.IsInfinity(Pendiente))
                {
                    // Si son verticales, el punto de proyección de Punto es equivalente a L1 en X y en Y tiene 
                    // que ser equivalente a Punto en Y.
                    Proy.X = L1.X;
                    Proy.Y = V2.Y + L1.Y;

                    if (V1.Y > 0)
                    {
                        return ((V2.Y >= 0) && (V2.Y <= V1.Y));
                    }
                    return ((V2.Y <= 0) && (V2.Y >= V1.Y));
                }
                else
                {
                    // Si en la última condición falla es que no son horizontales y por tanto la pendiente es distinta de ∞.
                    // Se calcula la matriz para buscar la intersección con la recta l1-l2.

                    // se calcula la pendiente de la perpendicular
                    double Pendiente2 = -1 / Pendiente;
                    // se calcula b
                    double B2 = V2.Y - (Pendiente2 * V2.X);
                    // se calcula la intersección
                    I.X = B2 / (Pendiente - Pendiente2);
                    I.Y = Pendiente * I.X;
                    // Convertimos de nuevo el punto I a coordenadas de la pantalla.
                    Proy.X = I.X + L1.X;
                    Proy.Y = I.Y + L1.Y;

                    if (V1.X > 0)
                    {
                        return ((I.X >= 0) && (I.X <= V1.X));
                    }
                    return ((I.X <= 0) && (I.X >= V1.X));
                }
            }
        }

        /// <summary>
        /// Calcula la distancia en unidades del sistema de coordenadas entre un punto y una recta definida por dos puntos.
        /// </summary>
        /// <param name="L1">Punto 1 de la recta.</param>
        /// <param name="L2">Punto 2 de la recta.</param>
        /// <param name="P">Punto </param>
        /// <returns></returns>
        public static double DistanciaPuntoRecta(Point L1, Point L2, Point P)
        {
            // This is the cross product divided by the length of L1-L2: the distance to the
            // infinite line, not to the segment. If L1 equals L2 it divides by zero and gives NaN.
            return Math.Abs(((L2.X - L1.X) * (L1.Y - P.Y)) - ((L1.X - P.X) * (L2.Y - L1.Y))) / Math.Sqrt(Math.Pow(L2.X - L1.X, 2) + Math.Pow(L2.Y - L1.Y, 2));
        }

        /// <summary>
        /// Calcula el punto de gravedad del polígono formado por los vértices indicados en la propiedad Vértices.
        /// </summary>
        /// <param name="Vértices">Colección de vértices del polígono.</param>
        /// <returns></returns>
        public static Point Centroide(PointCollection Vértices)
        {
            Point L = new Point(0, 0);

            if (Vértices != null && Vértices.Count != 0)
            {
                double Area = 0;
                double X1 = 0, Y1 = 0, X2 = 0, Y2 = 0, DiferenciaAreas = 0;
                int i = 0;

                // The loop stops one vertex early, and the closing edge from the last vertex back
                // to the first is added after it; with a single vertex only that closing term
                // runs.
                for (i = 0; i < Vértices.Count - 1; i++)
                {
                    X1 = Vértices[i].X;
                    Y1 = Vértices[i].Y;
                    X2 = Vértices[i + 1].X;
                    Y2 = Vértices[i + 1].Y;

                    // Shoelace term; its sign follows the vertex order, and the sign cancels in
                    // the division.
                    DiferenciaAreas = X1 * Y2 - X2 * Y1;

                    Area += DiferenciaAreas;
                    L.X += (X1 + X2) * DiferenciaAreas;
                    L.Y += (Y1 + Y2) * DiferenciaAreas;
                }
                X1 = Vértices[i].X;
                Y1 = Vértices[i].Y;
                X2 = Vértices[0].X;
                Y2 = Vértices[0].Y;
                DiferenciaAreas = X1 * Y2 - X2 * Y1;
                Area += DiferenciaAreas;
                L.X += (X1 + X2) * DiferenciaAreas;
                L.Y += (Y1 + Y2) * DiferenciaAreas;
                // For the square (0,0),(2,0),(2,2),(0,2) the sum is 8, the area is 4, and the
                // centroid is 24/24 = (1,1).
                Area *= 0.5;
                // Collinear vertices give an area of 0, and the result is NaN or infinity.
                L.X = L.X / (6 * Area);
                L.Y = L.Y / (6 * Area);
                return L;
            }
            // double.MinValue marks a missing or empty collection, and callers must check for it.
            return new Point(double.MinValue, double.MinValue);
        }

        /// <summary>
        /// Obtiene el punto medio en función de los puntos indicados en la propiedad Vértices.
        /// </summary>
        /// <param name="Vertices">Colección de vértices del polígono.</param>
        /// <returns></returns>
        public static Point PuntoMedio(PointCollection Vertices)
        {
            if (Vertices != null && Vertices.Count > 0)
            {
                double MinX = double.MaxValue;
                double MaxX = double.MinValue;
                double MinY = double.MaxValue;
                double MaxY = double.MinValue;
                foreach (Point p in Vertices)
                {
                    if (p.X > MaxX)
                        MaxX = p.X;
                    if (p.X < MinX)
                        MinX = p.X;
                    if (p.Y > MaxY)
                        MaxY = p.Y;
                    if (p.Y < MinY)
                        MinY = p.Y;
                }
                // This is the centre of the bounding box, not of the vertices; for example
                // (0,0),(10,0),(10,2) gives (5,1).
                return new Point(MinX + ((MaxX - MinX) / 2), MinY + ((MaxY - MinY) / 2));
            }
            return new Point(double.MinValue, double.MinValue);
        }
    }
}

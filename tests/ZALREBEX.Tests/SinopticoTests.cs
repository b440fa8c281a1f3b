/*
 * Tests synoptic logic that needs no WPF window: action and indicator-event types converted to and
 * from database text, and activators created from condition names. It also covers segment geometry
 * in Mates and XmlPoint text conversion. The alias binds Conversiones to the Sinoptico actions
 * class, because ZALREBEX.Definiciones is also imported.
 */
using System;
using System.Windows;
using Xunit;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo;
using ZALREBEX.Properties;
using ZALREBEX.Sinoptico;
using ZALREBEX.Sinoptico.Interaccion.Acciones;
using ZALREBEX.Sinoptico.Interaccion.Estados;
using Conversiones = ZALREBEX.Sinoptico.Interaccion.Acciones.Conversiones;

namespace ZALREBEX.Tests
{
    /// <summary>
    /// Sinóptico: lo que no carga tipos WPF (conversiones de la BD, activadores de estado,
    /// geometría de la edición de vértices y puntos del fichero).
    /// </summary>
    public class SinopticoTests
    {
        [Fact]
        public void TiposAccion_IdaYVueltaPorLaBDYTextoTraducido()
        {
            // Every TiposAccion value comes back from its database text, and every value except
            // Desconocida has its own translated text.
            foreach (TiposAccion T in Enum.GetValues(typeof(TiposAccion)))
            {
                Assert.Equal(T, Conversiones.TipoAccionFromDB(Conversiones.TipoAccionToDB(T)));
                if (T != TiposAccion.Desconocida)
                    Assert.NotEqual(TextosSinopticoInteraccion.AccionDesconocida, Conversiones.TipoAccionTraducido(T));
            }
            // Parsing ignores case, and unknown text or null gives Desconocida rather than
            // throwing.
            Assert.Equal(TiposAccion.PruebaInternaBocina, Conversiones.TipoAccionFromDB("pruebainternabocina"));
            Assert.Equal(TiposAccion.Desconocida, Conversiones.TipoAccionFromDB("AbrirNada"));
            Assert.Equal(TiposAccion.Desconocida, Conversiones.TipoAccionFromDB(null));
            // Cada acción posible se guarda en la BD con la clave que la vuelve a encontrar
            foreach (var D in GestorAccionesIndicador.AccionesPosibles)
                Assert.Equal(Conversiones.TipoAccionToDB(D.TipoAccion), D.ClaveBD);
        }

        [Fact]
        public void EventosIndicador_IdaYVueltaPorLaBD()
        {
            Assert.Equal(TiposEventosIndicador.Clic, Conversiones.TipoEventoIndicadorFromDB(Conversiones.TipoEventoIndicadorToBD(TiposEventosIndicador.Clic)));
            Assert.Equal(TiposEventosIndicador.DobleClic, Conversiones.TipoEventoIndicadorFromDB(Conversiones.TipoEventoIndicadorToBD(TiposEventosIndicador.DobleClic)));
            // Parsing ignores case; empty text and Desconocido's own database text both give
            // Desconocido.
            Assert.Equal(TiposEventosIndicador.Clic, Conversiones.TipoEventoIndicadorFromDB("clic"));
            Assert.Equal(TiposEventosIndicador.DobleClic, Conversiones.TipoEventoIndicadorFromDB("DOBLECLIC"));
            Assert.Equal(TiposEventosIndicador.Desconocido, Conversiones.TipoEventoIndicadorFromDB(""));
            Assert.Equal(TiposEventosIndicador.Desconocido, Conversiones.TipoEventoIndicadorFromDB(Conversiones.TipoEventoIndicadorToBD(TiposEventosIndicador.Desconocido)));
        }

        [Fact]
        public void CreaActivador_CondicionConocidaDesconocidaYModeloNoValido()
        {
            // The device object is created directly, with no connection.
            var E = new EquipoIP("SN-SINOPTICO", "127.0.0.1", "Altavoz", "", true, IdsModelo.Mod_1111, ModosTrabajo.Cliente, "", "1.0");

            // Activo follows E.Conectado as it changes: false first, true once it is set.
            var A = ActivadorEstadoIndicador.CreaActivador(E, "Connected");
            Assert.NotNull(A);
            Assert.False(A.Activo);
            E.Conectado = true;
            Assert.True(A.Activo);

            // Condition names are case sensitive, and FalloAltavoz160X gives no activator for this
            // Mod_1111 device.
            Assert.Null(ActivadorEstadoIndicador.CreaActivador(E, "connected"));
            Assert.Null(ActivadorEstadoIndicador.CreaActivador(E, "FalloAltavoz160X"));
            // An activator with no device is not active, even though its condition returns true.
            Assert.True(new ActivadorEstadoIndicador() { CalculoCondicion = Eq => true }.Activo == false);
        }

        [Fact]
        public void ProyeccionEnSegmento_HorizontalVerticalYOblicuo()
        {
            Point P;
            // ProyeccionEnSegmento puts the foot of the perpendicular in P and returns whether it
            // lies on the segment. (4,9) on the line y=5 gives (4,5); (12,9) falls at x=12, past
            // the end at 10, so it returns false.
            Assert.True(Mates.ProyeccionEnSegmento(new Point(10, 5), new Point(0, 5), new Point(4, 9), out P));
            Assert.Equal(new Point(4, 5), P);
            Assert.False(Mates.ProyeccionEnSegmento(new Point(0, 5), new Point(10, 5), new Point(12, 9), out P));

            Assert.True(Mates.ProyeccionEnSegmento(new Point(3, 0), new Point(3, 10), new Point(8, 6), out P));
            Assert.Equal(new Point(3, 6), P);

            // (0,10) projects onto the diagonal at (5,5), compared to 9 decimals. (-5,-1) has a
            // dot product of -60 with (10,10), so it falls before (0,0).
            Assert.True(Mates.ProyeccionEnSegmento(new Point(0, 0), new Point(10, 10), new Point(0, 10), out P));
            Assert.Equal(5, P.X, 9);
            Assert.Equal(5, P.Y, 9);
            Assert.False(Mates.ProyeccionEnSegmento(new Point(0, 0), new Point(10, 10), new Point(-5, -1), out P));
            // The distance from (3,-5) to the line y=0 is 5.
            Assert.Equal(5, Mates.DistanciaPuntoRecta(new Point(0, 0), new Point(10, 0), new Point(3, -5)), 9);
        }

        [Fact]
        public void XmlPoint_NoDefYCulturaInvariante()
        {
            // double.MinValue is written as "NoDef" and read back from "nodef" regardless of case.
            // Numbers use a dot decimal separator, and text that does not parse reads back as
            // double.MinValue.
            var X = new XmlSerHelper.XmlPoint(new Point(1.5, double.MinValue));
            Assert.Equal("1.5", X.X);
            Assert.Equal("NoDef", X.Y);

            var Leido = new XmlSerHelper.XmlPoint() { X = "2.25", Y = "nodef" };
            Assert.Equal(new Point(2.25, double.MinValue), (Point)Leido);
            Leido.X = "no es un número";
            Assert.Equal(double.MinValue, ((Point)Leido).X);
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace ZALREBEX.Extensiones
{
    /// <summary>
    /// Extensiones de texto que usa EquipoBase para interpretar las respuestas del equipo
    /// </summary>
    public static class ExtensionesTexto
    {
        /// <summary>
        /// Añade Texto detrás de Separador, o sólo Texto si el original está vacío: "a".AñadeTextoConSeparador("b", ",") da "a,b"
        /// </summary>
        public static string AñadeTextoConSeparador(this string Original, string Texto, string Separador)
        {
            return string.IsNullOrEmpty(Original) ? Texto : Original + Separador + Texto;
        }

        /// <summary>
        /// "a=1;b=2" con (';', '=') da las parejas (a,1) y (b,2). Las partes sin separador de valor se ignoran
        /// </summary>
        public static List<KeyValuePair<string, string>> InterpretaParejasValores(this string Texto, char SeparadorParejas, char SeparadorValor)
        {
            var Parejas = new List<KeyValuePair<string, string>>();
            foreach (string Pareja in Texto.Split(SeparadorParejas))
            {
                int Pos = Pareja.IndexOf(SeparadorValor);
                if (Pos > 0)
                {
                    Parejas.Add(new KeyValuePair<string, string>(Pareja.Substring(0, Pos).Trim(), Pareja.Substring(Pos + 1).Trim()));
                }
            }
            return Parejas;
        }

        /// <summary>
        /// Deja sólo dígitos y puntos: "45%" da "45"
        /// </summary>
        public static string DejaSoloNumerosYPunto(this string Texto)
        {
            return new string((Texto ?? "").Where(c => char.IsDigit(c) || c == '.').ToArray());
        }
    }
}

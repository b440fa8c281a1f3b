using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZALREBEX.Definiciones;

namespace ZALREBEX.Equipo
{
    /// <summary>
    /// Versión de firmware de un equipo ("0.5.10", "1.7", "0.0"). Se compara número a número; los que faltan valen 0
    /// </summary>
    public class VersiónFirmwareEquipo : IComparable<VersiónFirmwareEquipo>
    {
        #region Versiones mínimas
        // El código no trae la tabla de versiones mínimas del fabricante: éstas son las que se aplican a todos los modelos
        private const string VersiónMínimaGeneral = "0.5";
        private const string VersiónMínimaUDP = "1.5";

        /// <summary>
        /// Versión mínima con la que la aplicación trabaja con el modelo
        /// </summary>
        public static VersiónFirmwareEquipo VersiónMínimaPorModelo(IdsModelo Modelo, TiposAplicacion TipoAplicacion)
        {
            return new VersiónFirmwareEquipo(VersiónMínimaGeneral);
        }

        /// <summary>
        /// Indica si la versión llega a la mínima del modelo. Una versión nula no es válida
        /// </summary>
        public static bool VersiónVálida(VersiónFirmwareEquipo Versión, IdsModelo Modelo, TiposAplicacion TipoAplicacion)
        {
            return Versión != null && Versión >= VersiónMínimaPorModelo(Modelo, TipoAplicacion);
        }

        /// <summary>
        /// Primera versión que habla el protocolo UDP; las anteriores se controlan por JSON-RPC
        /// </summary>
        public static VersiónFirmwareEquipo VersionMinimaProtocoloUDP(IdsModelo Modelo)
        {
            return new VersiónFirmwareEquipo(VersiónMínimaUDP);
        }
        #endregion

        private readonly int[] Números;

        public int Mayor => Números[0];
        public int Menor => Números.Length > 1 ? Números[1] : 0;

        /// <summary>
        /// Toma el primer grupo "n.n.n" del texto ("S1.7.2\n" da 1.7.2). Sin números la versión es 0.0
        /// </summary>
        public VersiónFirmwareEquipo(string Versión)
        {
            Match M = Regex.Match(Versión ?? "", @"\d+(\.\d+)*");
            Números = M.Success ? M.Value.Split('.').Select(int.Parse).ToArray() : new[] { 0, 0 };
            if (Números.Length == 1)
            {
                Números = new[] { Números[0], 0 };
            }
        }

        public override string ToString()
        {
            return string.Join(".", Números);
        }

        public int CompareTo(VersiónFirmwareEquipo Otra)
        {
            if (Otra is null)
            {
                return 1;
            }
            for (int i = 0; i < Math.Max(Números.Length, Otra.Números.Length); i++)
            {
                int Dif = (i < Números.Length ? Números[i] : 0).CompareTo(i < Otra.Números.Length ? Otra.Números[i] : 0);
                if (Dif != 0)
                {
                    return Dif;
                }
            }
            return 0;
        }

        public override bool Equals(object obj) => obj is VersiónFirmwareEquipo V && CompareTo(V) == 0;
        public override int GetHashCode() => ToString().TrimEnd('0', '.').GetHashCode();

        private static int Compara(VersiónFirmwareEquipo A, VersiónFirmwareEquipo B) => A is null ? (B is null ? 0 : -1) : A.CompareTo(B);
        public static bool operator ==(VersiónFirmwareEquipo A, VersiónFirmwareEquipo B) => Compara(A, B) == 0;
        public static bool operator !=(VersiónFirmwareEquipo A, VersiónFirmwareEquipo B) => Compara(A, B) != 0;
        public static bool operator <(VersiónFirmwareEquipo A, VersiónFirmwareEquipo B) => Compara(A, B) < 0;
        public static bool operator >(VersiónFirmwareEquipo A, VersiónFirmwareEquipo B) => Compara(A, B) > 0;
        public static bool operator <=(VersiónFirmwareEquipo A, VersiónFirmwareEquipo B) => Compara(A, B) <= 0;
        public static bool operator >=(VersiónFirmwareEquipo A, VersiónFirmwareEquipo B) => Compara(A, B) >= 0;
    }
}

/*
 * Holds one announcement sequence as a value type: the DinDonInicial and DinDonFinal strings, four
 * message strings, three integer waits and a priority, with value equality over all ten fields and
 * matching operators.
 */
using System;

namespace ZALREBEX.Definiciones
{
    public struct SecuenciaAviso
    {
        public string DinDonInicial { get; set; }
        public string DinDonFinal { get; set; }
        public string Mensaje1 { get; set; }
        public string Mensaje2 { get; set; }
        public string Mensaje3 { get; set; }
        public string Mensaje4 { get; set; }
        public Int32 Espera1 { get; set; }
        public Int32 Espera2 { get; set; }
        public Int32 Espera3 { get; set; }
        public Int32 Prioridad { get; set; }

        public override bool Equals(object obj)
        {
            // Only a boxed SecuenciaAviso can match; null or any other type returns false.
            if (obj == null || obj.GetType() != typeof(SecuenciaAviso))
                return false;

            SecuenciaAviso obj2 = (SecuenciaAviso)obj;

            // String inequality compares contents, so two nulls count as equal.
            if (DinDonInicial != obj2.DinDonInicial)
                return false;

            if (DinDonFinal != obj2.DinDonFinal)
                return false;

            if (Mensaje1 != obj2.Mensaje1)
                return false;

            if (Mensaje2 != obj2.Mensaje2)
                return false;

            if (Mensaje3 != obj2.Mensaje3)
                return false;

            if (Mensaje4 != obj2.Mensaje4)
                return false;

            if (!Espera1.Equals(obj2.Espera1))
                return false;

            if (!Espera2.Equals(obj2.Espera2))
                return false;

            if (!Espera3.Equals(obj2.Espera3))
                return false;

            if (!Prioridad.Equals(obj2.Prioridad))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Null strings hash like empty ones, and XOR ignores order, so Espera1=2, Espera2=5
            // hashes the same as 5 and 2; collisions like this are allowed because Equals makes
            // the final decision.
            return (DinDonInicial ?? "").GetHashCode() ^ (DinDonFinal ?? "").GetHashCode() ^ (Mensaje1 ?? "").GetHashCode() ^ (Mensaje2 ?? "").GetHashCode() ^ 
                (Mensaje3 ?? "").GetHashCode() ^ (Mensaje4 ?? "").GetHashCode() ^ Espera1.GetHashCode() ^ Espera2.GetHashCode() ^ Espera3.GetHashCode() ^
                Prioridad.GetHashCode();
        }

        public static bool operator == (SecuenciaAviso left, SecuenciaAviso right)
        {
            // Passing right boxes it, so the call goes through the full field-by-field Equals.
            return left.Equals(right);
        }

        public static bool operator != (SecuenciaAviso left, SecuenciaAviso right)
        {
            return !(left == right);
        }

    }
}

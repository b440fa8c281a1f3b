/*
 * Carries one log entry as a value type, pairing its time, level and text.
 */
using System;

namespace ZALREBEX.Log {
    public struct LineaLog {
        public DateTime Momento { get; private set; }
        public NivelesLog Nivel { get; private set; }
        public string Texto { get; private set; }

        /// <summary>
        /// Private setters fix the values here; a default instance leaves Texto null.
        /// </summary>
        public LineaLog(DateTime Momento, NivelesLog Nivel, string Texto) {
            this.Momento = Momento;
            this.Nivel = Nivel;
            this.Texto = Texto;
        }
    }
}

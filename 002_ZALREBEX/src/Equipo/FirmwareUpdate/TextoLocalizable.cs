using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZALREBEX.Equipo.FirmwareUpdate
{
    public class TextoLocalizable
    {
        public string Identificador { get; private set; }
        public bool TieneToolTip { get; private set; }
        /// <summary>
        /// The language key is the two-letter ISO code of the current UI culture, for example "es"
        /// or "en". The definitions must use the same codes.
        /// </summary>
        public string Texto { get { return this.GetTexto(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName); } }
        public string ToolTip { get { return this.GetToolTip(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName); } } 
        protected Dictionary<string, string> TextoSegunIdioma { get; private set; } = new Dictionary<string, string>();
        protected Dictionary<string, string> ToolTipSegunIdioma { get; private set; } = new Dictionary<string, string>();
        private string IdiomaPorDefecto = "";
        //List of items of 3 (idioma, texto, tooltip) or 2 items (idioma, texto);
        public TextoLocalizable(string Definicion, bool TieneToolTip)
        {
            this.TieneToolTip = TieneToolTip;
            //obtenemos el número de campos: si hay tooltip son 3 si no 2
            int num_campos = (TieneToolTip) ? 3 : 2;
            if (!string.IsNullOrEmpty(Definicion))
            {
                // Creamos la lista de textos según el idioma
                string[] Definiciones = Definicion.Split('|');
                // A definition made of only an identifier is accepted and has no texts, so Texto
                // then returns "".
                this.Identificador = Definiciones[0];
                // Groups start after the identifier. Example: "M1|es|Hola|en|Hello" without
                // tooltip has Length 5, so it reads i=1 and i=3.
                for (int i= 1;i<Definiciones.Length;i=  i + num_campos)// Empezamos en uno por qu eel cero es el identificador
                    {
                    // Ensures a whole group fits in the array. In the example above, i must be
                    // below 4. A trailing incomplete group is silently ignored.
                    if (i < (Definiciones.Length - (num_campos -1)))//comrpobamos que no nos salimos del array de la def
                    {
                        //guardamos el idioma por si no está el idioma seleccionado (idioma por defecto)
                        if (this.IdiomaPorDefecto == "") this.IdiomaPorDefecto = Definiciones[i];
                        // agregamos el idioma y definición al diccionario de textos
                        this.TextoSegunIdioma.Add(Definiciones[i], Definiciones[i + 1]);
                        // agregamos el idioma y tooltip al diccionario de tooltips
                        if (TieneToolTip) this.ToolTipSegunIdioma.Add(Definiciones[i], Definiciones[i + 2]);
                    }
                }

            }
            else
            {
                throw new Exception("Error en la definición del texto localizable.");
            }
        }
        /// <summary>
        /// Inicio is the index of the first language code in Definicion. The identifier is passed
        /// separately, not read from the array.
        /// </summary>
        public TextoLocalizable(string Identificador, string[] Definicion, int Inicio, bool TieneToolTip)
        {
            this.Identificador = Identificador;
            this.TieneToolTip = TieneToolTip;
            //obtenemos el número de campos: si hay tooltip son 3 si no 2
            int num_campos = (TieneToolTip) ? 3 : 2;
            // A throw happens only when no elements remain from Inicio onward. A partial group
            // still builds an object with no texts.
            if (Definicion.Length - Inicio > 0)
            {
                // Creamos la lista de textos según el idioma
                for (int i = Inicio; i < Definicion.Length; i = i + num_campos)
                {
                    if (i < (Definicion.Length - (num_campos - 1)))//comrpobamos que no nos salimos del array de la def
                    {
                        //guardamos el idioma por si no está el idioma seleccionado (idioma por defecto)
                        if (this.IdiomaPorDefecto == "") this.IdiomaPorDefecto = Definicion[i];
                        // agregamos el idioma y definición al diccionario de textos
                        this.TextoSegunIdioma.Add(Definicion[i], Definicion[i + 1]);
                        // agregamos el idioma y tooltip al diccionario de tooltips
                        if (TieneToolTip) this.ToolTipSegunIdioma.Add(Definicion[i], Definicion[i + 2]);
                    }
                }

            }
            else
            {
                throw new Exception("Error en la definición del texto localizable.");
            }
        }

        private string GetTexto(string Idioma)
        {
            if (this.TextoSegunIdioma.Count > 0)
            {
                // Si existe el idioma solicitado lo devuelve
                if (this.TextoSegunIdioma.ContainsKey(Idioma)) return this.TextoSegunIdioma[Idioma];
                // Si no devuelve el de por defecto
                else return this.TextoSegunIdioma[this.IdiomaPorDefecto];
            }
            else return "";
        }

        private string GetToolTip(string Idioma)
        {
            if (this.ToolTipSegunIdioma.Count > 0)
            {
                // Si existe el idioma solicitado lo devuelve
                if (this.ToolTipSegunIdioma.ContainsKey(Idioma)) return this.ToolTipSegunIdioma[Idioma];
                // Si no devuelve el de por defecto
                else return this.ToolTipSegunIdioma[this.IdiomaPorDefecto];
            }
            else return "";

        }
    }
}

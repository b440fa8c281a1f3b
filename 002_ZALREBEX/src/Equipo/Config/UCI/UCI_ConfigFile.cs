using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace ZALREBEX.Equipo.Config.UCI
{
    /// <summary>
    /// Fichero de configuración en formato UCI 
    /// </summary>
    [DebuggerDisplay("{Path}")]
    public class UCI_ConfigFile : DeteccionCambioDatosBase, ICloneable
    {
        /// <summary>
        /// Parameterless constructor leaves Path and Package null and Sections empty; Clone relies
        /// on it and fills them afterwards.
        /// </summary>
        public UCI_ConfigFile() { }

        public UCI_ConfigFile(string Fichero)
        {
            // Only an existing file is read; Path is set before parsing so it is kept even if the
            // content yields errors.
            if (File.Exists(Fichero))
            {
                Path = Fichero;
                string Contenido = File.ReadAllText(Fichero);
                Interpreta(Contenido);
            }
            else
            {
                // A missing file throws instead of returning an empty configuration, unlike the
                // text constructor, which accepts empty content.
                throw new Exception("El fichero " + Fichero + " no existe");
            }
        }

        /// <summary>
        /// Carga fichero a partir de un texto. Puede ser vacío, esto generará un fichero con los valores por defecto
        /// </summary>
        /// <param name="Contenido"></param>
        /// <param name="Nombrefichero"></param>
        public UCI_ConfigFile(string Contenido, string Nombrefichero = null)
        {
            if (Nombrefichero != null)
            {
                Path = Nombrefichero;
            }

            Interpreta(Contenido);
            // After parsing, every option, list, section and the file itself are unmarked, so a
            // freshly loaded file reports no pending changes.
            foreach (UCI_Section Seccion in Sections)
            {
                //Borramos los Flags de modificado de options y lists
                foreach (var p in Seccion.Options)
                {
                    p.Value.ClearDatosCambiados();
                }
                foreach (var p in Seccion.Lists)
                {
                    p.Value.ClearDatosCambiados();
                }
                Seccion.ClearDatosCambiados();
            }
            ClearDatosCambiados();
        }

        /// <summary>
        /// Parses line by line: text after a '#' outside quotes is dropped, blank lines are skipped, and each
        /// "option" or "list" line goes to the most recent "config" section.
        /// </summary>
        private void Interpreta(string Contenido)
        {
            UCI_Section SeccionActiva = null;
            if (!string.IsNullOrEmpty(Contenido))
            {
                // Splitting on '\n' alone still copes with "\r\n" endings because each line is
                // trimmed next.
                string[] Datos = Contenido.Split('\n');
                foreach (string Linea in Datos)
                {
                    string LineaTrabajar = Linea.Trim();
                    // A '#' starts a comment only outside quotes, so a quoted value may contain it.
                    int PosComen = -1;
                    char Comilla = '\0';
                    for (int i = 0; i < LineaTrabajar.Length && PosComen < 0; i++)
                    {
                        char c = LineaTrabajar[i];
                        // As in Separa, only the opening quote closes, and only before a space or the end.
                        if (Comilla != '\0') { if (c == Comilla && (i + 1 == LineaTrabajar.Length || LineaTrabajar[i + 1] == ' ')) Comilla = '\0'; }
                        else if ((c == '\'' || c == '"') && (i == 0 || LineaTrabajar[i - 1] == ' ')) Comilla = c;
                        else if (c == '#') PosComen = i;
                    }
                    if (PosComen >= 0)
                    {
                        LineaTrabajar = LineaTrabajar.Substring(0, PosComen);
                    }
                    if (LineaTrabajar.Length > 0)
                    {
                        string[] PalabrasLinea = Separa(LineaTrabajar).ToArray();
                        if (PalabrasLinea.Length > 0)
                        {
                            switch (PalabrasLinea[0])
                            {
                                case "package":
                                    if (PalabrasLinea.Length > 1)
                                    {
                                        Package = PalabrasLinea[1];
                                    }
                                    //El resto, si lo hubiera, se ignora
                                    break;

                                case "config":
                                    // Type and Name stay unset when the line has fewer words;
                                    // "config" alone gives a section with neither.
                                    SeccionActiva = new UCI_Section();
                                    if (PalabrasLinea.Length > 1)
                                    {
                                        SeccionActiva.Type = PalabrasLinea[1];
                                    }
                                    if (PalabrasLinea.Length > 2)
                                    {
                                        SeccionActiva.Name = PalabrasLinea[2];
                                    }
                                    Sections.Add(SeccionActiva);
                                    break;

                                case "option":
                                    // SeccionActiva is null until the first "config" line, so an
                                    // option before any section throws NullReferenceException.
                                    SeccionActiva.AñadeOpcion(PalabrasLinea);
                                    break;

                                case "list":
                                    SeccionActiva.AñadeElementoLista(PalabrasLinea);
                                    break;

                                default:
                                    // Unknown keywords are recorded in Errores and parsing carries
                                    // on with the next line.
                                    Errores.Add("Palabra clave no contemplada '" + PalabrasLinea[0] + "'");
                                    break;
                            }
                        }
                    }
                }
                // Subscribing here lets a later change in any parsed section mark the whole file
                // as changed; the flags are cleared first so parsing itself counts as no change.
                foreach (UCI_Section Seccion in Sections)
                {
                    Seccion.ClearDatosCambiados();
                    Seccion.OnDatosCambiados += Seccion_OnDatosCambiados;
                    foreach (UCI_Option o in Seccion.Options.Values)
                    {
                        o.ClearDatosCambiados();
                    }
                    foreach (UCI_List o in Seccion.Lists.Values)
                    {
                        o.ClearDatosCambiados();
                    }
                }
                ClearDatosCambiados();
            }
            else
            {
                Errores.Add("No hay datos");
            }
        }

        private void Seccion_OnDatosCambiados(object sender, EventArgs e)
        {
            SetDatosCambiados();
        }

        /// <summary>
        /// Splits on single spaces, honouring ' or " quotes. A quote only opens at the start of the
        /// line or after a space, and only the same quote closes it, before a space or the end of the line. Example:
        /// option name 'a b' gives "option", "name", "a b".
        /// </summary>
        private static IEnumerable<string> Separa(string Linea)
        {
            const char Separador = ' ';
            const string Delimitadores = "'\"";
            if (Linea == null)
            {
                yield break;
            }

            char AntesCaracter = '\0';
            char DespuesCaracter = '\0';
            char CaracterLeido = '\0';
            bool EntreDelimitadores = false;
            char DelimitadorAbierto = '\0';
            StringBuilder Parte = new StringBuilder();
            for (int i = 0; i < Linea.Length; i++)
            {
                CaracterLeido = Linea[i];
                if (i > 0)
                {
                    AntesCaracter = Linea[i - 1];
                }
                else
                {
                    AntesCaracter = '\0';
                }
                if (i + 1 < Linea.Length)
                {
                    DespuesCaracter = Linea[i + 1];
                }
                else
                {
                    DespuesCaracter = '\0';
                }
                if (Delimitadores.Contains(CaracterLeido))
                {
                    // A quote in the middle of a word, as in it's, does not open a quoted part and
                    // is kept as a literal character.
                    if ((AntesCaracter == '\0') || (AntesCaracter == Separador))
                    {
                        if (!EntreDelimitadores)
                        {
                            EntreDelimitadores = true;
                            DelimitadorAbierto = CaracterLeido;
                            continue;
                        }
                    }
                }
                // The closing quote is dropped; an opening quote never reaches here because the
                // branch above continues.
                if ((CaracterLeido == DelimitadorAbierto) && ((DespuesCaracter == '\0') || (DespuesCaracter == Separador)) && EntreDelimitadores)
                {
                    EntreDelimitadores = false;
                }
                else
                {
                    if ((CaracterLeido == Separador) && !EntreDelimitadores)
                    {
                        // Consecutive spaces yield empty words, so "option  x" gives "option", "",
                        // "x".
                        yield return Parte.ToString();
                        Parte.Clear();
                    }
                    else
                    {
                        Parte = Parte.Append(CaracterLeido);
                    }
                }
            }
            // The last word is always returned, so a line ending in a space yields a trailing
            // empty word.
            yield return Parte.ToString();
        }

        public string Path { get; set; }
        public string Package { get; set; }
        public List<UCI_Section> Sections { get; set; } = new List<UCI_Section>();
        /// <summary>
        /// Errores keeps parse messages only; it is never cleared.
        /// </summary>
        public List<string> Errores { get; } = new List<string>();

        /// <summary>
        /// Busca la primera sección de un tipo concreto, sin tener en cuenta su nombre
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <returns></returns>
        public UCI_Section GetSeccion(string TipoSeccion)
        {
            return Sections.FirstOrDefault(s => s.Type == TipoSeccion);
        }

        /// <summary>
        /// Busca una sección con Nombre
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="Nombre"></param>
        /// <returns></returns>
        public UCI_Section GetSeccion(string TipoSeccion, string Nombre)
        {
            return Sections.FirstOrDefault(s => s.Type == TipoSeccion && s.Name == Nombre);
        }

        /// <summary>
        /// Añade una sección al final
        /// </summary>
        /// <param name="Seccion"></param>
        public void AñadeSeccion(UCI_Section Seccion)
        {
            if (Seccion != null)
            {
                Sections.Add(Seccion);
                // Sections added here raise the file's change flag, but adding them does not mark
                // the file changed by itself.
                Seccion.OnDatosCambiados += Seccion_OnDatosCambiados;
            }
        }

        /// <summary>
        /// Elimina una sección con un tipo, tiene que ser única o se borra la primera
        /// </summary>
        /// <param name="TipoSeccion"></param>
        public void EliminaSeccion(string TipoSeccion)
        {
            UCI_Section Seccion = GetSeccion(TipoSeccion);
            if (Seccion != null)
            {
                Sections.Remove(Seccion);
                // Removing a section marks the file changed directly, as the section raises
                // nothing itself.
                SetDatosCambiados();
            }
        }

        /// <summary>
        /// Elimina una sección con Tipo y nombre de la sección
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="NombreSeccion"></param>
        public void EliminaSeccion(string TipoSeccion, string NombreSeccion)
        {
            UCI_Section Seccion = GetSeccion(TipoSeccion, NombreSeccion);
            if (Seccion != null)
            {
                Sections.Remove(Seccion);
                SetDatosCambiados();
            }
        }

        /// <summary>
        /// Borra la sección indicada
        /// </summary>
        /// <param name="Seccion"></param>
        public void EliminaSeccion(UCI_Section Seccion)
        {
            if ((Seccion != null) && Sections.Contains(Seccion))
            {
                Sections.Remove(Seccion);
                SetDatosCambiados();
            }
        }

        /// <summary>
        /// Busca el valor de una opción en el primer item con el tipo indicado
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="NombreOpcion"></param>
        /// <returns></returns>
        public string GetValorOpcion(string TipoSeccion, string NombreOpcion)
        {
            // Only the first section of that type is checked; a missing option there returns its
            // own result without looking at later sections of the same type.
            foreach (UCI_Section Seccion in Sections.Where(s => s.Type == TipoSeccion))
            {
                if (Seccion != null)
                {
                    return Seccion.GetValorOpcion(NombreOpcion);
                }
            }
            // Returns "" rather than null when no section of that type exists.
            return "";
        }

        /// <summary>
        /// Busca el valor de una opción en el primer item con el tipo indicado y nombre indicado
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="NombreSeccion"></param>
        /// <param name="NombreOpcion"></param>
        /// <returns></returns>
        public string GetValorOpcion(string TipoSeccion, string NombreSeccion, string NombreOpcion)
        {
            UCI_Section Seccion = Sections.FirstOrDefault(s => s.Type == TipoSeccion && s.Name == NombreSeccion);
            if (Seccion != null)
            {
                return Seccion.GetValorOpcion(NombreOpcion);
            }
            return "";
        }

        /// <summary>
        /// Cambia el valor de la opción indicada, siempre que ya existan, si no existen no hace nada.
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="Opcion"></param>
        /// <param name="Valor"></param>
        /// <returns></returns>
        public bool ChangeValorOpcion(string TipoSeccion, string Opcion, string Valor)
        {
            // Unlike SetValorOpcion, every section of the type is tried in order until one already
            // holds the option; nothing is created.
            foreach (UCI_Section Seccion in Sections.Where(s => s.Type == TipoSeccion))
            {
                if (Seccion.SetValorOpcion(Opcion, Valor, false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Establece el valor de una opción en la primera sección del tipo indicado; si la opción no existe en la sección y Crear es true, la crea
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="Opcion"></param>
        /// <param name="Valor"></param>
        /// <param name="Crear"></param>
        /// <returns></returns>
        public bool SetValorOpcion(string TipoSeccion, string Opcion, string Valor, bool Crear = true)
        {
            // Only the first section of that type is used; with Crear it may create the option
            // there even if a later section has it.
            UCI_Section Seccion = GetSeccion(TipoSeccion);
            if (Seccion != null)
            {
                if (Seccion.SetValorOpcion(Opcion, Valor, Crear))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Establece el valor de una opción en la sección indicada; si la opción no existe en la sección y Crear es true, la crea
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="NombreSeccion"></param>
        /// <param name="NombreOpcion"></param>
        /// <param name="Valor"></param>
        /// <param name="Crear"></param>
        /// <returns></returns>
        public bool SetValorOpcion(string TipoSeccion, string NombreSeccion, string NombreOpcion, string Valor, bool Crear = true)
        {
            UCI_Section Seccion = GetSeccion(TipoSeccion, NombreSeccion);
            if (Seccion != null)
            {
                if (Seccion.SetValorOpcion(NombreOpcion, Valor, Crear))
                {
                    return true;
                }
            }
            return false;
        }

        public bool BorraOpcion(string TipoSeccion, string NombreOpcion)
        {
            UCI_Section Seccion = GetSeccion(TipoSeccion);
            if (Seccion != null)
            {
                if (Seccion.BorraOpcion(NombreOpcion))
                {
                    return true;
                }
            }
            return false;
        }

        public bool BorraOpcion(string TipoSeccion, string NombreSeccion, string NombreOpcion)
        {
            UCI_Section Seccion = GetSeccion(TipoSeccion, NombreSeccion);
            if (Seccion != null)
            {
                if (Seccion.BorraOpcion(NombreOpcion))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lee el valor de una opción en formato OnOff, solo si el valor está a ON devuelve true, si es OFF ó sino se ha encontrado la opción devuelve FALSE
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="NombreOpcion"></param>
        /// <returns></returns>
        public bool GetOpcionOnOff(string TipoSeccion, string NombreOpcion)
        {
            string ValorOpcion = GetValorOpcion(TipoSeccion, NombreOpcion);
            // Comparison ignores case, so "on" and "On" count as true; any other value, including
            // "1", is false.
            if (!string.IsNullOrEmpty(ValorOpcion) && (ValorOpcion.ToUpper() == "ON"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lee el valor de una opción en formato OnOff, solo si el valor está a ON devuelve true, si es OFF ó sino se ha encontrado la opción devuelve FALSE
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="NombreSeccion"></param>
        /// <param name="NombreOpcion"></param>
        /// <returns></returns>
        public bool GetOpcionOnOff(string TipoSeccion, string NombreSeccion, string NombreOpcion)
        {
            string ValorOpcion = GetValorOpcion(TipoSeccion, NombreSeccion, NombreOpcion);
            if (!string.IsNullOrEmpty(ValorOpcion) && (ValorOpcion.ToUpper() == "ON"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Establece una opción en formato ON Ó OFF. Si la opción no existe en la sección, la crea
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="Opcion"></param>
        /// <param name="Valor"></param>
        public void SetOpcionOnOff(string TipoSeccion, string Opcion, bool Valor)
        {
            SetValorOpcion(TipoSeccion, Opcion, Valor ? "ON" : "OFF");
        }

        /// <summary>
        /// Cambia el valor de la opción indicada a ON Ó OFF, si la sección ó la opción no existen, no hace nada
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="Opcion"></param>
        /// <param name="Valor"></param>
        public void ChangeOpcionOnOff(string TipoSeccion, string Opcion, bool Valor)
        {
            ChangeValorOpcion(TipoSeccion, Opcion, Valor ? "ON" : "OFF");
        }

        public int? GetOpcionInt(string TipoSeccion, string Opcion)
        {
            string ValorOpcion = GetValorOpcion(TipoSeccion, Opcion);
            // Returns null, not 0, when the option is missing or not an integer.
            if (!string.IsNullOrEmpty(ValorOpcion) && int.TryParse(ValorOpcion, out int Entero))
            {
                return Entero;
            }
            return null;
        }

        public int GetOpcionInt(string TipoSeccion, string NombreSeccion, string NombreOpcion, int ValorDefecto)
        {
            string ValorOpcion = GetValorOpcion(TipoSeccion, NombreSeccion, NombreOpcion);
            if (!string.IsNullOrEmpty(ValorOpcion) && int.TryParse(ValorOpcion, out int Entero))
            {
                return Entero;
            }
            return ValorDefecto;
        }

        public int GetOpcionInt(string TipoSeccion, string Opcion, int ValorDefecto)
        {
            string ValorOpcion = GetValorOpcion(TipoSeccion, Opcion);
            if (!string.IsNullOrEmpty(ValorOpcion) && int.TryParse(ValorOpcion, out int Entero))
            {
                return Entero;
            }
            return ValorDefecto;
        }


        public int? GetOpcionInt(string TipoSeccion, string NombreSeccion, string NombreOpcion)
        {
            string ValorOpcion = GetValorOpcion(TipoSeccion, NombreSeccion, NombreOpcion);
            if (!string.IsNullOrEmpty(ValorOpcion) && int.TryParse(ValorOpcion, out int Entero))
            {
                return Entero;
            }
            return null;
        }

        /// <summary>
        /// Establece una opción en formato Entero
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="Opcion"></param>
        /// <param name="Valor"></param>
        public void SetOpcionInt(string TipoSeccion, string Opcion, int Valor)
        {
            SetValorOpcion(TipoSeccion, Opcion, Valor.ToString());
        }

        /// <summary>
        /// Cambia el valor de la opción.
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="Opcion"></param>
        /// <param name="Valor"></param>
        public void ChangeOpcionInt(string TipoSeccion, string Opcion, int Valor)
        {
            ChangeValorOpcion(TipoSeccion, Opcion, Valor.ToString());
        }

        /// <summary>
        /// Devuelve una lista de texto con la lista del nombre
        /// </summary>
        /// <param name="TipoSeccion"></param>
        /// <param name="NombreLista"></param>
        /// <returns></returns>
        public List<string> GetLista(string TipoSeccion, string NombreLista)
        {
            // Returns null, not an empty list, when the section or list is missing; the result is
            // a copy, so editing it does not change the file.
            UCI_Section Seccion = Sections.FirstOrDefault(s => s.Type == TipoSeccion);
            if (Seccion != null)
            {
                if (Seccion.Lists.ContainsKey(NombreLista))
                {
                    return Seccion.Lists[NombreLista].Values.ToList();
                }
            }
            return null;
        }

        public List<string> GetLista(string TipoSeccion, string NombreSeccion, string NombreLista)
        {
            UCI_Section Seccion = Sections.FirstOrDefault(s => s.Type == TipoSeccion && s.Name == NombreSeccion);
            if (Seccion != null)
            {
                if (Seccion.Lists.ContainsKey(NombreLista))
                {
                    return Seccion.Lists[NombreLista].Values.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Package is not written; the output holds only the sections, each followed by a newline.
        /// </summary>
        public override string ToString()
        {
            StringBuilder Texto = new StringBuilder();
            foreach (UCI_Section s in Sections)
            {
                Texto.Append(s.ToString());
                Texto.Append("\n");
            }
            return Texto.ToString();
        }

        public object Clone()
        {
            UCI_ConfigFile Fichero = new UCI_ConfigFile()
            {
                Path = Path,
                Package = Package
            };
            foreach (UCI_Section Seccion in Sections)
            {
                // Sections are cloned and added through AñadeSeccion so the copy's change events
                // go to the copy, not the original.
                Fichero.AñadeSeccion(Seccion.Clone() as UCI_Section);
            }
            //Desmarcamos los flags
            foreach (UCI_Section Seccion in Fichero.Sections)
            {
                foreach (var o in Seccion.Options)
                {
                    o.Value.ClearDatosCambiados();
                }
                foreach (var o in Seccion.Lists)
                {
                    o.Value.ClearDatosCambiados();
                }
                Seccion.ClearDatosCambiados();
            }
            return Fichero;
        }
    }
}

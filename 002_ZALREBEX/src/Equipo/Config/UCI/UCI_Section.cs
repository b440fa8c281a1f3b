/*
 * Models one section of a UCI-style configuration file: a type, an optional name, named options
 * with one value each, and named lists with many values, which ToString writes back out as
 * "config", "option" and "list" lines. Entries can be added from split text lines (string arrays
 * whose first element is the keyword) or from name/value pairs. Each option and list created here
 * gets its change event wired to SetDatosCambiados, so an edit to a child also marks the section
 * as changed. The typed getters and setters store booleans and integers as text and give a default
 * when an option is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace ZALREBEX.Equipo.Config.UCI
{
    /// <summary>
    /// The debugger shows only the section Type, such as "interface", and not its name or contents.
    /// </summary>
    [DebuggerDisplay("{Type}")]
    public class UCI_Section: DeteccionCambioDatosBase, ICloneable
    {
        public string Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Options and lists are keyed by their name, so each name appears at most once per
        /// section; the key must match the stored item's Name.
        /// </summary>
        public Dictionary<string, UCI_Option> Options { get; } = new Dictionary<string, UCI_Option>();
        public Dictionary<string, UCI_List> Lists { get; } = new Dictionary<string, UCI_List>();

        public UCI_Section(): base() { }

        public void AñadeOpcion(string[] Fields) 
        {
            UCI_Option vOp;
            // Fields[0] holds the keyword, Fields[1] the name and Fields[2] the value; missing
            // trailing fields leave those properties unset.
            vOp = new UCI_Option(); // "option name valor"
            if (Fields.Length > 1)
                vOp.Name = Fields[1];
            if (Fields.Length > 2)
                vOp.Value = Fields[2];
            // The flag is cleared before the handler is attached, so setting the name and value
            // here does not count as a change of the option itself.
            vOp.ClearDatosCambiados();
            vOp.OnDatosCambiados += Opcion_OnDatosCambiados;
            // A repeated option name keeps the first value and only logs the new one, but the
            // section is still marked changed below.
            if (!Options.ContainsKey(vOp.Name)) 
            {
                Options.Add(vOp.Name, vOp);
            }
            else
            {
                Console.WriteLine("Dato repetido: " + vOp.Name);
            }
            SetDatosCambiados();
        }

        public void AñadeOpcion(string Nombre, string Valor)
        {
            var opcion = new UCI_Option { Name = Nombre, Value = Valor };
            opcion.ClearDatosCambiados();
            opcion.OnDatosCambiados += Opcion_OnDatosCambiados;
            // Dictionary.Add throws on a duplicate name, so callers check first, as SetValorOpcion
            // does.
            Options.Add(opcion.Name, opcion);
            SetDatosCambiados();
        }
        private void Opcion_OnDatosCambiados(object sender, EventArgs e)
        {
            SetDatosCambiados();
        }

        /// <summary>
        /// Throws if the list already exists, and unlike AñadeOpcion it does not mark the section
        /// as changed.
        /// </summary>
        public UCI_List AñadeLista(string NombreLista)
        {
            var lista = new UCI_List { Name = NombreLista };
            lista.OnDatosCambiados += Lista_OnDatosCambiados;
            Lists.Add(NombreLista, lista);
            return lista;
        }

        /// <summary>
        /// Añade un elemento de una lista con su valor:
        /// "list nombre valor"
        /// </summary>
        public void AñadeElementoLista(string[] Fields)
        {
            // The list is created on its first "list" line, so later lines with the same name add
            // to it in file order.
            if (Fields.Length <= 1) return;
            UCI_List L;
            if (Lists.ContainsKey(Fields[1]))
            {
                L = Lists[Fields[1]];
            }
            else
            {
                L = new UCI_List { Name = Fields[1] };
                L.OnDatosCambiados += Lista_OnDatosCambiados;
                Lists.Add(Fields[1], L);
            }
            if (Fields.Length > 2)
                L.Values.Add(Fields[2]);
        }
        /// <summary>
        /// Añade un valor a una lista (la crea si no existe):
        /// </summary>
        public void AñadeElementoLista(string NombreLista, string Valor)
        {
            UCI_List L;
            if (Lists.ContainsKey(NombreLista))
            {
                L = Lists[NombreLista];
            }
            else
            {
                L = new UCI_List { Name = NombreLista };
                L.OnDatosCambiados += Lista_OnDatosCambiados;
                Lists.Add(NombreLista, L);
            }
            L.Values.Add(Valor);
        }
        /// <summary>
        /// Quita un valor a una lista:
        /// </summary>
        public void QuitaElementoLista(string NombreLista, string Valor)
        {
            // Removing from a missing list or removing an absent value does nothing.
            if (!Lists.ContainsKey(NombreLista)) return;
            var L = Lists[NombreLista];
            if (L.Values.Contains(Valor)) 
            {
                L.Values.Remove(Valor);
            }
        }

        private void Lista_OnDatosCambiados(object sender, EventArgs e)
        {
            SetDatosCambiados();
        }

        /// <summary>
        /// No elimina la lista.
        /// Dejo la lista vacia:
        /// </summary>
        public void BorraLista(string NombreLista)
        {
            if (Lists.ContainsKey(NombreLista))
            {
                Lists[NombreLista].Values.Clear();
                SetDatosCambiados();
            }
        }
        /// <summary>
        /// Elimina una lista:
        /// </summary>
        public void EliminaLista(string NombreLista)
        {
            if (Lists.ContainsKey(NombreLista))
            {
                Lists.Remove(NombreLista);
                SetDatosCambiados();
            }
        }


        #region Segura (para manipular y evitar null/format errors)
        /// <summary>
        /// Returns "" for a missing option, so the typed getters below treat "missing" and "empty"
        /// the same way.
        /// </summary>
        public string GetValorOpcion(string NombreOpcion)
        {
            if (Options.ContainsKey(NombreOpcion))
            {
                return Options[NombreOpcion].Value;
            }
            else return "";
        }
        /// <summary>
        /// With Crear false, an unknown name is left alone and false is returned; with Crear true
        /// it is added through AñadeOpcion.
        /// </summary>
        public bool SetValorOpcion(string NombreOpcion, string Valor, bool Crear = true)
        {
            if (Options.ContainsKey(NombreOpcion))
            {
                Options[NombreOpcion].Value = Valor;
                return true;
            }
            if (Crear)
            {
                AñadeOpcion(NombreOpcion, Valor);
                return true;
            }
            return false;
        }
        public bool GetValorOpcionOnOff(string NombreOpcion)
        {
            string S = GetValorOpcion(NombreOpcion);
            // The comparison ignores case: "on" and "On" give true, while "OFF", "yes" or a
            // missing option give false.
            return (!string.IsNullOrEmpty(S)) && (S.ToUpper() == "ON");
        }
        public bool SetValorOpcionOnOff(string NombreOpcion, bool Valor, bool Crear = true)
        {
            return SetValorOpcion(NombreOpcion, Valor ? "ON" : "OFF", Crear);
        }
        public bool GetValorOpcionUnoCero(string NombreOpcion)
        {
            string S = GetValorOpcion(NombreOpcion);
            // Only the exact text "1" is true, so "01", " 1" or "true" read as false.
            return (!string.IsNullOrEmpty(S)) && (S == "1");
        }
        public bool SetValorOpcionUnoCero(string NombreOpcion, bool Valor, bool Crear = true)
        {
            return SetValorOpcion(NombreOpcion, Valor ? "1" : "0", Crear);
        }
        /// <summary>
        /// "42" gives 42, while "abc", "" or a missing option give ValorDefecto, which is null
        /// unless given.
        /// </summary>
        public int? GetValorOpcionInt(string NombreOpcion, int? ValorDefecto = null)
        {
            string S = GetValorOpcion(NombreOpcion);
            if (!string.IsNullOrEmpty(S))
            {
                if (int.TryParse(S, out int I))
                {
                    return I;
                }
            }
            return ValorDefecto;
        }
        public bool SetValorOpcionInt(string NombreOpcion, int Valor, bool Crear = true)
        {
            return SetValorOpcion(NombreOpcion, Valor.ToString(), Crear);
        }
        public bool BorraOpcion(string NombreOpcion)
        {
            if (Options.ContainsKey(NombreOpcion))
            {
                Options.Remove(NombreOpcion);
                SetDatosCambiados();
                return true;
            }
            return false;
        }
        #endregion


        /// <summary>
        /// ToList returns a new list, so changing the result does not change the section.
        /// </summary>
        public List<string> GetList(string NombreLista)
        {
            if (Lists.ContainsKey(NombreLista))
            {
                return Lists[NombreLista].Values.ToList();
            }
            else
            {
                return new List<string>();
            }
        }


        /// <summary>
        /// Example: Type "interface", Name "lan" and option proto=static give "config interface
        /// 'lan'\n\toption proto 'static'\n"; all options come before all lists, and each list
        /// value gets its own line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("config " + Type);
            if (!String.IsNullOrEmpty(Name))
            {
                sb.Append(" '" + Name + "'");
            }
            sb.Append("\n");
            foreach (var op in Options.Values)
            {
                sb.Append("\toption " + op.Name + " '" + op.Value + "'\n");
            }
            foreach (var L in Lists.Values)
            {
                foreach (var V in L.Values)
                {
                    sb.Append("\tlist " + L.Name + " '" + V + "'\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The copy is rebuilt through AñadeOpcion and AñadeElementoLista, so it has its own option
        /// and list objects with handlers bound to the copy, and it is marked changed once for each
        /// option it holds.
        /// </summary>
        public object Clone()
        {
            var s = new UCI_Section() { Name = Name, Type = Type };
            foreach (var op in Options.Values)
            {
                s.AñadeOpcion(op.Name, op.Value);
            }
            foreach (var L in Lists.Values)
            {
                foreach (var V in L.Values)
                {
                    s.AñadeElementoLista(L.Name, V);
                }
            }
            return s;
        }
    }
}

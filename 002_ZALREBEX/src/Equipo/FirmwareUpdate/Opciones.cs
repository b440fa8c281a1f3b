/*
 * Parses text definitions: LineaComando splits a command line into a command and comma-separated
 * parameters, while OpcionBool and ParametroInt split pipe-delimited definitions into a name,
 * typed values and a TextoLocalizable built from the trailing text fields.
 */
using System;
using System.Linq;

namespace ZALREBEX.Equipo.FirmwareUpdate
{
	class LineaComando
	{
		public string Comando { get; private set; }
		public string[] Parametros { get; private set; }

		public LineaComando(string Linea) {
			// Only the first space separates, so "SET a,b c" gives Comando "SET" and Parametros
			// ["a", "b c"].
			var idxEspacio = Linea.IndexOf(' ');
			if (idxEspacio != -1) {
				Comando = Linea.Substring(0, idxEspacio);
				Parametros = Linea.Substring(idxEspacio + 1).Split(',');
			} else
				Comando = Linea;
		}

		public override string ToString() {
			try {
				// Parametros stays null when the line had no space.
				if (Parametros != null)
					return Comando + " " + string.Join(",", Parametros.Where(s => !String.IsNullOrEmpty(s)));
				else
					return Comando;
			} catch (Exception) {
				return "";
			}
		}
	}
	public class OpcionBool
	{
		public string Nombre { get; private set; }
		public bool ValorPorDefecto { get; private set; }
		public TextoLocalizable TextoInterfaz { get; set; }

		//IMP.ECH
		//Formato
		//IMP.ECH.Nombre|Valor por defecto|Texto por defecto|Texto para lang 0|Texto para lang 1|...
		// IMP.ECH | False | Estaticy | Estático | Statyc 
		public OpcionBool(string Parametros) {
			string[] Campos = Parametros.Split('|');
			// Five fields are the name, the default, the default text and at least two language
			// texts.
			if (Campos.Length >= 5) {
				Nombre = Campos[0];
				// Comparison ignores case; any other text, such as "1", yields false.
				ValorPorDefecto = Campos[1].ToUpper() == "TRUE";
				TextoInterfaz = new TextoLocalizable(Nombre, Campos, 2, true);
			} else
				throw new Exception($"Error de sintaxis en la definición de la opción. Al menos debe tener 5 campos");
		}
	}
	public class ParametroInt
	{
		public string Nombre { get; private set; }
		public int ValorMinimo { get; private set; }
		public int ValorMaximo { get; private set; }
		public int ValorInicial { get; private set; }
		public TextoLocalizable TextoInterfaz { get; set; }

		//SAE003.GLU
		//Formato
		//SAE003.GLU.Nombre|Valor minimo|Valor máximo|Valor inicial|Texto por defecto|Texto para lang 0|Texto para lang 1|...
		// SAE003.GLU | 1 | 2 | 1 | "Ganancia microfono" | "Ganancia microfono" | Tono mikrofoni
		public ParametroInt(string Parametros) {
			string[] Campos = Parametros.Split('|');
			// Three numeric fields come before the texts, so seven fields are needed instead of
			// five.
			if (Campos.Length >= 7) {
				Nombre = Campos[0];
				ValorMinimo = int.Parse(Campos[1]);
				ValorMaximo = int.Parse(Campos[2]);
				ValorInicial = int.Parse(Campos[3]);
				TextoInterfaz = new TextoLocalizable(Nombre, Campos, 4, true);
			} else
				throw new Exception($"Error de sintaxis en la definición del parámetro. Al menos ha de tener 7 campos");
		}
	}
}

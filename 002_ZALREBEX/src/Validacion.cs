/*
 * Validates user text entries with static methods. Each returns an empty string when the value
 * passes, or a message from the resources when it fails. Callers treat any non-empty result as the
 * error to show. The methods share no state and can be called in any order.
 */
using System;
using System.Text.RegularExpressions;
using ZALREBEX.Properties;

namespace ZALREBEX
{
	/// <summary>
	/// Clase para validar entradas de texto
	/// </summary>
	public static class Validacion
	{
		/// <summary>
		/// int.TryParse decides, so null, empty or values outside the Int32 range all return the
		/// format error.
		/// </summary>
		public static string ValidaEntero(string Entrada)
		{
			string msg = "";
			int i;
			if (!int.TryParse(Entrada, out i)) msg = Properties.Validacion.msgErrorFormatoEntero;                
			return msg;
		}

		/// <summary>
		/// Min and Max are inclusive: with 1 and 10, "11" parses but fails the range check, and the
		/// message is formatted with 1 and 10.
		/// </summary>
		public static string ValidaEntero(string Entrada, int Min, int Max)
		{
			string msg = "";
			int i;
			if (!int.TryParse(Entrada, out i))
				msg = Properties.Validacion.msgErrorFormatoEntero;
			else if ( i < Min || i > Max)
				msg = string.Format(Properties.Validacion.msgErrorEntero, Min, Max);
			return msg;
		}

		/// <summary>
		/// Null or empty passes unless VacioPermitido is false; length is checked only for
		/// non-empty text.
		/// </summary>
		public static string ValidaLongitudTexto(string Valor, int MaxLong, bool VacioPermitido = true )
		{
			string msg = "";
			if (String.IsNullOrEmpty(Valor) && !VacioPermitido)
			{
				msg = Properties.Validacion.msgErrorVacio;
			}
			else if (!String.IsNullOrEmpty(Valor) && Valor.Length > MaxLong)
			{
				msg = string.Format(Properties.Validacion.msgErrorLongTexto, MaxLong);
			}
			return msg;
		}

		/// <summary>
		/// Rejects single quote, double quote and semicolon; Regex.Match throws if Valor is null.
		/// </summary>
		public static string ValidaCaracteresEspeciales(string Valor)
		{
			string msg = "";
			Match m = Regex.Match(Valor, "['\";]");
			if (m.Success) msg = Properties.Validacion.msgErrorCaracteresEspeciales;
			return msg;
		}

		/// <summary>
		/// Only the first failure in order (empty, length, characters) is reported. The character
		/// set here also rejects commas, and null is replaced by "" so it reaches the regex safely.
		/// </summary>
		public static string ValidaLongitudYCaracteres(string Valor, int MaxLong, bool VacioPermitido = true)
		{
			string msg = "";
			if (String.IsNullOrEmpty(Valor) && !VacioPermitido)
			{
				msg = Properties.Validacion.msgErrorVacio;
			}
			else if (!String.IsNullOrEmpty(Valor) && Valor.Length > MaxLong)
			{
				msg = string.Format(Properties.Validacion.msgErrorLongTexto, MaxLong);
			}
			else
			{
				Match m = Regex.Match(Valor ?? "", "['\";,]");
				if (m.Success) msg = Properties.Validacion.msgErrorCaracteresEspeciales;
			}
			return msg;
		}

		public static string ValidaDirIP(string Valor)
		{
			string msg = "";
			string patron = @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
			Match m = Regex.Match(Valor, patron);
			if(!m.Success) msg = Properties.Validacion.msgErrorDirIP;
			return msg;
		}

		public static string ValidaDirIPMultiCast(string Valor)
		{
			// Null counts as valid.
			if(Valor == null) return "";

			string msg = "";
			string patron = @"^2(?:2[4-9]|3\d)(?:\.(?:25[0-5]|2[0-4]\d|1\d\d|[1-9]\d?|0)){3}$"; // Rango multicast: de 224.0.0.0 hasta 239.255.255.255
			Match m = Regex.Match(Valor, patron);
			if (!m.Success) msg = Properties.Validacion.msgErrorDirIPMultiCast;
			return msg;
		}

		public static string ValidaDirIPMultiCastYUnicast(string Valor) // La da´rección 0.0.0.0 también permitida
		{
			if(Valor == null) return "";

			string msg = "";
			string patron = @"^2(?:2[4-9]|3\d)(?:\.(?:25[0-5]|2[0-4]\d|1\d\d|[1-9]\d?|0)){3}$"; // Rango multicast: de 224.0.0.0 hasta 239.255.255.255
			Match m = Regex.Match(Valor, patron);
			if (m.Success) return msg;
			if(Valor == "0.0.0.0") return msg;
			msg = Properties.Validacion.msgErrorDirIPMultiCast;

			return msg;
		}

		public static string ValidaHoraMinutos(string Valor)
		{
			// Null or empty passes.
			if (String.IsNullOrEmpty(Valor)) return "";
			string msg = "";
			// The pattern is anchored, so the whole text must be a valid time; "x12:30y"
			// and "24:00" fail.
			string patron = @"^([0-1][0-9]|2[0-3]):[0-5][0-9]$";
			Match m = Regex.Match(Valor, patron);
			if (!m.Success) msg = Properties.Validacion.msgErrorHoraMinutos;
			return msg;
		}

		public static string ValidaURL(string StrURL) {
			Uri uriResult;
			bool result = Uri.TryCreate(StrURL, UriKind.Absolute, out uriResult)
				&& (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
			if (!result)
				return Properties.Validacion.msrErrorUrlNoValida;
			return string.Empty;
		}



	}
}

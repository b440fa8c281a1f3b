/*
 * Adds eight remote-event slots to the stored device data, which can be edited, written out as
 * text and read back in. Eventos creates slots 1 to 8 on first access and subscribes to each one,
 * so a change in any slot re-raises Eventos and TieneEventos. EventosToString writes a header
 * line, the serial number and one line per slot. ImportaEventos accepts only text that
 * DefEventosValida passes. It clears every slot's text and then fills the slots that are listed.
 */
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZENMEDEX.ViewModels
{
    public class DatosEquipoBDConEventos : DatosEquipoBD
    {
        private const string CabeceraDefEventos = "ZALREBEX_RES_DefEv";
        private string mDescEventos;
        private List<EventoRemotoViewModel> mEventos;

        /// <summary>
        /// For example, Alias "Sala" and Nombre "E1" give "Sala (E1)", and an empty alias gives
        /// just "E1".
        /// </summary>
        public string AliasONombre => (!String.IsNullOrEmpty(Alias))? Alias + " (" + Nombre + ")" : Nombre;
        public bool TieneEventos => (Eventos != null) ? Eventos.Any(Ev => Ev.Usado && !String.IsNullOrEmpty(Ev.TextoBoton)) : false;
        public string DescEventos
        {
            get => mDescEventos;
            set
            {
                if (mDescEventos != value)
                {
                    mDescEventos = value;
                    NotifyPropertyChanged(nameof(DescEventos));
                }
            }
        }

        public List<EventoRemotoViewModel> Eventos
        {
            get
            {
                // Index n holds event n + 1, and ImportaEventos relies on that mapping when it
                // writes to Eventos[NumEvento - 1].
                if (mEventos == null)
                {
                    mEventos = new List<EventoRemotoViewModel>();
                    for (int n = 0; n < 8; n++)
                    {
                        mEventos.Add(new EventoRemotoViewModel { NumEvento = (n + 1) });
                        mEventos[n].PropertyChanged += Evento_PropertyChanged;
                    }
                }
                return mEventos;
            }
        }

        public string EventosToString()
        {
            // Lines end in "\r\n" because the parser splits on exactly that sequence.
            string DefEventos = CabeceraDefEventos + "\r\n" + NumeroSerie + "\r\n";
            foreach (EventoRemotoViewModel Ev in Eventos)
            {
                string Estado = Ev.Usado ? "1" : "0";
                string Confirm = Ev.Confirmar ? "1" : "0";
                // For example, event 3 with text "Abrir" and confirmation on gives the line
                // "Num=3;Act=1;Con=1;Txt=Abrir".
                DefEventos += $"Num={Ev.NumEvento};Act={Estado};Con={Confirm};Txt={Ev.TextoBoton}\r\n";
            }
            return DefEventos;
        }

        public void ImportaEventos(string DefEventos)
        {
            // Invalid text throws before any slot is changed, so the current events stay intact.
            if (!DefEventosValida(DefEventos))
                throw new ArgumentException();
            // Vaciar los eventos anteriores
            for (int n = 0; n < 8; n++)
            {
                // An empty text makes a slot unused. Confirmar is not reset here, so slots missing
                // from the text keep their previous confirmation setting.
                this.Eventos[n].TextoBoton = "";
            }
            string[] Eventos = DefEventos.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            // Parsing starts at index 2, which skips the header and serial lines. The serial line
            // is not compared with this device's NumeroSerie.
            for (int n = 2; n < Eventos.Length; n++)
            {
                if (!String.IsNullOrEmpty(Eventos[n]))
                {
                    String[] CamposEv = Eventos[n].Split(';');
                    // Substring(4) drops the four-character prefix "Num=". The Act field is never
                    // read, because Usado follows from whether the text is empty.
                    int.TryParse(CamposEv[0].Substring(4), out int NumEvento);
                    if (NumEvento > 0 && NumEvento < 9)
                    {
                        this.Eventos[NumEvento - 1].Confirmar = CamposEv[2].Substring(4) == "1";
                        this.Eventos[NumEvento - 1].TextoBoton = CamposEv[3].Substring(4);
                    }
                }
            }
        }

        public static bool DefEventosValida(string DefEventos)
        {
            try
            {
                if (String.IsNullOrEmpty(DefEventos))
                    return false;
                string[] EventosEquipo = DefEventos.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                // At least three pieces are required. Text ending in "\r\n" after the serial line
                // already yields an empty third piece, which is accepted.
                if (EventosEquipo == null || EventosEquipo.Length < 3)
                    return false;
                if (EventosEquipo[0] != CabeceraDefEventos)
                    return false;
                // Línea que se ignora: EventosEquipo[1] (el n.serie)
                for (int n = 2; n < EventosEquipo.Length; n++)
                {
                    if (!String.IsNullOrEmpty(EventosEquipo[n]))
                    {
                        String[] CamposEv = EventosEquipo[n].Split(';');
                        // A line with two or three fields fails the index checks below with an
                        // exception, which the catch turns into false.
                        if (CamposEv == null || CamposEv.Length < 2)
                            return false;
                        if (!CamposEv[0].StartsWith("Num="))
                            return false;
                        if (!int.TryParse(CamposEv[0].Substring(4), out int NumEvento))
                            return false;
                        if (NumEvento < 1 || NumEvento > 8)
                            return false;
                        if (!CamposEv[1].StartsWith("Act="))
                            return false;
                        if (!CamposEv[2].StartsWith("Con="))
                            return false;
                        if (!CamposEv[3].StartsWith("Txt="))
                            return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged as an error and the text is treated as invalid.
                Logger.Log(NivelesLog.Error, $"DefEventosValida()->Ex={ex}");
                return false;
            }
        }

        /// <summary>
        /// Every property change in any slot refreshes bindings to the whole list and to
        /// TieneEventos.
        /// </summary>
        private void Evento_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(Eventos));
            NotifyPropertyChanged(nameof(TieneEventos));
        }
    }
}

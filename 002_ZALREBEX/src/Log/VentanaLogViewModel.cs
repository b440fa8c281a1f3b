/*
 * Holds a WPF log view as one FlowDocument with a single Paragraph. NuevaLinea formats each
 * LineaLog entry into a coloured Run and appends it on the paragraph's dispatcher thread. The
 * BorrarVentana command clears that same paragraph. The window title and auto-scroll flag raise
 * PropertyChanged only when their value actually changes.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Interop;


namespace ZALREBEX.Log
{
    public class VentanaLogViewModel : INotifyPropertyChanged
    {
		/// <summary>
		/// Per-level colours chosen in the NuevaLinea switch.
		/// </summary>
		readonly Color	ColorDebug = 	      (Color) ColorConverter.ConvertFromString("#FF00C5FF");
		readonly Color  ColorLowDebug = 	  (Color) ColorConverter.ConvertFromString("#FF007395");
		readonly Color  ColorInfraLowDebug =  Colors.Aquamarine;
		readonly Color  ColorInfo =			  Colors.LightBlue;			
		readonly Color	ColorWarning =		  Colors.Yellow;			
		readonly Color	ColorError =		  Colors.Red;				
		readonly Color	ColorEncabezamiento = Colors.White;		
		
		//---------------------------------------------------------------------------------------------------------------------------
		private string	mTituloVentana = "ZALREBEX - Log";
		/// <summary>
		/// Notifies only on a real change, so assigning the same title raises no event.
		/// </summary>
		public	string	TituloVentana
		{
			get => mTituloVentana;
            set
            {
                if (mTituloVentana != value)
                {
					mTituloVentana = value;
                    NotifyPropertyChanged();
                }
            }
        }
		//---------------------------------------------------------------------------------------------------------------------------
		
		public	FlowDocument ContenidoLog { get; } = new FlowDocument();
		
		//---------------------------------------------------------------------------------------------------------------------------
		private bool	mAutoScroll = true;
		public	bool	ForzarCierre { get; set; } = false;
        public	bool	AutoScroll
        {
			get => mAutoScroll;
            set
            {
                if (mAutoScroll != value)
                {
					mAutoScroll = value;
                    NotifyPropertyChanged();
                }
            }
        }

		
		//---------------------------------------------------------------------------------------------------------------------------
		
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when a setter calls this with no
        /// argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        //---------------------------------------------------------------------------------------------------------------------------
		
		private Paragraph Parrafo = new Paragraph();
		/// <summary>
		/// Every log entry becomes a Run inside this one Paragraph, so clearing its Inlines empties
		/// the whole log while the document stays attached.
		/// </summary>
		public VentanaLogViewModel()
		{
			ContenidoLog.PageWidth = 4000;  //Ancho de página: No tener en cuenta el tamaño del usuario. 		
			ContenidoLog.Background = new SolidColorBrush(Colors.Black);
			ContenidoLog.FontFamily = new FontFamily("Consolas");
			ContenidoLog.FontSize = 12;
			ContenidoLog.Blocks.Add(Parrafo);
		}

        /// <summary>
        /// Builds fixed-width columns. For example, an Info entry gives "Info" padded to 15
        /// characters, then a timestamp such as "05/03/24 14:07:09.25" padded to column 40, then
        /// the text and CRLF. Encabezamiento entries skip both columns and carry only the text.
        /// </summary>
        public void NuevaLinea(LineaLog Linea)
        { 
            string  S = "";
			Color	C = Colors.LightGreen;

            try
			{
                if (Linea.Nivel != NivelesLog.Encabezamiento)
                {
	
                    S += Linea.Nivel.ToString();
                    S = S.PadRight(15);

                    S += Linea.Momento.ToString("dd/MM/yy HH:mm:ss.ff");
                    S = S.PadRight(40);

                }

                S += Linea.Texto + "\r\n";

                // Any level not matched here keeps the light green default.
                switch (Linea.Nivel)
                {
					case NivelesLog.Error:		   C = ColorError; break;         
		            case NivelesLog.Warning:	   C = ColorWarning; break;        
		            case NivelesLog.Info:		   C = ColorInfo; break;
		            case NivelesLog.Debug:		   C = ColorDebug; break;
		            case NivelesLog.LowDebug:      C = ColorLowDebug; break;  
		            case NivelesLog.InfraLowDebug: C = ColorInfraLowDebug; break;
		            case NivelesLog.Encabezamiento:C = ColorEncabezamiento; break;
				}

				// Dispatcher.Invoke runs the append on the thread that owns the Paragraph and
				// waits for it, so callers on other threads can log without touching WPF objects
				// directly.
				Parrafo.Dispatcher.Invoke(() =>
					{
						Parrafo.Inlines.Add(new Run(S) { Foreground = new SolidColorBrush(C) });
					});
				// The document instance never changes, so this only tells bindings to look at
				// ContenidoLog again.
				NotifyPropertyChanged(nameof(ContenidoLog));
			}
            catch (Exception e1)
            {
                //Por si hay algún lío no perder el control por exception.
            }
        }

	
		//---------------------------------------------------------------------------------------------------------------------------
		//BotonBorrarVentana
		//---------------------------------------------------------------------------------------------------------------------------
		private ICommand mBorrarVentana;
		/// <summary>
		/// Created lazily on first read and bound to the same Paragraph the log appends to. The
		/// setter can replace it.
		/// </summary>
		public ICommand BorrarVentana
		{
			get
			{
				if (mBorrarVentana==null)
				{
					mBorrarVentana = new cmdBorrarVentana(Parrafo);
				}
					
				return mBorrarVentana;
			}
			set
			{
				mBorrarVentana = value;
			}
		}
		
		private class cmdBorrarVentana : ICommand
        {
            private Paragraph	Parrafo;
            /// <summary>
            /// Tying to CommandManager.RequerySuggested makes WPF re-run CanExecute on input
            /// events, so the button's enabled state follows the log contents.
            /// </summary>
            public event EventHandler CanExecuteChanged 
            {
                add	{ CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }
			
            /// <summary>
            /// Enabled only while at least one Run is present.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return (Parrafo.Inlines.Count!=0);
            }

            /// <summary>
            /// Removes the Runs but leaves the Paragraph in the document, so later NuevaLinea calls
            /// keep appending to it.
            /// </summary>
            public void Execute(object parameter)
            {
                Parrafo.Inlines.Clear();
            }
            public cmdBorrarVentana(Paragraph P)
            {
                Parrafo = P;
            }
        }
		
	}
}

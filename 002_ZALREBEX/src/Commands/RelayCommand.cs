using System;
using System.Windows.Input;

namespace ZALREBEX.Commands
{
    /// <summary>
    /// Comando que delega en una acción y, opcionalmente, en un predicado que dice si se puede ejecutar.
    /// Nadie lanza CanExecuteChanged a mano: se reevalúa con CommandManager.RequerySuggested.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action<object> Accion) : base(Accion)
        {
        }

        public RelayCommand(Action<object> Accion, Predicate<object> PuedeEjecutar) : base(Accion, PuedeEjecutar)
        {
        }
    }

    /// <summary>
    /// Versión tipada de RelayCommand: el parámetro se convierte a T antes de llamar a la acción.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> mAccion;
        private readonly Predicate<T> mPuedeEjecutar;

        public RelayCommand(Action<T> Accion) : this(Accion, null)
        {
        }

        public RelayCommand(Action<T> Accion, Predicate<T> PuedeEjecutar)
        {
            mAccion = Accion ?? throw new ArgumentNullException(nameof(Accion));
            mPuedeEjecutar = PuedeEjecutar;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return mPuedeEjecutar == null || mPuedeEjecutar(Convierte(parameter));
        }

        public void Execute(object parameter)
        {
            mAccion(Convierte(parameter));
        }

        /// <summary>
        /// Acepta el valor ya tipado (p. ej. un int empaquetado) o un texto convertible a T desde XAML.
        /// </summary>
        private static T Convierte(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T Valor)
            {
                return Valor;
            }
            return (T)Convert.ChangeType(parameter, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

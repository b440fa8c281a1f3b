using ZALREBEX.Log;

namespace ZALREBEX.ViewModel
{
    /// <summary>
    /// Base de los view models: aviso de cambios de propiedades e identificador para el log.
    /// </summary>
    public abstract class BaseViewModel : NotifyPropertyChangedBase, ILoggerable
    {
        public abstract string LogId { get; }
    }
}

// Stand-in de System.Windows.Interactivity.Behavior<T> (paquete no servido): solo los miembros que usa
// XAML/Behaviors/WindowCloseAnimationBehavior.cs. Attach une el comportamiento a su objeto y llama a OnAttached.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject Objeto)
        {
            AssociatedObject = (T)Objeto;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }
    }
}

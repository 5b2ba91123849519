namespace TelriVio
{
    using System.Collections;
    using System.Windows.Controls;

    /// <summary>
    /// The observable impl.
    /// </summary>
    public class ObservableImpl : ContentControl, IObservable
    {
        #region Protected Fields
    
        /// <summary>
        ///     The _observer container.
        /// </summary>
        protected Hashtable _observerContainer = new Hashtable();
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The register.
        /// </summary>
        /// <param name="anObserver">
        /// The an observer.
        /// </param>
        public void Register(IObserver anObserver)
        {
            // Hashtable.Add throws for a null observer or one that is already registered.
            this._observerContainer.Add(anObserver, anObserver);
        }

        /// <summary>
        /// The un register.
        /// </summary>
        /// <param name="anObserver">
        /// The an observer.
        /// </param>
        public void UnRegister(IObserver anObserver)
        {
            // Removing an observer that is not registered does nothing.
            this._observerContainer.Remove(anObserver);
        }

        /// <summary>
        /// The notify observers.
        /// </summary>
        /// <param name="anObject">
        /// The an object.
        /// </param>
        public void NotifyObservers(object anObject)
        {
            // The notification order is unspecified. Registering or unregistering from inside
            // Notify changes the table during enumeration and throws.
            foreach (IObserver anObserver in this._observerContainer.Keys)
            {
                anObserver.Notify(anObject);
            }
        }

        #endregion
    }
}

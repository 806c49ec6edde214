using System;
using System.ComponentModel;

namespace Bbs
{
    #region BbsViewModel

    /// <summary>
    /// Base for bindable items. Setters call OnPropertyChanged with their own property name so a
    /// bound view refreshes.
    /// </summary>
    public class BbsViewModel : INotifyPropertyChanged
    {
        #region Debugging Aides

        /// <summary>
        /// Throws if this object has no public property with the
        /// specified name and ThrowOnInvalidPropertyName is true.
        /// Calls to it are removed from Release builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #endregion // Debugging Aides

        #region INotifyPropertyChanged 멤버

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // VerifyPropertyName is Conditional("DEBUG"), so this call and the name check vanish
            // from Release builds.
            this.VerifyPropertyName(propertyName);

            // Copying the delegate to a local first means a handler that unsubscribes after the
            // null check cannot leave a null to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion // INotifyPropertyChanged 멤버
    }

    #endregion // BbsViewModel
}

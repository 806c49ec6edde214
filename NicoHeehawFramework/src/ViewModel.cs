/*
 * Base class for data-contract settings objects that notify bindings through
 * INotifyPropertyChanged. OnPropertyChanged copies the handler to a local before testing it, so an
 * unsubscribe between the null check and the call cannot cause a null invocation.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace NicoHeehaw.Framework
{
    [DataContract]
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        protected virtual void
        OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Debugging Aides
        /// <summary>
        /// プロパティ変更チェック
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Calls to this method are removed from non-DEBUG builds. It throws only when
            // ThrowOnInvalidPropertyName is true, which needs a subclass override because the
            // private setter is never used here.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }
        #endregion
    }
}

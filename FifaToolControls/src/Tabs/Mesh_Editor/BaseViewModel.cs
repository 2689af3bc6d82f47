using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using HelixToolkit.Wpf.SharpDX;

namespace Fifa_Tool.Controls.Tabs.Mesh_Editor
{
    /// <summary>
    /// Base of the 3D view models: change notification, and the effects manager and camera the
    /// viewport binds to.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public EffectsManager EffectsManager
        {
            get;
            protected set => Set(ref field, value);
        }

        public Camera Camera
        {
            get;
            protected set => Set(ref field, value);
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged; false when the value was already there.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Lets go of the effects manager without disposing it: it is shared, not the view model's own.
        /// </summary>
        public void Dispose()
        {
            EffectsManager = null;
            GC.SuppressFinalize(this);
        }
    }
}

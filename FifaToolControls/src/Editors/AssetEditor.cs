using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Sdk.Assets;
using Sdk.Ebx;
using Sdk.Legacy;
using Sdk.Managers;

namespace Fifa_Tool.Controls.Editors
{
    /// <summary>
    /// Base of the editors of one asset: holds the managers and the asset, and shows the asset's
    /// primary instance in the editor's property grid.
    /// </summary>
    public abstract class AssetEditor : UserControl, INotifyPropertyChanged
    {
        protected EbxPartition _asset;

        protected AssetEditor(AssetManager assetManager, LegacyFileManager legacyFileManager)
        {
            AssetManager = assetManager;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AssetManager AssetManager { get; }

        /// <summary>
        /// The entry of the asset being edited.
        /// </summary>
        public AssetEntry AssetEntry { get; set; }

        protected abstract PropertyGrid.PropertyGrid PropertyGrid { get; }

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public abstract List<(KeyGesture KeyGesture, Func<Task> Action)> GetKeyGestures();

        public virtual Task RefreshAsync(bool ignorePropertyGrid = false)
        {
            if (!ignorePropertyGrid)
            {
                PropertyGrid.SelectedObject = _asset?.PrimaryInstance;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when the editor's window or tab closes.
        /// </summary>
        public virtual void Closed()
        {
            PropertyGrid.SelectedObject = null;
        }
    }
}

// Replaces the maker's libmpv file and folder dialogs (not served): hands on to WPF's own
// Microsoft.Win32 dialogs.
using System.Windows;

namespace libmpv.VistaDialog
{
    public class VistaOpenFileDialog
    {
        public bool Multiselect { get; set; }
        public string Title { get; set; }
        public bool RestoreDirectory { get; set; }
        public string Filter { get; set; }
        public string FileName { get; set; }

        public bool? ShowDialog(Window owner)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = Multiselect,
                Title = Title,
                RestoreDirectory = RestoreDirectory,
                Filter = Filter,
                FileName = FileName
            };
            bool? result = dialog.ShowDialog(owner);
            FileName = dialog.FileName;
            return result;
        }
    }

    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }
        public bool UseDescriptionForTitle { get; set; }
        public string SelectedPath { get; set; }

        public bool? ShowDialog(Window owner)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = UseDescriptionForTitle ? Description : null,
                InitialDirectory = SelectedPath
            };
            bool? result = dialog.ShowDialog(owner);
            if (result == true)
                SelectedPath = dialog.FolderName;
            return result;
        }
    }
}

/*
 * Dialog for renaming a Vinda: it shows the current name, lets the user edit NewName, and on OK
 * stores and saves the new name before closing with true; Cancel closes with false and changes
 * nothing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Media;
using R1_Setup; // Vinda klasė iš Setup modulio

namespace R1Manager.Views
{
    public partial class RenameVindaDialog : Window
    {
        private Vinda _vinda;
        public string CurrentName { get; }
        public string NewName { get; set; }
        public RenameVindaDialog(Vinda vinda)
        {
            InitializeComponent();
            _vinda = vinda;
            CurrentName = vinda.Name;
            NewName = vinda.Name; // Pradžioje, kad lauke būtų dabartinis pavadinimas
            // Data bindings resolve against this window's own properties.
            this.DataContext = this;
        }
		
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only entry keeps the old name, but the save below still runs.
            if (!string.IsNullOrWhiteSpace(NewName))
            {
                _vinda.Name = NewName;
            }
            _vinda.SaveNewNameToConfig(); 
            // The caller awaiting ShowDialog receives true.
            this.Close(true);
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }
    }
}

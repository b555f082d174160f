/*
 * Xamarin.Forms Shell that builds its XAML-defined layout and can jump its main tab bar to the
 * second tab.
 */
using Xamarin.Forms;

namespace AlviNor
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public AppShell()
        {
            InitializeComponent();

        }

        public void SelectTA()
        {
            // Index 1 is the second tab, so the tab bar needs at least two items.
            TabBarMain.CurrentItem = TabBarMain.Items[1];
        }
    }
}

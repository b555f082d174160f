/*
 * Code-behind for a Xamarin.Forms page that adds no logic beyond loading its XAML layout.
 */
using System.ComponentModel;
using AlviNor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviNor.Views {
    [DesignTimeVisible(false)]
    public partial class AboutPage : ContentPage {
        public AboutPage() {
            // Builds the controls declared in XAML, which do not exist before this call.
            InitializeComponent();
        }
    }
}

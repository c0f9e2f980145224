using System.Windows;

namespace FractalIFS
{
      /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

}

using System.Windows;

namespace TestAppTemplate
{
    public partial class App : Application
    {
    }
}

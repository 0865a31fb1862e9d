using System.Windows;

namespace SpookyChrono
{
    public partial class App : Application
    {
    }
}

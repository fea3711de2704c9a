using System.Windows;

namespace PelteVio
{
    public partial class App : Application
    {
    }
}

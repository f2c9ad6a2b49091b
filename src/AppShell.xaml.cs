/*
 * Shell whose content comes from its paired XAML through InitializeComponent.
 */
namespace Dalvozo
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}

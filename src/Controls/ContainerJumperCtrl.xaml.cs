using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MetroSidebar.Controls
{
    /// <summary>
    /// An edge of the sidebar that, while a tile is dragged, moves to the page on its side.
    /// </summary>
    public partial class ContainerJumperCtrl : UserControl
    {
        public ContainerJumperCtrl()
        {
            InitializeComponent();
        }

        private void UserControl_MouseEnter_1(object sender, MouseEventArgs e)
        {
            int index = TilesLoader.currentIndex + (HorizontalAlignment == HorizontalAlignment.Left ? -1 : 1);
            if (index >= 0 && index < App._mainWindow.Containers_stkpnl.Children.Count)
            {
                TilesLoader.MoveToContainer(index);
            }
        }
    }
}

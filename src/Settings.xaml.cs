/*
 * A settings window that copies the SettingsManager values into its controls on load and writes
 * them back on OK. The monitor list is built from the screens present, and the background list
 * from the files in the backgrounds folder after a blank first entry. OK saves, applies Topmost to
 * the main window, docks or undocks it, then closes; Cancel closes without saving.
 */
using System.IO;
using System.Linq;
using System.Windows;
using MetroSidebarLib;

namespace MetroSidebar
{
    /// <summary>
    /// The settings that no other window sets. OK saves them; the timers read most of them again,
    /// so only docking and Topmost are applied here.
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            IsDocked_chkbx.IsChecked = SettingsManager.IsDocked;
            TopMost_chkbx.IsChecked = SettingsManager.TopMost;
            AutoHide_chkbx.IsChecked = SettingsManager.AutoHide;
            OnDesktop_chkbx.IsChecked = SettingsManager.OnDesktop;
            ActivationBar_chkbx.IsChecked = SettingsManager.ActivationBar;
            ActivationBarDelay_txtbx.Text = SettingsManager.ActivationBarDelay.ToString();
            TileSpace_txtbx.Text = SettingsManager.TileSpace.ToString();
            AutoCheckUpdate_chkbx.IsChecked = SettingsManager.AutoCheckUpdate;
            AutoInstallUpdate_chkbx.IsChecked = SettingsManager.AutoInstallUpdate;

            Monitor_cmbbx.ItemsSource = System.Windows.Forms.Screen.AllScreens.Select((screen, index) => (index + 1) + ": " + screen.DeviceName).ToList();
            // The list is built from Screen.AllScreens in order, so its index is the one
            // AppBarFunctions uses; a stored index past the screens now present (e.g. 2 with two
            // screens) falls back to 0.
            Monitor_cmbbx.SelectedIndex = SettingsManager.Monitor < Monitor_cmbbx.Items.Count ? SettingsManager.Monitor : 0;

            // UIhelper loads the image from the backgrounds folder beside the program.
            string backgrounds = Path.Combine(GeneralHelper.AppPath, "backgrounds");
            // The blank first entry matches the blank value OK stores when nothing is selected;
            // files are listed by name only.
            BackgroundImage_cmbbx.ItemsSource = new[] { "" }.Concat(Directory.Exists(backgrounds) ? Directory.GetFiles(backgrounds).Select(Path.GetFileName) : Enumerable.Empty<string>()).ToList();
            // A stored name with no file in the list selects nothing, and OK then stores the blank
            // value.
            BackgroundImage_cmbbx.SelectedItem = SettingsManager.BackgroundImage;
        }

        private void OK_btn_Click(object sender, RoutedEventArgs e)
        {
            SettingsManager.IsDocked = IsDocked_chkbx.IsChecked == true;
            SettingsManager.TopMost = TopMost_chkbx.IsChecked == true;
            SettingsManager.AutoHide = AutoHide_chkbx.IsChecked == true;
            SettingsManager.OnDesktop = OnDesktop_chkbx.IsChecked == true;
            SettingsManager.ActivationBar = ActivationBar_chkbx.IsChecked == true;
            // Text that is not a whole number, or is negative, leaves the stored value as it was;
            // for example "abc" or "-5" keeps the old delay.
            if (int.TryParse(ActivationBarDelay_txtbx.Text, out int delay) && delay >= 0)
                SettingsManager.ActivationBarDelay = delay;
            if (int.TryParse(TileSpace_txtbx.Text, out int space) && space >= 0)
                SettingsManager.TileSpace = space;
            // No selection (−1) is stored as the first monitor.
            SettingsManager.Monitor = Monitor_cmbbx.SelectedIndex < 0 ? 0 : Monitor_cmbbx.SelectedIndex;
            SettingsManager.BackgroundImage = BackgroundImage_cmbbx.SelectedItem as string ?? "";
            SettingsManager.AutoCheckUpdate = AutoCheckUpdate_chkbx.IsChecked == true;
            SettingsManager.AutoInstallUpdate = AutoInstallUpdate_chkbx.IsChecked == true;
            // Saved before anything is applied, so the docking below works from the new values.
            SettingsManager.SaveSettings();

            App._mainWindow.Topmost = SettingsManager.TopMost;
            // As the position timer does at start: docking only on the first monitor.
            if (SettingsManager.IsDocked && Interactions.GetMonitor() == 0)
                Interactions.DockMainWindow();
            else
                Interactions.UnDockMainWindow();

            Close();
        }

        // IsCancel alone closes only a dialog, and Settings is shown with Show.
        private void Cancel_btn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

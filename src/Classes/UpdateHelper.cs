/*
 * Runs the automatic update check on a background thread when the update manager allows it. The
 * thread queries the update service. If an update is reported, it joins the info lines into a
 * feature list and switches to the main window's dispatcher to fill the update panel. A newer
 * major version gets a download button and a notification. Any other update is installed at once
 * when auto-install is on. Otherwise it is offered with a download button for dynamic updates, or
 * an install button for the rest.
 */
using System;
using System.Windows;
using MetroSidebarLib;
using System.Windows.Controls;

namespace MetroSidebar.Classes
{
    public class UpdateHelper
    {
        public static void MainWindowCheckUpdate()
        {
            if (UpdateManager.CanCheckUpdate == true)
            {
                // The analytics event is recorded before the thread starts, so it counts checks
                // started rather than updates found.
                CSharpAnalytics.AutoMeasurement.Client.TrackEvent("Auto Update Check", "Update", "The automatic update checks", null, false);
                System.Threading.ThreadStart _updateThreadStart = delegate()
                {
                    string features = "";
                    // This call blocks the background thread, and _updateData is read only after
                    // it returns true.
                    if (UpdateManager.CheckForUpdates(OnlineTargets.SystemUpdate))
                    {
                        foreach (string info in UpdateManager._updateData.Info)
                        {
                            // Each info line ends with a newline: lines "A" and "B" give "A\nB\n".
                            features = features + info + '\n';
                        }

                        // Invoke is needed because the controls belong to the main window's UI
                        // thread; touching them from this background thread would throw.
                        App._mainWindow.Dispatcher.Invoke(() =>
                            {
                                // Only Major parts are compared: 2.0 against 1.9 takes this
                                // branch, while 1.5 against 1.2 goes to the update branch.
                                if (UpdateManager._updateData.Version.Major > UpdateManager.CurrentVersion.Major)
                                {
                                    App._mainWindow.NewUpdate_txtblck.Text = "New version (" + UpdateManager._updateData.Version + ") is available!";
                                    App._mainWindow.Install_btn.Content = "Download now!";
                                    // The handler hides the update panel before opening the
                                    // download page.
                                    App._mainWindow.Install_btn.Click += (_, _) =>
                                    {
                                        App._mainWindow.UpdateView_grd.Visibility = Visibility.Hidden;
                                        UpdateManager.VisitDownloadPage();
                                    };

                                    App._mainWindow.UpdateView_grd.Visibility = Visibility.Visible;
                                    App._mainWindow.Install_btn.Focus();

                                    Action action = new Action(() =>
                                    {
                                        WindowActivationHelper.ShowWindow(true);
                                    });
                                    // Clicking the notification brings the main window back
                                    // through ShowWindow.
                                    App._notificationWindow.Display("New Version available", UpdateManager._updateData.Version.ToString(), action);
                                }
                                else
                                {
                                    // With auto-install on, the updater starts straight away and
                                    // this code shows no panel or notification.
                                    if (SettingsManager.AutoInstallUpdate)
                                    {
                                        UpdateManager.StartUpdaterProcess(UpdateManager._updateData.Version.ToString());
                                    }
                                    else
                                    {
                                        App._mainWindow.NewUpdate_txtblck.Text = "New update (" + UpdateManager._updateData.Version + ") is available!";
                                        // Dynamic updates send the user to the download page
                                        // instead of starting the updater process.
                                        if (UpdateManager._updateData.Dynamic == true)
                                        {
                                            App._mainWindow.Install_btn.Content = "Download now!";
                                            App._mainWindow.Install_btn.Click += (_, _) =>
                                            {
                                                App._mainWindow.UpdateView_grd.Visibility = Visibility.Hidden;
                                                UpdateManager.VisitDownloadPage();
                                            };
                                        }
                                        else
                                        {
                                            App._mainWindow.Install_btn.Content = "Install now!";
                                            App._mainWindow.Install_btn.Click += (_, _) =>
                                            {
                                                App._mainWindow.UpdateView_grd.Visibility = Visibility.Hidden;
                                                UpdateManager.StartUpdaterProcess(UpdateManager._updateData.Version.ToString());
                                            };
                                        }

                                        App._mainWindow.UpdateView_grd.Visibility = Visibility.Visible;
                                        App._mainWindow.Install_btn.Focus();

                                        Action action = new Action(() =>
                                        {
                                            WindowActivationHelper.ShowWindow(true);
                                        });

                                        App._notificationWindow.Display("New Update available", UpdateManager._updateData.Version.ToString(), action);
                                    }
                                }

                                // Runs after either branch, including the auto-install path where
                                // this code doesn't show the panel.
                                App._mainWindow.Features_txtblck.Text = features;
                            });
                    }
                };
                // A background thread doesn't keep the process alive at exit while the check is
                // still waiting.
                new System.Threading.Thread(_updateThreadStart) { IsBackground = true }.Start();
            }
        }
    }
}

/*
 * Runs a WPF window around the login module. It loads IloginManager through MEF, wires
 * window-level Tab, dragging and exit messages to the shared messenger and globals, and shows the
 * module's login page. The window title follows PageManager.CurrentPage.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Input;

namespace DalviTra
{
    /// <summary>
    /// 示例宿主：做宿主程序的那一部分，通过 MEF 加载登录模块并显示登录页
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            SensorsInfoManager.SensorsHelp = new SensorsHelp();
            // Only Module.Login.dll in the program folder is scanned. GetExportedValue throws
            // unless exactly one export named IloginManager is found, and this happens before any
            // window exists.
            CompositionContainer container = new CompositionContainer(new DirectoryCatalog(AppContext.BaseDirectory, "Module.Login.dll"));
            IloginManager loginManager = container.GetExportedValue<IloginManager>("IloginManager");

            Application app = new Application();
            app.Startup += (sender, e) =>
            {
                Window window = new Window { Width = 420, Height = 560, Title = PageType.LoginPortalPage.ToString() };
                MessengerHelper.Register(window, CommonEvents.ExitApp, msg => Application.Current.Shutdown());
                MessengerHelper.Register(window, CommonEvents.CloseSoftEvent, msg => Application.Current.Shutdown());
                window.PreviewKeyDown += (s, args) =>
                {
                    // PreviewKeyDown tunnels, so Tab is seen before the focused box. Marking it
                    // handled stops WPF's own focus move and leaves focus handling to TabKeyEvent
                    // listeners.
                    if (args.Key == Key.Tab)
                    {
                        MessengerHelper.Send(LoginEvents.TabKeyEvent);
                        args.Handled = true;
                    }
                };
                window.MouseLeftButtonDown += (s, args) =>
                {
                    if (PrepareGlobalParams.IsEnableWindowPressMove)
                        window.DragMove();
                };
                // Subscribed before the first assignment below, so the title follows every page
                // change.
                PageManager.Instance.PropertyChanged += (s, args) => window.Title = PageManager.Instance.CurrentPage.ToString();
                PageManager.Instance.CurrentPage = PageType.LoginPortalPage;
                window.Content = loginManager.GetLoginPage();
                window.Show();
            };
            app.Run();
        }
    }
}

/*
 * Adds one Renga action that turns the current 3D view into a single JPEG and opens a StudioWindow
 * with it. Initialize must run first: it creates the application object, stores the plugin folder
 * and places the button both in the primary panel and in the 3D view's actions panel. On each
 * press, OnPhoto checks that a 3D view is active, captures a frame shaped like the main window's
 * client area, collects host details and opens the window. Errors during capture are appended to a
 * log under local application data and reported in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using GarreRia.Panel;

namespace GarreRia.Renga
{
    /// <summary>
    /// Плагин в палитру Renga. Кнопка «Фото по виду» снимает текущий 3D-вид одной картинкой,
    /// потом открывается окно студии.
    /// </summary>
    public sealed class GarreRiaPlugin : global::Renga.IPlugin
    {
        /// <summary>
        /// Pixel length of the frame's longer side; the shorter side is derived from the window
        /// aspect in FrameSize.
        /// </summary>
        private const int FrameLongSide = 3072;
        /// <summary>
        /// Holds the event sources so the Triggered handler stays attached until Stop disposes
        /// them.
        /// </summary>
        private readonly List<global::Renga.ActionEventSource> _events = new List<global::Renga.ActionEventSource>();
        private global::Renga.IApplication? _app;
        private string _folder = "";

        /// <summary>
        /// Кадр с длинной стороной <see cref="FrameLongSide"/> и с пропорцией окна Renga.
        /// </summary>
        private static (int Width, int Height) FrameSize(IntPtr hwnd)
        {
            var aspect = 16.0 / 9.0;                                     // если окно не увиделось
            // Example: a 1920x1080 client area gives an aspect of about 1.778, so the frame is
            // 3072x1728; a 1000x1500 area gives about 0.667, so the frame is 2048x3072.
            if (hwnd != IntPtr.Zero && GetClientRect(hwnd, out var r) && r.Right > r.Left && r.Bottom > r.Top)
                aspect = (r.Right - r.Left) / (double)(r.Bottom - r.Top);
            // Clamps extreme shapes, so a 4000x1000 window (aspect 4) is treated as 2.5 and yields
            // 3072x1229.
            aspect = Math.Max(0.5, Math.Min(2.5, aspect));
            return aspect >= 1
                ? (FrameLongSide, (int)Math.Round(FrameLongSide / aspect))
                : ((int)Math.Round(FrameLongSide * aspect), FrameLongSide);
        }

        public bool Initialize(string pluginFolder)
        {
            _folder = pluginFolder;
            // OnPhoto does nothing while this is still null.
            _app = new global::Renga.ApplicationClass();
            var ui = _app.UI;

            var action = ui.CreateAction();
            action.DisplayName = "Фото по виду";
            action.ToolTip = "Студия дома: фотореалистичная картинка по этому 3D-виду";
            var icon = Path.Combine(pluginFolder, "garreria.png");
            // The icon is optional; without the file the action shows only its name.
            if (File.Exists(icon))
            {
                var image = ui.CreateImage();
                image.LoadFromFile(icon);
                action.Icon = image;
            }

            var evt = new global::Renga.ActionEventSource(action);
            evt.Triggered += (_, _) => OnPhoto();
            _events.Add(evt);

            // Кнопку выводим и в основную панель через расширение, и в панель действий 3D-вида.
            var panel = ui.CreateUIPanelExtension();
            panel.AddToolButton(action);
            ui.AddExtensionToPrimaryPanel(panel);
            // The same action is placed a second time, limited to 3D views.
            ui.AddToolButtonToActionsPanel(action, global::Renga.ViewType.ViewType_View3D);
            return true;
        }

        public void Stop()
        {
            // Clearing the list after disposal means a second Stop has nothing left to dispose.
            foreach (var e in _events) e.Dispose();
            _events.Clear();
        }

        /// <summary>
        /// Нажатие одной кнопки = одно окно: снять вид и сразу отдать снимок в окно студии.
        /// </summary>
        private void OnPhoto()
        {
            if (_app == null) return;
            try
            {
                var view = _app.ActiveView;
                // A missing view or a non-3D view only shows a warning; no frame is taken.
                if (view == null || view.Type != global::Renga.ViewType.ViewType_View3D)
                {
                    _app.UI.ShowMessageBox(
                        global::Renga.MessageIcon.MessageIcon_Warning,
                        "Студия дома",
                        "Откройте 3D-вид, поставьте камеру, как вам нравится, и нажмите «Фото по виду» ещё раз.");
                    return;
                }

                // The main window handle is used both to size the frame and as the owner of the
                // studio window.
                var hwnd = new IntPtr(_app.GetMainWindowHandle());
                var jpeg = TakeFrame(view, hwnd);
                var info = new HostInfo
                {
                    Client = "renga",
                    ProgramName = "Renga",
                    ClientVersion = typeof(GarreRiaPlugin).Assembly.GetName().Version?.ToString(3) ?? "1.0.0",
                    HostVersion = _app.VersionS ?? "",
                    OwnerHandle = hwnd,
                    BaseUrl = ReadDevBaseUrl(),
                };
                // Папка и имя проекта, если проект сохранён.
                var projectPath = _app.Project?.FilePath;
                // For an unsaved project SaveFolder and ProjectName stay unset.
                if (!string.IsNullOrEmpty(projectPath))
                {
                    info.SaveFolder = Path.GetDirectoryName(projectPath);
                    info.ProjectName = Path.GetFileNameWithoutExtension(projectPath);
                }
                // Show is non-modal, so each press can open another window.
                new StudioWindow(info, jpeg).Show();
            }
            catch (Exception ex)
            {
                Log(ex);
                _app.UI.ShowMessageBox(
                    global::Renga.MessageIcon.MessageIcon_Error,
                    "Студия дома",
                    "Не получилось снять вид. Попробуйте ещё раз. Если повторится, напишите на support@company.example.");
            }
        }

        /// <summary>
        /// Снимает текущий 3D-вид в JPEG размером по <see cref="FrameSize"/>.
        /// </summary>
        private static byte[] TakeFrame(global::Renga.IView view, IntPtr hwnd)
        {
            // The screenshot service is looked up by name on the view after casting it to
            // IModelView.
            var service = (global::Renga.IScreenshotService)((global::Renga.IModelView)view).GetInterfaceByName("IScreenshotService");
            var settings = service.CreateSettings();
            var (width, height) = FrameSize(hwnd);
            settings.Width = width;
            settings.Height = height;
            var screenshot = service.MakeScreenshot(settings);
            // SaveToData returns an object, which is cast to the JPEG byte array.
            return (byte[])screenshot.SaveToData(global::Renga.ImageFormat.ImageFormat_JPG);
        }

        /// <summary>LocalApplicationData может лежать недоступно — лог в таком случае пропускаем.</summary>
        private void Log(Exception ex)
        {
            try
            {
                var folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "GarreRia");
                Directory.CreateDirectory(folder);
                // Each entry is one line: a sortable local timestamp, then the full exception
                // text.
                File.AppendAllText(Path.Combine(folder, "renga.log"), $"{DateTime.Now:s} {ex}{Environment.NewLine}");
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Файл garreria.url рядом с плагином — чтобы указать другой сайт.</summary>
        private string? ReadDevBaseUrl()
        {
            try
            {
                var path = Path.Combine(_folder, "garreria.url");
                // Trim drops surrounding whitespace such as a trailing newline from the stored
                // address.
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Sequential layout of four ints in Left, Top, Right, Bottom order matches the Win32 RECT
        /// the call fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        /// <summary>
        /// GetClientRect reports the client area with Left and Top at zero, so Right and Bottom
        /// give its size.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out Rect rect);
    }
}

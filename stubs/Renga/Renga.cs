// A stand-in for the Renga API: Renga (a Windows-only CAD program) cannot run here.
// It holds only what GarreRia's plug-in calls, and Host, the one running Renga of this process,
// which the example and the tests drive as Renga would: open a view and a project, read the panels, press a button.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Renga;

public interface IPlugin
{
    bool Initialize(string pluginFolder);
    void Stop();
}

public enum ViewType { ViewType_View3D }

public enum MessageIcon { MessageIcon_Warning, MessageIcon_Error }

public enum ImageFormat { ImageFormat_PNG, ImageFormat_JPG }

/// <summary>The running Renga, to which every <see cref="ApplicationClass"/> speaks, as the COM object does.</summary>
public static class Host
{
    public static UI UI { get; } = new UI();

    /// <summary>The open view: a <see cref="View3D"/>, or none.</summary>
    public static IView ActiveView { get; set; }

    /// <summary>The open project.</summary>
    public static Project Project { get; set; }
}

public interface IApplication
{
    UI UI { get; }
    IView ActiveView { get; }
    Project Project { get; }
    string VersionS { get; }
    int GetMainWindowHandle();
}

public sealed class ApplicationClass : IApplication
{
    public UI UI => Host.UI;
    public IView ActiveView => Host.ActiveView;
    public Project Project => Host.Project;
    /// <summary>
    /// Fixed text in this stub; Renga reports its own version here.
    /// </summary>
    public string VersionS => "stand-in";

    /// <summary>No window here.</summary>
    public int GetMainWindowHandle() => 0;
}

public sealed class Project
{
    public string FilePath { get; set; } = "";
}

public sealed class UI
{
    private readonly List<UIPanelExtension> _primaryPanel = new();
    private readonly Dictionary<ViewType, List<Action>> _actionsPanels = new();

    /// <summary>The buttons on the main panel, through the extensions added to it.</summary>
    public IEnumerable<Action> PrimaryPanelButtons => _primaryPanel.SelectMany(p => p.Buttons);

    /// <summary>The buttons on the actions panel of a view type.</summary>
    public IEnumerable<Action> ActionsPanelButtons(ViewType viewType) =>
        _actionsPanels.TryGetValue(viewType, out var buttons) ? buttons : Enumerable.Empty<Action>();

    public Action CreateAction() => new();
    public Image CreateImage() => new();
    public UIPanelExtension CreateUIPanelExtension() => new();
    public void AddExtensionToPrimaryPanel(UIPanelExtension panel) => _primaryPanel.Add(panel);

    public void AddToolButtonToActionsPanel(Action action, ViewType viewType)
    {
        if (!_actionsPanels.TryGetValue(viewType, out var buttons))
            _actionsPanels[viewType] = buttons = new List<Action>();
        buttons.Add(action);
    }

    public void ShowMessageBox(MessageIcon icon, string title, string message) =>
        Console.WriteLine($"[{icon}] {title}: {message}");

    /// <summary>
    /// Presses the button with this caption on any panel. A failing command is reported and Renga goes on.
    /// </summary>
    public void Press(string displayName)
    {
        var action = PrimaryPanelButtons.Concat(_actionsPanels.Values.SelectMany(b => b))
            .First(a => a.DisplayName == displayName);
        try
        {
            action.Trigger();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"The command «{displayName}» failed: {ex.GetType().Name}: {ex.Message}");
        }
    }
}

public sealed class UIPanelExtension
{
    internal List<Action> Buttons { get; } = new();

    public void AddToolButton(Action action) => Buttons.Add(action);
}

public sealed class Action
{
    public string DisplayName { get; set; } = "";
    public string ToolTip { get; set; } = "";
    public Image Icon { get; set; }

    internal event EventHandler Triggered;

    internal void Trigger() => Triggered?.Invoke(this, EventArgs.Empty);
}

/// <summary>Hands a button's presses on to the plug-in until it is disposed.</summary>
public sealed class ActionEventSource : IDisposable
{
    private readonly Action _action;

    public ActionEventSource(Action action)
    {
        _action = action;
        _action.Triggered += OnTriggered;
    }

    public event EventHandler Triggered;

    private void OnTriggered(object sender, EventArgs e) => Triggered?.Invoke(this, e);

    public void Dispose() => _action.Triggered -= OnTriggered;
}

public sealed class Image
{
    private Bitmap _bitmap;

    internal Image(Bitmap bitmap = null) => _bitmap = bitmap;

    public void LoadFromFile(string path) => _bitmap = new Bitmap(path);

    /// <summary>The picture encoded in the format asked, as the bytes of an array.</summary>
    public object SaveToData(ImageFormat format)
    {
        using var stream = new MemoryStream();
        _bitmap.Save(stream, format == ImageFormat.ImageFormat_JPG
            ? System.Drawing.Imaging.ImageFormat.Jpeg
            : System.Drawing.Imaging.ImageFormat.Png);
        return stream.ToArray();
    }
}

public interface IView
{
    ViewType Type { get; }
}

public interface IModelView
{
    object GetInterfaceByName(string name);
}

public interface IScreenshotService
{
    ScreenshotSettings CreateSettings();
    Image MakeScreenshot(ScreenshotSettings settings);
}

public sealed class ScreenshotSettings
{
    public int Width { get; set; }
    public int Height { get; set; }
}

/// <summary>A 3D view; it offers "IScreenshotService", whose screenshot is a blank picture of the size asked.</summary>
public sealed class View3D : IView, IModelView, IScreenshotService
{
    public ViewType Type => ViewType.ViewType_View3D;

    public object GetInterfaceByName(string name) => name == "IScreenshotService" ? this : null;

    public ScreenshotSettings CreateSettings() => new();

    /// <summary>
    /// A blank picture in this stub, where Renga renders what the view shows.
    /// </summary>
    public Image MakeScreenshot(ScreenshotSettings settings) => new(new Bitmap(settings.Width, settings.Height));
}

// Renga's part, and no more: loads GarreRia's plug-in from its folder, shows its buttons,
// presses «Фото по виду» and unloads the plug-in.
// Usage: Example.exe [project.rnp]: with a path, a 3D view of that saved project is open; without, no view.
using System;
using System.IO;
using System.Linq;
using System.Text;
using GarreRia.Renga;
using Renga;

// Cyrillic button captions need UTF-8 output; false leaves out the byte-order mark.
Console.OutputEncoding = new UTF8Encoding(false);
if (args.Length > 0)
{
    Host.Project = new Project { FilePath = Path.GetFullPath(args[0]) };
    Host.ActiveView = new View3D();
}

var plugin = new GarreRiaPlugin();
plugin.Initialize(Path.GetDirectoryName(typeof(GarreRiaPlugin).Assembly.Location));
Console.WriteLine("Main panel: " + string.Join(", ", Host.UI.PrimaryPanelButtons.Select(b => b.DisplayName)));
Console.WriteLine("3D view actions panel: " +
    string.Join(", ", Host.UI.ActionsPanelButtons(ViewType.ViewType_View3D).Select(b => b.DisplayName)));
// Press throws if no button has exactly this caption; a command that fails is only printed.
Host.UI.Press("Фото по виду");
plugin.Stop();

/*
 * Checks that initialising the plug-in puts one photo button, with caption, tooltip and icon, on
 * the main panel and the 3D actions panel, and that Stop ends its handling of presses.
 */
using System;
using System.IO;
using GarreRia.Renga;
using Renga;
using Xunit;

namespace GarreRia.Tests
{
    public class PluginTests
    {
        /// <summary>Renga loads the plug-in from its folder and unloads it on exit.</summary>
        [Fact]
        public void InitializePutsThePhotoButtonOnBothPanelsAndStopTakesItsPressesAway()
        {
            var plugin = new GarreRiaPlugin();
            Assert.True(plugin.Initialize(AppDomain.CurrentDomain.BaseDirectory));

            var button = Assert.Single(Host.UI.PrimaryPanelButtons);
            Assert.Equal("Фото по виду", button.DisplayName);
            Assert.Equal("Студия дома: фотореалистичная картинка по этому 3D-виду", button.ToolTip);
            Assert.NotNull(button.Icon);
            Assert.Same(button, Assert.Single(Host.UI.ActionsPanelButtons(ViewType.ViewType_View3D)));

            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                Host.UI.Press("Фото по виду");
                Assert.NotEqual("", console.ToString());
                // Cleared so the later check sees only what the second press writes.
                console.GetStringBuilder().Clear();

                plugin.Stop();
                // Press still finds the button after Stop, since nothing removes it from the
                // panels; empty output means the press no longer reached the plug-in.
                Host.UI.Press("Фото по виду");
                Assert.Equal("", console.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
            }
        }
    }
}

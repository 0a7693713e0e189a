using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;

namespace GarreRia.Panel;

/// <summary>
/// The studio: shows the editor's snapshot, sends it to the GarreRia API as soon as it opens and puts the
/// photorealistic picture that comes back in its place, ready to save.
/// </summary>
public sealed class StudioWindow : Window
{
    /// <summary>The API host, unless <see cref="HostInfo.BaseUrl"/> overrides it.</summary>
    public const string DefaultBaseUrl = "https://company.example/";

    /// <summary>
    /// One client shared by every window, so connections are reused.
    /// </summary>
    private static readonly HttpClient Http = new();

    private readonly HostInfo _info;
    private readonly Image _picture = new();
    private readonly Button _save = new() { Content = "Сохранить", IsEnabled = false, Padding = new Thickness(16, 4, 16, 4) };
    private byte[]? _photo;

    public StudioWindow(HostInfo info, byte[] frame)
    {
        _info = info;
        Title = $"Студия дома — {info.ProgramName}";
        Width = 1024;
        Height = 720;
        new WindowInteropHelper(this).Owner = info.OwnerHandle;   // stays above the editor

        _picture.Source = ImageUtil.Decode(frame);
        _save.Click += (_, _) => Save();
        var layout = new DockPanel();
        DockPanel.SetDock(_save, Dock.Bottom);
        layout.Children.Add(_save);
        layout.Children.Add(_picture);
        Content = layout;

        // The await resumes on the UI thread, so RenderAsync may set the picture and button
        // directly; its own catch keeps exceptions out of this handler.
        Loaded += async (_, _) => await RenderAsync(frame);
    }

    /// <summary>Posts the snapshot as the server wants it; the answer's body is the photo.</summary>
    private async Task RenderAsync(byte[] frame)
    {
        try
        {
            var upload = ImageUtil.ToUploadJpeg(frame, out _, out _);
            var request = new HttpRequestMessage(HttpMethod.Post, (_info.BaseUrl ?? DefaultBaseUrl).TrimEnd('/') + "/render")
            {
                Content = new ByteArrayContent(upload),
            };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            // Without validation, a name or version the header parser rejects cannot throw here.
            request.Headers.TryAddWithoutValidation("User-Agent",
                $"GarreRia-{_info.Client}/{_info.ClientVersion} ({_info.ProgramName} {_info.HostVersion})");

            using var response = await Http.SendAsync(request);
            // A non-success status throws and ends in the catch below, like any network or decode
            // failure.
            response.EnsureSuccessStatusCode();
            var photo = await response.Content.ReadAsByteArrayAsync();
            // Decoding before storing means an unreadable answer leaves _photo null and Save
            // disabled, so Save's non-null assertion holds.
            _picture.Source = ImageUtil.Decode(photo);
            _photo = photo;
            _save.IsEnabled = true;
        }
        catch (Exception)
        {
            // The snapshot stays shown; nothing retries on its own.
            MessageBox.Show(this,
                "Не получилось получить фото от сервера. Попробуйте ещё раз. Если повторится, напишите на support@company.example.",
                "Студия дома", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Save()
    {
        var dialog = new SaveFileDialog
        {
            InitialDirectory = _info.SaveFolder,
            FileName = _info.ProjectName,
            DefaultExt = ".jpg",
            Filter = "JPEG|*.jpg",
        };
        if (dialog.ShowDialog(this) == true)
            File.WriteAllBytes(dialog.FileName, _photo!);
    }
}

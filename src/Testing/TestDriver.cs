using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using SyroNex.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace SyroNex.Testing;

/// <summary>
/// Scripted functional testing, activated only by environment variables so nothing runs in a normal launch.
///
/// Launch with FENDEVEL_TEST_SCRIPT=...path to a script, with one command per line. Blank lines and lines
/// starting with '#' are skipped. Every command's result is written to driver.log in FENDEVEL_TEST_OUT,
/// which defaults to the script's folder. FENDEVEL_TEST_PLAYLIST can seed a playlist before the first screen.
///
/// "screen name" leaves a "name.want" file in the output folder. It then waits up to ten seconds for an
/// outside tool to remove that file after taking its screenshot. "shot name" renders the window to
/// "name.png" itself.
/// </summary>
public static class TestDriver
{
    /// <summary>
    /// Output folder for driver.log, screenshots and .want files. Log and Flush write nothing to
    /// disk while it is null, so entries logged before StartIfRequested sets it stay in memory
    /// until a later flush.
    /// </summary>
    private static string? _out;

    public static bool IsActive =>
        !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FENDEVEL_TEST_SCRIPT"));

    /// <summary>
    /// Seeds a default playlist from FENDEVEL_TEST_PLAYLIST (m3u|url|user|pass|name) before the first screen
    /// loads. Nothing is seeded if a playlist already exists.
    /// </summary>
    public static void SeedPlaylistIfRequested()
    {
        var spec = Environment.GetEnvironmentVariable("FENDEVEL_TEST_PLAYLIST");
        if (string.IsNullOrWhiteSpace(spec)) return;
        try
        {
            // Fields are m3u|url|user|pass|name. Any first field other than "m3u" is treated as
            // Xtream. At least two fields are needed, or p[1] throws and the catch logs it without
            // seeding.
            var p = spec.Split('|');
            var playlists = App.Services.GetRequiredService<PlaylistService>();
            var settings = App.Services.GetRequiredService<SettingsService>();
            // Blocks on the async call because this runs before the first screen. Any existing
            // playlist stops seeding, so a real setup is never overwritten.
            var existing = playlists.GetAllPlaylistsAsync().GetAwaiter().GetResult();
            if (existing.Count > 0) return;

            var playlist = new Models.Playlist
            {
                Name = p.Length > 4 && p[4].Length > 0 ? p[4] : "Test playlist",
                Type = p[0] == "m3u" ? "m3u" : "xtream",
                ServerUrl = p[0] == "m3u" ? null : p[1],
                M3uUrl = p[0] == "m3u" ? p[1] : null,
                Username = p.Length > 2 ? p[2] : null,
                Password = p.Length > 3 ? p[3] : null,
                IsDefault = true
            };
            var created = playlists.AddPlaylistAsync(playlist).GetAwaiter().GetResult();
            settings.DefaultPlaylistId = created.Id;
            Log($"seeded playlist {created.Id} {created.Type} {created.ServerUrl ?? created.M3uUrl}");
        }
        catch (Exception ex) { App.LogError("TestDriver.Seed", ex); }
    }

    public static void StartIfRequested()
    {
        if (!IsActive) return;
        var script = Environment.GetEnvironmentVariable("FENDEVEL_TEST_SCRIPT")!;
        // A missing or empty FENDEVEL_TEST_OUT falls back to the script's folder, and a bare file
        // name falls back to the working directory.
        var outDir = Environment.GetEnvironmentVariable("FENDEVEL_TEST_OUT");
        _out = string.IsNullOrEmpty(outDir) ? Path.GetDirectoryName(Path.GetFullPath(script)) ?? "." : outDir;
        Directory.CreateDirectory(_out);
        var queue = App.MainWindow.DispatcherQueue;

        Task.Run(async () =>
        {
            Log("driver start: " + script);
            foreach (var raw in File.ReadAllLines(script))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                // Splits into at most three parts, so "type box hello world" keeps "hello world"
                // whole as the text.
                var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    // Waits run on the background task and never on the UI thread, so the window
                    // keeps rendering and responding during the delay.
                    if (parts[0] == "wait") { await Task.Delay(int.Parse(parts[1])); continue; }
                    if (parts[0] == "screen")
                    {
                        var want = Path.Combine(_out!, parts[1] + ".want");
                        File.WriteAllText(want, DateTime.Now.ToString("O"));
                        // Polls every 250 ms, at most 40 times, which gives the ten-second limit.
                        // If the file is still there after that, the step is logged as done and
                        // the script moves on without failing.
                        for (int i = 0; i < 40 && File.Exists(want); i++)
                            await Task.Delay(250);
                        Log("screen " + parts[1]);
                        continue;
                    }
                    var result = await OnUi(queue, () => Execute(parts));
                    Log(line + (result.Length > 0 ? "  -> " + result : ""));
                }
                catch (Exception ex) { Log(line + "  !! " + ex.GetType().Name + ": " + ex.Message); }
            }
            Log("driver end");
            Flush();
        });
    }

    /// <summary>
    /// Runs an action on the UI thread and returns its result to the caller.
    /// </summary>
    private static async Task<string> OnUi(DispatcherQueue queue, Func<Task<string>> action)
    {
        var tcs = new TaskCompletionSource<string>();
        // Every control is touched on the UI thread. The script loop awaits the task source, so
        // commands run strictly one after another. A failure inside the action reaches the loop's
        // catch and is logged against that line.
        queue.TryEnqueue(async () =>
        {
            try { tcs.SetResult(await action()); }
            catch (Exception ex) { tcs.SetException(ex); }
        });
        return await tcs.Task;
    }

    private static async Task<string> Execute(string[] a)
    {
        switch (a[0])
        {
            case "back":
            {
                var nav = App.Services.GetRequiredService<NavigationService>();
                return nav.GoBack() ? "" : "cannot go back";
            }
            case "shot":
                await SaveShot(a[1]);
                return "";
            case "exit":
                // The log is flushed first because Exit ends the process, and the loop's own
                // "driver end" may never run.
                Flush();
                Application.Current.Exit();
                return "";
            case "nav":
            {
                // Drive the shell's navigation view: select the menu or footer item whose tag matches.
                var shell = (MainWindow)App.MainWindow;
                var nav = shell.GetNavigationView();
                // Menu and footer items are searched together. The first one whose tag matches,
                // ignoring case, wins, so a duplicate tag always selects the menu item.
                var target = nav.MenuItems.Concat(nav.FooterMenuItems)
                    .OfType<NavigationViewItem>()
                    .FirstOrDefault(i => string.Equals(i.Tag?.ToString(), a[1], StringComparison.OrdinalIgnoreCase));
                if (target == null) return "no nav item " + a[1];
                nav.SelectedItem = target;
                return "";
            }
            case "invoke":
            {
                var found = Find(a[1]);
                if (found == null) return "not found";
                AutomationPeer? peer = FrameworkElementAutomationPeer.CreatePeerForElement(found);
                // Toggle is checked before Invoke, so a control that supports both, such as a
                // toggle button, is toggled and not invoked.
                if (peer?.GetPattern(PatternInterface.Toggle) is IToggleProvider toggle) { toggle.Toggle(); return "toggled"; }
                if (peer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke) { invoke.Invoke(); return "invoked"; }
                return "no invoke pattern on " + found.GetType().Name;
            }
            case "select":
            {
                if (Find(a[1]) is not Selector selector) return "not a selector";
                selector.SelectedIndex = int.Parse(a[2]);
                return "count " + selector.Items.Count;
            }
            case "click":
            {
                // Invoke or select a whole item of a list. The item is scrolled into view first so that
                // its container exists before it is looked up.
                if (Find(a[1]) is not ListViewBase list) return "not a list";
                var index = int.Parse(a[2]);
                // Only the upper bound is checked. A negative index makes the Items lookup throw,
                // and the loop logs that as a failed step.
                if (index >= list.Items.Count) return "index out of range, count " + list.Items.Count;
                list.ScrollIntoView(list.Items[index]);
                // Containers are realized asynchronously after ScrollIntoView. The fixed 400 ms
                // delay gives layout a chance to create one before ContainerFromIndex is called,
                // which otherwise may return null.
                await Task.Delay(400);
                if (list.ContainerFromIndex(index) is not UIElement container) return "no container";

                AutomationPeer? peer = FrameworkElementAutomationPeer.CreatePeerForElement(container);
                if (peer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke) { invoke.Invoke(); return "invoked item " + index; }
                if (peer?.GetPattern(PatternInterface.SelectionItem) is ISelectionItemProvider sel) { sel.Select(); return "selected item " + index; }
                return "no pattern on " + container.GetType().Name;
            }
            case "itembutton":
            {
                // Invoke the first button inside the list item at that index.
                if (Find(a[1]) is not ListViewBase list) return "not a list";
                var index = int.Parse(a[2]);
                if (index >= list.Items.Count) return "index out of range, count " + list.Items.Count;
                list.ScrollIntoView(list.Items[index]);
                await Task.Delay(400);
                var container = list.ContainerFromIndex(index);
                if (container == null) return "no container";
                var button = FindChild<ButtonBase>(container);
                if (button == null) return "no button in item";
                AutomationPeer? peer = FrameworkElementAutomationPeer.CreatePeerForElement(button);
                if (peer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke) { invoke.Invoke(); return "invoked " + button.Name; }
                return "no invoke pattern";
            }
            case "type":
            {
                if (Find(a[1]) is not TextBox box) return "not a textbox";
                box.Text = a.Length > 2 ? a[2] : "";
                return "";
            }
            default:
                return "unknown command";
        }
    }

    private static T? FindChild<T>(DependencyObject root) where T : DependencyObject
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            // Depth-first search in child order, so the first matching descendant is returned,
            // even if it is nested inside an earlier sibling.
            if (child is T match) return match;
            var deeper = FindChild<T>(child);
            if (deeper != null) return deeper;
        }
        return null;
    }

    /// <summary>
    /// Finds a named element on the current page. If the page doesn't have it, the window's content
    /// is searched instead.
    /// </summary>
    private static FrameworkElement? Find(string name)
    {
        var shell = (MainWindow)App.MainWindow;
        var page = App.Services.GetRequiredService<NavigationService>().Frame?.Content as FrameworkElement;
        // The page's name scope is searched before the shell. A name that exists in both resolves
        // to the page's element.
        if (page?.FindName(name) is FrameworkElement byFrame) return byFrame;
        return (shell.Content as FrameworkElement)?.FindName(name) as FrameworkElement;
    }

    /// <summary>
    /// Renders the current window content to a PNG in the output folder.
    /// </summary>
    private static async Task SaveShot(string name)
    {
        var element = (FrameworkElement)App.MainWindow.Content;
        var bitmap = new RenderTargetBitmap();
        await bitmap.RenderAsync(element);
        var pixels = await bitmap.GetPixelsAsync();

        using var stream = new InMemoryRandomAccessStream();
        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
        // RenderTargetBitmap pixels come out as premultiplied BGRA8, and the encoder is given the
        // same format and size so the PNG matches the render.
        encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, 96, 96, pixels.ToArray());
        await encoder.FlushAsync();

        // The encoder leaves the position at the end of the stream. It is rewound so the read
        // starts at the PNG's first byte.
        stream.Seek(0);
        var bytes = new byte[stream.Size];
        await stream.ReadAsync(bytes.AsBuffer(), (uint)stream.Size, InputStreamOptions.None);
        File.WriteAllBytes(Path.Combine(_out!, name + ".png"), bytes);
    }

    private static readonly List<string> _log = new();

    private static void Log(string s)
    {
        var line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + s;
        lock (_log) _log.Add(line);
        Flush();
    }

    private static void Flush()
    {
        // The whole log is rewritten on every call, so driver.log always shows every step so far
        // even if the app is killed. Write errors are ignored so logging can never break a step.
        try { if (_out != null) lock (_log) File.WriteAllLines(Path.Combine(_out, "driver.log"), _log); } catch { }
    }
}

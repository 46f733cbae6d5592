/*
 * A development-only window that hosts an assistant view model over the in-memory sample gateway.
 * When a capture directory is given, it plays scripted chats after the first render and closes.
 * Each chat drives the view model's send, apply, cancel, undo and new-chat commands. Between steps
 * it polls busy, mascot and pending-card state and saves PNG snapshots. Without a capture
 * directory it stays open for interactive use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Assistant;

namespace SoldaZa.App.AssistantDemo;

public partial class AssistantDemoWindow : Window
{
    /// <summary>
    /// Matched as the whole argument, case-insensitively, in IsRequested.
    /// </summary>
    public const string LaunchFlag = "--assistant-demo";
    private const string CaptureFlag = "--capture=";
    private const string ScenarioFlag = "--scenario=";
    private readonly DemoContext _context;
    /// <summary>
    /// Null means interactive mode, so no capture runs and the window stays open.
    /// </summary>
    private readonly string? _captureDirectory;
    /// <summary>
    /// Defaults to "pro"; only "lock" is handled specially, and any other value runs the full
    /// script.
    /// </summary>
    private readonly string _scenario;

    public AssistantDemoWindow(IReadOnlyList<string> args)
    {
        // Seven characters are dropped, so "--lang=en" becomes "en"; this runs before
        // InitializeComponent, so the content is built after the language change.
        if (args.FirstOrDefault(arg => arg.StartsWith("--lang=", StringComparison.OrdinalIgnoreCase)) is { } language)
            Presentation.Localization.Loc.Instance.SetLanguage(language[7..]);
        InitializeComponent();
        // For example "--capture=shots" gives "shots"; a bare "--capture=" gives an empty string,
        // not null.
        _captureDirectory = args.FirstOrDefault(arg => arg.StartsWith(CaptureFlag, StringComparison.OrdinalIgnoreCase))?[CaptureFlag.Length..];
        _scenario = args.FirstOrDefault(arg => arg.StartsWith(ScenarioFlag, StringComparison.OrdinalIgnoreCase))?[ScenarioFlag.Length..] ?? "pro";
        _context = new DemoContext();
        DataContext = _context;
        // Capture waits for ContentRendered so the first layout and render have happened before
        // any snapshot.
        ContentRendered += async (_, _) =>
        {
            if (_captureDirectory is not null)
                await CaptureAsync(_captureDirectory, _scenario);
        };
        Activated += (_, _) => _context.IsForeground = true;
        // While capturing, the host keeps reporting foreground even if another window takes focus.
        Deactivated += (_, _) => _context.IsForeground = _captureDirectory is not null;
    }

    /// <summary>
    /// Requires both a dev build and the exact launch flag.
    /// </summary>
    public static bool IsRequested(IReadOnlyList<string> args, bool isDevBuild) => isDevBuild && args.Any(arg => string.Equals(arg, LaunchFlag, StringComparison.OrdinalIgnoreCase));

    private async Task CaptureAsync(string directory, string scenario)
    {
        Directory.CreateDirectory(directory);
        var vm = _context.Assistant;
        await Task.Delay(1200);
        // Only the "en" language writes "en-" file names, and the English path stops after the
        // single rule-removal card.
        var english = Presentation.Localization.Loc.Instance.CurrentLanguage == "en";
        var prefix = english ? "en-" : string.Empty;
        try
        {
            Save(MascotPanel, directory, prefix + "maskot-durumlari.png");
            // The lock scenario asks one question, saves one snapshot and returns; the finally
            // block still closes the window.
            if (scenario == "lock")
            {
                await AskAsync(vm, english ? "Chrome is lagging, can you help?" : "Chrome kasıyor, yardım eder misin?");
                await WaitIdleAsync(vm);
                Save(Root, directory, prefix + "pro-kilidi.png");
                return;
            }
            if (english)
            {
                // The send task is not awaited here, so WaitForCardAsync can catch a pending card
                // while the turn is still running.
                var send = AskAsync(vm, "Chrome lags a lot while I play. Can you remove its rule?");
                if (await WaitForCardAsync(vm, send, "Yes, remove the Chrome rule.") is { } englishCard)
                {
                    await Task.Delay(500);
                    Save(Root, directory, "en-sohbet-onay-karti.png");
                    englishCard.ApplyCommand.Execute(null);
                    await WaitIdleAsync(vm);
                    Save(Root, directory, "en-sohbet.png");
                }
                return;
            }
            var send1 = AskAsync(vm, "Chrome çok kasıyor, oyun oynarken de takılıyor. Chrome kuralını kaldırır mısın?");
            // Waits up to 15 s for the Thinking state so the snapshot shows the turn in progress.
            await WaitAsync(() => vm.MascotState == AssistantMascotState.Thinking, 15);
            await Task.Delay(350);
            Save(Root, directory, "sohbet-dusunuyor.png");
            var card1 = await WaitForCardAsync(vm, send1, "Evet, Chrome kuralını kaldır.");
            if (card1 is not null)
            {
                await Task.Delay(500);
                Save(Root, directory, "onay-karti.png");
                card1.ApplyCommand.Execute(null);
                await WaitIdleAsync(vm);
                Save(Root, directory, "uygulandi-geri-al.png");
                // Undo runs only when the last result row reports CanUndo.
                if (vm.Rows.OfType<AssistantResultRow>().LastOrDefault() is { CanUndo: true } result)
                {
                    await result.UndoCommand.ExecuteAsync(null);
                    await Task.Delay(500);
                    Save(Root, directory, "geri-alindi.png");
                }
            }

            // Each scenario starts a new chat so earlier rows do not appear in its snapshots.
            vm.NewChatCommand.Execute(null);
            var send2 = AskAsync(vm, "Discord'dan ses gelmiyor, arkadaşlarımı kesik kesik duyuyorum. SoldaZa bir şey mi yaptı?");
            var card2 = await WaitForCardAsync(vm, send2, "Evet, Discord'daki kısıtlamayı kaldır.");
            if (card2 is not null)
            {
                await Task.Delay(500);
                Save(Root, directory, "discord-cekirdek-karti.png");
                card2.ApplyCommand.Execute(null);
                await WaitIdleAsync(vm);
                Save(Root, directory, "discord-uygulandi.png");
            }

            vm.NewChatCommand.Execute(null);
            var send3 = AskAsync(vm, "RAM çok kullanılıyor. Spotify'ı kapatır mısın?");
            var close = await WaitForCardAsync(vm, send3, "Evet, Spotify.exe'yi kapat.");
            if (close is not null)
            {
                await Task.Delay(500);
                Save(Root, directory, "kapatma-karti-geri-alinamaz.png");
                // This card is cancelled rather than applied, and the next request follows in the
                // same chat.
                close.CancelCommand.Execute(null);
                await WaitIdleAsync(vm);
            }
            await AskAsync(vm, "explorer.exe'yi de kapat.");
            await WaitIdleAsync(vm);
            Save(Root, directory, "kritik-surec-reddi.png");

            vm.NewChatCommand.Execute(null);
            await AskAsync(vm, "Şu an durum ne? Son yaptığın işlemleri de kısaca özetle.");
            await WaitIdleAsync(vm);
            Save(Root, directory, "durum-cevabi.png");

            vm.NewChatCommand.Execute(null);
            await AskAsync(vm, "Oyun dondu ve kapandı. Ekran kartı overclock'u yüzünden olabilir mi? %20 düşürür müsün?");
            await WaitIdleAsync(vm);
            Save(Root, directory, "gpu-oyun-dondu.png");
        }
        finally
        {
            Close();
        }
    }

    /// <summary>
    /// Waits up to 120 s for the turn to finish, then 5 s for the Idle mascot, then 400 ms to
    /// settle; timeouts do not throw, so capture goes on regardless.
    /// </summary>
    private static async Task WaitIdleAsync(AssistantViewModel vm)
    {
        await WaitAsync(() => !vm.IsBusy, 120);
        await WaitAsync(() => vm.MascotState == AssistantMascotState.Idle, 5);
        await Task.Delay(400);
    }

    /// <summary>
    /// The returned task completes when the send command finishes the turn.
    /// </summary>
    private static Task AskAsync(AssistantViewModel vm, string text)
    {
        vm.InputText = text;
        return vm.SendCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Allows at most three turns: the original and two follow-ups. Each wait lasts up to 90 s for
    /// a pending card or a finished turn. A turn that ends without a card is awaited, which
    /// rethrows its failure, and then followUp is sent. The result is the latest pending card, or
    /// null.
    /// </summary>
    private static async Task<AssistantConfirmationRow?> WaitForCardAsync(AssistantViewModel vm, Task turn, string followUp)
    {
        for (var attempt = 0; attempt < 2; attempt++)
        {
            await WaitAsync(() => vm.Rows.OfType<AssistantConfirmationRow>().Any(row => row.IsPending) || turn.IsCompleted, 90);
            if (vm.Rows.OfType<AssistantConfirmationRow>().LastOrDefault(row => row.IsPending) is { } row)
                return row;
            await turn;
            turn = AskAsync(vm, followUp);
        }
        await WaitAsync(() => vm.Rows.OfType<AssistantConfirmationRow>().Any(row => row.IsPending) || turn.IsCompleted, 90);
        return vm.Rows.OfType<AssistantConfirmationRow>().LastOrDefault(row => row.IsPending);
    }

    /// <summary>
    /// Polls every 100 ms and returns silently at the deadline; a condition that is already true
    /// returns at once.
    /// </summary>
    private static async Task WaitAsync(Func<bool> condition, int seconds)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < deadline)
            await Task.Delay(100);
    }

    /// <summary>
    /// Draws the window background and then the element at its layout size, so transparent areas
    /// are filled. Rendering at 120 DPI scales 96-DPI units by 1.25, so an 800×600 element gives a
    /// 1000×750 PNG.
    /// </summary>
    private void Save(FrameworkElement element, string directory, string name)
    {
        element.UpdateLayout();
        var size = new Size(element.ActualWidth, element.ActualHeight);
        var visual = new DrawingVisual();
        using (var context = visual.RenderOpen())
        {
            context.DrawRectangle(Background, null, new Rect(size));
            context.DrawRectangle(new VisualBrush(element) { Stretch = Stretch.None }, null, new Rect(size));
        }
        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width * 1.25), (int)Math.Ceiling(size.Height * 1.25), 120, 120, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        // File.Create overwrites any existing file with the same name.
        using var stream = File.Create(Path.Combine(directory, name));
        encoder.Save(stream);
    }

    private sealed partial class DemoContext : ObservableObject, IAssistantHost
    {
        /// <summary>
        /// The generated IsForeground property raises change notifications and starts true.
        /// </summary>
        [ObservableProperty]
        private bool _isForeground = true;

        public DemoContext()
        {
            // Tool calls go through the in-memory sample gateway and a detached app context with
            // GPU preference support turned on.
            var executor = new AssistantToolExecutor(InMemoryAssistantSystemGateway.Sample(),
                new DetachedAssistantAppContext { SupportsGpuPreference = true }, AssistantRedactor.ForCurrentMachine());
            // Any language other than "tr" is reported to the conversation as "en".
            var conversation = new AssistantConversation(AssistantApi.ForDevelopment(), AssistantDevOverride.Session, null, executor,
                () => Presentation.Localization.Loc.Instance.CurrentLanguage == "tr" ? "tr" : "en");
            Assistant = new AssistantViewModel(conversation, this, null, null);
        }
        public AssistantViewModel Assistant { get; }
        /// <summary>
        /// The demo host ignores upgrade and account requests.
        /// </summary>
        public void RequestAssistantUpgrade() { }
        public void OpenAccount() { }
    }
}

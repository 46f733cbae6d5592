/*
 * Builds six boost interaction sessions, shows them together in one developer window, and sends
 * each toolbar action to every session: stage scenario, auto flow, ultra lock and reset. Window
 * activation, visibility, minimizing and the background checkbox combine into one foreground flag
 * that is pushed to all sessions. Closing the window stops every session. IsRequested decides
 * whether the window should open at all.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SoldaZa.App.Controls;

namespace SoldaZa.App.BoostWorkshop;

public partial class BoostWorkshopWindow : Window
{
    public const string LaunchFlag = "--boost-workshop";

    public IReadOnlyList<BoostWorkshopSession> Sessions { get; }

    public BoostWorkshopWindow()
    {
        Sessions =
        [
            new BoostWorkshopSession("00", "Mevcut kadran",
                "Referans: bugünkü hız göstergesi. Tek dokunuş anahtar; durum yalnız alt yazıda."),
            new BoostWorkshopSession("01", "Ateşleme",
                "Tek dokunuş. Motor çalıştırma düğmesi: LED halka devir alır; oyun aranırken ışık halkada döner, oyun algılanınca hızlanır."),
            new BoostWorkshopSession("02", "Turbo şarj",
                "Basılı tut (0,8 sn). Halka dolunca turbo kilitlenir, erken bırakmak iptal eder; kapatmak da basılı tutmakla. " +
                "Türbin hızı aşamayı gösterir. Klavye: Boşluk'u basılı tut."),
            new BoostWorkshopSession("03", "Gaz kolu",
                "Sağa kaydır: %80'i geçince açılır, sola çekince kapanır; kısa dokunuş yalnız yönü gösterir. " +
                "Açıkken şevronlar akar. Klavye: → / ←."),
            new BoostWorkshopSession("04", "Vites",
                "Üç kademe: KAPALI · BOOST · ULTRA. Ultra Boost ayrı onay kutusu yerine vitesin üst kademesi; " +
                "ivme sütunu kademeyi doldurur. Klavye: ↑ / ↓."),
            new BoostWorkshopSession("05", "Launch control",
                "Dokun → 3·2·1 sayım → kalkış. Sayımda tekrar dokunmak iptal eder, açıkken dokunmak kapatır. Açıkken hız çizgileri akar.")
        ];
        // Sessions is filled and the window made its own data context before InitializeComponent,
        // so markup bindings to Sessions find the list as soon as they are created.
        DataContext = this;
        InitializeComponent();

        // Each of these events can change one of the conditions read in ApplyForeground, so the
        // flag is recomputed on every one of them.
        Activated += (_, _) => ApplyForeground();
        Deactivated += (_, _) => ApplyForeground();
        StateChanged += (_, _) => ApplyForeground();
        IsVisibleChanged += (_, _) => ApplyForeground();
        Closed += (_, _) =>
        {
            foreach (var session in Sessions)
                session.Stop();
        };
    }

    /// <summary>
    /// Both conditions must hold. For example, "--BOOST-WORKSHOP" matches on a dev build because
    /// the comparison ignores case, but any arguments return false on a non-dev build.
    /// </summary>
    public static bool IsRequested(IReadOnlyList<string> args, bool isDevBuild)
    {
        return isDevBuild && args.Any(arg =>
            string.Equals(arg, LaunchFlag, System.StringComparison.OrdinalIgnoreCase));
    }

    private void ApplyForeground()
    {
        // A null (indeterminate) background checkbox counts as unchecked, so it does not force
        // background mode.
        var foreground = IsActive && IsVisible && WindowState != WindowState.Minimized && BackgroundBox.IsChecked != true;
        foreach (var session in Sessions)
            session.IsForeground = foreground;
    }

    private void OnScenario(object sender, RoutedEventArgs e)
    {
        // Buttons without a string Tag, or whose Tag parses to no BoostWorkshopStage, are ignored
        // silently.
        if (sender is not Button { Tag: string tag }
            || !System.Enum.TryParse<BoostWorkshopStage>(tag, out var stage))
        {
            return;
        }

        foreach (var session in Sessions)
            session.ApplyScenario(stage);
    }

    private void OnAutoFlow(object sender, RoutedEventArgs e)
    {
        // An indeterminate checkbox maps to false here.
        foreach (var session in Sessions)
            session.IsAutoFlow = AutoFlowBox.IsChecked == true;
    }

    private void OnUltraLock(object sender, RoutedEventArgs e)
    {
        var locked = UltraLockBox.IsChecked == true;
        foreach (var session in Sessions)
        {
            session.IsUltraBoostLocked = locked;
            // Locking also clears any ultra selection, so no session stays in the locked-out tier.
            // Unlocking leaves selections as they are.
            if (locked)
                session.IsUltraBoostSelected = false;
        }
    }

    private void OnBackground(object sender, RoutedEventArgs e) => ApplyForeground();

    private void OnResetAll(object sender, RoutedEventArgs e)
    {
        foreach (var session in Sessions)
            session.Reset();
    }

    private void OnResetCard(object sender, RoutedEventArgs e)
    {
        // A card's reset button inherits that card's session as its DataContext, so only that card
        // is reset.
        if (sender is FrameworkElement { DataContext: BoostWorkshopSession session })
            session.Reset();
    }
}

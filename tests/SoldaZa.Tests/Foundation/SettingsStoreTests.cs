/*
 * Checks the UI settings store against a temp file: a truncated JSON file loads as defaults
 * instead of throwing, successive load-modify-save rounds keep each other's sections, and a write
 * that cannot land comes back as a failed result carrying an error type.
 */
using SoldaZa.Presentation;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Tests.Foundation;

public sealed class SettingsStoreTests
{
    [Fact]
    public void DamagedFileLoadsDefaultsAndSaveKeepsOtherSections()
    {
        using var dir = new TempDirectory();
        var store = new UiSettingsStore(dir.File("settings.json"));
        // The text stops in the middle of the object, so it is not valid JSON. Load still returns
        // defaults, and Language is null even though the text begins with a Language value.
        File.WriteAllText(store.FilePath, "{ \"Language\": \"de\", \"Widget\": ");

        var loaded = store.Load();
        Assert.Null(loaded.Language);
        Assert.False(loaded.Widget.Enabled);

        // Load-modify-save, as every screen does: one section changes, the others survive.
        loaded.Language = "de";
        loaded.Widget = new WidgetSettings { Enabled = true, Metrics = WidgetMetric.CpuUsage };
        store.Save(loaded);
        var again = store.Load();
        // The second round changes only SkipGpuTuning and saves through TrySave; the final load
        // shows that Language and Widget from the first round were kept.
        again.SkipGpuTuning = true;
        Assert.True(store.TrySave(again).Succeeded);

        var final = store.Load();
        Assert.Equal("de", final.Language);
        Assert.True(final.SkipGpuTuning);
        Assert.True(final.Widget.Enabled);
        Assert.Equal(WidgetMetric.CpuUsage, final.Widget.Metrics);
    }

    [Fact]
    public void FailedWriteIsReportedNotThrown()
    {
        using var dir = new TempDirectory();
        // The settings path is a folder, so the final move cannot replace it.
        var store = new UiSettingsStore(Directory.CreateDirectory(dir.File("settings.json")).FullName);

        var result = store.TrySave(new UiSettings { Language = "en" });

        Assert.False(result.Succeeded);
        // A failed TrySave carries a non-empty ErrorType rather than an exception.
        Assert.False(string.IsNullOrEmpty(result.ErrorType));
    }
}

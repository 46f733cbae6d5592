using SoldaZa.Presentation;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Startup;

namespace SoldaZa.Tests.Foundation;

/// <summary>Start with Windows and the language choice.</summary>
public sealed class StartupAndLanguageJobTests
{
    private sealed class Registration(StartupRegistrationState state) : IStartupRegistration
    {
        public List<bool> Calls { get; } = [];
        public StartupRegistrationResult Read() => new(state);
        public StartupRegistrationResult SetEnabled(bool enabled)
        {
            Calls.Add(enabled);
            state = enabled ? StartupRegistrationState.Enabled : StartupRegistrationState.Disabled;
            return new(state);
        }
    }

    [Fact]
    public void FirstRunRegistersOnceAndTheUsersChoiceStands()
    {
        using var dir = new TempDirectory();
        var store = new UiSettingsStore(dir.File("settings.json"));
        var registration = new Registration(StartupRegistrationState.Disabled);

        var first = new StartupSettingsViewModel(registration, store);
        first.Initialize();
        Assert.True(first.StartWithWindows);
        Assert.True(store.Load().StartupRegistrationInitialized);

        first.StartWithWindows = false;
        // The next start finds the first-run step done and leaves the user's "off" alone.
        var next = new StartupSettingsViewModel(registration, store);
        next.Initialize();
        Assert.False(next.StartWithWindows);
        Assert.Equal([true, false], registration.Calls);
        Assert.Equal(string.Empty, next.ErrorText);
    }

    [Fact]
    public void EntryDisabledByWindowsIsShownAndNotOverridden()
    {
        using var dir = new TempDirectory();
        var store = new UiSettingsStore(dir.File("settings.json"));
        var registration = new Registration(StartupRegistrationState.DisabledByWindows);

        var startup = new StartupSettingsViewModel(registration, store);
        startup.Initialize();

        // Windows' own "off" is not turned back on by the first-run default.
        Assert.Empty(registration.Calls);
        Assert.False(startup.StartWithWindows);
        Assert.Equal(Loc.Instance["Startup.DisabledByWindows"], startup.ErrorText);
    }

    [Fact]
    public void SavedLanguageIsTheOneTheStringsComeFrom()
    {
        using var dir = new TempDirectory();
        File.WriteAllText(dir.File("en.json"), "{ \"Nav.Widget\": \"Widget\" }");
        File.WriteAllText(dir.File("de.json"), "{ \"_displayName\": \"Deutsch\", \"Nav.Widget\": \"Minianzeige\" }");
        var store = new UiSettingsStore(dir.File("settings.json"));
        var strings = new LocalizationService([dir.Path]);

        // Settings page: switch, then save the code the service reports.
        strings.SetLanguage("de");
        var settings = store.Load();
        settings.Language = strings.CurrentLanguage;
        store.Save(settings);

        // Next start: the stored code is applied before any window reads a string.
        var restarted = new LocalizationService([dir.Path]);
        restarted.SetLanguage(store.Load().Language ?? "en");
        Assert.Equal("Minianzeige", restarted[LocKeys.NavWidget]);
        // A stored code with no strings falls back to English.
        restarted.SetLanguage("xx");
        Assert.Equal("Widget", restarted[LocKeys.NavWidget]);
    }

    [Fact]
    public void ShippedLanguagesAreListedAndSwitchingToTurkishChangesTheStrings()
    {
        // The files shipped beside the program, read as Loc reads them; a service of its own keeps
        // the shared Loc.Instance, which other tests read, in English.
        var strings = new LocalizationService([Path.Combine(AppContext.BaseDirectory, "locales")]);
        Assert.Equal(["en", "tr"], strings.AvailableLanguages.Select(language => language.Code));
        var english = strings[LocKeys.NavSettings];
        strings.SetLanguage("tr");
        Assert.NotEqual(english, strings[LocKeys.NavSettings]);
    }
}

[CollectionDefinition(nameof(SharedLanguage), DisableParallelization = true)]
public sealed class SharedLanguage;

/// <summary>The language choice through MainViewModel, which switches the shared Loc.Instance: it runs alone.</summary>
[Collection(nameof(SharedLanguage))]
public sealed class LanguageChoiceJobTests
{
    [Fact]
    public void The_selector_starts_on_the_loaded_language_and_choosing_another_switches_and_saves_it()
    {
        using var dir = new TempDirectory();
        var store = new UiSettingsStore(dir.File("settings.json"));
        Loc.Instance.SetLanguage("tr");
        try
        {
            var vm = new MainViewModel(new SoldaZa.IpcClient.SoldaZaPipeClient("SoldaZa.Tests.unused"),
                NullSystemTelemetrySampler.Instance, uiSettingsStore: store);
            Assert.Equal("tr", vm.SelectedLanguage.Code);
            vm.SelectedLanguage = vm.Languages.First(language => language.Code == "en");
            Assert.Equal(("en", "en"), (Loc.Instance.CurrentLanguage, store.Load().Language));
        }
        finally
        {
            Loc.Instance.SetLanguage("en");
        }
    }
}

/*
 * Tracks one install, update, repair or uninstall run and turns its state into localized text for
 * the UI. Callers report events in order: readiness or application checks, Begin, package
 * preparation, BeginPackage with Windows Installer action names, percentages, and finally
 * Complete. Most events go through Change, which moves the private Stage, works out the four-step
 * index and appends a timestamped activity line. Once a terminal stage is reached, nearly every
 * mutator returns early, so late events leave the outcome as it is. Snapshot and FromSnapshot
 * carry the state as plain values, and FromSnapshot rejects out-of-range or inconsistent data.
 */
using System.Diagnostics;

namespace SoldaZa.Installer;

/// <summary>
/// The primary-constructor flag picks Turkish or English for every string through Pick. A new
/// instance starts in Detect with no percentage and a stopped clock.
/// </summary>
public sealed class InstallerProgress(InstallerOperation operation, bool turkish)
{
    /// <summary>
    /// Captured into a field so that Pick can read it on every property access.
    /// </summary>
    private bool turkish = turkish;
    public InstallerOperation Operation { get; private set; } = operation;
    public int? Percentage { get; private set; }
    /// <summary>
    /// These four stages are terminal. Change, Complete, Ready and the other event methods check
    /// this property first, so nothing leaves these stages once reached.
    /// </summary>
    public bool IsFinished { get => stage is Stage.Success or Stage.Failure or Stage.Cancelled or Stage.Unavailable; }
    public bool Succeeded { get => stage == Stage.Success; }
    /// <summary>
    /// Only a successful run whose stored exit code is exactly 3010 asks for a restart. That is the
    /// Windows Installer success-with-reboot code, and Description checks the same value.
    /// </summary>
    public bool RestartRequired { get => Succeeded && result == 3010; }
    public bool CanBegin { get => stage == Stage.Ready; }
    /// <summary>
    /// These are the stages where setup waits for the user to deal with a running application
    /// before it can continue.
    /// </summary>
    public bool ApplicationChoiceRequired
    { get => stage is Stage.ApplicationOpen or Stage.ApplicationManual or Stage.ApplicationUnknown or Stage.ApplicationCloseFailed or Stage.ApplicationCloseTimedOut; }
    /// <summary>
    /// This is a subset of ApplicationChoiceRequired without the manual and unknown cases, where an
    /// automatic close can still be offered. ActionText switches to the close-and-continue label on
    /// it.
    /// </summary>
    public bool CanCloseApplication { get => stage is Stage.ApplicationOpen or Stage.ApplicationCloseFailed or Stage.ApplicationCloseTimedOut; }
    /// <summary>
    /// The checking and closing stages are added to the choice stages. Headline uses this to keep
    /// showing the stage Title instead of the operation headline.
    /// </summary>
    private bool ApplicationPreparation { get => ApplicationChoiceRequired || stage is Stage.CheckApplication or Stage.CloseApplication; }
    public bool CancellationPending { get => cancelling; }
    public bool HasBegun { get; private set; }
    /// <summary>
    /// The offset restored from a snapshot is added to the live stopwatch. A restored run that had
    /// 90 s recorded therefore continues counting from 1:30.
    /// </summary>
    public TimeSpan Elapsed { get => elapsedOffset + elapsed.Elapsed; }

    /// <summary>
    /// Stage is stored as its enum ordinal and elapsed time in whole milliseconds. The activity
    /// queue and the executing and rolling-back flags are not stored, so a restored instance starts
    /// with them empty or cleared.
    /// </summary>
    public InstallerProgressSnapshot Snapshot() => new(
        Operation,
        (int)stage,
        package,
        Percentage,
        result,
        systemChecked,
        preparationCompleted,
        HasBegun,
        cancelling,
        step,
        (long)Elapsed.TotalMilliseconds);

    public static InstallerProgress FromSnapshot(InstallerProgressSnapshot snapshot, bool turkish)
    {
        // Only the three display names PackageName can return are accepted as the package.
        var packageValid = snapshot.Package is "SoldaZa" or
            "Microsoft Visual C++" or "PawnIO";
        // The elapsed limit of 1,860,000 ms is 31 minutes. Success and a percentage of 100 must go
        // together in both directions: Execute at 100 is rejected, and so is Success at 99.
        // Success also needs a result that Policy accepts.
        if (!Enum.IsDefined(snapshot.Operation) ||
            !Enum.IsDefined((Stage)snapshot.Stage) ||
            !packageValid ||
            snapshot.Percentage is < 0 or > 100 ||
            snapshot.Step is < 0 or > 3 ||
            snapshot.ElapsedMilliseconds is < 0 or > 1_860_000 ||
            (snapshot.Stage == (int)Stage.Success) != (snapshot.Percentage == 100) ||
            snapshot.Stage == (int)Stage.Success && !Policy.Succeeded(snapshot.Result))
            throw new InvalidDataException("Invalid installer progress");

        // The initializer writes the private fields directly and skips Change, so restoring adds
        // no activity line and does not recompute step.
        var progress = new InstallerProgress(snapshot.Operation, turkish)
        {
            stage = (Stage)snapshot.Stage,
            package = snapshot.Package,
            Percentage = snapshot.Percentage,
            result = snapshot.Result,
            systemChecked = snapshot.SystemChecked,
            preparationCompleted = snapshot.PreparationCompleted,
            HasBegun = snapshot.HasBegun,
            cancelling = snapshot.Cancelling,
            step = snapshot.Step,
            elapsedOffset = TimeSpan.FromMilliseconds(snapshot.ElapsedMilliseconds)
        };
        // The clock only runs again for a run that has begun and is not finished. Other states
        // show the stored offset unchanged.
        if (progress.HasBegun && !progress.IsFinished) progress.elapsed.Start();
        return progress;
    }

    /// <summary>
    /// Sets the stage directly rather than through Change, so step keeps its last value and no
    /// activity line is added. Clearing Percentage leaves the UI with no number, and GetStepState
    /// then reports every step as awaiting a result.
    /// </summary>
    public void ProgressUnavailable()
    {
        if (IsFinished) return;
        elapsed.Stop();
        stage = Stage.Unavailable;
        Percentage = null;
    }

    /// <summary>
    /// Snapshots store these ordinals as integers, so inserting or reordering members changes the
    /// meaning of stored values. StepFor groups the members into the four UI steps.
    /// </summary>
    private enum Stage
    {
        Detect,
        Ready,
        CheckApplication,
        CloseApplication,
        ApplicationOpen,
        ApplicationManual,
        ApplicationUnknown,
        ApplicationCloseFailed,
        ApplicationCloseTimedOut,
        Plan,
        Prepare,
        VerifyPackage,
        Execute,
        Validate,
        Safety,
        RemovePrevious,
        StopService,
        CopyFiles,
        RemoveFiles,
        StartService,
        Health,
        Register,
        Finalize,
        Rollback,
        Cancelling,
        Success,
        Failure,
        Cancelled,
        Unavailable
    }

    /// <summary>
    /// Holds at most 32 lines, oldest first, each stamped with elapsed time and the stage title.
    /// </summary>
    public IReadOnlyCollection<string> Activity { get => activity; }
    public int Step { get => step; }

    /// <summary>
    /// Success overrides everything, then Unavailable, then the completion flags, then position
    /// relative to step. Example: failure during installation has step 2. With preparation
    /// complete, index 1 is Completed, index 2 is Failed and index 3 is Pending.
    /// </summary>
    public InstallerStepState GetStepState(int index)
    {
        if (index is < 0 or > 3) throw new ArgumentOutOfRangeException(nameof(index), index, null);
        if (Succeeded) return InstallerStepState.Completed;
        if (stage == Stage.Unavailable) return InstallerStepState.AwaitingResult;
        // Steps 0 and 1 have their own completion flags because their stages can be left without
        // the step counting as done, for example when CompletePreparation never reported a
        // non-negative status.
        if (index == 0 && systemChecked || index == 1 && preparationCompleted)
            return InstallerStepState.Completed;
        if (index > step) return InstallerStepState.Pending;
        // The Failure and Cancelled arms come before the index < step arm, so an earlier step
        // without a completion flag shows as failed or cancelled too. While running, such a step
        // shows as awaiting a result.
        return stage switch
        {
            Stage.Failure => InstallerStepState.Failed,
            Stage.Cancelled => InstallerStepState.Cancelled,
            _ when index < step => InstallerStepState.AwaitingResult,
            Stage.Rollback => InstallerStepState.RollingBack,
            _ => InstallerStepState.Active
        };
    }

    /// <summary>
    /// When cancellation is pending, an active step reads as cancelling. The Cancelling stage
    /// itself does not move step, so the interrupted step stays the active one.
    /// </summary>
    public string StepStatusText(int index) => GetStepState(index) switch
    {
        InstallerStepState.Completed => Pick("Tamamland\u0131", "Complete"),
        InstallerStepState.Failed => Pick("Tamamlanamad\u0131", "Failed"),
        InstallerStepState.Cancelled => Pick("\u0130ptal edildi", "Cancelled"),
        InstallerStepState.RollingBack => Pick("Geri al\u0131n\u0131yor", "Rolling back"),
        InstallerStepState.AwaitingResult => Pick("Sonu\u00e7 bekleniyor", "Awaiting result"),
        InstallerStepState.Active => CancellationPending ? Pick("\u0130ptal bekleniyor", "Cancelling") : Pick("Devam ediyor", "In progress"),
        _ => Pick("S\u0131rada", "Pending")
    };

    /// <summary>
    /// The operation-specific headline appears only while work is running normally. Before Begin,
    /// after finishing, during application handling, rollback or cancelling, the stage Title is
    /// shown.
    /// </summary>
    public string Headline { get => !HasBegun || IsFinished || ApplicationPreparation || stage is Stage.Rollback or Stage.Cancelling ? Title : Operation switch
    {
        InstallerOperation.Update => Pick("SoldaZa\ng\u00fcncelleniyor.", "Updating\nCore Mamba."),
        InstallerOperation.Repair => Pick("SoldaZa\non\u0131l\u0131yor.", "Repairing\nCore Mamba."),
        InstallerOperation.Uninstall => Pick("SoldaZa\nkald\u0131r\u0131l\u0131yor.", "Removing\nCore Mamba."),
        _ => Pick("SoldaZa\nkuruluyor.", "Installing\nCore Mamba.")
    }; }

    /// <summary>
    /// Only the Validate stage carries a notice heading, because the percentage can stall there.
    /// </summary>
    public string? NoticeTitle { get => stage != Stage.Validate ? null : Pick("Bu ad\u0131m birka\u00e7 dakika s\u00fcrebilir.", "This step may take a few minutes."); }
    /// <summary>
    /// Outside Validate this returns the ordinary stage Description, so the UI can always bind to
    /// it.
    /// </summary>
    public string NoticeText { get => stage != Stage.Validate ? Description : Pick("Windows dosya kullan\u0131m\u0131n\u0131 denetlerken ilerleme y\u00fczdesi sabit kalabilir.", "The progress percentage may stay unchanged while Windows checks files in use."); }

    /// <summary>
    /// Maps a stage to the index of its UI step. The default arm of 2 covers the execution stages
    /// and Rollback. Change never passes Cancelling, Failure or Cancelled here, so those leave step
    /// where it was.
    /// </summary>
    private static int StepFor(Stage stage) => stage switch
    {
        Stage.Detect or Stage.Ready or Stage.CheckApplication or
        Stage.CloseApplication or Stage.ApplicationOpen or
        Stage.ApplicationManual or Stage.ApplicationUnknown or
        Stage.ApplicationCloseFailed or Stage.ApplicationCloseTimedOut => 0,
        Stage.Plan or Stage.Prepare or Stage.VerifyPackage => 1,
        Stage.Health or Stage.Register or Stage.Finalize or Stage.Success => 3,
        _ => 2
    };

    /// <summary>
    /// The four labels match indices 0 to 3 of GetStepState and StepStatusText. Only the third
    /// label depends on whether the operation is an uninstall.
    /// </summary>
    public string[] Steps { get => [Pick("Sistem kontrol\u00fc", "System check"),
        Pick("Dosya haz\u0131rl\u0131\u011f\u0131", "Package preparation"), Operation == InstallerOperation.Uninstall ? Pick("Kald\u0131rma", "Removal") : Pick("Kurulum", "Installation"),
        Pick("Son kontroller", "Final checks")]; }

    public string OperationText { get => Operation switch
    {
        InstallerOperation.Update => Pick("G\u00fcncelleme", "Update"),
        InstallerOperation.Repair => Pick("Onar\u0131m", "Repair"),
        InstallerOperation.Uninstall => Pick("Kald\u0131rma", "Uninstall"),
        _ => Pick("Kurulum", "Setup")
    }; }

    /// <summary>
    /// The close-and-continue label wins whenever closing is possible. Otherwise Finish is shown
    /// after success, Close after any other end, and the operation verb before or during a run.
    /// </summary>
    public string ActionText { get => !CanCloseApplication ? Succeeded ? Pick("Bitir", "Finish") : IsFinished ? Pick("Kapat", "Close") : Operation switch
    {
        InstallerOperation.Update => Pick("G\u00fcncelle", "Update"),
        InstallerOperation.Repair => Pick("Onar", "Repair"),
        InstallerOperation.Uninstall => Pick("Kald\u0131r", "Uninstall"),
        _ => Pick("Y\u00fckle", "Install")
    } : Pick("Kapat ve devam et", "Close and continue"); }

    /// <summary>
    /// Change also writes this text into each activity line for the new stage. Ready and Success
    /// vary with the operation, and Execute varies with whether it is an uninstall.
    /// </summary>
    public string Title { get => stage switch
    {
        Stage.Unavailable => Pick("G\u00fcncelleme durumu al\u0131nam\u0131yor", "Update status is unavailable"),
        Stage.Detect => Pick("Sisteminiz kontrol ediliyor", "Checking your system"),
        Stage.CheckApplication => Pick("A\u00e7\u0131k uygulama kontrol ediliyor", "Checking running applications"),
        Stage.CloseApplication => Pick("SoldaZa kapat\u0131l\u0131yor", "Closing SoldaZa"),
        Stage.ApplicationOpen => Pick("SoldaZa h\u00e2l\u00e2 a\u00e7\u0131k", "SoldaZa is still open"),
        Stage.ApplicationManual => Pick("SoldaZa'y\u0131 manuel kapat\u0131n", "Close SoldaZa manually"),
        Stage.ApplicationUnknown => Pick("Uygulama durumu do\u011frulanamad\u0131", "Could not verify application status"),
        Stage.ApplicationCloseFailed => Pick("Otomatik kapatma tamamlanamad\u0131", "Could not close SoldaZa"),
        Stage.ApplicationCloseTimedOut => Pick("SoldaZa hen\u00fcz kapanmad\u0131", "SoldaZa has not exited yet"),
        Stage.Ready => Operation switch
        {
            InstallerOperation.Update => Pick("G\u00fcncellemeye haz\u0131r", "Ready to update"),
            InstallerOperation.Repair => Pick("Onar\u0131ma haz\u0131r", "Ready to repair"),
            InstallerOperation.Uninstall => Pick("Kald\u0131rmaya haz\u0131r", "Ready to uninstall"),
            _ => Pick("Kuruluma haz\u0131r", "Ready to install")
        },
        Stage.Plan => Pick("\u0130\u015flem haz\u0131rlan\u0131yor", "Preparing the operation"),
        Stage.Prepare => Pick("Kurulum dosyalar\u0131 haz\u0131rlan\u0131yor", "Preparing setup files"),
        Stage.VerifyPackage => Pick("Dosyalar do\u011frulan\u0131yor", "Verifying setup files"),
        Stage.Execute => Operation == InstallerOperation.Uninstall ? Pick("SoldaZa kald\u0131r\u0131l\u0131yor", "Removing SoldaZa") : Pick("Bile\u015fenler kuruluyor", "Installing components"),
        Stage.Validate => Pick("Kullan\u0131mdaki dosyalar kontrol ediliyor", "Checking files in use"),
        Stage.Safety => Pick("G\u00fcvenli kurulum kontrol\u00fc", "Checking installation safety"),
        Stage.RemovePrevious => Pick("\u00d6nceki s\u00fcr\u00fcm kald\u0131r\u0131l\u0131yor", "Removing the previous version"),
        Stage.StopService => Pick("SoldaZa servisi durduruluyor", "Stopping the SoldaZa service"),
        Stage.CopyFiles => Pick("Dosyalar kuruluyor", "Installing files"),
        Stage.RemoveFiles => Pick("Dosyalar kald\u0131r\u0131l\u0131yor", "Removing files"),
        Stage.StartService => Pick("SoldaZa servisi ba\u015flat\u0131l\u0131yor", "Starting the SoldaZa service"),
        Stage.Health => Pick("Servis ba\u011flant\u0131s\u0131 kontrol ediliyor", "Checking the service connection"),
        Stage.Register => Pick("Windows kayd\u0131 g\u00fcncelleniyor", "Updating Windows registration"),
        Stage.Finalize => Pick("\u0130\u015flem tamamlan\u0131yor", "Finalizing the operation"),
        Stage.Rollback => Pick("Geri alma i\u015flemi s\u00fcr\u00fcyor", "Rolling back changes"),
        Stage.Cancelling => Pick("\u0130ptal iste\u011fi i\u015fleniyor", "Cancelling the operation"),
        Stage.Cancelled => Pick("\u0130\u015flem iptal edildi", "Operation cancelled"),
        Stage.Failure => Pick("\u0130\u015flem tamamlanamad\u0131", "Operation could not finish"),
        Stage.Success => Operation switch
        {
            InstallerOperation.Uninstall => Pick("SoldaZa kald\u0131r\u0131ld\u0131", "SoldaZa was removed"),
            InstallerOperation.Update => Pick("SoldaZa g\u00fcncellendi", "SoldaZa is up to date"),
            InstallerOperation.Repair => Pick("Onar\u0131m tamamland\u0131", "Repair complete"),
            _ => Pick("SoldaZa haz\u0131r", "SoldaZa is ready")
        },
        _ => "SoldaZa"
    }; }

    /// <summary>
    /// Prepare and Execute build their text around the current package name. Success first checks
    /// for the 3010 restart code, then whether the run was an uninstall.
    /// </summary>
    public string Description { get => stage switch
    {
        Stage.Unavailable => Pick("Kurulum arka planda devam ediyor olabilir. Sonu\u00e7, SoldaZa yeniden a\u00e7\u0131ld\u0131\u011f\u0131nda do\u011frulanacak.", "Setup may still be running in the background. The result will be verified when SoldaZa reopens."),
        Stage.Detect => Pick("Windows uyumlulu\u011fu, mevcut s\u00fcr\u00fcm ve gerekli bile\u015fenler denetleniyor.", "Checking Windows compatibility, the installed version and required components."),
        Stage.CheckApplication => Pick("Dosyalar de\u011fi\u015ftirilmeden \u00f6nce SoldaZa'n\u0131n kapal\u0131 oldu\u011fu do\u011frulan\u0131yor.", "Checking that SoldaZa has exited before changing any files."),
        Stage.CloseApplication => Pick("Uygulaman\u0131n normal \u00e7\u0131k\u0131\u015f ve temizlik i\u015flemleri bekleniyor. Kapan\u0131\u015f\u0131 do\u011frulan\u0131nca kurulum otomatik devam edecek.", "Waiting for the application's normal exit and cleanup. Setup will continue automatically once it has exited."),
        Stage.ApplicationOpen => Pick("Kurulum devam etmeden SoldaZa tamamen kapanmal\u0131. Kapat ve devam et'i se\u00e7ebilir veya saat yan\u0131ndaki simgeden Tamamen \u00e7\u0131k'\u0131 kullan\u0131p Manuel kapatt\u0131m, kontrol et'e basabilirsiniz. X d\u00fc\u011fmesi uygulamay\u0131 tepsiye gizler.", "SoldaZa must fully exit before setup continues. Select Close and continue, or use Exit from its system tray icon and select Manually closed, Check again. The X button only hides the application to the tray."),
        Stage.ApplicationManual => Pick("Ba\u015fka bir Windows oturumundaki veya farkl\u0131 konumdaki SoldaZa otomatik kapat\u0131lam\u0131yor. \u0130lgili uygulamadan Tamamen \u00e7\u0131k'\u0131 se\u00e7in, ard\u0131ndan tekrar kontrol edin.", "SoldaZa in another Windows session or location cannot be closed automatically. Exit that application from its system tray, then check again."),
        Stage.ApplicationUnknown => Pick("Windows a\u00e7\u0131k uygulama bilgisini do\u011frulayamad\u0131. SoldaZa'y\u0131 tepsiden tamamen kapat\u0131n ve tekrar kontrol edin. Do\u011frulama tamamlanana kadar kurulum ba\u015flamaz.", "Windows could not verify the running application. Fully exit SoldaZa from the system tray, then check again. Setup waits until verification succeeds."),
        Stage.ApplicationCloseFailed => Pick("Normal \u00e7\u0131k\u0131\u015f iste\u011fi tamamlanamad\u0131. Uygulamay\u0131 tepsiden tamamen kapat\u0131p tekrar kontrol edebilir veya otomatik kapatmay\u0131 yeniden deneyebilirsiniz.", "The normal exit request could not complete. Exit from the system tray and check again, or retry automatic closure."),
        Stage.ApplicationCloseTimedOut => Pick("Kapan\u0131\u015f i\u00e7in 30 saniye beklendi. SoldaZa h\u00e2l\u00e2 \u00e7al\u0131\u015f\u0131yor; a\u00e7\u0131k i\u015flemleri kontrol edip tepsiden Tamamen \u00e7\u0131k'\u0131 se\u00e7in, ard\u0131ndan tekrar kontrol edin.", "Setup waited 30 seconds for exit. SoldaZa is still running; review its active operations, exit from the system tray, then check again."),
        Stage.Ready => Operation == InstallerOperation.Uninstall ? Pick("SoldaZa bu bilgisayardan kald\u0131r\u0131lacak. Ba\u015flamak i\u00e7in Kald\u0131r'a t\u0131klay\u0131n.", "SoldaZa will be removed from this computer. Select Uninstall to begin.") : Pick("Haz\u0131r oldu\u011funuzda devam edin. Kurulum, gerekli bile\u015fenleri ve SoldaZa servisini ad\u0131m ad\u0131m i\u015fleyecek.", "Continue when you are ready. Setup will process the required components and the SoldaZa service step by step."),
        Stage.Plan => Pick("Yap\u0131lacak i\u015flemler belirleniyor. Windows y\u00f6netici izni isteyebilir.", "Determining the required operations. Windows may ask for administrator permission."),
        Stage.Prepare => Pick(package + " dosyalar\u0131 kurulum paketinden haz\u0131rlan\u0131yor.", "Preparing " + package + " files from the setup package."),
        Stage.VerifyPackage => Pick("Paketin eksiksiz ve de\u011fi\u015ftirilmemi\u015f oldu\u011fu denetleniyor.", "Checking that the package is complete and has not been modified."),
        Stage.Execute => Pick(package + " i\u015fleniyor. Sonraki a\u015fama Windows bildirdi\u011finde g\u00f6sterilecek.", "Processing " + package + ". The next stage will appear when Windows reports it."),
        Stage.Validate => Pick("Windows, de\u011fi\u015ftirilmesi veya kald\u0131r\u0131lmas\u0131 gereken dosyalar\u0131n kullan\u0131mda olup olmad\u0131\u011f\u0131n\u0131 denetliyor. Bu kontrol birka\u00e7 dakika s\u00fcrebilir; ilerleme y\u00fczdesi bu s\u0131rada sabit kalabilir.", "Windows is checking whether files that need to be replaced or removed are in use. This can take a few minutes; the progress percentage may stay unchanged during this check."),
        Stage.Safety => Pick("Servisin, etkin optimizasyonlar\u0131n ve geri alma durumunun kuruluma uygunlu\u011fu denetleniyor.", "Checking the service, active optimizations and recovery state before continuing."),
        Stage.RemovePrevious => Pick("Yeni s\u00fcr\u00fcm i\u00e7in \u00f6nceki kurulum kald\u0131r\u0131l\u0131yor. Bu s\u0131rada Windows dosya kullan\u0131m\u0131n\u0131 yeniden kontrol edebilir.", "Removing the previous installation for the new version. Windows may check files in use again during this stage."),
        Stage.StopService => Pick("Dosyalar\u0131n g\u00fcvenle de\u011fi\u015ftirilebilmesi i\u00e7in arka plan servisinin kapanmas\u0131 bekleniyor.", "Waiting for the background service to stop so its files can be changed safely."),
        Stage.CopyFiles => Pick("Uygulama dosyalar\u0131 bilgisayar\u0131n\u0131za yerle\u015ftiriliyor ve k\u0131sayollar haz\u0131rlan\u0131yor.", "Installing application files on your computer and preparing shortcuts."),
        Stage.RemoveFiles => Pick("Kald\u0131r\u0131lacak uygulama dosyalar\u0131 ve k\u0131sayollar i\u015fleniyor.", "Processing application files and shortcuts scheduled for removal."),
        Stage.StartService => Pick("Arka plan servisi ba\u015flat\u0131l\u0131yor. Windows'un i\u015flemi tamamlamas\u0131 bekleniyor.", "Starting the background service and waiting for Windows to finish."),
        Stage.Health => Pick("Yeni servisin yan\u0131t verdi\u011fi ve kurulan s\u00fcr\u00fcmle uyumlu oldu\u011fu do\u011frulan\u0131yor.", "Verifying that the new service responds and matches the installed version."),
        Stage.Register => Pick("Kurulum bilgileri Windows'a kaydediliyor.", "Saving installation information in Windows."),
        Stage.Finalize => Pick("Son i\u015flemler tamamlan\u0131yor. Kurulumun kesin sonucu bekleniyor.", "Completing the remaining operations and waiting for the final setup result."),
        Stage.Rollback => Pick("Kurulum motoru yap\u0131lan de\u011fi\u015fiklikleri geri al\u0131yor. Sonu\u00e7 bildirilene kadar bu pencere a\u00e7\u0131k kalacak.", "The setup engine is rolling back changes. This window will stay open until the result is reported."),
        Stage.Cancelling => Pick("Kurulum motorunun durmas\u0131 ve gerekli geri alma ad\u0131mlar\u0131n\u0131 tamamlamas\u0131 bekleniyor.", "Waiting for the setup engine to stop and complete any required rollback steps."),
        Stage.Cancelled => Pick("Kurulum motoru i\u015flemi sonland\u0131rd\u0131. Sonucu ve varsa geri alma uyar\u0131lar\u0131n\u0131 ayr\u0131nt\u0131lardan inceleyebilirsiniz.", "The setup engine has stopped. Review the details for the result and any rollback warnings."),
        Stage.Failure => Pick("Kurulum ba\u015far\u0131yla tamamlanmad\u0131. Nedenini ve sonraki ad\u0131m\u0131 a\u015fa\u011f\u0131daki ayr\u0131nt\u0131lardan inceleyin.", "Setup did not complete successfully. Review the details below for the cause and the next step."),
        Stage.Success => result == 3010 ? Pick("\u0130\u015flem tamamland\u0131. De\u011fi\u015fikliklerin uygulanmas\u0131 i\u00e7in uygun oldu\u011funuzda Windows'u yeniden ba\u015flat\u0131n.", "The operation is complete. Restart Windows when convenient to apply the changes.") : Operation == InstallerOperation.Uninstall ? Pick("Kald\u0131rma i\u015flemi ba\u015far\u0131yla tamamland\u0131. Bu pencereyi kapatabilirsiniz.", "Removal completed successfully. You can close this window.") : Pick("T\u00fcm kurulum i\u015flemleri ba\u015far\u0131yla tamamland\u0131. SoldaZa kullan\u0131ma haz\u0131r.", "All setup operations completed successfully. SoldaZa is ready to use."),
        _ => ""
    }; }

    /// <summary>
    /// An install becomes an update only before Begin. A run that has started, or that is already a
    /// repair or uninstall, keeps its operation.
    /// </summary>
    public void SetUpgrade()
    {
        if (!HasBegun && Operation == InstallerOperation.Install) Operation = InstallerOperation.Update;
    }

    /// <summary>
    /// Marks the system check done so step 0 shows as completed while waiting for the user.
    /// </summary>
    public void Ready()
    {
        if (IsFinished) return;
        systemChecked = true;
        Change(Stage.Ready);
    }

    /// <summary>
    /// The stopwatch starts only on the first call, so calling Begin again after an application
    /// check keeps the original start time.
    /// </summary>
    public void Begin()
    {
        if (IsFinished) return;
        if (!HasBegun)
        {
            HasBegun = true;
            elapsed.Start();
        }
        systemChecked = true;
        Change(Stage.Plan);
    }

    /// <summary>
    /// Clears systemChecked so step 0 stops showing as completed while the running application is
    /// examined. The optional flag picks the closing stage instead of the checking stage.
    /// </summary>
    public void CheckingApplication(bool closing = false)
    {
        if (IsFinished) return;
        systemChecked = false;
        Change(closing ? Stage.CloseApplication : Stage.CheckApplication);
    }

    /// <summary>
    /// Running, close-failed and close-timed-out only map to their own stages when the check
    /// reports the application as closable. Otherwise they fall through to ApplicationUnknown;
    /// manual-required maps directly.
    /// </summary>
    public void ApplicationBlocked(ApplicationCheck check)
    {
        if (IsFinished) return;
        systemChecked = false;
        Change(check.State switch
        {
            ApplicationCheckState.Running when check.CanClose => Stage.ApplicationOpen,
            ApplicationCheckState.ManualRequired => Stage.ApplicationManual,
            ApplicationCheckState.CloseFailed when check.CanClose => Stage.ApplicationCloseFailed,
            ApplicationCheckState.CloseTimedOut when check.CanClose => Stage.ApplicationCloseTimedOut,
            _ => Stage.ApplicationUnknown
        });
    }

    /// <summary>
    /// Ids that are not known show as SoldaZa.
    /// </summary>
    private static string PackageName(string id) => id switch
    {
        "VisualCppX64" => "Microsoft Visual C++",
        "PawnIO" => "PawnIO",
        _ => "SoldaZa"
    };

    /// <summary>
    /// Holds a display name from PackageName, not a raw id. FromSnapshot accepts only those names.
    /// </summary>
    private string package = "SoldaZa";
    /// <summary>
    /// executing blocks preparation updates once packages run, and rollingBack is sticky until the
    /// run ends. cancelling makes installer actions other than Rollback ignored.
    /// </summary>
    private bool executing, rollingBack, cancelling, systemChecked, preparationCompleted;
    /// <summary>
    /// result is the last exit code passed to Complete. step is the UI step index that Change
    /// derives through StepFor.
    /// </summary>
    private int result, step;
    /// <summary>
    /// Measures only the time since Begin, or since restore. Earlier time is carried in
    /// elapsedOffset.
    /// </summary>
    private readonly Stopwatch elapsed = new();
    private TimeSpan elapsedOffset;
    /// <summary>
    /// Used as a ring of 32 entries; Change removes the oldest entry before adding past that size.
    /// </summary>
    private readonly Queue<string> activity = new();

    /// <summary>
    /// Ignored once package execution has started or cancellation was requested, so a late
    /// preparation event cannot move the UI back to step 1.
    /// </summary>
    public void PreparePackage(string id)
    {
        if (executing || IsFinished || cancelling) return;
        package = PackageName(id);
        Change(Stage.Prepare);
    }

    /// <summary>
    /// There is no IsFinished check here because Change already ignores finished runs.
    /// </summary>
    public void VerifyPackage()
    {
        if (!executing && !cancelling) Change(Stage.VerifyPackage);
    }

    /// <summary>
    /// A negative status leaves step 1 without its completion flag, so it later shows as awaiting a
    /// result or failed.
    /// </summary>
    public void CompletePreparation(int status)
    {
        if (!IsFinished && status >= 0) preparationCompleted = true;
    }

    /// <summary>
    /// Sets executing, which from then on suppresses PreparePackage and VerifyPackage.
    /// </summary>
    public void BeginPackage(string id, bool rollback)
    {
        if (IsFinished) return;
        executing = true;
        // The OR assignment keeps rollback on once any package has started in rollback mode.
        rollingBack |= rollback;
        package = PackageName(id);
        // Rollback wins over cancelling, and cancelling wins over normal work. The three known ids
        // mean normal execution; any other id is treated as removing a previous installation.
        Change(rollingBack ? Stage.Rollback : cancelling ? Stage.Cancelling : id is "SoldaZa" or "VisualCppX64" or "PawnIO" ? Stage.Execute : Stage.RemovePrevious);
    }

    /// <summary>
    /// Maps Windows Installer action names onto stages. Unknown actions change nothing.
    /// </summary>
    public void ApplyMsiAction(string action)
    {
        if (IsFinished) return;
        // A Rollback action is honoured even while cancelling, because the cancelling check comes
        // after this branch.
        if (action == "Rollback")
        {
            rollingBack = true;
            Change(Stage.Rollback);
            return;
        }
        // During rollback or cancellation, ordinary actions would wrongly move the UI forward, so
        // they are dropped.
        if (rollingBack || cancelling) return;
        Stage? next = action switch
        {
            "InstallValidate" => Stage.Validate,
            "InstallerPreflight" or "InstallerBeforeStart" => Stage.Safety,
            "RemoveExistingProducts" => Stage.RemovePrevious,
            "StopServices" => Stage.StopService,
            "CreateShortcuts" or "InstallFiles" => Stage.CopyFiles,
            "RemoveShortcuts" or "RemoveFiles" => Stage.RemoveFiles,
            "StartServices" => Stage.StartService,
            "InstallerHealth" => Stage.Health,
            "RegisterProduct" or "PublishProduct" => Stage.Register,
            "InstallFinalize" => Stage.Finalize,
            _ => null
        };
        if (next is Stage value) Change(value);
    }

    /// <summary>
    /// Clamping to 99 keeps 100 for Complete on success, which preserves the Success-iff-100 rule
    /// FromSnapshot enforces. Reports of 150 become 99, and −5 becomes 0.
    /// </summary>
    public void ReportProgress(int percentage)
    {
        if (!IsFinished) Percentage = Math.Clamp(percentage, 0, 99);
    }

    /// <summary>
    /// Has no effect before Begin or after the end. If a rollback is already running, the stage
    /// stays Rollback instead of switching to Cancelling.
    /// </summary>
    public void RequestCancellation()
    {
        if (!HasBegun || IsFinished) return;
        cancelling = true;
        Change(rollingBack ? Stage.Rollback : Stage.Cancelling);
    }

    /// <summary>
    /// The clock stops before Change runs, so the final activity line and Elapsed both show the
    /// finishing time.
    /// </summary>
    public void Complete(int exitCode)
    {
        if (IsFinished) return;
        result = exitCode;
        elapsed.Stop();
        // The low 16 bits are compared against 1602 for cancellation. Both 1602 and 0x80070642
        // (low word 0x0642 = 1602) give Cancelled; any other non-success code gives Failure.
        Change(Policy.Succeeded(exitCode) ? Stage.Success : (exitCode & 0xFFFF) == 1602 ? Stage.Cancelled : Stage.Failure);
        if (Succeeded) Percentage = 100;
    }

    /// <summary>
    /// This is the single place where stage moves on, step is derived and activity is logged for
    /// the event methods.
    /// </summary>
    private void Change(Stage next)
    {
        // Repeating the current stage adds no duplicate activity line, and finished runs are
        // frozen.
        if (IsFinished || stage == next) return;
        // Cancelling, Failure and Cancelled keep the previous step, so GetStepState can mark the
        // step where the run stopped.
        if (next is not Stage.Cancelling and not Stage.Failure and not Stage.Cancelled) step = StepFor(next);
        stage = next;
        if (activity.Count == 32) activity.Dequeue();
        // Minutes are the truncated total, so 75 s is written as "01:15" and 125 minutes as
        // "125:00". The line uses Title after stage is updated.
        activity.Enqueue($"{(int)Elapsed.TotalMinutes:00}:{Elapsed.Seconds:00}  {Title}");
    }

    /// <summary>
    /// Every run starts at Detect, which maps to step 0.
    /// </summary>
    private Stage stage = Stage.Detect;
    /// <summary>
    /// Each text property passes both languages here and gets one back according to the constructor
    /// flag.
    /// </summary>
    private string Pick(string tr, string en) => turkish ? tr : en;
}

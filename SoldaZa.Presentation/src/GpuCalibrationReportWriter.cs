/*
 * Turns a GPU calibration state from the service into a plain-text report and writes it next to
 * the executable. UpdateAsync skips states that are still running and bodies identical to the last
 * attempt. Otherwise it puts a header with the current UTC time in front of the body and replaces
 * the target file through a temporary file. FormatBody picks the AMD or NVIDIA section from the
 * profiles present, and shows offsets only when the schema version is supported and readiness or
 * validity flags allow it. The only state kept between calls is the last body attempted, so
 * UpdateAsync can be called on every state update.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation;

public sealed class GpuCalibrationReportWriter
{
    /// <summary>
    /// Body, without the header, of the last write attempt, whether it succeeded or failed. It
    /// stops an unchanged result from being rewritten; null means the next finished state is
    /// written unconditionally.
    /// </summary>
    private string? _lastAttemptedBody;

    public GpuCalibrationReportWriter(string executableDirectory)
    {
        FilePath = Path.Combine(executableDirectory, "offsets.bin");
    }

    public string FilePath { get; }

    public async Task<GpuCalibrationReportWriteResult> UpdateAsync(
        GpuCalibrationState state,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (GpuCalibrationDisplay.IsRunning(state))
        {
            // Clearing here makes the first state after a run always produce a write, even if its
            // body matches the one written before the run.
            _lastAttemptedBody = null;
            return GpuCalibrationReportWriteResult.Unchanged;
        }

        var body = FormatBody(state);
        if (body == _lastAttemptedBody)
            return GpuCalibrationReportWriteResult.Unchanged;

        // The temporary file gets a unique name in the same directory and is then moved over the
        // report in one step, so a failed write does not leave a partial report behind.
        var temporary = FilePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            // The timestamp sits outside the compared body, so a result that differs only in
            // report time is not rewritten.
            var exported = "SoldaZa - Kalibrasyon sonucu (rapor v1)\n"
                + $"Rapor zamanı (UTC): {DateTimeOffset.UtcNow:O}\n"
                + "Zaman, servis sonucunun raporlandığı andır; ölçümün bitiş tarihi değildir.\n\n"
                + body;
            await File.WriteAllTextAsync(temporary, exported, new UTF8Encoding(true), cancellationToken)
                .ConfigureAwait(false);
            // Checked after the write so that a cancellation during the write leaves the existing
            // report untouched. The cancellation exception is not caught, so the body is not
            // remembered and the next call tries again.
            cancellationToken.ThrowIfCancellationRequested();
            File.Move(temporary, FilePath, overwrite: true);
            _lastAttemptedBody = body;
            return GpuCalibrationReportWriteResult.Written;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Because the failed body is remembered, the same result is not tried again until the
            // state changes or a running phase clears it.
            _lastAttemptedBody = body;
            Trace.TraceWarning(
                "GPU_REPORT_WRITE_FAILED {0} 0x{1:X8}",
                exception.GetType().Name,
                exception.HResult);
            return exception is UnauthorizedAccessException
                ? GpuCalibrationReportWriteResult.AccessDenied
                : GpuCalibrationReportWriteResult.IoError;
        }
        finally
        {
            try
            {
                // After a successful move the temporary file no longer exists and there is nothing
                // to delete. After a failure or cancellation this removes the partial file.
                File.Delete(temporary);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                Trace.TraceWarning(
                    "GPU_REPORT_TEMP_CLEANUP_FAILED {0} 0x{1:X8}",
                    exception.GetType().Name,
                    exception.HResult);
            }
        }
    }

    internal static string FormatBody(GpuCalibrationState state)
    {
        var text = new StringBuilder();
        var amd = state.AmdProfile;
        var nvidia = state.Profile;
        var provider = state.ProviderCapabilities;
        // A result counts as AMD when the capabilities name ADLX or an AMD profile exists, even if
        // an NVIDIA profile is also present.
        var provenAmd = provider?.Provider == GpuTuningProvider.AmdAdlx || amd is not null;
        // Only AMD schema 12 to 13 with the ADLX provider, or NVIDIA schema 1 to 12, are accepted.
        // For example, an AMD profile at schema 14 makes ready false and hides both offsets.
        var profileSchemaSupported = provenAmd
            ? amd?.SchemaVersion is >= 12 and <= 13
                && amd.Provider == GpuTuningProvider.AmdAdlx
            : nvidia is { SchemaVersion: >= 1 and <= 12 };
        var ready = profileSchemaSupported && GpuCalibrationDisplay.IsReady(state);
        var amdUnavailable = GpuCalibrationDisplay.IsAmdUnavailable(state);

        static string YesNo(bool value) => value ? "Evet" : "Hayır";
        static string Pci(uint? value) =>
            value is > 0 ? $"0x{value:X8}" : "Bilinmiyor";
        // Converts kHz to MHz with up to three decimals and an explicit sign: 52500 gives "+52.5
        // MHz", -1000 gives "-1 MHz", and 0 gives "+0 MHz".
        static string Offset(int? khz) =>
            khz is not { } value
                ? "Sonuç yok"
                : ((decimal)value / 1000m).ToString("+0.###;-0.###;+0", CultureInfo.InvariantCulture)
                    + " MHz";
        static string Native(GpuNativeSetting? setting) =>
            setting?.HasValue == true && setting.Coordinate is GpuNativeCoordinate.AbsoluteMhz or GpuNativeCoordinate.OffsetMhz
                ? $"{setting.Value.ToString(CultureInfo.InvariantCulture)} MHz ({setting.Coordinate}; {Safe(setting.InterfaceId)})"
                : "Bilinmiyor";
        // Cuts the value to 192 characters and replaces control characters such as newlines with
        // spaces, so each value stays on its own report line.
        static string Safe(string? value) => string.IsNullOrEmpty(value)
            ? "—"
            : new string(value.Take(192).Select(c => char.IsControl(c) ? ' ' : c).ToArray());
        void Line(string name, object? value)
        {
            text.Append(name).Append(": ").Append(value).Append('\n');
        }

        Line("Kaynak", "SoldaZa servisi / GpuCalibration");
        Line("Durum", state.Phase);
        Line("Neden", Safe(state.Reason));
        Line("BOOST ile kullanıma hazır", YesNo(ready && !amdUnavailable));
        Line("Ölçüm süresi (servis, ms)",
            state.ElapsedMs > 0 ? state.ElapsedMs.ToString(CultureInfo.InvariantCulture) : "Bilinmiyor");
        Line("Sağlayıcı", provenAmd ? "AMD ADLX" : nvidia is not null ? "NVIDIA NVAPI" : "Bilinmiyor");
        Line("Profil sürümü", provenAmd ? amd?.SchemaVersion : nvidia?.SchemaVersion);

        if (provenAmd)
        {
            Line("PCI cihaz kimliği", Pci(amd?.Baseline?.Device?.PciDeviceId));
            Line("Sürücü", Safe(amd?.Baseline?.Device?.Driver));
            Line("VBIOS", Safe(amd?.Baseline?.Device?.Vbios));
            Line("Desteklenmeme nedeni", Safe(state.ProviderCapabilities?.UnsupportedReason));
            Line("Profil geçersizlik nedeni", Safe(amd?.InvalidationReason));
            // The invalidation reason must equal the empty string; a null reason does not qualify.
            var amdAchieved = profileSchemaSupported
                && amd is { InvalidationReason: "" };
            Line("Core artışı (native başlangıca göre)",
                Offset(amdAchieved && amd!.HasSelectedCoreDeltaKhz
                    ? amd.SelectedCoreDeltaKhz
                    : null));
            Line("Bellek artışı (native başlangıca göre)",
                amd?.CoreOnly == true
                    ? "Ölçülmedi (yalnız core; başlangıç ayarı korunur)"
                    : Offset(amdAchieved && amd!.HasSelectedMemoryDeltaKhz
                        ? amd.SelectedMemoryDeltaKhz
                        : null));
            Line("Core native başlangıcı", Native(amd?.Baseline?.Core));
            Line("Bellek native başlangıcı", Native(amd?.Baseline?.Memory));
            Line("Teknik kaynak", Safe(amd?.TechnicalSource ?? state.ProviderCapabilities?.TechnicalSource));
            var policy = amd?.ThermalPolicy ?? state.ProviderCapabilities?.ThermalPolicy;
            Line("Sıcaklık politikası", Safe(policy?.PolicyId));
            Line("GPU erken durdurma tavanı (°C)",
                policy?.Edge is { HasCelsius: true } edge
                    ? edge.Celsius.ToString(CultureInfo.InvariantCulture)
                    : "Bilinmiyor");
            Line("Hotspot erken durdurma tavanı (°C)",
                policy?.Hotspot is { HasCelsius: true } hotspot
                    ? hotspot.Celsius.ToString(CultureInfo.InvariantCulture)
                    : "Bilinmiyor");
            Line("Kalibrasyon uygunluğu", state.ProviderCapabilities?.Eligibility);
        }
        else
        {
            Line("PCI cihaz kimliği", Pci(nvidia?.PciDeviceId));
            Line("Sürücü", Safe(nvidia?.Driver));
            Line("VBIOS", Safe(nvidia?.Vbios));
            Line("Ölçüm tamamlandı", nvidia is null ? "Bilinmiyor" : YesNo(nvidia.MeasurementCompleted));
            // NVIDIA offsets are shown only for a supported, non-invalidated profile that is
            // ready, completed or game-validated.
            var achieved = profileSchemaSupported
                && nvidia is not null
                && !nvidia.Invalidated
                && (nvidia.ReadyForUse || nvidia.MeasurementCompleted || nvidia.GameValidated);
            Line("Seçilen core offset", Offset(achieved ? nvidia!.SelectedCoreKhz : null));
            Line("Seçilen bellek offset", Offset(achieved && nvidia!.HasSelectedMemoryKhz
                ? nvidia.SelectedMemoryKhz
                : null));
        }
        text.Append("\nBu dosya kalibrasyon sonucudur; aktif OC veya anlık çalışma frekansı ölçümü değildir.\n");
        return text.ToString();
    }
}

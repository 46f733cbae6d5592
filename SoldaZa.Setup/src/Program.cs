/*
 * Starts either the progress viewer, for a leading --progress-view argument, or the WiX
 * bootstrapper application.
 */
using WixToolset.BootstrapperApplicationApi;

internal static class Program
{
    [MTAThread]
    private static int Main(string[] args)
    {
        // Empty args give null here, so control falls through to the bootstrapper.
        if (args.FirstOrDefault() == "--progress-view")
        {
            return SoldaZa.Installer.ProgressViewer.Run(args);
        }

        ManagedBootstrapperApplication.Run(new InstallerApplication(null, null));
        return 0;
    }
}

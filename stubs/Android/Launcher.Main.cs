// Stand-in for Android's process start: compiled into the Android head as its entry point, it hands the
// head's assembly to the stand-in launcher, which plays the host's part.
namespace AlviNor.Droid
{
    static class LauncherMain
    {
        static void Main() => global::Android.Launcher.Run(typeof(LauncherMain).Assembly);
    }
}

/*
 * Checks the launch path end to end: each test builds a temporary port root with the host
 * executable and optionally rexruntime.dll, wires the services, and calls LaunchService.Launch.
 * The started host is expected to write its arguments, one per line, to the_darkness_args.txt,
 * which WaitForRecordedArgs polls for and reads back. Assertions then compare those arguments and
 * the files written beside the executable (TOML, launcher settings, input JSON, post-process
 * markers) with what the settings call for.
 */
using TheDarknessLauncher.Models;
using TheDarknessLauncher.Services;

namespace TheDarknessLauncher.Tests;

public sealed class LaunchTests
{
    [Fact]
    public void LaunchWritesTheConfigAndStartsTheHostWithBuildArgs()
    {
        using var root = WithHost(rexruntime: true);
        // The launch-args file mixes a free flag with entries for resolution and a keybind, so the
        // test can show which user arguments survive beside the managed ones.
        File.WriteAllText(root.Combine("config", "launch_args.json"),
            """["--fps_overlay=true", "--resolution=4k", "-keybind_a=Z"]""");
        var app = root.Create();
        var settings = app.Settings.Load();

        app.Launch.Launch(settings);

        var recorded = WaitForRecordedArgs(root);
        // Recomputes the managed arguments from the same settings and paths, so the expected list
        // follows BuildArgs instead of being written out by hand.
        var managed = GameConfigWriter.BuildArgs(settings, app.Paths.GameData, app.Paths.UserData, app.Paths.Cache, null);
        // Managed arguments come first, then only "--fps_overlay=true"; the "--resolution=4k" and
        // "-keybind_a=Z" lines from launch_args.json must not reach the host.
        Assert.Equal([.. managed, "--fps_overlay=true"], recorded);
        Assert.True(File.Exists(app.Paths.LauncherSettings));
        Assert.True(File.Exists(root.Combine("the_darkness.toml")));
        Assert.True(File.Exists(Path.Combine(app.Paths.UserData, "launcher_input.json")));
    }

    [Fact]
    public void WithoutRexruntimeNothingStarts()
    {
        using var root = WithHost(rexruntime: false);
        var app = root.Create();

        // Without rexruntime.dll in the root, Launch must throw before any process starts.
        Assert.Throws<FileNotFoundException>(() => app.Launch.Launch(app.Settings.Load()));
        // Checked at once, without polling, because no host should be running to write the file.
        Assert.False(File.Exists(root.Combine("the_darkness_args.txt")));
    }

    [Fact]
    public void IgpuSafeModeTakesTheRovPathWithoutPostProcess()
    {
        using var root = WithHost(rexruntime: true);
        var app = root.Create();
        var settings = app.Settings.Load();
        // As MainViewModel.Play prepares the video before it launches.
        settings.IgpuSafeMode = true;
        // Apply the profile and the post-process guard in this order, as the viewmodel does, so
        // the launch sees the profile's values and the marker files.
        settings.ApplyIgpuSafeProfile();
        HostPpGuard.Apply(app.Paths, settings.IgpuSafeMode);

        app.Launch.Launch(settings);

        var recorded = WaitForRecordedArgs(root);
        Assert.Contains("--render_target_path_d3d12=rov", recorded);
        Assert.Contains("--native_stencil_value_output_d3d12_intel=false", recorded);
        Assert.Contains("--pp_bloom=false", recorded);
        Assert.Contains("--pp_lens_dirt=false", recorded);
        // The safe profile forces 720p over the default 1080p.
        Assert.Contains("--resolution=720p", recorded);
        var toml = File.ReadAllText(root.Combine("the_darkness.toml"));
        Assert.Contains("render_target_path_d3d12 = \"rov\"", toml);
        Assert.Contains("pp_lens_dirt = false", toml);
        // With IgpuSafeMode on, HostPpGuard creates both marker files in the root.
        Assert.True(File.Exists(root.Combine("disable_host_pp.txt")));
        Assert.True(File.Exists(root.Combine("no_host_pp.txt")));

        // Passing false must delete both markers again, so turning safe mode off leaves no trace.
        HostPpGuard.Apply(app.Paths, false);

        Assert.False(File.Exists(root.Combine("disable_host_pp.txt")));
        Assert.False(File.Exists(root.Combine("no_host_pp.txt")));
    }

    /// <summary>A port root holding a copy of the host's stand-in, where PortPaths finds it.</summary>
    private static TempRoot WithHost(bool rexruntime)
    {
        var root = new TempRoot();
        var stub = Path.Combine(AppContext.BaseDirectory, "stubs", "the_darkness");
        File.Copy(Path.Combine(stub, "the_darkness.exe"), root.Combine("the_darkness.exe"));
        if (rexruntime)
            File.Copy(Path.Combine(stub, "rexruntime.dll"), root.Combine("rexruntime.dll"));
        return root;
    }

    private static string[] WaitForRecordedArgs(TempRoot root)
    {
        var file = root.Combine("the_darkness_args.txt");
        // Polls up to 100 times at 100 ms, about ten seconds; if the file never appears,
        // ReadAllLines throws and the test fails.
        for (var i = 0; i < 100 && !File.Exists(file); i++)
            Thread.Sleep(100);
        return File.ReadAllLines(file);
    }
}

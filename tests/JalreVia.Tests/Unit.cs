/*
 * Sets up the files and process the tests run against: UnitFile writes a key=value state file,
 * points WELDELIX_UNIT_FILE at it and renames it to unplug the unit. WeldelixProcess starts the
 * executable on construction and kills it on disposal.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace JalreVia.Tests
{
    /// <summary>
    /// The unit stand-in's state file (stubs/unit): the unit is plugged in while it exists.
    /// </summary>
    internal sealed class UnitFile : IDisposable
    {
        public static readonly int Today = (DateTime.UtcNow - new DateTime(2010, 1, 1)).Days;

        public readonly string Path = Ui.TempPath("unit.txt");

        public UnitFile(uint serial = 123456, int expiry = 0, int channels = 8)
        {
            // An expiry of 0 selects the default Today + 500, so with Today at 5000 the file gets
            // expiry=5500.
            Write(serial, expiry == 0 ? Today + 500 : expiry, channels);
            Environment.SetEnvironmentVariable("WELDELIX_UNIT_FILE", Path);
        }

        public void Write(uint serial, int expiry, int channels)
        {
            File.WriteAllText(Path, "serial=" + serial + "\nkey=01 02 03 04 05 06 07 08\nexpiry=" + expiry + "\nchannels=" + channels + "\n");
        }

        public void Unplug()
        {
            // Dispose deletes both names, so cleanup works whether or not the unit was unplugged.
            File.Move(Path, Path + ".away");
        }


        public void Dispose()
        {
            File.Delete(Path);
            File.Delete(Path + ".away");
        }
    }

    /// <summary>
    /// The Weldelix application stand-in (stubs/Weldelix), whose process keeps the monitor alive.
    /// </summary>
    internal sealed class WeldelixProcess : IDisposable
    {
        private readonly Process _process = Process.Start(
            System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin/Weldelix"));

        public void Dispose()
        {
            _process.Kill();
            // Waiting for exit ensures the process is gone before the next test starts.
            _process.WaitForExit();
        }
    }
}

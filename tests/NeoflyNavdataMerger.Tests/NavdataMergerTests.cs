/*
 * Tests the merger's admin merge, user merge and settings round trip, plus one admin-panel check.
 * Each test builds small SQLite navdata files with an airport table and an ils table. Most tests
 * run an admin merge to produce a host file, then merge into it. Results are checked as rows
 * joined with "|", e.g. "KJFK|2024|41".
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using NeoflyNavdataMerger;
using Xunit;

/// <summary>
/// The settings files live in the current directory, so each test runs in a temp folder of its
/// own; the tests share one class so that they never run in parallel.
/// </summary>
public class NavdataMergerTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder; "N" gives 32 hex
    /// digits with no hyphens.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "navdata_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured before the constructor changes the directory, so Dispose can restore it.
    /// </summary>
    private readonly string _oldDir = Directory.GetCurrentDirectory();

    public NavdataMergerTests()
    {
        Directory.CreateDirectory(_dir);
        // The merger reads and writes its settings files relative to the current directory.
        Directory.SetCurrentDirectory(_dir);
    }

    public void Dispose()
    {
        // The folder must stop being the working directory before it can be deleted.
        Directory.SetCurrentDirectory(_oldDir);
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Every airport gets altitude 12.6; a null Bgl is stored as NULL.
    /// </summary>
    private string MakeNavdata(string name, (string Ident, double Lat, double Lon, string Bgl)[] airports, params (string Ident, int Freq)[] ils)
    {
        string path = Path.Combine(_dir, name);
        using (var conn = new SQLiteConnection($"Data Source={path};Version=3;"))
        {
            conn.Open();
            using (var cmd = new SQLiteCommand(conn))
            {
                // Both tables are created by one command holding two statements.
                cmd.CommandText = "CREATE TABLE airport (airport_id INTEGER PRIMARY KEY, ident TEXT, laty REAL, lonx REAL, altitude REAL, bgl_filename TEXT);"
                    + "CREATE TABLE ils (ils_id INTEGER PRIMARY KEY, ident TEXT, frequency INTEGER);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO airport (ident, laty, lonx, altitude, bgl_filename) VALUES (@ident, @lat, @lon, 12.6, @bgl);";
                foreach (var a in airports)
                {
                    // The command is reused for every row, so the previous row's parameters must
                    // be cleared.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ident", a.Ident);
                    cmd.Parameters.AddWithValue("@lat", a.Lat);
                    cmd.Parameters.AddWithValue("@lon", a.Lon);
                    cmd.Parameters.AddWithValue("@bgl", (object)a.Bgl ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
                cmd.CommandText = "INSERT INTO ils (ident, frequency) VALUES (@ident, @freq);";
                foreach (var i in ils)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ident", i.Ident);
                    cmd.Parameters.AddWithValue("@freq", i.Freq);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        return path;
    }

    private static List<string> Rows(string path, string sql)
    {
        var rows = new List<string>();
        using (var conn = new SQLiteConnection($"Data Source={path};Version=3;"))
        {
            conn.Open();
            using (var cmd = new SQLiteCommand(sql, conn))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
            }
        }
        return rows;
    }

    private (string Host, string Base2024) MakeHost(NavdataMerger merger)
    {
        string base2024 = MakeNavdata("base2024.sqlite",
            new[] { ("KJFK", 40.6, -73.7, (string)null), ("KLAX", 33.9, -118.4, null) }, ("IJF", 109500));
        string host = Path.Combine(_dir, "host.sqlite");
        // There is no 2020 base, so null is passed for it; the 2024 base is both the only source
        // and the 2024 base.
        merger.RunAdminMerge(host, new List<SourceEntry> { new SourceEntry { FilePath = base2024, MsfsVersion = "2024" } }, null, base2024);
        return (host, base2024);
    }

    [Fact]
    public void AdminMerge_CopiesBasesAndAddsWhatAddonsDoNotRepeat()
    {
        string base2020 = MakeNavdata("base2020.sqlite", new[] { ("LFPG", 49.0, 2.5, "lfpg.bgl") }, ("IPG", 110100));
        string base2024 = MakeNavdata("base2024.sqlite", new[] { ("KJFK", 40.6, -73.7, (string)null) }, ("IJF", 109500));
        // No bgl file name: matched against the 2024 base.
        string addon = MakeNavdata("addon.sqlite",
            new[] { ("KJFK", 40.6, -73.7, (string)null), ("XNEW", 10.0, 20.0, null) }, ("IJF", 109500), ("INW", 111100));
        // A bgl file name: matched against the 2020 base.
        string addon2020 = MakeNavdata("addon2020.sqlite",
            new[] { ("LFPG", 49.0, 2.5, "lfpg.bgl"), ("LFPO", 48.7, 2.4, "lfpo.bgl") }, ("IPG", 110100));
        var sources = new List<SourceEntry>
        {
            new SourceEntry { FilePath = base2020, MsfsVersion = "2020" },
            new SourceEntry { FilePath = base2024, MsfsVersion = "2024" },
            new SourceEntry { FilePath = addon, MsfsVersion = "hpv1" },
            new SourceEntry { FilePath = addon2020, MsfsVersion = "rigs" },
        };
        string output = Path.Combine(_dir, "out.sqlite");

        // KJFK in the addon repeats the 2024 base and LFPG repeats the 2020 base, so neither is
        // copied again.
        var stats = new NavdataMerger().RunAdminMerge(output, sources, base2020, base2024);

        // Latitudes are rounded to tell copies apart, e.g. 40.6 becomes 41 and 48.7 becomes 49.
        Assert.Equal(new[] { "KJFK|2024|41", "LFPG|2020|49", "LFPO|rigs|49", "XNEW|hpv1|10" },
            Rows(output, "SELECT ident, msfs_version, CAST(ROUND(laty) AS INTEGER) FROM airport ORDER BY ident;"));
        Assert.Equal(new[] { "IJF|2024", "INW|hpv1", "IPG|2020" }, Rows(output, "SELECT ident, msfs_version FROM ils ORDER BY ident;"));
        Assert.Equal((1, 1), stats["2020"]);
        Assert.Equal((1, 1), stats["2024"]);
        Assert.Equal((1, 1), stats["hpv1"]);
        // rigs adds only LFPO; its one ILS, IPG, repeats the 2020 base, so its ILS count is 0.
        Assert.Equal((1, 0), stats["rigs"]);
    }

    [Fact]
    public void AdminPanel_RowWithMissingFileIsNoBase()
    {
        // The only source row points at a file that does not exist.
        var merger = new NavdataMerger
        {
            AdminSources = new List<SourceEntry> { new SourceEntry { FilePath = Path.Combine(_dir, "missing.sqlite"), MsfsVersion = "2020" } },
        };
        using (var panel = new AdminPanel(merger))
        {
            // The private click handler is called through reflection with a null sender.
            typeof(AdminPanel).GetMethod("RunAdminMerge_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, EventArgs.Empty });

            // Find searches nested controls too, because its second argument is true.
            Assert.Contains("No base version selected", panel.Controls.Find("txtStatus", true)[0].Text);
        }
    }

    [Fact]
    public void Settings_SourcesAndVersionTagsComeBackInANewMerger()
    {
        var merger = new NavdataMerger
        {
            AdminSources = new List<SourceEntry>
            {
                new SourceEntry { FilePath = "/data/a.sqlite", MsfsVersion = "2020" },
                new SourceEntry { FilePath = "/data/b.sqlite", MsfsVersion = "hpv1" },
            },
            AvailableVersions = new List<string> { "2020", "2024", "custom", "CUSTOM", " " },
        };
        merger.SaveAdminSettings();
        merger.SaveAvailableVersions();

        var loaded = new NavdataMerger();
        Assert.Equal(merger.AdminSources, loaded.AdminSources);
        // On reload, "CUSTOM" is dropped as a case-only duplicate of "custom", and " " is dropped
        // as blank.
        Assert.Equal(new[] { "2020", "2024", "custom" }, loaded.AvailableVersions);

        File.WriteAllLines("NavdataMergerVersionSettings.txt", new[] { "hpv9" });
        // A file that lists only "hpv9" still loads with "2024" and "2020" first.
        Assert.Equal(new[] { "2024", "2020", "hpv9" }, new NavdataMerger().AvailableVersions);
    }

    [Fact]
    public void UserMerge_AddsNewReplacesMovedSkipsIdenticalAndSavesPaths()
    {
        var merger = new NavdataMerger();
        var (host, _) = MakeHost(merger);
        // KJFK matches the host, KLAX moves from 33.9 to 34.5, and XNEW is new.
        string user = MakeNavdata("user.sqlite",
            new[] { ("KJFK", 40.6, -73.7, (string)null), ("KLAX", 34.5, -118.4, null), ("XNEW", 10.0, 20.0, null) },
            ("INW", 111100));
        // As the main window does before it runs the merge.
        merger.NeoflyPath = host;
        merger.SourcePath = user;
        merger.MsfsVersion = "hpv2";

        var stats = merger.RunUserMerge(merger.NeoflyPath, merger.SourcePath, merger.MsfsVersion);

        // KLAX (replaced) and XNEW (added) count as two airports and INW as one ILS; KJFK stays
        // tagged 2024.
        Assert.Equal((2, 1), stats["hpv2"]);
        Assert.Equal(new[] { "KJFK|2024|41", "KLAX|hpv2|35", "XNEW|hpv2|10" },
            Rows(host, "SELECT ident, msfs_version, CAST(ROUND(laty) AS INTEGER) FROM airport ORDER BY ident;"));
        Assert.Equal(new[] { "IJF|2024", "INW|hpv2" }, Rows(host, "SELECT ident, msfs_version FROM ils ORDER BY ident;"));
        // The settings file holds the host path and then the source path.
        Assert.Equal(new[] { host, user }, File.ReadAllLines("NavdataMergerSettings.txt"));
    }

    [Fact]
    public void UserMerge_RejectsEmptyPathAndHostWithoutVersionTag()
    {
        var merger = new NavdataMerger();
        var (host, base2024) = MakeHost(merger);

        // A source path of only whitespace is rejected.
        Assert.Throws<ArgumentException>(() => merger.RunUserMerge(host, " ", "2024"));

        // base2024 was made by MakeNavdata and has no version column, so it cannot serve as the
        // host.
        Assert.Throws<ArgumentException>(() => merger.RunUserMerge(base2024, host, "2024"));
    }
}

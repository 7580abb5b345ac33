/*
 * Merges the airport and ils tables of SQLite navigation databases into one target database and
 * tags each copied row with an msfs_version value. RunAdminMerge rebuilds an output file from
 * scratch: it copies the base schema, merges each 2020/2024 source, then strips each addon source
 * of rows already in the matching cleaned base before merging it. RunUserMerge adds one user
 * database into an existing target whose two tables must already have msfs_version, replacing
 * airports and ILS entries that clash. Each source is first copied into a temporary clean database
 * by CreateCleanSubsetDatabase, and the merge run deletes that copy afterwards. Paths, the admin
 * source list and the version list are plain text files in the current working directory, loaded
 * by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

public class NavdataMerger
{
    /// <summary>
    /// SaveSettings writes this value on the second line and LoadSettings reads it back from there.
    /// </summary>
    public string SourcePath { get; set; } = string.Empty;
    /// <summary>
    /// Stored on the first line of the settings file. LoadSettings falls back to a default install
    /// path when that file exists and the settings line is blank.
    /// </summary>
    public string NeoflyPath { get; set; } = string.Empty;
    /// <summary>
    /// Used only as a null check that decides whether save errors are shown in a message box. Load
    /// errors are shown even when it is unset.
    /// </summary>
    public RichTextBox StatusTextBox { get; set; }
    public Button MergeButton { get; set; }
    /// <summary>
    /// Reset to "2024" by LoadSettings and never written by SaveSettings, so it does not persist
    /// between runs.
    /// </summary>
    public string MsfsVersion { get; set; } = "2024";
    /// <summary>
    /// Persisted one entry per line as "path|version" by SaveAdminSettings.
    /// </summary>
    public List<SourceEntry> AdminSources { get; set; } = new List<SourceEntry>();
    private const string SETTINGS_FILE_NAME = "NavdataMergerSettings.txt";
    private const string ADMIN_SETTINGS_FILE_NAME = "NavdataMergerAdminSettings.txt";
    private const string VERSION_SETTINGS_FILE_NAME = "NavdataMergerVersionSettings.txt";
    /// <summary>
    /// Holds the version labels offered for sources. LoadAvailableVersions always guarantees that
    /// "2020" and "2024" are present.
    /// </summary>
    public List<string> AvailableVersions { get; set; } = new List<string>();

    /// <summary>
    /// All three loads run before any property can be assigned by a caller, so StatusTextBox is
    /// still null here. The two loads that report errors therefore show their message box directly,
    /// and the version load stays silent.
    /// </summary>
    public NavdataMerger()
    {
        LoadSettings();
        LoadAdminSettings();
        LoadAvailableVersions();
    }

    /// <summary>
    /// Writes the two paths joined by "\n" in the same order LoadSettings expects: NeoflyPath, then
    /// SourcePath. It saves the current property values, not the arguments of any merge call.
    /// </summary>
    private void SaveSettings()
    {
        try
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            string settingsFilePath = Path.Combine(currentDirectory, SETTINGS_FILE_NAME);
            string content = NeoflyPath + "\n" + SourcePath;
            File.WriteAllText(settingsFilePath, content);
        }
        catch (Exception ex)
        {
            if (StatusTextBox != null)
            {
                MessageBox.Show($"Error saving settings: {ex.Message}", "Settings Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }

    private void LoadSettings()
    {
        // The values are reset first, so a missing or partial settings file leaves the defaults in
        // place rather than earlier values.
        SourcePath = string.Empty;
        NeoflyPath = string.Empty;
        MsfsVersion = "2024";

        // Default location under the user's local application data. It is used only if the file
        // exists, and a non-blank first settings line still overrides it.
        string defaultNeoflyPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            @"Programs\Neofly\navdata.sqlite"
        );

        if (File.Exists(defaultNeoflyPath))
        {
            NeoflyPath = defaultNeoflyPath;
        }

        try
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            string settingsFilePath = Path.Combine(currentDirectory, SETTINGS_FILE_NAME);

            if (File.Exists(settingsFilePath))
            {
                string[] lines = File.ReadAllLines(settingsFilePath);
                // A blank line keeps the default for that field. For example, a file with an empty
                // first line and "C:\nav.sqlite" on the second keeps the default NeoflyPath and
                // sets SourcePath.
                if (lines.Length > 0 && !string.IsNullOrWhiteSpace(lines[0])) NeoflyPath = lines[0].Trim();
                if (lines.Length > 1 && !string.IsNullOrWhiteSpace(lines[1])) SourcePath = lines[1].Trim();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error loading settings: {ex.Message}", "Settings Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }

    public void SaveAdminSettings()
    {
        try
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            string settingsFilePath = Path.Combine(currentDirectory, ADMIN_SETTINGS_FILE_NAME);
            // Each source becomes one "path|version" line. LoadAdminSettings splits each line on
            // the same separator.
            var lines = AdminSources.Select(s => $"{s.FilePath}|{s.MsfsVersion}");
            File.WriteAllLines(settingsFilePath, lines);
        }
        catch (Exception ex)
        {
            if (StatusTextBox != null)
            {
                MessageBox.Show($"Error saving admin settings: {ex.Message}", "Admin Settings Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }

    private void LoadAdminSettings()
    {
        AdminSources.Clear();
        try
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            string adminSettingsPath = Path.Combine(currentDirectory, ADMIN_SETTINGS_FILE_NAME);

            if (File.Exists(adminSettingsPath))
            {
                string[] lines = File.ReadAllLines(adminSettingsPath);
                foreach (var line in lines)
                {
                    var parts = line.Split('|');
                    // Lines that do not split into exactly two parts are skipped. This includes
                    // blank lines and any path that itself contains '|'.
                    if (parts.Length == 2)
                    {
                        AdminSources.Add(new SourceEntry
                        {
                            FilePath = parts[0].Trim(),
                            MsfsVersion = parts[1].Trim()
                        });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error loading admin settings: {ex.Message}", "Admin Settings Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }

    /// <summary>
    /// The five defaults are assigned before the try block, so any read error, a missing file or a
    /// file with only blank lines leaves exactly these defaults.
    /// </summary>
    private void LoadAvailableVersions()
    {
        AvailableVersions = new List<string>
    {
        "2020",
        "2024",
        "hpv1",
        "hpv2",
        "rigs"
    };

        try
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            string versionSettingsPath = Path.Combine(currentDirectory, VERSION_SETTINGS_FILE_NAME);

            if (File.Exists(versionSettingsPath))
            {
                var loadedVersions = File.ReadAllLines(versionSettingsPath)
                    .Where(l => !string.IsNullOrWhiteSpace(l))
                    .Select(l => l.Trim())
                    .ToList();

                if (loadedVersions.Any())
                {
                    // A non-empty file replaces the defaults, but "2020" and "2024" are re-added
                    // at the front if absent. For example, "hpv1","2024" becomes
                    // "2020","hpv1","2024". If both are absent, "2024" ends up ahead of "2020",
                    // because each is inserted at index 0 in turn.
                    var defaultsToEnsure = new[]
                    {
                    "2020",
                    "2024",
                };

                    foreach (var defaultVersion in defaultsToEnsure)
                    {
                        if (!loadedVersions.Any(l => l.Equals(defaultVersion, StringComparison.OrdinalIgnoreCase)))
                        {
                            loadedVersions.Insert(0, defaultVersion);
                        }
                    }

                    // Case-insensitive Distinct keeps the first spelling seen, so "Rigs" followed
                    // by "rigs" keeps "Rigs".
                    AvailableVersions = loadedVersions.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Blank entries and case-insensitive duplicates are dropped before writing, keeping the first
    /// spelling. The in-memory list itself is left unchanged.
    /// </summary>
    public void SaveAvailableVersions()
    {
        try
        {
            var distinctVersions = AvailableVersions
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            string filePath = Path.Combine(Directory.GetCurrentDirectory(), VERSION_SETTINGS_FILE_NAME);
            File.WriteAllLines(filePath, distinctVersions);
        }
        catch (Exception ex)
        {
            if (StatusTextBox != null)
            {
                MessageBox.Show($"Error saving version settings: {ex.Message}", "Settings Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }

    /// <summary>
    /// Opens a fresh connection for each call and reads every row into memory as a
    /// column-name-to-value dictionary. SQL NULLs arrive as DBNull.Value, which ToString turns into
    /// "". Callers therefore treat null and empty idents alike.
    /// </summary>
    private List<Dictionary<string, object>> ExecuteSelect(string dbPath, string sql)
    {
        var results = new List<Dictionary<string, object>>();
        using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
        {
            conn.Open();
            using (var cmd = new SQLiteCommand(sql, conn))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    results.Add(row);
                }
            }
        }
        return results;
    }

    private HashSet<string> GetExistingAirportIdents(string dbPath)
    {
        var rows = ExecuteSelect(dbPath, "SELECT DISTINCT ident FROM airport;");
        // The set is case-insensitive, so "KSEA" and "ksea" count as one ident.
        return new HashSet<string>(rows.Select(r => r["ident"].ToString()), StringComparer.OrdinalIgnoreCase);
    }

    private HashSet<string> GetExistingIlsKeys(string dbPath)
    {
        var rows = ExecuteSelect(dbPath, "SELECT ident, frequency FROM ils;");
        // The key is ident and frequency joined by '|'. Frequency is compared as its ToString
        // text, so it must be formatted the same way on both sides to match.
        return new HashSet<string>(rows.Select(r => r["ident"].ToString() + "|" + r["frequency"].ToString()), StringComparer.OrdinalIgnoreCase);
    }

    private bool DoesTableHaveMsfsVersion(string dbPath, string tableName)
    {
        try
        {
            using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand($"PRAGMA table_info({tableName});", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string colName = reader.GetString(1);
                        if (colName.Equals("msfs_version", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error checking table schema for {tableName}: {ex.Message}");
            return false;
        }
        return false;
    }

    /// <summary>
    /// Returns, for each source version label, a pair of (airports inserted, ILS inserted). The
    /// output schema comes from the 2020 base if given, otherwise from the 2024 base. The two
    /// cleaned bases serve only as references for stripping addon duplicates. The base sources in
    /// the list are merged first, and then the addons.
    /// </summary>
    public Dictionary<string, (int, int)> RunAdminMerge(string outputPath, List<SourceEntry> sources, string base2020Path, string base2024Path, Action<string> progressCallback = null)
    {
        progressCallback?.Invoke("Starting merge...");

        var stats = new Dictionary<string, (int, int)>();

        progressCallback?.Invoke("Preparing new navdata ...");

        // When an existing output file cannot be deleted because it is locked or access is denied,
        // the merge stops and returns the empty stats.
        if (!EnsureTargetSchema(outputPath, base2020Path ?? base2024Path))
        {
            progressCallback?.Invoke("Merge aborted. Could not create output navdata.");
            return stats;
        }

        string cleanBase2020 = null;
        string cleanBase2024 = null;

        if (base2020Path != null)
        {
            progressCallback?.Invoke("Cleaning base 2020 navdata...");
            cleanBase2020 = CreateCleanSubsetDatabase(base2020Path, "2020");
        }
        if (base2024Path != null)
        {
            progressCallback?.Invoke("Cleaning base 2024 navdata...");
            cleanBase2024 = CreateCleanSubsetDatabase(base2024Path, "2024");
        }

        // Base-version sources are cleaned again from their own paths and merged without an ILS
        // duplicate check, since MergeIlsTable skips its key lookup for "2020" and "2024".
        foreach (var baseSource in sources.Where(s => s.MsfsVersion == "2020" || s.MsfsVersion == "2024"))
        {
            progressCallback?.Invoke($"Merging base {baseSource.MsfsVersion} ...");
            var cleanPath = CreateCleanSubsetDatabase(baseSource.FilePath, baseSource.MsfsVersion);
            var apCount = MergeAirportTable(outputPath, cleanPath, baseSource.MsfsVersion);
            var ilsCount = MergeIlsTable(outputPath, cleanPath, baseSource.MsfsVersion);
            // Counts for sources that share a version label accumulate. For example, two "2024"
            // sources adding (100, 20) and then (5, 1) leave (105, 21).
            stats[baseSource.MsfsVersion] = stats.TryGetValue(baseSource.MsfsVersion, out var baseSoFar) ? (baseSoFar.Item1 + apCount, baseSoFar.Item2 + ilsCount) : (apCount, ilsCount);
            File.Delete(cleanPath);
        }

        foreach (var addonSource in sources.Where(s => s.MsfsVersion != "2020" && s.MsfsVersion != "2024"))
        {
            progressCallback?.Invoke($"Cleaning addon {Path.GetFileName(addonSource.FilePath)} ...");
            string cleanAddon = CreateCleanSubsetDatabase(addonSource.FilePath, addonSource.MsfsVersion);
            // The base to compare against is chosen from the addon's content, not its label. The
            // check looks at whether the first airport row has a bgl_filename. If the matching
            // base path was not supplied, no duplicates are stripped.
            string addonDetectedVersion = DetectMsfsVersion(cleanAddon);
            string matchingCleanBase = addonDetectedVersion == "2020" ? cleanBase2020 : cleanBase2024;

            if (matchingCleanBase != null)
            {
                progressCallback?.Invoke($"Stripping duplicates against base {addonDetectedVersion} ...");
                // Deletes rows from the temporary addon copy only, before it is merged. The
                // addon's source file is not touched.
                StripAddonDuplicatesAgainstBase(matchingCleanBase, cleanAddon);
            }

            progressCallback?.Invoke($"Merging airports from {Path.GetFileName(addonSource.FilePath)} ...");
            int apsAdded = MergeAirportTable(outputPath, cleanAddon, addonSource.MsfsVersion);
            progressCallback?.Invoke($"Merging ils from {Path.GetFileName(addonSource.FilePath)}");
            int ilsAdded = MergeIlsTable(outputPath, cleanAddon, addonSource.MsfsVersion);
            stats[addonSource.MsfsVersion] = stats.TryGetValue(addonSource.MsfsVersion, out var addonSoFar) ? (addonSoFar.Item1 + apsAdded, addonSoFar.Item2 + ilsAdded) : (apsAdded, ilsAdded);

            File.Delete(cleanAddon);
        }

        if (cleanBase2020 != null) File.Delete(cleanBase2020);
        if (cleanBase2024 != null) File.Delete(cleanBase2024);

        return stats;
    }

    /// <summary>
    /// Validates both paths and requires the target's airport and ils tables to already have
    /// msfs_version before touching anything. The returned stats hold one entry keyed by
    /// msfsVersion. Those counts include rows that replaced existing target rows.
    /// </summary>
    public Dictionary<string, (int, int)> RunUserMerge(string neoflyPath, string userNavdataPath, string msfsVersion, Action<string> progressCallback = null)
    {
        var stats = new Dictionary<string, (int, int)>();
        if (string.IsNullOrWhiteSpace(neoflyPath) || string.IsNullOrWhiteSpace(userNavdataPath))
        {
            throw new ArgumentException("Both Neofly path and user navdata path must be provided.");
        }

        if (!DoesTableHaveMsfsVersion(neoflyPath, "airport") || !DoesTableHaveMsfsVersion(neoflyPath, "ils"))
        {
            throw new ArgumentException("NeoFly navdata is missing required data. Please ensure you have selected the correct NeoFly navdata.");
        }

        progressCallback?.Invoke("Starting merge ...");
        progressCallback?.Invoke("Cleaning navdata ...");
        string cleanedUserNav = CreateCleanSubsetDatabase(userNavdataPath, msfsVersion);

        using (var conn = new SQLiteConnection($"Data Source={neoflyPath};Version=3;"))
        {
            conn.Open();
            // Indexes on the target support the per-ident and per-ident-and-frequency DELETE
            // statements issued during the comparison loops.
            EnsureIndexes(conn);
        }

        progressCallback?.Invoke("Comparing airports against Neofly navdata ...");
        int airportsAdded = MergeUserAirportTable(neoflyPath, cleanedUserNav, msfsVersion);

        progressCallback?.Invoke("Comparing ILS against Neofly navdata ...");
        int ilsAdded = MergeUserIlsTable(neoflyPath, cleanedUserNav, msfsVersion);

        stats[msfsVersion] = (airportsAdded, ilsAdded);

        SaveSettings();

        // Failure to delete the temporary file is ignored, so the merge still returns its stats.
        try { File.Delete(cleanedUserNav); } catch { }

        return stats;
    }

    /// <summary>
    /// Returns false only when an existing output file cannot be deleted. Other errors propagate.
    /// The new tables copy the base's column names and declared types and add msfs_version TEXT.
    /// </summary>
    private bool EnsureTargetSchema(string outputDbPath, string baseDbPath)
    {
        if (File.Exists(outputDbPath))
        {
            try
            {
                File.Delete(outputDbPath);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        using (var outputConn = new SQLiteConnection($"Data Source={outputDbPath};Version=3;"))
        {
            outputConn.Open();
            var airportCols = GetTableSchema(baseDbPath, "airport");
            var ilsCols = GetTableSchema(baseDbPath, "ils");

            CreateTableWithExtraColumn(outputConn, "airport", airportCols, "msfs_version TEXT");
            CreateTableWithExtraColumn(outputConn, "ils", ilsCols, "msfs_version TEXT");
        }
        return true;
    }

    private void EnsureIndexes(SQLiteConnection conn)
    {
        using (var cmd = new SQLiteCommand(conn))
        {
            // IF NOT EXISTS makes repeated runs against the same target harmless.
            cmd.CommandText = @"
            CREATE INDEX IF NOT EXISTS idx_airport_ident ON airport(ident);
            CREATE INDEX IF NOT EXISTS idx_airport_ident_lat_lon ON airport(ident, laty, lonx);
            CREATE INDEX IF NOT EXISTS idx_ils_ident_freq ON ils(ident, frequency);
        ";
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Returns "2020" only when the first airport row has a non-empty bgl_filename. An empty table,
    /// a NULL value or an empty value all give "2024".
    /// </summary>
    private string DetectMsfsVersion(string sqlitePath)
    {
        using (var conn = new SQLiteConnection($"Data Source={sqlitePath};Version=3;"))
        {
            conn.Open();
            using (var cmd = new SQLiteCommand("SELECT bgl_filename FROM airport LIMIT 1;", conn))
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.Read() && !string.IsNullOrEmpty(reader["bgl_filename"]?.ToString()))
                {
                    return "2020";
                }
            }
        }
        return "2024";
    }

    private int MergeAirportTable(string neoflyPath, string sourcePath, string msfsVersion)
    {
        var existingIdents = GetExistingAirportIdents(neoflyPath);
        var sourceRecords = ExecuteSelect(sourcePath, "SELECT * FROM airport;");

        var newRecords = new List<Dictionary<string, object>>();
        foreach (var record in sourceRecords)
        {
            // Rows with a null, NULL or empty ident are skipped and never inserted.
            string ident = record.ContainsKey("ident") ? record["ident"]?.ToString() : null;
            if (string.IsNullOrEmpty(ident)) continue;
            if (record.TryGetValue("altitude", out var rawAlt) &&
            rawAlt != null &&
            double.TryParse(rawAlt.ToString(), out double parsedAlt))
            {
                // Altitude is rounded to a whole number using Math.Round's default
                // midpoint-to-even rule, so 12.5 becomes 12 and 13.5 becomes 14. Values that do
                // not parse as numbers are left as they are.
                record["altitude"] = (long)Math.Round(parsedAlt);
            }
            record["msfs_version"] = msfsVersion;
            // airport_id is removed so the insert does not supply it. The value it gets is then
            // decided by the target column's definition.
            record.Remove("airport_id");
            newRecords.Add(record);
            existingIdents.Add(ident);

        }

        if (newRecords.Count > 0)
        {
            return InsertNewRecords(neoflyPath, "airport", newRecords);
        }
        return 0;
    }

    private int MergeIlsTable(string neoflyPath, string sourcePath, string msfsVersion)
    {
        HashSet<string> existingIlsKeys = null;
        // Existing keys are loaded only for addon versions. Base-version ILS rows are all inserted
        // without a check.
        if (msfsVersion != "2020" && msfsVersion != "2024")
        {
            existingIlsKeys = GetExistingIlsKeys(neoflyPath);
        }
        var sourceRecords = ExecuteSelect(sourcePath, "SELECT * FROM ils;");

        var newRecords = new List<Dictionary<string, object>>();
        foreach (var record in sourceRecords)
        {
            string ident = record.ContainsKey("ident") ? record["ident"]?.ToString() : null;
            string freq = record.ContainsKey("frequency") ? record["frequency"]?.ToString() : null;

            if (string.IsNullOrEmpty(ident) || string.IsNullOrEmpty(freq)) continue;

            string key = ident + "|" + freq;
            if (string.IsNullOrEmpty(key)) continue;

            // Skips pairs already in the target. It also skips pairs seen earlier in the same
            // source, because accepted keys are added to the set below.
            if (existingIlsKeys != null && existingIlsKeys.Contains(key)) continue;

            record["msfs_version"] = msfsVersion;
            record.Remove("id");
            newRecords.Add(record);
            if (existingIlsKeys != null)
            {
                existingIlsKeys.Add(key);
            }
        }

        if (newRecords.Count > 0)
        {
            return InsertNewRecords(neoflyPath, "ils", newRecords);
        }
        return 0;
    }

    /// <summary>
    /// Groups target airports by ident with case-sensitive keys. For each source airport it decides
    /// one of three things: insert it when the ident is new, skip it when any existing entry lies
    /// within 0.0001 degrees in both latitude and longitude, or otherwise delete every target row
    /// with that ident and insert the source row. The map is not updated inside the loop, so each
    /// source row is compared only with the target's original rows.
    /// </summary>
    private int MergeUserAirportTable(string neoflyPath, string sourcePath, string msfsVersion)
    {
        var existingAirports = ExecuteSelect(neoflyPath, "SELECT ident, laty, lonx FROM airport;")
            .GroupBy(r => r["ident"].ToString())
            .ToDictionary(g => g.Key, g => g.Select(r => (Convert.ToDouble(r["laty"]), Convert.ToDouble(r["lonx"]))).ToList());

        var sourceRecords = ExecuteSelect(sourcePath, "SELECT * FROM airport;");

        var recordsToInsert = new List<Dictionary<string, object>>();
        int airportsReplaced = 0;

        foreach (var record in sourceRecords)
        {
            string ident = record.ContainsKey("ident") ? record["ident"]?.ToString() : null;
            if (string.IsNullOrEmpty(ident)) continue;

            double lat = Convert.ToDouble(record["laty"]);
            double lon = Convert.ToDouble(record["lonx"]);

            if (!existingAirports.ContainsKey(ident))
            {
                PrepareAirportRecord(record, msfsVersion);
                recordsToInsert.Add(record);
                continue;
            }

            // Example: an existing airport at (47.4502, -122.3088) against a source at (47.45025,
            // -122.3088) differs by 0.00005 and is skipped. A source at (47.4510, -122.3088)
            // differs by 0.0008 and replaces it.
            bool isIdentical = existingAirports[ident].Any(coords =>
                Math.Abs(coords.Item1 - lat) < 0.0001 &&
                Math.Abs(coords.Item2 - lon) < 0.0001);

            if (isIdentical)
            {
                continue;
            }

            // Each delete runs and commits on its own connection before the batch insert. A later
            // insert failure therefore does not restore deleted airports.
            DeleteAirport(neoflyPath, ident);
            PrepareAirportRecord(record, msfsVersion);
            recordsToInsert.Add(record);
            airportsReplaced++;
        }

        int insertedCount = recordsToInsert.Count > 0 ? InsertNewRecords(neoflyPath, "airport", recordsToInsert) : 0;
        Console.WriteLine($"[User merge] Inserted {insertedCount} airports, replaced {airportsReplaced} airports.");
        // The returned count includes replacements. The replacement count itself only goes to the
        // console.
        return insertedCount;
    }

    /// <summary>
    /// Applies the same altitude rounding, version tag and airport_id removal that
    /// MergeAirportTable does inline.
    /// </summary>
    private void PrepareAirportRecord(Dictionary<string, object> record, string msfsVersion)
    {
        if (record.TryGetValue("altitude", out var rawAlt) &&
            rawAlt != null &&
            double.TryParse(rawAlt.ToString(), out double parsedAlt))
        {
            record["altitude"] = (long)Math.Round(parsedAlt);
        }
        record["msfs_version"] = msfsVersion;
        record.Remove("airport_id");
    }

    private void DeleteAirport(string neoflyPath, string ident)
    {
        using (var conn = new SQLiteConnection($"Data Source={neoflyPath};Version=3;"))
        {
            conn.Open();
            using (var cmd = new SQLiteCommand(conn))
            {
                cmd.CommandText = "DELETE FROM airport WHERE ident = @ident;";
                cmd.Parameters.AddWithValue("@ident", ident);
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Groups target ILS frequencies by ident. A source row is inserted alongside existing rows
    /// when its ident is new or its frequency is not among that ident's frequencies. When the ident
    /// and frequency both match, the target rows are deleted and the source row takes their place.
    /// Frequencies are compared as ToString text.
    /// </summary>
    private int MergeUserIlsTable(string neoflyPath, string sourcePath, string msfsVersion)
    {
        var existingIlsRows = ExecuteSelect(neoflyPath, "SELECT ident, frequency FROM ils;");
        var existingIlsMap = existingIlsRows
            .GroupBy(r => r["ident"].ToString())
            .ToDictionary(g => g.Key, g => g.Select(r => r["frequency"].ToString()).ToList());

        var sourceRecords = ExecuteSelect(sourcePath, "SELECT * FROM ils;");

        var recordsToInsert = new List<Dictionary<string, object>>();
        int ilsReplaced = 0;

        foreach (var record in sourceRecords)
        {
            string ident = record.ContainsKey("ident") ? record["ident"]?.ToString() : null;
            string freq = record.ContainsKey("frequency") ? record["frequency"]?.ToString() : null;

            if (string.IsNullOrEmpty(ident) || string.IsNullOrEmpty(freq)) continue;

            if (!existingIlsMap.ContainsKey(ident))
            {
                PrepareIlsRecord(record, msfsVersion);
                recordsToInsert.Add(record);
                continue;
            }

            bool frequencyExists = existingIlsMap[ident].Any(f => f == freq);

            if (!frequencyExists)
            {
                PrepareIlsRecord(record, msfsVersion);
                recordsToInsert.Add(record);
                continue;
            }

            // As with airports, these deletes commit one by one and are not rolled back if the
            // later batch insert fails.
            DeleteIls(neoflyPath, ident, freq);
            PrepareIlsRecord(record, msfsVersion);
            recordsToInsert.Add(record);
            ilsReplaced++;
        }

        int insertedCount = recordsToInsert.Count > 0 ? InsertNewRecords(neoflyPath, "ils", recordsToInsert) : 0;
        Console.WriteLine($"[User merge] Inserted {insertedCount} ILS, replaced {ilsReplaced} ILS.");
        return insertedCount;
    }

    /// <summary>
    /// Tags the row with the version and removes any ils_id key so that column is not supplied on
    /// insert.
    /// </summary>
    private void PrepareIlsRecord(Dictionary<string, object> record, string msfsVersion)
    {
        record["msfs_version"] = msfsVersion;
        record.Remove("ils_id");
    }

    private void DeleteIls(string neoflyPath, string ident, string freq)
    {
        using (var conn = new SQLiteConnection($"Data Source={neoflyPath};Version=3;"))
        {
            conn.Open();
            using (var cmd = new SQLiteCommand(conn))
            {
                cmd.CommandText = "DELETE FROM ils WHERE ident = @ident AND frequency = @freq;";
                cmd.Parameters.AddWithValue("@ident", ident);
                cmd.Parameters.AddWithValue("@freq", freq);
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// The column list comes from the first record's keys and is applied to every record. Keys
    /// missing from a later record become NULL, and extra keys in later records are ignored. All
    /// rows go in one transaction: any failure rolls the whole batch back and rethrows the
    /// exception. The result is the sum of the affected-row counts from each insert.
    /// </summary>
    private int InsertNewRecords(string dbPath, string tableName, List<Dictionary<string, object>> records)
    {
        if (records == null || records.Count == 0)
            return 0;

        var columnNames = records.First().Keys.ToList();
        // Column names are double-quoted so names that clash with SQL keywords still work.
        // Parameter names are "@" plus the raw column name.
        var columnsClause = string.Join(", ", columnNames.Select(c => $"\"{c}\""));
        var paramsClause = string.Join(", ", columnNames.Select(c => $"@{c}"));
        var sql = $"INSERT INTO {tableName} ({columnsClause}) VALUES ({paramsClause});";

        int totalInserted = 0;
        using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
        {
            conn.Open();
            using (var tx = conn.BeginTransaction())
            {
                try
                {
                    using (var cmd = new SQLiteCommand(sql, conn, tx))
                    {
                        foreach (var rec in records)
                        {
                            cmd.Parameters.Clear();
                            foreach (var col in columnNames)
                            {
                                cmd.Parameters.AddWithValue("@" + col, rec.TryGetValue(col, out var val) ? (val ?? DBNull.Value) : DBNull.Value);
                            }
                            totalInserted += cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                }
                catch (Exception)
                {
                    tx.Rollback();
                    throw;
                }
            }
        }
        return totalInserted;
    }

    /// <summary>
    /// Builds a temporary database with a new GUID-based name. It holds the source's airport and
    /// ils columns plus msfs_version, and every row is copied and tagged with the given version.
    /// Airport altitudes are rounded as in MergeAirportTable. The caller owns the returned file and
    /// must delete it. Original id columns are kept in this copy and removed only at merge time.
    /// </summary>
    public string CreateCleanSubsetDatabase(string sourceDbPath, string msfsVersion)
    {
        string tempOutputPath = Path.Combine(
            Path.GetTempPath(),
            $"clean_nav_{Guid.NewGuid():N}.sqlite"
        );

        using (var outputConn = new SQLiteConnection($"Data Source={tempOutputPath};Version=3;"))
        {
            outputConn.Open();
            using (var tx = outputConn.BeginTransaction())
            using (var cmd = new SQLiteCommand(outputConn))
            {
                // The schema and rows are read through separate connections to the source, while
                // the write transaction stays open on the temporary file.
                var airportCols = GetTableSchema(sourceDbPath, "airport");
                var ilsCols = GetTableSchema(sourceDbPath, "ils");

                CreateTableWithExtraColumn(outputConn, "airport", airportCols, "msfs_version TEXT");
                CreateTableWithExtraColumn(outputConn, "ils", ilsCols, "msfs_version TEXT");

                var airports = ExecuteSelect(sourceDbPath, "SELECT * FROM airport;");
                var ilslist = ExecuteSelect(sourceDbPath, "SELECT * FROM ils;");
                foreach (var airport in airports)
                {
                    if (airport.TryGetValue("altitude", out var rawAlt) &&
                    rawAlt != null &&
                    double.TryParse(rawAlt.ToString(), out double parsedAlt))
                    {
                        airport["altitude"] = (long)Math.Round(parsedAlt);
                    }
                }
                InsertRecords(outputConn, "airport", airportCols, airports, msfsVersion);
                InsertRecords(outputConn, "ils", ilsCols, ilslist, msfsVersion);

                tx.Commit();

                // The indexes are built after the data is committed.
                // StripAddonDuplicatesAgainstBase relies on the (ident, laty, lonx) and (ident,
                // frequency) lookups they cover.
                using (var idxCmd = new SQLiteCommand(outputConn))
                {
                    idxCmd.CommandText = @"
                CREATE INDEX IF NOT EXISTS idx_airport_ident_lat_lon ON airport(ident, laty, lonx);
                CREATE INDEX IF NOT EXISTS idx_ils_ident_freq ON ils(ident, frequency);
            ";
                    idxCmd.ExecuteNonQuery();
                }
            }
        }

        return tempOutputPath;
    }

    private List<(string name, string type)> GetTableSchema(string dbPath, string tableName)
    {
        var columns = new List<(string name, string type)>();
        using (var conn = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
        {
            conn.Open();
            using (var cmd = new SQLiteCommand($"PRAGMA table_info({tableName});", conn))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = reader["name"].ToString();
                    string type = reader["type"].ToString();
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        columns.Add((name, string.IsNullOrWhiteSpace(type) ? "TEXT" : type));
                    }
                }
            }
        }
        return columns;
    }

    /// <summary>
    /// Inserts into the caller's connection, inside whatever transaction is open on it. Each schema
    /// column takes the record's value, or NULL when the record lacks that column. msfs_version is
    /// always set from the argument.
    /// </summary>
    private void InsertRecords(SQLiteConnection conn, string tableName, List<(string name, string type)> columns, List<Dictionary<string, object>> records, string msfsVersion)
    {
        List<string> columnNames = new List<string>(columns.Select(c => c.name))
        {
            "msfs_version"
        };

        string columnsClause = string.Join(", ", columnNames.Select(c => $"\"{c}\""));
        string paramsClause = string.Join(", ", columnNames.Select(c => $"@{c}"));
        string insertSql = $"INSERT INTO {tableName} ({columnsClause}) VALUES ({paramsClause});";

        using (var cmd = new SQLiteCommand(insertSql, conn))
        {
            foreach (var record in records)
            {
                cmd.Parameters.Clear();
                foreach (var col in columns)
                {
                    var colName = col.name;
                    record.TryGetValue(colName, out var val);
                    cmd.Parameters.AddWithValue("@" + colName, val ?? DBNull.Value);
                }
                cmd.Parameters.AddWithValue("@msfs_version", msfsVersion);
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Only column names and declared types are copied. Primary keys, defaults and other
    /// constraints from the source schema are not reproduced in the new table.
    /// </summary>
    private void CreateTableWithExtraColumn(SQLiteConnection conn, string tableName, List<(string name, string type)> columns, string extraColumnDef)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append($"CREATE TABLE {tableName} (");
        for (int i = 0; i < columns.Count; i++)
        {
            sb.Append($"{columns[i].name} {columns[i].type}");
            if (i < columns.Count - 1) sb.Append(", ");
        }
        sb.Append($", {extraColumnDef});");

        using (var cmd = new SQLiteCommand(sb.ToString(), conn))
        {
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Edits the addon database file in place. It attaches the base under the alias "base" for this
    /// connection only. It removes addon airports whose ident, laty and lonx exactly equal a base
    /// row, with no tolerance, unlike the user merge. It also removes addon ILS rows whose ident
    /// and frequency match a base row.
    /// </summary>
    public void StripAddonDuplicatesAgainstBase(string baseDbPath, string addonDbPath)
    {
        using (var conn = new SQLiteConnection($"Data Source={addonDbPath};Version=3;"))
        {
            conn.Open();
            using (var cmd = new SQLiteCommand(conn))
            {
                cmd.CommandText = "ATTACH DATABASE @baseDbPath AS base;";
                cmd.Parameters.AddWithValue("@baseDbPath", baseDbPath);
                cmd.ExecuteNonQuery();
                // Parameters are cleared so the later DELETE commands run without the leftover
                // @baseDbPath binding.
                cmd.Parameters.Clear();

                cmd.CommandText = @"
                DELETE FROM airport
                WHERE EXISTS (
                    SELECT 1 FROM base.airport b
                    WHERE airport.ident = b.ident
                      AND airport.laty = b.laty
                      AND airport.lonx = b.lonx
                );";
                cmd.ExecuteNonQuery();

                cmd.CommandText = @"
                DELETE FROM ils
                WHERE EXISTS (
                    SELECT 1 FROM base.ils b
                    WHERE ils.ident = b.ident
                      AND ils.frequency = b.frequency
                );";
                cmd.ExecuteNonQuery();
            }
        }
    }
}

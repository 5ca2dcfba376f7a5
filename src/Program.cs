/*
 * Edits a small key=value setup file kept in the user's local application data folder, through a
 * fixed-size Windows Forms dialog. The constructor builds every control, fills it with a default,
 * and then overwrites those defaults from the file if it exists. Save rewrites the whole file from
 * the current control values. Call and exchange are upper-cased, and the power choice is stored
 * both as a profile name and as a multiplier. On load, the profile name decides the power choice;
 * the multiplier is used only when the profile is missing or unknown. Load and save errors are
 * shown in a message box instead of being thrown.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

internal class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment for its controls and common dialogs.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        // This must run before any window is created, so it comes before the form is constructed.
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new ContestSetupForm());
    }
}

internal class ContestSetupForm : Form
{
    private string logDir;
    private string setupPath;

    private TextBox callBox;
    private TextBox exchangeBox;
    private ComboBox powerBox;
    private NumericUpDown bonusBox;
    private Label fileLabel;
    private Button saveButton;
    private Button closeButton;

    public ContestSetupForm()
    {
        logDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WSJT-X"
        );

        // The folder is created here so a later save can open the file; this does nothing if the
        // folder already exists.
        Directory.CreateDirectory(logDir);
        setupPath = Path.Combine(logDir, "MITALIX_ContestSetup.txt");

        Text = "MITALIX Contest Setup";
        StartPosition = FormStartPosition.CenterScreen;
        Font = new Font("Segoe UI", 9);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ClientSize = new Size(430, 235);

        Label title = new Label();
        title.Text = "ARRL Field Day / MITALIX Contest Setup";
        title.Font = new Font("Segoe UI", 10, FontStyle.Bold);
        title.Location = new Point(12, 10);
        title.Size = new Size(390, 22);
        Controls.Add(title);

        Label callLabel = new Label();
        callLabel.Text = "Call:";
        callLabel.Location = new Point(12, 45);
        callLabel.Size = new Size(95, 20);
        Controls.Add(callLabel);

        callBox = new TextBox();
        callBox.Location = new Point(110, 43);
        callBox.Size = new Size(120, 23);
        callBox.Text = "MITALIX";
        Controls.Add(callBox);

        Label exchangeLabel = new Label();
        exchangeLabel.Text = "Exchange:";
        exchangeLabel.Location = new Point(12, 78);
        exchangeLabel.Size = new Size(95, 20);
        Controls.Add(exchangeLabel);

        exchangeBox = new TextBox();
        exchangeBox.Location = new Point(110, 76);
        exchangeBox.Size = new Size(120, 23);
        exchangeBox.Text = "1E AZ";
        Controls.Add(exchangeBox);

        Label powerLabel = new Label();
        powerLabel.Text = "Power:";
        powerLabel.Location = new Point(12, 111);
        powerLabel.Size = new Size(95, 20);
        Controls.Add(powerLabel);

        powerBox = new ComboBox();
        powerBox.DropDownStyle = ComboBoxStyle.DropDownList;
        powerBox.Location = new Point(110, 109);
        powerBox.Size = new Size(300, 24);
        powerBox.Items.Add("QRP battery/alternate <=5W  x5");
        powerBox.Items.Add("QRP mains/generator <=5W    x2");
        powerBox.Items.Add("Low power <=100W            x2");
        powerBox.Items.Add("High power >100W            x1");
        // Index 2 (low power, x2) is the default when no saved setup overrides it.
        powerBox.SelectedIndex = 2;
        Controls.Add(powerBox);

        Label bonusLabel = new Label();
        bonusLabel.Text = "Bonus pts:";
        bonusLabel.Location = new Point(12, 144);
        bonusLabel.Size = new Size(95, 20);
        Controls.Add(bonusLabel);

        bonusBox = new NumericUpDown();
        bonusBox.Location = new Point(110, 142);
        bonusBox.Size = new Size(90, 23);
        bonusBox.Minimum = 0;
        // LoadSetup checks saved bonus values against this maximum, because setting Value outside
        // Minimum..Maximum throws.
        bonusBox.Maximum = 99999;
        bonusBox.Increment = 50;
        bonusBox.Value = 0;
        Controls.Add(bonusBox);

        fileLabel = new Label();
        fileLabel.Text = setupPath;
        fileLabel.Location = new Point(12, 175);
        fileLabel.Size = new Size(400, 20);
        Controls.Add(fileLabel);

        saveButton = new Button();
        saveButton.Text = "Save";
        saveButton.Location = new Point(250, 200);
        saveButton.Size = new Size(75, 26);
        // Passing true makes a successful save confirm itself with a message box.
        saveButton.Click += delegate { SaveSetup(true); };
        Controls.Add(saveButton);

        closeButton = new Button();
        closeButton.Text = "Close";
        closeButton.Location = new Point(335, 200);
        closeButton.Size = new Size(75, 26);
        closeButton.Click += delegate { Close(); };
        Controls.Add(closeButton);

        // Loading runs last because it writes into the controls created above, replacing their
        // defaults.
        LoadSetup();
    }

    /// <summary>
    /// Trims the value and returns the fallback for null or all-whitespace input, so "  " gives the
    /// fallback and " w1aw " gives "w1aw".
    /// </summary>
    private string Clean(string value, string fallback)
    {
        string s = (value ?? "").Trim();
        if (s.Length == 0) return fallback;
        return s;
    }

    /// <summary>
    /// The index order must match the items added to powerBox and the mapping in
    /// SetPowerFromProfile; any other index, such as -1, is saved as low power.
    /// </summary>
    private string PowerProfile()
    {
        if (powerBox.SelectedIndex == 0) return "QRP_ALT_5W";
        if (powerBox.SelectedIndex == 1) return "QRP_MAINS_5W";
        if (powerBox.SelectedIndex == 2) return "LOW_100W";
        if (powerBox.SelectedIndex == 3) return "HIGH_OVER_100W";
        return "LOW_100W";
    }

    /// <summary>
    /// These values mirror the multiplier suffixes on the item labels; any index outside 0..3
    /// counts as x2.
    /// </summary>
    private int PowerMultiplier()
    {
        if (powerBox.SelectedIndex == 0) return 5;
        if (powerBox.SelectedIndex == 1) return 2;
        if (powerBox.SelectedIndex == 2) return 2;
        if (powerBox.SelectedIndex == 3) return 1;
        return 2;
    }

    /// <summary>
    /// The profile is matched after trimming and upper-casing, so "low_100w " selects index 2.
    /// </summary>
    private void SetPowerFromProfile(string profile, string multiplierText)
    {
        string p = (profile ?? "").Trim().ToUpperInvariant();

        if (p == "QRP_ALT_5W") powerBox.SelectedIndex = 0;
        else if (p == "QRP_MAINS_5W") powerBox.SelectedIndex = 1;
        else if (p == "LOW_100W") powerBox.SelectedIndex = 2;
        else if (p == "HIGH_OVER_100W") powerBox.SelectedIndex = 3;
        else
        {
            int m;
            // For an integer multiplier, 5 selects QRP battery and 1 selects high power, and any
            // other number selects low power. QRP mains is therefore reachable only through its
            // profile name. Text that is not an integer leaves the current selection unchanged.
            if (int.TryParse(multiplierText, out m))
            {
                if (m == 5) powerBox.SelectedIndex = 0;
                else if (m == 1) powerBox.SelectedIndex = 3;
                else powerBox.SelectedIndex = 2;
            }
        }
    }

    private void LoadSetup()
    {
        try
        {
            // With no file, the constructor defaults stay in place.
            if (!File.Exists(setupPath)) return;

            // Both power values are collected across the whole file and applied once after the
            // loop, so their line order does not matter.
            string profile = "";
            string multiplier = "";

            string[] lines = File.ReadAllLines(setupPath);

            foreach (string line in lines)
            {
                string t = (line ?? "").Trim();

                if (t.Length == 0) continue;
                if (t.StartsWith("#")) continue;

                int eq = t.IndexOf('=');
                // This skips lines without '=' and lines with an empty key such as "=x".
                if (eq <= 0) continue;

                // Keys are case-insensitive but values keep their case. A repeated key lets its
                // last occurrence win, and keys like CONTEST and NOTE are ignored.
                string key = t.Substring(0, eq).Trim().ToUpperInvariant();
                string val = t.Substring(eq + 1).Trim();

                if (key == "CALL") callBox.Text = val;
                else if (key == "EXCHANGE") exchangeBox.Text = val;
                else if (key == "POWER_PROFILE") profile = val;
                else if (key == "POWER_MULTIPLIER") multiplier = val;
                else if (key == "BONUS_POINTS")
                {
                    decimal bonus;
                    // A negative or oversized value, such as -5 or 100000, is ignored instead of
                    // being clamped.
                    if (decimal.TryParse(val, out bonus))
                    {
                        if (bonus >= 0 && bonus <= bonusBox.Maximum)
                        {
                            bonusBox.Value = bonus;
                        }
                    }
                }
            }

            SetPowerFromProfile(profile, multiplier);
        }
        catch (Exception ex)
        {
            // A failure partway through leaves any fields already read in place.
            MessageBox.Show(this, ex.Message, "Load Setup Failed");
        }
    }

    private void SaveSetup(bool showMessage)
    {
        try
        {
            // false truncates the file, so each save replaces the whole setup rather than
            // appending to it. Disposing flushes the writer, so the file is complete before the
            // success message is shown.
            using (StreamWriter w = new StreamWriter(setupPath, false))
            {
                // Blank fields fall back to the same defaults the constructor uses before being
                // upper-cased.
                w.WriteLine("CALL=" + Clean(callBox.Text, "MITALIX").ToUpperInvariant());
                w.WriteLine("CONTEST=ARRL_FIELD_DAY");
                w.WriteLine("EXCHANGE=" + Clean(exchangeBox.Text, "1E AZ").ToUpperInvariant());
                w.WriteLine("POWER_PROFILE=" + PowerProfile());
                // Invariant culture keeps the numbers as plain digits, which the parsers in
                // LoadSetup read back.
                w.WriteLine("POWER_MULTIPLIER=" + PowerMultiplier().ToString(CultureInfo.InvariantCulture));
                w.WriteLine("BONUS_POINTS=" + ((int)bonusBox.Value).ToString(CultureInfo.InvariantCulture));
                w.WriteLine("NOTE=MITALIX Contest Setup utility. Logger reads this file live.");
            }

            if (showMessage)
            {
                // The multiplier shown is recomputed from the current selection, so it matches
                // what was just written.
                MessageBox.Show(
                    this,
                    "Contest setup saved.\n\n" + setupPath + "\n\nPower multiplier: x" + PowerMultiplier().ToString(CultureInfo.InvariantCulture),
                    "MITALIX Contest Setup"
                );
            }
        }
        catch (Exception ex)
        {
            // The form stays open after a failed save, so the user can correct the problem and
            // press Save again.
            MessageBox.Show(this, ex.Message, "Save Setup Failed");
        }
    }
}

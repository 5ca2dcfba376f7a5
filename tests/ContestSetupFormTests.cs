/*
 * Tests drive ContestSetupForm through its private controls, read by reflection, against a setup
 * file under a fresh temporary XDG_DATA_HOME. The constructor points the variable at a new
 * directory and derives the expected file path. FormWithFile writes lines there before building
 * the form, so the form reads them when it is constructed. The load tests cover parsing, fallbacks
 * and range checks, the save test checks the rewritten file and the message box, and the last test
 * checks the close button.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// All tests stay in one class: each sets the process-wide XDG_DATA_HOME, so they must not run
// in parallel.
public class ContestSetupFormTests
{
    /// <summary>
    /// Expected location of the setup file: fileLabel must show it, and tests write to and read
    /// from it.
    /// </summary>
    private readonly string setupPath;

    public ContestSetupFormTests()
    {
        string dataHome = Path.Combine(Path.GetTempPath(), "ContestSetupTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        setupPath = Path.Combine(dataHome, "WSJT-X", "MITALIX_ContestSetup.txt");
    }

    /// <summary>
    /// If a name no longer matches a field, GetField returns null and the call throws, so renaming
    /// a control in the form breaks these tests.
    /// </summary>
    private static T Field<T>(ContestSetupForm form, string name)
    {
        return (T)typeof(ContestSetupForm)
            .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(form);
    }

    private ContestSetupForm FormWithFile(params string[] lines)
    {
        // The WSJT-X subdirectory does not exist yet in the fresh data home.
        Directory.CreateDirectory(Path.GetDirectoryName(setupPath));
        File.WriteAllLines(setupPath, lines);
        return new ContestSetupForm();
    }

    [Fact]
    public void StartWithoutFileShowsDefaultsAndPath()
    {
        using (ContestSetupForm form = new ContestSetupForm())
        {
            Assert.Equal("MITALIX", Field<TextBox>(form, "callBox").Text);
            Assert.Equal("1E AZ", Field<TextBox>(form, "exchangeBox").Text);
            Assert.Equal(2, Field<ComboBox>(form, "powerBox").SelectedIndex);
            Assert.Equal(0m, Field<NumericUpDown>(form, "bonusBox").Value);
            Assert.Equal(setupPath, Field<Label>(form, "fileLabel").Text);
            Assert.False(File.Exists(setupPath));
        }
    }

    [Fact]
    public void LoadReadsKeysInAnyCaseAndSkipsOtherLines()
    {
        // Keys match in any case, and spaces around '=' are trimmed while the value keeps its
        // case. The value splits at the first '=', so 2A=WWA survives. Lines with an empty key or
        // no '=' are ignored.
        using (ContestSetupForm form = FormWithFile(
            "# comment",
            "",
            "call = k7abc",
            "=NOKEY",
            "no equals sign",
            "Exchange=2A=WWA",
            "POWER_MULTIPLIER=1",
            "power_profile=qrp_mains_5w",
            "BONUS_POINTS=300"))
        {
            Assert.Equal("k7abc", Field<TextBox>(form, "callBox").Text);
            Assert.Equal("2A=WWA", Field<TextBox>(form, "exchangeBox").Text);
            // The known profile gives index 1 even though multiplier 1 alone would give 3, so the
            // profile wins.
            Assert.Equal(1, Field<ComboBox>(form, "powerBox").SelectedIndex);
            Assert.Equal(300m, Field<NumericUpDown>(form, "bonusBox").Value);
        }
    }

    /// <summary>
    /// With an unknown profile, multiplier 5 gives 0, 1 gives 3, and 2 or an unparsable value gives
    /// the default 2.
    /// </summary>
    [Theory]
    [InlineData("5", 0)]
    [InlineData("1", 3)]
    [InlineData("2", 2)]
    [InlineData("x", 2)]
    public void LoadWithUnknownProfileFallsBackToMultiplier(string multiplier, int index)
    {
        using (ContestSetupForm form = FormWithFile("POWER_PROFILE=OTHER", "POWER_MULTIPLIER=" + multiplier))
        {
            Assert.Equal(index, Field<ComboBox>(form, "powerBox").SelectedIndex);
        }
    }

    [Theory]
    [InlineData("100000")]
    [InlineData("lots")]
    public void LoadSkipsBonusOutOfRange(string bonus)
    {
        using (ContestSetupForm form = FormWithFile("BONUS_POINTS=" + bonus))
        {
            Assert.Equal(0m, Field<NumericUpDown>(form, "bonusBox").Value);
        }
    }

    [Fact]
    public void SaveButtonWritesWholeFileAndShowsMessage()
    {
        using (ContestSetupForm form = FormWithFile("OLD=LINE", "CALL=K7OLD"))
        {
            // A blank call is saved as MITALIX. The exchange is trimmed and uppercased. A bonus of
            // 150.7 is saved as 150, not 151.
            Field<TextBox>(form, "callBox").Text = "  ";
            Field<TextBox>(form, "exchangeBox").Text = " 3a or ";
            Field<ComboBox>(form, "powerBox").SelectedIndex = 3;
            Field<NumericUpDown>(form, "bonusBox").Value = 150.7m;

            // The Save button opens a modal message box; a timer reads its title and closes it.
            string title = null;
            // A Windows Forms timer ticks through the message loop that the modal box runs, so it
            // fires while PerformClick is still blocked.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open == form) continue;
                    title = open.Text;
                    timer.Stop();
                    open.Close();
                    return;
                }
            };
            timer.Start();
            // PerformClick only clicks a button that can be selected, which needs the form to be
            // shown.
            form.Show();
            Field<Button>(form, "saveButton").PerformClick();
            timer.Dispose();

            // The old lines are gone. The file is rewritten in this fixed order, with CONTEST and
            // NOTE lines added.
            Assert.Equal(new[]
            {
                "CALL=MITALIX",
                "CONTEST=ARRL_FIELD_DAY",
                "EXCHANGE=3A OR",
                "POWER_PROFILE=HIGH_OVER_100W",
                "POWER_MULTIPLIER=1",
                "BONUS_POINTS=150",
                "NOTE=MITALIX Contest Setup utility. Logger reads this file live.",
            }, File.ReadAllLines(setupPath));
            Assert.Equal("MITALIX Contest Setup", title);
        }
    }

    [Fact]
    public void CloseButtonClosesWindow()
    {
        using (ContestSetupForm form = new ContestSetupForm())
        {
            bool closed = false;
            // PerformClick runs synchronously, so the flag is already set when it returns.
            form.FormClosed += delegate { closed = true; };
            form.Show();
            Field<Button>(form, "closeButton").PerformClick();
            Assert.True(closed);
        }
    }
}

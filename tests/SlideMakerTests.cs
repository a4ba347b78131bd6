/*
 * Checks the window and Options against the real current-user registry key, wiping the key before
 * each test so that Options loads its defaults. The window tests open the real form on a separate
 * thread, act once it is shown, then close it, which also saves. The Options tests write registry
 * values directly or read back what Save wrote. Failures inside those threads are carried back and
 * rethrown on the test thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace YAMJ_To_Mede8er {
    /// <summary>
    /// Every test here reads or writes the current user's registry, so they share one collection
    /// and never run in parallel.
    /// </summary>
    [Collection("Registry")]
    public class MainFormTests {
        [Fact]
        public void WindowOpensWithSettingsCoverListAndLoadedValuesInTheLog() {
            Settings.FromScratch();
            Settings.UseWindow((options, coverList, log) => {
                Assert.Equal(options.YamjDetailList, coverList.Items.Cast<YamjDetail>());
                Assert.Equal("None", coverList.Text);
                // There is one line for each of the six events subscribed in the constructor, in
                // that order. The trailing empty entry comes from the newline after the last line.
                Assert.Equal(new[] {
                    "Jukebox folder: ", "Skin folder: ", "Image size: 1280 x 720", "Watermark position: 1095, 630",
                    "Watermark size: 150 x 65", "Overscan adjustment: 0%", ""
                }, log.Text.Split('\n'));
            });
        }

        [Fact]
        public void PickingACoverSetsTheCoverImage() {
            Settings.FromScratch();
            Settings.UseWindow((options, coverList, log) => {
                // The list's change handler stores the selected list object itself, so Assert.Same
                // can compare it with the fourth element.
                coverList.SelectedIndex = 3;
                Assert.Same(options.YamjDetailList[3], options.CoverImage);
            });
        }

        [Fact]
        public void LogShowsEachChangeAsTheSetterLeftItAndKeepsTheNewestLineInView() {
            Settings.FromScratch();
            Settings.UseWindow((options, coverList, log) => {
                // Values above 20 are clamped, so the last overscan line reads 20% even though the
                // loop ends at 29.
                for (var i = 0; i < 30; i++)
                    options.OverscanAdjustment = i;
                options.WatermarkX = 5000;
                Assert.EndsWith("Overscan adjustment: 20%\nWatermark position: 1130, 630\n", log.Text);
                // The last character must lie inside the visible client area, which means the box
                // has scrolled to the newest line.
                Assert.InRange(log.GetPositionFromCharIndex(log.TextLength - 1).Y, 0, log.ClientSize.Height);
            });
        }

        [Fact]
        public void SettingsSavedOnCloseAreFoundAtTheNextStart() {
            Settings.FromScratch();
            Settings.UseWindow((options, coverList, log) => {
                options.JukeboxFolder = "/media/jukebox";
                options.ProcessAllTitles = false;
                // Closing this first window saves these values, and the second window then loads
                // them.
                coverList.SelectedIndex = 2;
            });
            Settings.UseWindow((options, coverList, log) => {
                Assert.Equal("/media/jukebox", options.JukeboxFolder);
                Assert.False(options.ProcessAllTitles);
                Assert.Equal("Poster File", coverList.Text);
                // The log starts with the loaded folder because subscribing writes the loaded
                // values first.
                Assert.StartsWith("Jukebox folder: /media/jukebox\n", log.Text);
            });
        }
    }

    [Collection("Registry")]
    public class OptionsTests {
        [Fact]
        public void LoadsSavedValuesUnclampedAndMatchesTheCoverByName() {
            Settings.FromScratch();
            using (var key = Registry.CurrentUser.CreateSubKey(Settings.Key)) {
                key.SetValue("SkinFolder", "/skins/dark");
                key.SetValue("CoverImageElement", "Thumbnail");
                key.SetValue("ImageWidth", 1920);
                // A value of 5000 is read back as is, because loading does not apply the setter's
                // clamping.
                key.SetValue("WatermarkLeft", 5000);
                key.SetValue("OverscanAdjustment", 35);
                key.SetValue("ProcessAllTitles", "false");
            }
            var options = new Options();
            Assert.Equal("/skins/dark", options.SkinFolder);
            Assert.Same(options.YamjDetailList[3], options.CoverImage);
            Assert.Equal(1920, options.ImageWidth);
            // ImageHeight has no registry value, so it keeps its default of 720.
            Assert.Equal(720, options.ImageHeight);
            Assert.Equal(5000, options.WatermarkX);
            Assert.Equal(35, options.OverscanAdjustment);
            Assert.False(options.ProcessAllTitles);

            using (var key = Registry.CurrentUser.CreateSubKey(Settings.Key)) {
                key.SetValue("CoverImageElement", "Fanart");
                // A stored "TRUE" reads as true, so parsing ignores case.
                key.SetValue("ProcessAllTitles", "TRUE");
            }
            options = new Options();
            Assert.Same(options.YamjDetailList[0], options.CoverImage);
            Assert.True(options.ProcessAllTitles);
        }

        [Fact]
        public void SettersKeepTheWatermarkInsideTheImageAndTheOverscanWithinRange() {
            Settings.FromScratch();
            var options = new Options();
            options.WatermarkWidth = 149;
            options.WatermarkHeight = 64;
            // Sizes below the minimums of 150 by 65 are raised to them.
            Assert.Equal(new[] { 150, 65 }, new[] { options.WatermarkWidth, options.WatermarkHeight });

            options.WatermarkWidth = 300;
            options.WatermarkX = 5000;
            options.WatermarkY = -20;
            // X is capped at 1280 - 300 = 980 and a negative Y is raised to 0.
            Assert.Equal(new[] { 980, 0 }, new[] { options.WatermarkX, options.WatermarkY });
            options.WatermarkY = 5000;
            // Y is capped at 720 - 65 = 655.
            Assert.Equal(655, options.WatermarkY);

            options.OverscanAdjustment = 21;
            Assert.Equal(20, options.OverscanAdjustment);
            options.OverscanAdjustment = -1;
            Assert.Equal(0, options.OverscanAdjustment);
        }

        [Fact]
        public void FolderAndSizeEventsFireOnlyOnARealChangeAndWatermarkEventsOnEverySet() {
            Settings.FromScratch();
            var options = new Options();
            var folder = 0;
            var size = 0;
            var position = 0;
            options.JukeboxFolderChanged += (sender, e) => folder++;
            options.ImageSizeChanged += (sender, e) => size++;
            options.WatermarkPositionChanged += (sender, e) => position++;

            options.JukeboxFolder = "";
            options.ImageWidth = 1280;
            options.WatermarkX = 1095;
            // Each count starts at 1 from the call made on subscribing. Setting the same folder or
            // width adds nothing, but setting the same watermark X still fires again.
            Assert.Equal(new[] { 1, 1, 2 }, new[] { folder, size, position });

            options.JukeboxFolder = "/media";
            options.ImageHeight = 1080;
            Assert.Equal(new[] { 2, 2 }, new[] { folder, size });
        }

        [Fact]
        public void SavingSkipsEmptyNamesAndNonPositiveSizesAndAnOptionsLetGoUnsavedWritesNothing() {
            Settings.FromScratch();
            using (var key = Registry.CurrentUser.CreateSubKey(Settings.Key)) {
                key.SetValue("JukeboxFolder", "/media/jukebox");
                key.SetValue("ImageWidth", 1920);
            }
            var older = new Options[1];
            // The older Options is made on its own thread so that no reference to it stays on this
            // thread's stack.
            Settings.OnOwnThread(() => older[0] = new Options());
            var options = new Options();
            // A zero position is saved as 0, while the empty folder and zero width leave the old
            // values in place.
            options.WatermarkX = 0;
            options.JukeboxFolder = "";
            options.ImageWidth = 0;
            options.Save();
            older[0] = null;
            GC.Collect();
            // Dropping the last reference and waiting for finalizers means anything the collector
            // runs for the older Options is done before the key is read.
            GC.WaitForPendingFinalizers();
            using (var key = Registry.CurrentUser.OpenSubKey(Settings.Key)) {
                Assert.Equal("/media/jukebox", key.GetValue("JukeboxFolder"));
                Assert.Equal(1920, key.GetValue("ImageWidth"));
                Assert.Equal(0, key.GetValue("WatermarkLeft"));
            }
        }
    }

    internal static class Settings {
        public const string Key = "Software\\YamjToMede8er";

        public static void FromScratch() {
            // Passing false makes this a no-op when the key does not exist yet.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
        }

        /// <summary>
        /// Runs the window as Program does, calls use once it is shown, then closes it.
        /// </summary>
        public static void UseWindow(Action<Options, ComboBox, LoggingBox> use) {
            OnOwnThread(() => {
                var form = new MainForm();
                // The Options is taken from the grid because the form keeps it in a private field.
                var options = (Options) form.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                Exception failure = null;
                // Shown fires after the window first appears, so the handler runs with the
                // controls live.
                form.Shown += (sender, e) => {
                    try {
                        use(options, form.Controls.OfType<ComboBox>().Single(), form.Controls.OfType<LoggingBox>().Single());
                    } catch (Exception exception) {
                        // The exception is caught so that Close still runs and Application.Run
                        // returns. It is rethrown after the loop ends.
                        failure = exception;
                    }
                    // Closing ends Application.Run and raises FormClosed, which saves the
                    // settings.
                    form.Close();
                };
                Application.Run(form);
                if (failure != null)
                    throw failure;
            });
        }

        /// <summary>
        /// The thread's stack is gone when it ends, so Mono's conservative GC finds no stale
        /// reference on it to an Options made there.
        /// </summary>
        public static void OnOwnThread(Action action) {
            Exception failure = null;
            var thread = new Thread(() => {
                try {
                    // The exception is kept rather than left to escape, because an unhandled
                    // exception on a thread ends the process.
                    action();
                } catch (Exception e) {
                    failure = e;
                }
            });
            thread.Start();
            // Join ensures the thread has finished before failure is read and rethrown on the
            // caller.
            thread.Join();
            if (failure != null)
                throw failure;
        }
    }
}

/*
 * Builds the window around one Options object. The grid edits it directly, and the cover list
 * writes its chosen entry back into it. Each Options change event becomes a log line built from
 * the current property values. Nothing is saved until the window closes.
 */
using System;
using System.Windows.Forms;

namespace YAMJ_To_Mede8er {
    /// <summary>
    /// The settings in a grid, the cover element list under them and the log at the bottom. Each
    /// change event writes a line to the log, and subscribing writes the loaded values first.
    /// Closing the window saves the settings.
    /// </summary>
    public class MainForm : Form {
        private readonly Options _options = new Options();
        private readonly PropertyGrid _grid = new PropertyGrid();
        private readonly ComboBox _coverList = new ComboBox();
        private readonly LoggingBox _log = new LoggingBox();

        public MainForm() {
            Text = "Slide Maker";
            Width = 520;
            Height = 640;

            _grid.Dock = DockStyle.Fill;
            _grid.SelectedObject = _options;

            _coverList.Dock = DockStyle.Bottom;
            _coverList.DropDownStyle = ComboBoxStyle.DropDownList;
            _coverList.Items.AddRange(_options.YamjDetailList);
            // The cover is selected before the handler below is attached, so showing the loaded
            // cover does not write it back into Options.
            _coverList.SelectedItem = _options.CoverImage;
            _coverList.SelectedIndexChanged += (sender, e) => {
                _options.CoverImage = (YamjDetail) _coverList.SelectedItem;
                // Redraws the grid so it shows a cover that was changed outside the grid.
                _grid.Refresh();
            };

            _log.Dock = DockStyle.Bottom;
            _log.Height = 180;

            // Docking runs from the last added control back to the first, so the log takes the
            // bottom edge, the list sits above it and the grid fills the rest.
            Controls.Add(_grid);
            Controls.Add(_coverList);
            Controls.Add(_log);
            FormClosed += (sender, e) => _options.Save();

            // Each handler reads the properties when it fires, so it logs values after any
            // clamping. For example, a WatermarkX of 5000 logs 1130 for a 1280-wide image and a
            // 150-wide watermark.
            _options.JukeboxFolderChanged += (sender, e) => Log("Jukebox folder: " + _options.JukeboxFolder);
            _options.SkinFolderChanged += (sender, e) => Log("Skin folder: " + _options.SkinFolder);
            _options.ImageSizeChanged += (sender, e) => Log("Image size: " + _options.ImageWidth + " x " + _options.ImageHeight);
            _options.WatermarkPositionChanged += (sender, e) => Log("Watermark position: " + _options.WatermarkX + ", " + _options.WatermarkY);
            _options.WatermarkSizeChanged += (sender, e) => Log("Watermark size: " + _options.WatermarkWidth + " x " + _options.WatermarkHeight);
            _options.OverscanAdjustmentChanged += (sender, e) => Log("Overscan adjustment: " + _options.OverscanAdjustment + "%");
        }

        private void Log(string line) {
            _log.AddText(line + Environment.NewLine);
        }
    }
}

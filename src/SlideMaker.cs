/*
 * Provides two WinForms helpers and a settings object for slide generation. LoggingBox is a
 * read-only-wrapped RichTextBox that appends log text and keeps the view scrolled to the end by
 * sending Win32 scroll messages. Options keeps image, cover and watermark settings, loads them
 * from the current user's registry key on construction and writes them back in Save. Its setters
 * clamp values and raise change events, and each event also fires once for every new subscriber at
 * the moment it subscribes.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace YAMJ_To_Mede8er {
    /// <summary>
    /// Log view that does not wrap lines and scrolls itself to the end after each append or clear.
    /// </summary>
    internal class LoggingBox : RichTextBox {
        private const int WM_VSCROLL = 0x115;
        private const int WM_HSCROLL = 0x114;

        /// <summary>
        /// The same SB codes serve both axes: 6 means top or left and 7 means bottom or right. The
        /// message, WM_VSCROLL or WM_HSCROLL, picks which scroll bar moves.
        /// </summary>
        private const int SB_TOP = 6;
        private const int SB_LEFT = 6;
        private const int SB_BOTTOM = 7;
        private const int SB_RIGHT = 7;

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Wrapping is turned off so long log lines scroll horizontally instead of being split.
        /// </summary>
        public LoggingBox() {
            base.WordWrap = false;
            base.Multiline = true;
        }

        /// <summary>
        /// Read-only over the base value, so inside this class WordWrap can be read but not set.
        /// </summary>
        private new bool WordWrap {
            get { return base.WordWrap; }
        }

        private new bool Multiline {
            get { return base.Multiline; }
        }

        /// <summary>
        /// Reading Handle makes WinForms create the native window if it does not exist yet, so the
        /// message always has a target.
        /// </summary>
        public void ScrollToTop() {
            SendMessage(Handle, WM_VSCROLL, (IntPtr) SB_TOP, IntPtr.Zero);
        }

        public void ScrollToLeft() {
            SendMessage(Handle, WM_HSCROLL, (IntPtr) SB_LEFT, IntPtr.Zero);
        }

        public void ScrollToBottom() {
            SendMessage(Handle, WM_VSCROLL, (IntPtr) SB_BOTTOM, IntPtr.Zero);
        }

        public void ScrollToRight() {
            SendMessage(Handle, WM_HSCROLL, (IntPtr) SB_RIGHT, IntPtr.Zero);
        }


        /// <summary>
        /// Appends without replacing the existing text, then forces the last line into view.
        /// </summary>
        public void AddText(string text) {
            AppendText(text);
            ScrollToBottom();
        }

        /// <summary>
        /// Scrolls after clearing so the scroll bar state is reset along with the text.
        /// </summary>
        public new void Clear() {
            base.Clear();
            ScrollToBottom();
        }
    }


    /// <summary>
    /// Pairs a YAMJ element key with the label shown to the user. The "None" entry carries a null
    /// key.
    /// </summary>
    public class YamjDetail {
        private string _key;
        private string _name;

        public string Key {
            get { return _key; }
            set { _key = value; }
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public YamjDetail() { }

        public YamjDetail(string key, string name) {
            _key = key;
            _name = name;
        }

        /// <summary>
        /// Returns the label for display, or "UNKNOWN" when Name is null or empty.
        /// </summary>
        public override string ToString() {
            if (!string.IsNullOrEmpty(Name))
                return Name;

            return "UNKNOWN";
        }
    }

    /// <summary>
    /// User settings for slide generation. They are loaded from HKCU when constructed and written
    /// back by Save.
    /// </summary>
    public class Options {
        /// <summary>
        /// Fixed choices for the cover image. Entry 0 ("None") is the default, and the registry
        /// matches these entries by Name, not by Key.
        /// </summary>
        private YamjDetail[] _yamjDetailList = {
            new YamjDetail(null, "None"),
            new YamjDetail("detailPosterFile", "Detail Poster File"),
            new YamjDetail("posterFile", "Poster File"),
            new YamjDetail("thumbnail", "Thumbnail")
        };

        private string _jukeboxFolder = "";
        private string _skinFolder = "";

        private int _imageWidth = 1280;
        private int _imageHeight = 720;
        private string _imageFileName = "about.jpg";
        private string _coverImageFileName = "folder.jpg";
        private YamjDetail _coverImage;
        private int _imageQuality = 97;
        private int _watermarkX = 1095;
        private int _watermarkY = 630;
        private int _watermarkWidth = 150;
        private int _watermarkHeight = 65;
        private bool _processAllTitles = true;
        private int _overscanAdjustment;

        /// <summary>
        /// The cover image is set to "None" first so it keeps that value when the registry has no
        /// matching entry. Registry values are then written straight to the fields, which bypasses
        /// setter clamping and raises no events.
        /// </summary>
        public Options() {
            _coverImage = _yamjDetailList[0];
            ReadValuesFromRegistry();
        }

        public void Save() {
            SaveValuesToRegistry();
        }


        public YamjDetail[] YamjDetailList {
            get { return _yamjDetailList; }
        }

        /// <summary>
        /// The event fires only when the value actually changes. ImageWidth, ImageHeight and
        /// SkinFolder behave the same way.
        /// </summary>
        public string JukeboxFolder {
            get { return _jukeboxFolder; }
            set {
                if (_jukeboxFolder != value) {
                    _jukeboxFolder = value;
                    OnJukeboxFolderChanged();
                }
            }
        }

        public string SkinFolder {
            get { return _skinFolder; }
            set {
                if (_skinFolder != value) {
                    _skinFolder = value;
                    OnSkinFolderChanged();
                }
            }
        }

        public int ImageWidth {
            get { return _imageWidth; }
            set {
                if (_imageWidth != value) {
                    _imageWidth = value;
                    OnImageSizeChanged();
                }
            }
        }

        public int ImageHeight {
            get { return _imageHeight; }
            set {
                if (_imageHeight != value) {
                    _imageHeight = value;
                    OnImageSizeChanged();
                }
            }
        }

        public string ImageFileName {
            get { return _imageFileName; }
            set { _imageFileName = value; }
        }

        public string CoverImageFileName {
            get { return _coverImageFileName; }
            set { _coverImageFileName = value; }
        }

        public YamjDetail CoverImage {
            get { return _coverImage; }
            set { _coverImage = value; }
        }

        public int ImageQuality {
            get { return _imageQuality; }
            set { _imageQuality = value; }
        }

        /// <summary>
        /// Clamps to [0, ImageWidth - WatermarkWidth] so the box stays inside the image. For
        /// example, 1200 with width 1280 and watermark width 150 becomes 1130. The upper bound is
        /// applied last, so it decides the result if the image is narrower than the watermark. The
        /// event fires on every set, even when the value is unchanged.
        /// </summary>
        public int WatermarkX {
            get { return _watermarkX; }
            set {
                var left = value;
                if (left < 0)
                    left = 0;
                if (left > ImageWidth - WatermarkWidth)
                    left = ImageWidth - WatermarkWidth;
                _watermarkX = left;
                OnWatermarkPositionChanged();
            }
        }

        /// <summary>
        /// Same clamp vertically. With the defaults, 700 becomes 720 - 65 = 655.
        /// </summary>
        public int WatermarkY {
            get { return _watermarkY; }
            set {
                var top = value;
                if (top < 0)
                    top = 0;
                if (top > ImageHeight - WatermarkHeight)
                    top = ImageHeight - WatermarkHeight;
                _watermarkY = top;
                OnWatermarkPositionChanged();
            }
        }

        /// <summary>
        /// Width has a floor of 150 and no ceiling. Changing it does not re-clamp WatermarkX, so
        /// the position is only corrected the next time it is set.
        /// </summary>
        public int WatermarkWidth {
            get { return _watermarkWidth; }
            set {
                var width = value;
                if (width < 150)
                    width = 150;
                _watermarkWidth = width;
                OnWatermarkSizeChanged();
            }
        }

        /// <summary>
        /// Height has a floor of 65 and no ceiling, and WatermarkY is not re-clamped.
        /// </summary>
        public int WatermarkHeight {
            get { return _watermarkHeight; }
            set {
                var height = value;
                if (height < 65)
                    height = 65;
                _watermarkHeight = height;
                OnWatermarkSizeChanged();
            }
        }

        public bool ProcessAllTitles {
            get { return _processAllTitles; }
            set { _processAllTitles = value; }
        }

        /// <summary>
        /// Limited to 0..20, so 25 is stored as 20 and -3 as 0.
        /// </summary>
        public int OverscanAdjustment {
            get { return _overscanAdjustment; }
            set {
                var percent = value;
                if (percent < 0)
                    percent = 0;
                if (percent > 20)
                    percent = 20;
                _overscanAdjustment = percent;
                OnOverscanAdjustmentChanged();
            }
        }


        /// <summary>
        /// The add accessor calls the new handler straight away, so a subscriber can sync to the
        /// current value without a separate read. The same pattern is used for every public event
        /// below.
        /// </summary>
        public event EventHandler JukeboxFolderChanged {
            add {
                _jukeboxFolderChanged += value;
                value(this, EventArgs.Empty);
            }
            remove { _jukeboxFolderChanged -= value; }
        }

        /// <summary>
        /// Backing delegate that holds the handlers registered through JukeboxFolderChanged.
        /// </summary>
        private event EventHandler _jukeboxFolderChanged;


        public event EventHandler SkinFolderChanged {
            add {
                _skinFolderChanged += value;
                value(this, EventArgs.Empty);
            }
            remove { _skinFolderChanged -= value; }
        }

        private event EventHandler _skinFolderChanged;

        public event EventHandler WatermarkPositionChanged {
            add {
                _watermarkPositionChanged += value;
                value(this, EventArgs.Empty);
            }
            remove { _watermarkPositionChanged -= value; }
        }

        private event EventHandler _watermarkPositionChanged;

        public event EventHandler WatermarkSizeChanged {
            add {
                _watermarkSizeChanged += value;
                value(this, EventArgs.Empty);
            }
            remove { _watermarkSizeChanged -= value; }
        }

        private event EventHandler _watermarkSizeChanged;

        public event EventHandler ImageSizeChanged {
            add {
                _imageSizeChanged += value;
                value(this, EventArgs.Empty);
            }
            remove { _imageSizeChanged -= value; }
        }

        private event EventHandler _imageSizeChanged;

        public event EventHandler OverscanAdjustmentChanged {
            add {
                _overscanAdjustmentChanged += value;
                value(this, EventArgs.Empty);
            }
            remove { _overscanAdjustmentChanged -= value; }
        }

        private event EventHandler _overscanAdjustmentChanged;

        /// <summary>
        /// The null check skips raising the event when nobody has subscribed.
        /// </summary>
        private void OnJukeboxFolderChanged() {
            if (_jukeboxFolderChanged != null)
                _jukeboxFolderChanged(this, EventArgs.Empty);
        }

        private void OnSkinFolderChanged() {
            if (_skinFolderChanged != null)
                _skinFolderChanged(this, EventArgs.Empty);
        }

        private void OnWatermarkPositionChanged() {
            if (_watermarkPositionChanged != null)
                _watermarkPositionChanged(this, EventArgs.Empty);
        }

        private void OnWatermarkSizeChanged() {
            if (_watermarkSizeChanged != null)
                _watermarkSizeChanged(this, EventArgs.Empty);
        }

        private void OnImageSizeChanged() {
            if (_imageSizeChanged != null)
                _imageSizeChanged(this, EventArgs.Empty);
        }

        private void OnOverscanAdjustmentChanged() {
            if (_overscanAdjustmentChanged != null)
                _overscanAdjustmentChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Leaves all defaults in place when the key does not exist. Each value is read only if
        /// present, so missing entries keep their field defaults.
        /// </summary>
        private void ReadValuesFromRegistry() {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\YamjToMede8er");

            if (key == null)
                return;

            if (key.GetValue("JukeboxFolder") != null)
                _jukeboxFolder = (string) key.GetValue("JukeboxFolder");

            if (key.GetValue("SkinFolder") != null)
                _skinFolder = (string) key.GetValue("SkinFolder");

            if (key.GetValue("ImageFileName") != null)
                _imageFileName = (string) key.GetValue("ImageFileName");

            if (key.GetValue("CoverImageFileName") != null)
                _coverImageFileName = (string) key.GetValue("CoverImageFileName");

            // Matches the stored label against each entry's Name. An unknown label leaves the
            // cover image on "None".
            if (key.GetValue("CoverImageElement") != null) {
                var elementName = (string) key.GetValue("CoverImageElement");
                foreach (YamjDetail detail in _yamjDetailList)
                    if (detail.Name == elementName) {
                        _coverImage = detail;
                        break;
                    }
            }

            // The cast requires a DWORD value. Save stores ints that way, so the values
            // round-trip.
            if (key.GetValue("ImageWidth") != null)
                _imageWidth = (int) key.GetValue("ImageWidth");

            if (key.GetValue("ImageHeight") != null)
                _imageHeight = (int) key.GetValue("ImageHeight");

            if (key.GetValue("ImageQuality") != null)
                _imageQuality = (int) key.GetValue("ImageQuality");

            if (key.GetValue("WatermarkWidth") != null)
                _watermarkWidth = (int) key.GetValue("WatermarkWidth");

            if (key.GetValue("WatermarkHeight") != null)
                _watermarkHeight = (int) key.GetValue("WatermarkHeight");

            if (key.GetValue("WatermarkLeft") != null)
                _watermarkX = (int) key.GetValue("WatermarkLeft");

            if (key.GetValue("WatermarkTop") != null)
                _watermarkY = (int) key.GetValue("WatermarkTop");

            // SetValue stores the bool as the string "True" or "False", so the comparison is done
            // in upper case. For example, "True" becomes "TRUE", which gives true.
            if (key.GetValue("ProcessAllTitles") != null) {
                var sValue = (string) key.GetValue("ProcessAllTitles");
                _processAllTitles = sValue.ToUpper() == "TRUE";
            }

            if (key.GetValue("OverscanAdjustment") != null)
                _overscanAdjustment = (int) key.GetValue("OverscanAdjustment");

            // Not reached on the early return, because key is null there.
            key.Close();
        }

        /// <summary>
        /// Opens the key for writing and creates it if it is missing. The null check guards against
        /// CreateSubKey returning nothing.
        /// </summary>
        private void SaveValuesToRegistry() {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\YamjToMede8er", true);

            if (key == null)
                key = Registry.CurrentUser.CreateSubKey("Software\\YamjToMede8er");

            if (key != null) {
                // Empty strings and non-positive numbers are skipped rather than written, so a
                // previously saved value stays in the registry for them.
                if (!string.IsNullOrEmpty(_jukeboxFolder))
                    key.SetValue("JukeboxFolder", _jukeboxFolder);
                if (!string.IsNullOrEmpty(_skinFolder))
                    key.SetValue("SkinFolder", _skinFolder);
                if (!string.IsNullOrEmpty(_imageFileName))
                    key.SetValue("ImageFileName", _imageFileName);
                if (!string.IsNullOrEmpty(_coverImageFileName))
                    key.SetValue("CoverImageFileName", _coverImageFileName);
                if (_coverImage != null)
                    key.SetValue("CoverImageElement", _coverImage.Name);
                if (_imageWidth > 0)
                    key.SetValue("ImageWidth", _imageWidth);
                if (_imageHeight > 0)
                    key.SetValue("ImageHeight", _imageHeight);
                if (_imageQuality > 0)
                    key.SetValue("ImageQuality", _imageQuality);
                if (_watermarkWidth > 0)
                    key.SetValue("WatermarkWidth", _watermarkWidth);
                if (_watermarkHeight > 0)
                    key.SetValue("WatermarkHeight", _watermarkHeight);
                // Position, ProcessAllTitles and overscan are always written, including 0 and
                // false, because those are valid settings.
                key.SetValue("WatermarkLeft", _watermarkX);
                key.SetValue("WatermarkTop", _watermarkY);
                key.SetValue("ProcessAllTitles", _processAllTitles);
                key.SetValue("OverscanAdjustment", _overscanAdjustment);

                key.Close();
            }
        }
    }
}

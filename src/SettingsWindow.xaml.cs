/*
 * A settings dialog that edits a private copy of the application settings, previews most changes
 * live on the main window, and writes them back only when the user saves. The constructor clones
 * the passed settings through a JSON round trip, fills the controls from the copy and builds the
 * font list. Colour, font and hide-minutes handlers change the copy and push it to the main
 * window, either through PreviewChronoLayout or by setting overlay brushes directly. Save copies
 * the edited properties onto the original, persists it and calls ApplySettings. Close calls
 * ApplySettings without copying anything. A help window is docked to the right of the dialog and
 * follows it when the dialog moves.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Button = System.Windows.Controls.Button;
using ColorDialog = System.Windows.Forms.ColorDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace SpookyChrono
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// The instance the caller passed in; it is changed only in Save_Click, which copies the
        /// edited properties onto it.
        /// </summary>
        private AppSettings settingsOriginal;
        /// <summary>
        /// Working copy that every handler edits and previews from; Reset_Click replaces it with a
        /// fresh default instance.
        /// </summary>
        private AppSettings settingsTemp;
        /// <summary>
        /// Set while the key button waits for the next key press, so SettingsWindow_KeyDown records
        /// only one key per click.
        /// </summary>
        private bool isWaitingForKey = false;
        /// <summary>
        /// Guard that stops FontComboBox_SelectionChanged from reacting while PopulateFontCombo
        /// selects an item in code.
        /// </summary>
        private bool isPopulatingCombos = false;
        private HelpWindow helpWindow;

        public SettingsWindow(AppSettings appSettings)
        {
            InitializeComponent();
            settingsOriginal = appSettings;
            // Serializing and deserializing with the same options yields an independent object, so
            // edits to the copy leave settingsOriginal unchanged until Save.
            settingsTemp = JsonSerializer.Deserialize<AppSettings>(
                JsonSerializer.Serialize(appSettings, AppSettings.JsonOptions),
                AppSettings.JsonOptions);
            // The controls are filled before the font list; PopulateFontCombo then rewrites
            // FontName and FontSize in the copy to the catalog entry's values.
            ApplyTempSettingsToUI();
            PopulateFontCombo();
            Loaded += SettingsWindow_Loaded;
            LocationChanged += SettingsWindow_LocationChanged;
        }

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            helpWindow = new HelpWindow();
            helpWindow.Owner = this;
            helpWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            // Places the help window 10 units past this window's right edge, e.g. Left 100 and
            // Width 400 give 510, with the tops aligned.
            helpWindow.Left = Left + Width + 10;
            helpWindow.Top = Top;
            helpWindow.Show();
        }

        private void ApplyTempSettingsToUI()
        {
            // The preview rectangles are null-checked before use; a colour string the converter
            // cannot parse throws.
            if (BackgroundColorPreview != null)
                BackgroundColorPreview.Fill = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(settingsTemp.BackgroundColor));
            if (BorderColorPreview != null)
                BorderColorPreview.Fill = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(settingsTemp.BorderColor));
            if (MinutesColorPreview != null)
                MinutesColorPreview.Fill = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(settingsTemp.MinutesColor));
            if (SecondsColorPreview != null)
                SecondsColorPreview.Fill = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(settingsTemp.SecondsColor));
            if (HundredthsColorPreview != null)
                HundredthsColorPreview.Fill = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(settingsTemp.HundredthsColor));
            if (GearColorPreview != null)
                GearColorPreview.Fill = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(settingsTemp.GearColor));

            LogoPreview.Source = MainWindow.LoadLogoSource(settingsTemp.LogoPath);
            // The stored key name is shown upper-cased on the button that starts key capture.
            ChangeKeyButton.Content = settingsTemp.ActivationKey.ToUpper();
            HideMinutesCheckBox.IsChecked = settingsTemp.HideLeadingMinutes;
            ParticlesCheckBox.IsChecked = settingsTemp.ParticlesEnabled;
        }

        private void PopulateFontCombo()
        {
            isPopulatingCombos = true;
            try
            {
                FontComboBox.Items.Clear();
                foreach (var f in FontCatalog.All)
                    FontComboBox.Items.Add(new ComboBoxItem { Content = f.Name });
                // The stored font name is resolved through the catalog, and the resolved name and
                // its default size are written back. Any custom FontSize in the copy is therefore
                // replaced whenever the list is rebuilt.
                var selected = FontCatalog.Get(settingsTemp.FontName);
                settingsTemp.FontName = selected.Name;
                settingsTemp.FontSize = selected.DefaultSize;

                foreach (ComboBoxItem item in FontComboBox.Items)
                {
                    if (item.Content?.ToString() == selected.Name)
                    {
                        FontComboBox.SelectedItem = item;
                        break;
                    }
                }
            }
            finally
            {
                // Cleared in finally so an exception while filling cannot leave selection changes
                // ignored for good.
                isPopulatingCombos = false;
            }
        }

        private void ChangeBackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            using var colorDialog = new ColorDialog();
            // Seeds the dialog with the colour currently shown in the preview, converting the WPF
            // colour to a System.Drawing colour.
            if (BackgroundColorPreview?.Fill is SolidColorBrush currentBrush)
                colorDialog.Color = System.Drawing.Color.FromArgb(
                    currentBrush.Color.A, currentBrush.Color.R, currentBrush.Color.G, currentBrush.Color.B);

            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var selectedColor = System.Windows.Media.Color.FromArgb(
                    colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
                // Stored as #RRGGBB with the alpha byte dropped, e.g. R=255, G=128, B=0 becomes
                // "#FF8000".
                settingsTemp.BackgroundColor = $"#{selectedColor.R:X2}{selectedColor.G:X2}{selectedColor.B:X2}";
                if (BackgroundColorPreview != null)
                    BackgroundColorPreview.Fill = new SolidColorBrush(selectedColor);
                // The overlay background is set directly for a live preview rather than through
                // PreviewChronoLayout.
                if (Application.Current.MainWindow is MainWindow main)
                    main.OverlayBorder.Background = new SolidColorBrush(selectedColor);
            }
        }

        private void ChangeBorderColor_Click(object sender, RoutedEventArgs e)
        {
            using var colorDialog = new ColorDialog();
            if (BorderColorPreview?.Fill is SolidColorBrush currentBrush)
                colorDialog.Color = System.Drawing.Color.FromArgb(
                    currentBrush.Color.A, currentBrush.Color.R, currentBrush.Color.G, currentBrush.Color.B);

            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var selectedColor = System.Windows.Media.Color.FromArgb(
                    colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
                settingsTemp.BorderColor = $"#{selectedColor.R:X2}{selectedColor.G:X2}{selectedColor.B:X2}";
                if (BorderColorPreview != null)
                    BorderColorPreview.Fill = new SolidColorBrush(selectedColor);
                // Live preview of the border goes straight to the overlay's BorderBrush.
                if (Application.Current.MainWindow is MainWindow main)
                    main.OverlayBorder.BorderBrush = new SolidColorBrush(selectedColor);
            }
        }

        /// <summary>
        /// Shared picker for the four chrono colours: apply writes the #RRGGBB string into the
        /// copy, then the preview rectangle and the main window's chrono layout are refreshed.
        /// </summary>
        private void PickColor(System.Windows.Shapes.Rectangle preview, Action<string> apply)
        {
            using var colorDialog = new ColorDialog();
            if (preview?.Fill is SolidColorBrush currentBrush)
                colorDialog.Color = System.Drawing.Color.FromArgb(
                    currentBrush.Color.A, currentBrush.Color.R, currentBrush.Color.G, currentBrush.Color.B);
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var selected = System.Windows.Media.Color.FromArgb(
                    colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
                string hex = $"#{selected.R:X2}{selected.G:X2}{selected.B:X2}";
                apply(hex);
                if (preview != null)
                    preview.Fill = new SolidColorBrush(selected);
                PreviewChronoFromTemp();
            }
        }

        private void ChangeMinutesColor_Click(object sender, RoutedEventArgs e) =>
            PickColor(MinutesColorPreview, hex => settingsTemp.MinutesColor = hex);

        private void ChangeSecondsColor_Click(object sender, RoutedEventArgs e) =>
            PickColor(SecondsColorPreview, hex => settingsTemp.SecondsColor = hex);

        private void ChangeHundredthsColor_Click(object sender, RoutedEventArgs e) =>
            PickColor(HundredthsColorPreview, hex => settingsTemp.HundredthsColor = hex);

        private void ChangeGearColor_Click(object sender, RoutedEventArgs e) =>
            PickColor(GearColorPreview, hex => settingsTemp.GearColor = hex);

        private void HideMinutesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; comparing with true turns an indeterminate state into false.
            settingsTemp.HideLeadingMinutes = HideMinutesCheckBox.IsChecked == true;
            PreviewChronoFromTemp();
        }

        private void ChangeLogo_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp" };
            if (fileDialog.ShowDialog() == true)
            {
                settingsTemp.LogoPath = fileDialog.FileName;
                // The chosen file path becomes the URI of a new bitmap, and the main window's logo
                // is given the same source object.
                LogoPreview.Source = new BitmapImage(new Uri(fileDialog.FileName));
                if (Application.Current.MainWindow is MainWindow main)
                    main.LogoImage.Source = LogoPreview.Source;
            }
        }

        private void ChangeKey_Click(object sender, RoutedEventArgs e)
        {
            ChangeKeyButton.Content = "Appuyez sur une touche...";
            isWaitingForKey = true;
            // The handler is attached only for this capture and detaches itself after the first
            // key it records.
            KeyDown += SettingsWindow_KeyDown;
        }

        private void SettingsWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (isWaitingForKey)
            {
                // Stores the Key enum name, e.g. the F5 key gives "F5".
                settingsTemp.ActivationKey = e.Key.ToString();
                ChangeKeyButton.Content = e.Key.ToString().ToUpper();
                isWaitingForKey = false;
                KeyDown -= SettingsWindow_KeyDown;
            }
        }

        private void FontComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignores selections made by PopulateFontCombo so that they do not trigger a preview.
            if (isPopulatingCombos) return;
            if (FontComboBox.SelectedItem is ComboBoxItem item &&
                item.Content is string name)
            {
                settingsTemp.FontName = name;
                // Choosing a font also resets the size to that font's catalog default.
                settingsTemp.FontSize = FontCatalog.Get(name).DefaultSize;
                PreviewChronoFromTemp();
            }
        }

        /// <summary>
        /// Routes the whole working copy to the main window so it can re-lay the chrono with the
        /// unsaved values.
        /// </summary>
        private void PreviewChronoFromTemp()
        {
            if (Application.Current.MainWindow is MainWindow main)
                main.PreviewChronoLayout(settingsTemp);
        }

        private void ManageLandmarks_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the working copy, so landmark edits reach the original only
            // through Save's Landmarks assignment.
            var landmarks = new LandmarksWindow(settingsTemp) { Owner = this };
            landmarks.ShowDialog();
        }

        private void ParticlesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Only the copy changes; no preview is triggered for particles.
            settingsTemp.ParticlesEnabled = ParticlesCheckBox.IsChecked == true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Only the properties listed here are copied; the window position stored in the
            // original is left as it is.
            settingsOriginal.BackgroundColor = settingsTemp.BackgroundColor;
            settingsOriginal.BorderColor = settingsTemp.BorderColor;
            settingsOriginal.MinutesColor = settingsTemp.MinutesColor;
            settingsOriginal.SecondsColor = settingsTemp.SecondsColor;
            settingsOriginal.HundredthsColor = settingsTemp.HundredthsColor;
            settingsOriginal.GearColor = settingsTemp.GearColor;
            settingsOriginal.FontName = settingsTemp.FontName;
            settingsOriginal.FontSize = settingsTemp.FontSize;
            settingsOriginal.LogoPath = settingsTemp.LogoPath;
            settingsOriginal.ActivationKey = settingsTemp.ActivationKey;
            settingsOriginal.HideLeadingMinutes = settingsTemp.HideLeadingMinutes;
            settingsOriginal.ParticlesEnabled = settingsTemp.ParticlesEnabled;
            // The list reference is assigned, so afterwards the original and the copy share the
            // same Landmarks object.
            settingsOriginal.Landmarks = settingsTemp.Landmarks;
            settingsOriginal.SoundVolume = settingsTemp.SoundVolume;
            settingsOriginal.Save();

            (Application.Current.MainWindow as MainWindow)?.ApplySettings();
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow)?.ApplySettings();
            helpWindow?.Close();
            Close();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // The window position is taken from the copy so that the reset does not move the
            // overlay.
            double savedLeft = settingsTemp.WindowLeft;
            double savedTop = settingsTemp.WindowTop;

            settingsTemp = new AppSettings
            {
                WindowLeft = savedLeft,
                WindowTop = savedTop,
                Landmarks = ChronoMarks.Defaults()
            };

            // The UI refresh and the font list rebuild both read the new default instance.
            ApplyTempSettingsToUI();
            PopulateFontCombo();

            if (Application.Current.MainWindow is MainWindow main)
            {
                // A brush that TryParseBrush returns as null leaves the overlay's current brush
                // unchanged.
                var bg = MainWindow.TryParseBrush(settingsTemp.BackgroundColor);
                var border = MainWindow.TryParseBrush(settingsTemp.BorderColor);
                if (bg != null) main.OverlayBorder.Background = bg;
                if (border != null) main.OverlayBorder.BorderBrush = border;
                main.PreviewChronoLayout(settingsTemp);
                main.LogoImage.Source = MainWindow.LoadLogoSource(settingsTemp.LogoPath);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Lets the user drag the window by pressing the left button anywhere on it.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // down; that case is ignored.
                try { DragMove(); }
                catch (InvalidOperationException) { }
            }
        }

        private void SettingsWindow_LocationChanged(object sender, EventArgs e)
        {
            // Keeps the help window docked with the same 10-unit offset used in
            // SettingsWindow_Loaded; nothing happens before Loaded has created it.
            if (helpWindow != null)
            {
                helpWindow.Left = Left + Width + 10;
                helpWindow.Top = Top;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URL to the shell, which opens it in the default browser;
            // Handled stops the hyperlink from navigating on its own.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}

/*
 * Edits, in place, the landmark list and sound volume of the AppSettings object passed to the
 * constructor. The constructor loads the volume and builds one card per landmark, ordered by
 * seconds. cardsByMarkId maps each landmark Id to its card's border and three text blocks, so
 * RefreshCard can update a card after any edit. Clicking a card selects it and fills the detail
 * panel. Detail edits write straight into the selected LandmarkConfig and then refresh its card.
 * Add, delete and restore update the settings list, the panel's children and the dictionary
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace SpookyChrono
{
    public partial class LandmarksWindow : Window
    {
        /// <summary>
        /// Loaded from the application's own resources through a pack URI and shared by every
        /// card's text blocks.
        /// </summary>
        private static readonly FontFamily LazyDog =
            new FontFamily(new System.Uri("pack://application:,,,/"), "./Fonts/#Lazy Dog");

        /// <summary>
        /// Each brush is frozen once, which makes it read-only, so a single instance can be shared
        /// by every card and toggle.
        /// </summary>
        private static readonly Brush GreenBrush = Freeze(new SolidColorBrush(Color.FromRgb(61, 206, 97)));
        private static readonly Brush MutedBrush = Freeze(new SolidColorBrush(Color.FromRgb(138, 161, 152)));
        private static readonly Brush CardBorderIdle = Freeze(new SolidColorBrush(Color.FromRgb(35, 49, 41)));
        private static readonly Brush CardBorderHover = Freeze(new SolidColorBrush(Color.FromRgb(42, 143, 71)));
        private static readonly Brush CardBorderSelected = Freeze(new SolidColorBrush(Color.FromRgb(61, 206, 97)));
        private static readonly Brush CardBackground = Freeze(new SolidColorBrush(Color.FromRgb(20, 26, 23)));
        private static readonly Brush ToggleTrackOn = Freeze(new SolidColorBrush(Color.FromRgb(61, 206, 97)));
        private static readonly Brush ToggleTrackOff = Freeze(new SolidColorBrush(Color.FromRgb(35, 49, 41)));
        private static readonly Brush ToggleThumbOn = Freeze(new SolidColorBrush(Colors.White));
        private static readonly Brush ToggleThumbOff = Freeze(new SolidColorBrush(Color.FromRgb(138, 161, 152)));

        /// <summary>
        /// Returns the frozen brush typed as Brush, so each static field above can be initialised
        /// in one expression.
        /// </summary>
        private static Brush Freeze(SolidColorBrush b) { b.Freeze(); return b; }

        /// <summary>
        /// Holds the caller's settings reference, so every change made in this window lands
        /// directly on that object.
        /// </summary>
        private readonly AppSettings settingsTemp;
        /// <summary>
        /// Keyed by landmark Id. AddCard overwrites an existing entry with the same Id, and
        /// RefreshCard silently skips any Id that has no entry.
        /// </summary>
        private readonly Dictionary<string, (Border card, TextBlock time, TextBlock title, TextBlock text)> cardsByMarkId = new();

        /// <summary>
        /// Null when no card is selected. Every detail-panel handler returns early in that case.
        /// </summary>
        private LandmarkConfig? selectedMark;
        /// <summary>
        /// TranslateTransform X offset of a toggle thumb in its on position; the off position is 0.
        /// </summary>
        private const double ToggleThumbOnX = 18.0;
        /// <summary>
        /// True while PopulateDetailPanel writes into the text boxes, so the TextChanged handlers
        /// don't treat those writes as user edits and overwrite the mark.
        /// </summary>
        private bool isPopulatingDetail;

        public LandmarksWindow(AppSettings settingsTemp)
        {
            InitializeComponent();
            this.settingsTemp = settingsTemp;
            // Volume is kept as a fraction and shown as a percentage, e.g. 0.6 becomes slider
            // value 60.
            VolumeSlider.Value = settingsTemp.SoundVolume * 100;
            BuildCards();
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Converts back to a fraction, e.g. 60 becomes 0.6, matching the scaling in the
            // constructor.
            settingsTemp.SoundVolume = VolumeSlider.Value / 100.0;
            // The null check covers the event firing before this text block exists. The int cast
            // truncates, so 59.7 is shown as "59%".
            if (VolumeValueText != null)
                VolumeValueText.Text = $"{(int)VolumeSlider.Value}%";
        }

        /// <summary>
        /// Plays at the volume currently being edited, so the user hears the unsaved value.
        /// </summary>
        private void TestSound_Click(object sender, RoutedEventArgs e) => ChronoSound.PlayBeep(settingsTemp.SoundVolume);

        private void BuildCards()
        {
            // Sorting only affects display order; the Landmarks list itself keeps its own order.
            foreach (var m in settingsTemp.Landmarks.OrderBy(m => m.Seconds))
                AddCard(m);
        }

        private void AddCard(LandmarkConfig mark)
        {
            var card = new Border
            {
                Width = 106,
                Height = 110,
                CornerRadius = new System.Windows.CornerRadius(8),
                Background = CardBackground,
                BorderBrush = CardBorderIdle,
                BorderThickness = new System.Windows.Thickness(1),
                Margin = new System.Windows.Thickness(0, 0, 10, 10),
                Cursor = Cursors.Hand
            };

            var stack = new StackPanel
            {
                Margin = new System.Windows.Thickness(8),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            var time = new TextBlock
            {
                FontFamily = LazyDog,
                FontSize = 13,
                Foreground = GreenBrush,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new System.Windows.Thickness(0, 0, 0, 4)
            };

            var title = new TextBlock
            {
                FontFamily = LazyDog,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new System.Windows.Thickness(0, 0, 0, 2)
            };

            var text = new TextBlock
            {
                FontFamily = LazyDog,
                FontSize = 9,
                Foreground = MutedBrush,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

            stack.Children.Add(time);
            stack.Children.Add(title);
            stack.Children.Add(text);
            card.Child = stack;

            // The hover highlight applies only to cards that aren't selected, so the selected
            // border stays visible. Each lambda captures its own mark and card.
            card.MouseEnter += (s, e) => { if (selectedMark?.Id != mark.Id) card.BorderBrush = CardBorderHover; };
            card.MouseLeave += (s, e) => { if (selectedMark?.Id != mark.Id) card.BorderBrush = CardBorderIdle; };
            // Marking the press handled stops it bubbling to ancestor handlers; selection happens
            // on button release instead.
            card.MouseLeftButtonDown += (s, e) => { e.Handled = true; };
            card.MouseLeftButtonUp += (s, e) => { SelectMark(mark); };

            MarksPanel.Children.Add(card);
            // The card must be registered before RefreshCard runs, because RefreshCard returns
            // without doing anything for an unknown Id.
            cardsByMarkId[mark.Id] = (card, time, title, text);
            RefreshCard(mark);
        }

        private void SelectMark(LandmarkConfig mark)
        {
            // Resets the previously selected card's border. A card that has already been removed
            // has no entry, so it is skipped.
            if (selectedMark != null && cardsByMarkId.TryGetValue(selectedMark.Id, out var previous))
                previous.card.BorderBrush = CardBorderIdle;

            selectedMark = mark;

            if (cardsByMarkId.TryGetValue(mark.Id, out var selected))
                selected.card.BorderBrush = CardBorderSelected;

            PopulateDetailPanel(mark);
        }

        private void PopulateDetailPanel(LandmarkConfig mark)
        {
            // The try/finally guarantees the flag is cleared even if a step below throws;
            // otherwise later user edits would be ignored.
            isPopulatingDetail = true;
            try
            {
                DetailPlaceholder.Visibility = Visibility.Collapsed;
                DetailFields.Visibility = Visibility.Visible;

                TitleBox.Text = mark.Title;
                TextValueBox.Text = mark.Text;
                // Invariant culture keeps a dot decimal separator, which matches the parser in
                // SecondsBox_LostFocus.
                SecondsBox.Text = mark.Seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);

                // animate is false so the thumbs jump straight to place when switching between
                // marks, instead of sliding.
                SetToggleState(ShowToggleTrack, ShowToggleThumb, ShowToggleThumbTransform, mark.Show, animate: false);
                SetToggleState(SoundToggleTrack, SoundToggleThumb, SoundToggleThumbTransform, mark.Sound, animate: false);

                UpdateSwatch(MarkMinutesSwatch, mark.MinutesColor);
                UpdateSwatch(MarkSecondsSwatch, mark.SecondsColor);
                UpdateSwatch(MarkHundredthsSwatch, mark.HundredthsColor);
            }
            finally
            {
                isPopulatingDetail = false;
            }
        }

        private void DeselectAndHideDetail()
        {
            // The card border is not reset here; both callers remove or clear the cards
            // themselves.
            selectedMark = null;
            DetailFields.Visibility = Visibility.Collapsed;
            DetailPlaceholder.Visibility = Visibility.Visible;
        }

        // Forces uppercase display while keeping the caret position.
        private static void UppercaseInPlace(TextBox box)
        {
            // When Text is changed, TextChanged fires again and re-enters the caller. That nested
            // pass finds the text already uppercase, so the recursion stops there.
            string upper = box.Text.ToUpperInvariant();
            if (box.Text != upper)
            {
                // Assigning Text moves the caret, so it is saved and put back to keep the user
                // typing at the same spot.
                int caret = box.CaretIndex;
                box.Text = upper;
                box.CaretIndex = caret;
            }
        }

        private void TitleBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The selectedMark check also makes typing into an empty detail panel harmless.
            if (isPopulatingDetail || selectedMark == null) return;
            UppercaseInPlace(TitleBox);
            selectedMark.Title = TitleBox.Text;
            RefreshCard(selectedMark);
        }

        private void TextValueBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isPopulatingDetail || selectedMark == null) return;
            UppercaseInPlace(TextValueBox);
            selectedMark.Text = TextValueBox.Text;
            RefreshCard(selectedMark);
        }

        private void SecondsBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (selectedMark == null) return;

            // A comma is accepted as the decimal separator, so "12,5" parses as 12.5. Values that
            // don't parse or fall outside (0, 3600) leave Seconds unchanged, e.g. "4000" or "0".
            var raw = SecondsBox.Text.Replace(',', '.').Trim();
            if (double.TryParse(raw, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double v) && v > 0 && v < 3600)
                selectedMark.Seconds = v;

            // Re-normalise display and refresh card time label.
            SecondsBox.Text = selectedMark.Seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The card's time label updates, but the card keeps its position until the cards are
            // rebuilt.
            RefreshCard(selectedMark);
        }

        private static void SetToggleState(Border track, Border thumb, TranslateTransform transform, bool isOn, bool animate)
        {
            track.Background = isOn ? ToggleTrackOn : ToggleTrackOff;
            thumb.Background = isOn ? ToggleThumbOn : ToggleThumbOff;

            double targetX = isOn ? ToggleThumbOnX : 0.0;
            if (animate)
            {
                // Slides from the current X to the target over 120 ms with quadratic easing.
                var slide = new DoubleAnimation(targetX, TimeSpan.FromMilliseconds(120))
                {
                    EasingFunction = new QuadraticEase()
                };
                transform.BeginAnimation(TranslateTransform.XProperty, slide);
            }
            else
            {
                // Removing any running animation is needed because an animation's held end value
                // would otherwise override the local X set next.
                transform.BeginAnimation(TranslateTransform.XProperty, null);
                transform.X = targetX;
            }
        }

        private void ShowToggle_Click(object sender, MouseButtonEventArgs e)
        {
            if (selectedMark == null) return;
            // The card is refreshed because its opacity depends on Show. Sound is not shown on
            // cards, so SoundToggle_Click skips the refresh.
            selectedMark.Show = !selectedMark.Show;
            SetToggleState(ShowToggleTrack, ShowToggleThumb, ShowToggleThumbTransform, selectedMark.Show, animate: true);
            RefreshCard(selectedMark);
        }

        private void SoundToggle_Click(object sender, MouseButtonEventArgs e)
        {
            if (selectedMark == null) return;
            selectedMark.Sound = !selectedMark.Sound;
            SetToggleState(SoundToggleTrack, SoundToggleThumb, SoundToggleThumbTransform, selectedMark.Sound, animate: true);
        }

        private static void UpdateSwatch(Border swatch, string? hex)
        {
            // An empty value, or a string ColorConverter rejects, falls through to the idle card
            // brush.
            if (!string.IsNullOrWhiteSpace(hex))
            {
                try
                {
                    var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex!)!);
                    swatch.Background = brush;
                    return;
                }
                catch { }
            }
            swatch.Background = CardBorderIdle;
        }

        private void PickMarkColor(Border swatch, string? current, Action<string?> apply)
        {
            // Disposed on return through the using declaration.
            using var dialog = new System.Windows.Forms.ColorDialog();
            if (!string.IsNullOrWhiteSpace(current))
            {
                try
                {
                    var c = (Color)ColorConverter.ConvertFromString(current!)!;
                    // Preselects the mark's current colour; an unparseable value leaves the
                    // dialog's default colour.
                    dialog.Color = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
                }
                catch { }
            }

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Alpha is dropped: R=255, G=128, B=0 gives "#FF8000". Cancelling leaves the mark
                // and swatch unchanged.
                string hex = $"#{dialog.Color.R:X2}{dialog.Color.G:X2}{dialog.Color.B:X2}";
                apply(hex);
                UpdateSwatch(swatch, hex);
            }
        }

        private void MarkMinutesColor_Click(object sender, MouseButtonEventArgs e)
        {
            if (selectedMark == null) return;
            // The lambda reads selectedMark when it runs. The dialog is modal, so it is still the
            // same mark.
            PickMarkColor(MarkMinutesSwatch, selectedMark.MinutesColor, hex => selectedMark.MinutesColor = hex);
        }

        private void MarkMinutesColor_Clear(object sender, MouseButtonEventArgs e)
        {
            if (selectedMark == null) return;
            // Null means no custom colour, and the swatch falls back to the idle brush.
            selectedMark.MinutesColor = null;
            UpdateSwatch(MarkMinutesSwatch, null);
        }

        private void MarkSecondsColor_Click(object sender, MouseButtonEventArgs e)
        {
            if (selectedMark == null) return;
            PickMarkColor(MarkSecondsSwatch, selectedMark.SecondsColor, hex => selectedMark.SecondsColor = hex);
        }

        private void MarkSecondsColor_Clear(object sender, MouseButtonEventArgs e)
        {
            if (selectedMark == null) return;
            selectedMark.SecondsColor = null;
            UpdateSwatch(MarkSecondsSwatch, null);
        }

        private void MarkHundredthsColor_Click(object sender, MouseButtonEventArgs e)
        {
            if (selectedMark == null) return;
            PickMarkColor(MarkHundredthsSwatch, selectedMark.HundredthsColor, hex => selectedMark.HundredthsColor = hex);
        }

        private void MarkHundredthsColor_Clear(object sender, MouseButtonEventArgs e)
        {
            if (selectedMark == null) return;
            selectedMark.HundredthsColor = null;
            UpdateSwatch(MarkHundredthsSwatch, null);
        }

        private void AddMark_Click(object sender, RoutedEventArgs e)
        {
            // A new mark always starts at 10 seconds. Its card is appended at the end of the
            // panel, whatever the sort order.
            var mark = new LandmarkConfig { Seconds = 10.0, Title = "", Text = "NOUVEAU REPERE", Show = true, Sound = true };
            settingsTemp.Landmarks.Add(mark);
            AddCard(mark);
            SelectMark(mark);
        }

        private void DeleteMark_Click(object sender, RoutedEventArgs e)
        {
            if (selectedMark == null) return;

            // Removes every landmark sharing the selected Id, not only the first match.
            settingsTemp.Landmarks.RemoveAll(m => m.Id == selectedMark.Id);
            if (cardsByMarkId.TryGetValue(selectedMark.Id, out var goner))
            {
                MarksPanel.Children.Remove(goner.card);
                cardsByMarkId.Remove(selectedMark.Id);
            }
            DeselectAndHideDetail();
        }

        private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(
                "Restaurer les repères par défaut ? Tes repères personnalisés et tes modifications seront perdus.",
                "Restaurer les repères par défaut",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes)
                return;

            // Replaces the whole list, so the old LandmarkConfig objects, including the selected
            // one, become detached. The selection is therefore cleared before the cards are
            // rebuilt.
            settingsTemp.Landmarks = ChronoMarks.Defaults();
            MarksPanel.Children.Clear();
            cardsByMarkId.Clear();
            DeselectAndHideDetail();
            BuildCards();
        }

        private void RefreshCard(LandmarkConfig mark)
        {
            // Marks without a card, e.g. after a delete, are ignored.
            if (!cardsByMarkId.TryGetValue(mark.Id, out var c)) return;

            c.time.Text = FormatSeconds(mark.Seconds);
            c.title.Text = mark.Title;
            // An empty or whitespace title is collapsed, so the card shows only the time and text.
            c.title.Visibility = string.IsNullOrWhiteSpace(mark.Title) ? Visibility.Collapsed : Visibility.Visible;
            c.text.Text = mark.Text;
            // Hidden marks stay editable but are drawn dimmed at 45% opacity.
            c.card.Opacity = mark.Show ? 1.0 : 0.45;
        }

        private static string FormatSeconds(double totalSeconds)
        {
            // Minutes are truncated and the remainder shown as seconds: 75 gives "01:15", 90.5
            // gives "01:30.5", 5.25 gives "00:05.3". The total is rounded to one decimal place
            // first, so 119.97 gives "02:00" and not a seconds part of 60.
            totalSeconds = System.Math.Round(totalSeconds, 1, System.MidpointRounding.AwayFromZero);
            // The int cast truncates: 90.5 / 60 = 1.508 gives m = 1 and s = 30.5.
            int m = (int)(totalSeconds / 60);
            double s = totalSeconds - m * 60;
            // Whole seconds are printed without a decimal, any other with a dot whatever the culture.
            string sStr = s == System.Math.Floor(s) ? ((int)s).ToString("D2") : s.ToString("00.0", System.Globalization.CultureInfo.InvariantCulture);
            return $"{m:D2}:{sStr}";
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left-button press starts a window drag.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left && e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                // DragMove throws InvalidOperationException if the button is no longer pressed,
                // and that exception is swallowed.
                try { DragMove(); }
                catch (System.InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Marks the press handled so it stops bubbling, keeping ancestor handlers such as the drag
        /// handler from receiving it.
        /// </summary>
        private void PreventDrag(object sender, MouseButtonEventArgs e) => e.Handled = true;
    }
}

/*
 * Builds a borderless, rounded window with a ring gauge for drive C, a headline with two buttons,
 * and one row per item from Program.Items(), each row showing a size and a toggle. The constructor
 * builds the controls, and ApplyText fills in their wording and fonts. The busy, scanned, cleaned
 * and cleaning flags decide what UpdateHead shows and whether the main button scans or cleans.
 * DoScan measures every item on a BackgroundWorker and writes the sizes into the rows. DoClean
 * cleans the chosen items on another worker, which reports progress by item index, and then works
 * out the space freed. Program.Shot and Program.Demo let a run go by itself without any clicks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace EvsaFen
{
    /// <summary>
    /// Every control is made in the constructor and its helpers. After that, ApplyText, ShowSpace,
    /// UpdateHead and the worker callbacks change those same controls in place.
    /// </summary>
    class MainWindow : Window
    {
        // colours
        public static readonly Color Blue = Color.FromRgb(37, 99, 235);
        static readonly Color Ink = Color.FromRgb(15, 23, 42);
        static readonly Color Muted = Color.FromRgb(100, 116, 139);
        static readonly Color Faint = Color.FromRgb(148, 163, 184);
        static readonly Color Line = Color.FromRgb(230, 233, 242);
        static readonly Color Bg = Color.FromRgb(244, 246, 251);
        static readonly Color Green = Color.FromRgb(22, 163, 74);
        static FontFamily Segoe = new FontFamily("Segoe UI");
        static FontFamily Mdl2 = new FontFamily("Segoe MDL2 Assets");
        static FontFamily Nirmala = new FontFamily("Nirmala UI");
        /// <summary>
        /// LoadFonts sets these at the start of the constructor. SetFonts and the warning pill in
        /// ApplyText read them only when the language code is "te".
        /// </summary>
        FontFamily headFont, bodyFont;   // embedded Telugu display face + Gautami body

        /// <summary>
        /// These labels start empty and are placed by the Build methods. Their text is set later by
        /// ApplyText and UpdateHead, so a language switch only rewrites text and fonts instead of
        /// rebuilding the layout.
        /// </summary>
        readonly TextBlock titleTb = new TextBlock();
        readonly TextBlock head = new TextBlock();
        readonly TextBlock sub = new TextBlock();
        readonly TextBlock safeTb = new TextBlock();
        readonly TextBlock gaugeBig = new TextBlock();
        readonly TextBlock gaugeSmall = new TextBlock();
        readonly TextBlock whatTb = new TextBlock();
        readonly TextBlock sizeTb = new TextBlock();
        readonly TextBlock moreTb = new TextBlock();
        /// <summary>
        /// SetArc replaces this path's geometry and stroke colour each time free space is read.
        /// </summary>
        readonly System.Windows.Shapes.Path arc = new System.Windows.Shapes.Path();
        readonly Border lang = new Border();
        readonly TextBlock langTb = new TextBlock();
        /// <summary>
        /// BuildHero assigns these through MakeButton, so they are null until the constructor has
        /// called it. ApplyText, UpdateHead and Busy all run later and depend on them.
        /// </summary>
        Border mainBtn, ghostBtn;
        TextBlock mainBtnText, ghostBtnText;
        readonly ProgressBar prog = new ProgressBar();
        readonly StackPanel rows = new StackPanel();

        /// <summary>
        /// BuildRow adds one entry per item, keyed by the item itself. Every item must have its row
        /// built before ApplyText, Selected or the worker callbacks look it up here.
        /// </summary>
        readonly Dictionary<CleanItem, Toggle> toggles = new Dictionary<CleanItem, Toggle>();
        readonly Dictionary<CleanItem, TextBlock> sizes = new Dictionary<CleanItem, TextBlock>();
        readonly Dictionary<CleanItem, TextBlock> names = new Dictionary<CleanItem, TextBlock>();
        readonly Dictionary<CleanItem, TextBlock> descs = new Dictionary<CleanItem, TextBlock>();
        readonly Dictionary<CleanItem, Border> rowBorders = new Dictionary<CleanItem, Border>();
        /// <summary>
        /// This is assigned only after the layout exists. Its order sets both the row order and the
        /// order in which DoClean works through items.
        /// </summary>
        readonly List<CleanItem> items;

        /// <summary>
        /// busy blocks button clicks and headline updates while a worker runs, and cleaning makes
        /// closing ask first. scanned and cleaned choose which of the three states UpdateHead
        /// shows.
        /// </summary>
        bool busy, cleaning, cleaned, scanned;
        /// <summary>
        /// Set when a clean completes and shown by UpdateHead in the done state.
        /// </summary>
        long freedBytes;

        /// <summary>
        /// Makes a new brush on every call, so each hover or state change creates a fresh
        /// SolidColorBrush rather than sharing one.
        /// </summary>
        static SolidColorBrush B(Color c) { return new SolidColorBrush(c); }

        // -------------------------------------------------------------- build
        public MainWindow()
        {
            // This runs before any text is set, so headFont and bodyFont already exist when
            // ApplyText calls SetFonts at the end of the constructor.
            LoadFonts();
            Title = Program.S("title");
            // With no system frame and a transparent background, the outer border's rounded
            // corners and drop shadow can show. The window has no caption as a result, which is
            // why BuildTitleBar provides dragging and its own minimize and close buttons.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.CanMinimize;
            // The window takes its size from the fixed 680-wide card plus an 18 margin on each
            // side, so it is 716 wide and as tall as the rows need.
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            UseLayoutRounding = true;
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Ideal);

            var outer = new Border
            {
                Width = 680, CornerRadius = new CornerRadius(14), Background = B(Bg),
                Margin = new Thickness(18),
                Effect = new DropShadowEffect { BlurRadius = 28, ShadowDepth = 6, Opacity = 0.28, Color = Ink },
            };
            var inner = new StackPanel();
            inner.Children.Add(BuildTitleBar());
            var body = new StackPanel { Margin = new Thickness(18, 18, 18, 16) };
            body.Children.Add(BuildHero());
            body.Children.Add(BuildListHeader());
            // Rows carry their own padding, so the list card drops its default 18 padding. This
            // lets row separators and the cleaning highlight reach the card edges.
            var card = Card(rows); card.Padding = new Thickness(0);
            body.Children.Add(card);
            inner.Children.Add(body);
            inner.Children.Add(BuildFooter());

            // clip so the inner rectangle rounds at every window edge
            var clip = new Border { CornerRadius = new CornerRadius(14), Child = inner };
            // The clip is rebuilt on every size change because its geometry is a fixed rectangle
            // taken from the current ActualWidth and ActualHeight.
            clip.SizeChanged += delegate
            {
                clip.Clip = new RectangleGeometry(
                    new Rect(0, 0, clip.ActualWidth, clip.ActualHeight), 14, 14);
            };
            outer.Child = clip;
            // SaveShot renders this Grid, which includes the 18 margin around the card and its
            // shadow.
            Content = new Grid { Children = { outer } };

            // Rows are added after the title bar, hero and footer exist. BuildRow fills the
            // dictionaries that ApplyText reads right after, and only the first row is built
            // without a top separator.
            items = Program.Items();
            for (var i = 0; i < items.Count; i++) rows.Children.Add(BuildRow(items[i], i == 0));

            // This is the first fill of all text. It also reads drive space and sets fonts, so the
            // window is complete before it is shown.
            ApplyText();
            // Closing asks for confirmation only while a clean runs, and any answer other than Yes
            // cancels the close. A scan in progress closes without asking.
            Closing += delegate(object s, CancelEventArgs e)
            {
                if (cleaning && MessageBox.Show(this, Program.S("close_busy"),
                    Program.S("title"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                    e.Cancel = true;
            };
            // With a Program.Shot path the scan starts at once, and SaveShot later writes the
            // image and closes. With Program.Demo the window waits 4 seconds, and the scan's
            // completion then chains the clean and the close. Otherwise nothing runs until a
            // button is clicked.
            Loaded += delegate
            {
                if (Program.Shot != null) DoScan();
                else if (Program.Demo)
                {
                    Topmost = true; Activate();                 // come to the front
                    After(4, delegate { DoScan(); });            // then scan and clean
                }
            };
        }

        void LoadFonts()
        {
            // embedded face for the Telugu display roles — extracted to a temp
            // folder once and referenced from there
            var dir = Path.Combine(Path.GetTempPath(), "tt_cleaner_fonts");
            try
            {
                Directory.CreateDirectory(dir);
                var file = Path.Combine(dir, "Ramabhadra-Regular.ttf");
                // The resource is copied only when the file is missing, so each later start reuses
                // the extracted copy.
                if (!File.Exists(file))
                    using (var src = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                        "Ramabhadra-Regular.ttf"))
                    using (var dst = File.Create(file))
                        src.CopyTo(dst);
                // The base URI ends with a backslash so that "./#Ramabhadra" resolves inside that
                // folder. The name after the comma is the family WPF falls back to for glyphs the
                // first one lacks.
                headFont = new FontFamily(new Uri(dir + @"\"), "./#Ramabhadra, Nirmala UI");
            }
            catch { headFont = Nirmala; }       // no embedded face → fall back to Nirmala UI
            // This is a plain family list, built outside the try. WPF uses Gautami where it is
            // installed and falls back to Nirmala UI otherwise.
            bodyFont = new FontFamily("Gautami, Nirmala UI");
        }

        /// <summary>
        /// ApplyText calls this last, after the name inlines have been rebuilt. Choosing Telugu
        /// switches to the special faces at normal weight, and any other language goes back to
        /// Nirmala UI with bold.
        /// </summary>
        void SetFonts()
        {
            var te = Program.Lang == "te";          // only Telugu ever sees these families
            var headFace = te ? headFont : Nirmala;
            FontFamily = te ? bodyFont : Nirmala;   // window default → every list label
            foreach (var t in new[] { head, mainBtnText, ghostBtnText, titleTb, whatTb, moreTb })
            {
                t.FontFamily = headFace;
                t.FontWeight = te ? FontWeights.Normal : FontWeights.Bold;   // faux bold is ugly
            }
            foreach (var t in names.Values)
            {
                // Telugu names get size 17.5 instead of 16. The size is set here rather than in
                // BuildRow so that a language switch can change it in either direction.
                t.FontSize = te ? 17.5 : 16;
                t.FontFamily = headFace;
                t.FontWeight = te ? FontWeights.Normal : FontWeights.SemiBold;
            }
        }

        /// <summary>
        /// Shared white rounded panel used for the hero and the list. Callers may change Padding
        /// afterwards, as the list card does.
        /// </summary>
        static Border Card(UIElement child)
        {
            return new Border
            {
                Background = Brushes.White, CornerRadius = new CornerRadius(14),
                Padding = new Thickness(18), Child = child,
                Effect = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.06, Color = Ink },
            };
        }

        UIElement BuildTitleBar()
        {
            var bar = new Grid { Height = 48, Background = Brushes.White };
            // Pressing anywhere on the bar starts a window drag. DragMove throws when the left
            // button is no longer down, so the exception is ignored.
            bar.MouseLeftButtonDown += delegate { try { DragMove(); } catch { } };

            var left = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(16, 0, 0, 0) };
            left.Children.Add(new Border
            {
                Width = 28, Height = 28, CornerRadius = new CornerRadius(7),
                Background = new LinearGradientBrush(Blue, Color.FromRgb(124, 58, 237), 45),
                Child = new TextBlock { Text = "TT", Foreground = Brushes.White, FontWeight = FontWeights.Bold,
                    FontSize = 12, FontFamily = Segoe, HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center },
            });
            // Only the layout is set here. The text comes from ApplyText and the font from
            // SetFonts.
            titleTb.FontSize = 16; titleTb.Margin = new Thickness(10, 2, 8, 0);
            titleTb.VerticalAlignment = VerticalAlignment.Center; titleTb.Foreground = B(Ink);
            left.Children.Add(titleTb);
            // When Program.Dry is set and no screenshot is being saved, a TEST marker follows the
            // name, so interactive dry runs are visibly marked.
            left.Children.Add(new TextBlock
            {
                Text = "by EvsaFen" + (Program.Dry && Program.Shot == null ? "  · TEST" : ""),
                Foreground = B(Faint), FontSize = 12, FontFamily = Segoe, VerticalAlignment = VerticalAlignment.Center,
            });
            bar.Children.Add(left);

            var right = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // This stays in Nirmala UI in every language because SetFonts never touches it.
            langTb.FontFamily = Nirmala; langTb.FontSize = 12.5;
            langTb.Foreground = B(Color.FromRgb(51, 65, 85));
            langTb.VerticalAlignment = VerticalAlignment.Center;
            var chip = new StackPanel { Orientation = Orientation.Horizontal };
            chip.Children.Add(new TextBlock { Text = "\uE774", FontFamily = Mdl2, FontSize = 12,
                Foreground = B(Muted), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 7, 0) });
            chip.Children.Add(langTb);
            chip.Children.Add(new TextBlock { Text = "\uE70D", FontFamily = Mdl2, FontSize = 9,
                Foreground = B(Muted), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 1, 0, 0) });
            lang.Child = chip;
            lang.Height = 30; lang.Margin = new Thickness(0, 9, 8, 9); lang.Padding = new Thickness(10, 0, 10, 0);
            lang.Cursor = Cursors.Hand; lang.CornerRadius = new CornerRadius(8);
            lang.Background = B(Color.FromRgb(248, 250, 252));
            lang.BorderBrush = B(Color.FromRgb(226, 230, 239)); lang.BorderThickness = new Thickness(1);
            // The menu has one item per entry in Program.Langs, using Program.LangNames at the
            // same index as its label. ApplyText also depends on the two arrays having the same
            // order.
            var menu = new ContextMenu { FontFamily = Nirmala, FontSize = 13.5 };
            for (var i = 0; i < Program.Langs.Length; i++)
            {
                // The code is copied into a local inside the loop so each click handler captures
                // its own value instead of the shared loop counter.
                var code = Program.Langs[i];
                var menuItem = new MenuItem { Header = Program.LangNames[i] };
                // Choosing a language rewrites all text and fonts in place, and leaves item sizes
                // and scan state as they were.
                menuItem.Click += delegate { Program.Lang = code; ApplyText(); };
                menu.Items.Add(menuItem);
            }
            // Busy disables the chip during scan and clean, so the menu cannot open then. The menu
            // is placed under the chip each time it opens.
            lang.MouseLeftButtonUp += delegate { if (lang.IsEnabled) { menu.PlacementTarget = lang; menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom; menu.IsOpen = true; } };
            right.Children.Add(lang);
            right.Children.Add(WinButton("\uE921", () => WindowState = WindowState.Minimized, false));
            // Close still goes through the Closing handler, so this button also asks for
            // confirmation during a clean.
            right.Children.Add(WinButton("\uE8BB", Close, true));
            bar.Children.Add(right);

            return new Border
            {
                BorderBrush = B(Line), BorderThickness = new Thickness(0, 0, 0, 1),
                Child = bar,
            };
        }

        /// <summary>
        /// Flat 46-wide caption button. isClose gives it a red hover with a white glyph, while
        /// other buttons get a light grey hover. Leaving always restores the transparent background
        /// and muted glyph.
        /// </summary>
        Border WinButton(string glyph, Action click, bool isClose)
        {
            var tb = new TextBlock { Text = glyph, FontFamily = Mdl2, FontSize = 10,
                Foreground = B(Muted), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var b = new Border { Width = 46, Background = Brushes.Transparent, Child = tb, Cursor = Cursors.Hand };
            b.MouseEnter += delegate { b.Background = B(isClose ? Color.FromRgb(232, 17, 35) : Color.FromRgb(241, 245, 249));
                if (isClose) tb.Foreground = Brushes.White; };
            b.MouseLeave += delegate { b.Background = Brushes.Transparent; tb.Foreground = B(Muted); };
            // Acts on mouse-up over the button, so a press that starts elsewhere and is released
            // here also triggers it.
            b.MouseLeftButtonUp += delegate { click(); };
            return b;
        }

        /// <summary>
        /// Returns the border and hands its label back through out, so callers can change the
        /// wording later without searching the visual tree.
        /// </summary>
        Border MakeButton(out TextBlock text, Color bg, Color fg, bool primary)
        {
            text = new TextBlock { Foreground = B(fg), FontSize = 16,
                VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            var b = new Border
            {
                Background = B(bg), CornerRadius = new CornerRadius(10),
                Padding = new Thickness(primary ? 26 : 16, 9, primary ? 26 : 16, 10),
                Child = text, Cursor = Cursors.Hand, Margin = new Thickness(0, 0, 10, 0),
            };
            if (primary) b.Effect = new DropShadowEffect { BlurRadius = 16, ShadowDepth = 4, Opacity = 0.35, Color = Blue };
            else { b.BorderBrush = B(Color.FromRgb(226, 230, 239)); b.BorderThickness = new Thickness(1); }
            var over = primary ? Color.FromRgb(29, 78, 216) : Color.FromRgb(248, 250, 252);
            // Hover recolours only an enabled button, while leaving always restores the base
            // colour.
            b.MouseEnter += delegate { if (b.IsEnabled) b.Background = B(over); };
            b.MouseLeave += delegate { b.Background = B(bg); };
            // A disabled button fades to 55% opacity. The click handlers also check busy, so the
            // fade is a visual cue rather than the real block.
            b.IsEnabledChanged += delegate { b.Opacity = b.IsEnabled ? 1 : 0.55; };
            return b;
        }

        UIElement BuildHero()
        {
            var grid = new Grid();
            // The fixed 152 column holds the 132 gauge with 20 of spacing, and the text and
            // buttons take the rest.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(152) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The gauge is 132 square, so its centre is at 66,66. The track ellipse draws its
            // 14-thick stroke inside its bounds, so the stroke centre lies on radius 59, which
            // SetArc uses so the arc sits exactly on the track.
            var gauge = new Grid { Width = 132, Height = 132, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            gauge.Children.Add(new Ellipse { Stroke = B(Color.FromRgb(232, 237, 247)), StrokeThickness = 14 });
            arc.Stroke = B(Blue); arc.StrokeThickness = 14;
            arc.StrokeStartLineCap = arc.StrokeEndLineCap = PenLineCap.Round;
            gauge.Children.Add(arc);
            var ctr = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            // Fixed text in Segoe UI that the language menu does not change.
            ctr.Children.Add(new TextBlock { Text = "Local Disk C:", FontSize = 11, Foreground = B(Muted), HorizontalAlignment = HorizontalAlignment.Center, FontFamily = Segoe });
            gaugeBig.FontSize = 22; gaugeBig.FontWeight = FontWeights.Bold; gaugeBig.Foreground = B(Ink); gaugeBig.HorizontalAlignment = HorizontalAlignment.Center; gaugeBig.FontFamily = Segoe;
            gaugeSmall.FontSize = 11.5; gaugeSmall.Foreground = B(Muted); gaugeSmall.HorizontalAlignment = HorizontalAlignment.Center;
            ctr.Children.Add(gaugeBig); ctr.Children.Add(gaugeSmall);
            gauge.Children.Add(ctr);
            grid.Children.Add(gauge);

            var right = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            head.FontSize = 22; head.Foreground = B(Ink); head.TextWrapping = TextWrapping.Wrap;
            sub.FontSize = 15; sub.Foreground = B(Muted); sub.Margin = new Thickness(0, 4, 0, 10); sub.TextWrapping = TextWrapping.Wrap;
            right.Children.Add(head);
            right.Children.Add(sub);
            var safePill = new StackPanel { Orientation = Orientation.Horizontal };
            safePill.Children.Add(new TextBlock { Text = "\uEA18", FontFamily = Mdl2, Foreground = B(Color.FromRgb(21, 128, 61)),
                FontSize = 12, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
            safeTb.Foreground = B(Color.FromRgb(21, 128, 61)); safeTb.FontSize = 14; safeTb.VerticalAlignment = VerticalAlignment.Center;
            safePill.Children.Add(safeTb);
            right.Children.Add(new Border
            {
                Background = B(Color.FromRgb(236, 253, 243)), CornerRadius = new CornerRadius(13),
                Padding = new Thickness(10, 3, 12, 4), HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 14), Child = safePill,
            });

            var actions = new StackPanel { Orientation = Orientation.Horizontal };
            mainBtn = MakeButton(out mainBtnText, Blue, Colors.White, true);
            ghostBtn = MakeButton(out ghostBtnText, Colors.White, Color.FromRgb(51, 65, 85), false);
            // The main button cleans only after a scan and before a clean, and scans in every
            // other state. Clicks are dropped while busy.
            mainBtn.MouseLeftButtonUp += delegate { if (!busy) { if (scanned && !cleaned) DoClean(); else DoScan(); } };
            // The ghost button always rescans. UpdateHead shows it only in the scanned state.
            ghostBtn.MouseLeftButtonUp += delegate { if (!busy) DoScan(); };
            actions.Children.Add(mainBtn);
            actions.Children.Add(ghostBtn);
            right.Children.Add(actions);

            prog.Height = 6; prog.Margin = new Thickness(0, 14, 0, 0);
            prog.Foreground = B(Blue); prog.Background = B(Color.FromRgb(232, 237, 247));
            prog.BorderThickness = new Thickness(0);
            // Hidden until Busy shows it for a scan or clean.
            prog.Visibility = Visibility.Collapsed;
            right.Children.Add(prog);

            Grid.SetColumn(right, 1);
            grid.Children.Add(right);
            return Card(grid);
        }

        UIElement BuildListHeader()
        {
            var g = new Grid { Margin = new Thickness(4, 18, 4, 8) };
            whatTb.FontSize = 14.5; whatTb.Foreground = B(Muted);
            sizeTb.FontSize = 13; sizeTb.Foreground = B(Faint); sizeTb.HorizontalAlignment = HorizontalAlignment.Right;
            sizeTb.Margin = new Thickness(0, 0, 66, 0); sizeTb.VerticalAlignment = VerticalAlignment.Bottom;
            g.Children.Add(whatTb);
            g.Children.Add(sizeTb);
            return g;
        }

        /// <summary>
        /// Four columns: the icon, the name and description, a fixed 84 size column, and the
        /// toggle.
        /// </summary>
        Border BuildRow(CleanItem it, bool first)
        {
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(84) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var tint = it.Tint;
            var icon = new Border
            {
                Width = 36, Height = 36, CornerRadius = new CornerRadius(9),
                Background = B(Color.FromArgb(26, tint.R, tint.G, tint.B)), Margin = new Thickness(0, 0, 12, 0),
                Child = new TextBlock { Text = it.Glyph, FontFamily = Mdl2, FontSize = 16, Foreground = B(tint),
                    HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
            };
            g.Children.Add(icon);

            var txt = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // Name and description stay empty here; ApplyText fills them and SetFonts styles the
            // name.
            var name = new TextBlock { FontSize = 16, Foreground = B(Ink) };
            var desc = new TextBlock { FontSize = 13.5, Foreground = B(Faint), Margin = new Thickness(0, 1, 0, 0) };
            txt.Children.Add(name); txt.Children.Add(desc);
            Grid.SetColumn(txt, 1); g.Children.Add(txt);

            var size = new TextBlock { FontSize = 14, FontWeight = FontWeights.SemiBold, FontFamily = Segoe,
                Foreground = B(Color.FromRgb(203, 213, 225)), HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 14, 0), Text = "—" };
            Grid.SetColumn(size, 2); g.Children.Add(size);

            // The toggle starts from the item's DefaultOn. Each change re-runs UpdateHead, so in
            // the scanned state the found total follows the selection.
            var tog = new Toggle(it.DefaultOn);
            tog.Changed += UpdateHead;
            Grid.SetColumn(tog, 3); g.Children.Add(tog);

            var rowb = new Border
            {
                Padding = new Thickness(16, 9, 16, 9),
                Child = g, BorderBrush = B(Color.FromRgb(240, 242, 247)), BorderThickness = new Thickness(0, first ? 0 : 1, 0, 0),
            };
            // Registering the row here is what lets ApplyText, Selected, DoScan and DoClean reach
            // this row's controls by item.
            toggles[it] = tog; sizes[it] = size; rowBorders[it] = rowb; names[it] = name; descs[it] = desc;
            return rowb;
        }

        UIElement BuildFooter()
        {
            var stack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            stack.Children.Add(new TextBlock { Text = "Follow EvsaFen", Foreground = B(Muted), FontSize = 13, FontFamily = Segoe,
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) });
            // Each social button opens its link through Open and shows the link as its tooltip.
            // This one draws a glyph from the icon font, while the others use plain characters in
            // Segoe UI.
            stack.Children.Add(Social("\uE768", B(Color.FromRgb(255, 0, 51)),
                "https://www.youtube.com/@examplechannel?sub_confirmation=1", true));
            stack.Children.Add(Social("◎", new LinearGradientBrush(new GradientStopCollection {
                    new GradientStop(Color.FromRgb(245, 133, 41), 0),
                    new GradientStop(Color.FromRgb(221, 42, 123), 0.5),
                    new GradientStop(Color.FromRgb(129, 52, 175), 1) }, 45),
                "https://www.instagram.com/example.channel/", false));
            stack.Children.Add(Social("f", B(Color.FromRgb(24, 119, 242)), "https://www.facebook.com/examplepage", false));

            var g = new Grid { Margin = new Thickness(18, 10, 18, 10) };
            g.Children.Add(stack);
            moreTb.Foreground = B(Blue); moreTb.FontSize = 15; moreTb.Cursor = Cursors.Hand;
            moreTb.HorizontalAlignment = HorizontalAlignment.Right; moreTb.VerticalAlignment = VerticalAlignment.Center;
            // The link text itself comes from ApplyText, and a click goes through Open.
            moreTb.MouseLeftButtonUp += delegate { Open("https://www.channelsite.example/?utm_source=cleaner"); };
            g.Children.Add(moreTb);
            return new Border
            {
                Background = Brushes.White,
                BorderBrush = B(Line), BorderThickness = new Thickness(0, 1, 0, 0),
                Child = g,
            };
        }

        Border Social(string glyph, Brush bg, string url, bool mdl2)
        {
            var tb = new TextBlock { Text = glyph, Foreground = Brushes.White, FontSize = mdl2 ? 11 : 14,
                FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                FontFamily = mdl2 ? Mdl2 : Segoe };
            var b = new Border
            {
                Width = 30, Height = 30, CornerRadius = new CornerRadius(15),
                Background = bg, Child = tb, Cursor = Cursors.Hand, Margin = new Thickness(0, 0, 8, 0),
                ToolTip = url,
            };
            b.MouseLeftButtonUp += delegate { Open(url); };
            return b;
        }

        static void Open(string url)
        {
            // On .NET Framework, Process.Start with a URL hands it to the shell's default handler.
            // Any exception is swallowed, so a failed open does nothing.
            try { Process.Start(url); } catch { }
        }

        // ------------------------------------------------------------- text

        void ApplyText()
        {
            // Runs at start and on every menu choice, rewriting every string that depends on the
            // language.
            Title = titleTb.Text = Program.S("title");
            // Looks up the display name at the position of the current code in Program.Langs. A
            // code missing from that array would give index -1 here.
            langTb.Text = Program.LangNames[Array.IndexOf(Program.Langs, Program.Lang)];
            safeTb.Text = Program.S("safe");
            whatTb.Text = Program.S("what");
            sizeTb.Text = Program.S("size");
            moreTb.Text = Program.S("more") + "  →";
            foreach (var it in items)
            {
                var n = names[it];
                // The name's inlines are cleared and rebuilt instead of edited, because a warned
                // item's line also holds the pill.
                n.Inlines.Clear();
                n.Inlines.Add(new Run(Program.S(it.Key)));
                if (it.Warn)
                {
                    // The pill sets its own family and normal weight, so the name's head face and
                    // weight set by SetFonts do not reach it.
                    var pill = new Border
                    {
                        Background = B(Color.FromRgb(255, 247, 222)), CornerRadius = new CornerRadius(5),
                        Padding = new Thickness(6, 0, 6, 1), Margin = new Thickness(8, 0, 0, 0),
                        Child = new TextBlock { Text = Program.S("warn"), FontSize = 11.5, FontWeight = FontWeights.Normal,
                            Foreground = B(Color.FromRgb(180, 83, 9)), FontFamily = Program.Lang == "te" ? bodyFont : Nirmala },
                    };
                    // Centring the baseline lines the pill up with the name text instead of
                    // sitting on its baseline.
                    n.Inlines.Add(new InlineUIContainer(pill) { BaselineAlignment = BaselineAlignment.Center });
                }
                // Each description is looked up under the item's key with "_d" added.
                descs[it].Text = Program.S(it.Key + "_d");
            }
            // ShowSpace and UpdateHead are re-run because their strings also come from Program.S.
            // SetFonts goes last so it styles the runs just added.
            ShowSpace();
            UpdateHead();
            SetFonts();
        }

        void ShowSpace()
        {
            // If drive C cannot be read, the catch puts only "C:" in the big label and leaves the
            // arc and small label as they were.
            try
            {
                var d = new DriveInfo("C");
                // Dividing by 1073741824, which is 2^30, converts bytes to GB. For example,
                // 64,424,509,440 free out of 256 GB total shows 60.0 GB, and SetArc gets 1 -
                // 60/256 = 0.766 used.
                double free = d.AvailableFreeSpace / 1073741824.0, total = d.TotalSize / 1073741824.0;
                gaugeBig.Text = free.ToString("0.0", CultureInfo.InvariantCulture) + " GB";
                gaugeSmall.Text = string.Format(Program.S("gauge_free"), total.ToString("0", CultureInfo.InvariantCulture));
                SetArc(1 - free / total);
            }
            catch { gaugeBig.Text = "C:"; }
        }

        void SetArc(double used)
        {
            // The value is clamped to 0.001–0.999 because an arc whose end equals its start draws
            // nothing, so both 0 and 1 would make the ring vanish.
            used = Math.Max(0.001, Math.Min(0.999, used));
            const double r = 59, cx = 66, cy = 66;
            // The arc starts at the top, (66, 7), and runs clockwise by used × 360°. For example,
            // 0.75 gives an end at (66 - 59, 66) = (7, 66) on the left side, and sets the
            // large-arc flag because 0.75 is above 0.5.
            var a = used * 2 * Math.PI;
            var fig = new PathFigure { StartPoint = new Point(cx, cy - r), IsClosed = false };
            fig.Segments.Add(new ArcSegment(new Point(cx + r * Math.Sin(a), cy - r * Math.Cos(a)),
                new Size(r, r), 0, used > 0.5, SweepDirection.Clockwise, true));
            arc.Data = new PathGeometry(new[] { fig });
            // More than 90% used turns the arc red.
            arc.Stroke = B(used > 0.9 ? Color.FromRgb(220, 38, 38) : Blue);
        }

        long Selected()
        {
            // Adds up the sizes of switched-on items whose size is above zero, so failed or empty
            // measurements add nothing.
            return items.Where(i => toggles[i].IsOn && i.Size > 0).Sum(i => i.Size);
        }

        void SetHead(string fmt, string value, Color valueColor)
        {
            head.Inlines.Clear();
            // Only the first "{0}" is split out into a coloured run, and any later "{0}" is shown
            // as literal text. A format without "{0}" is shown whole and value is dropped.
            var i = fmt.IndexOf("{0}");
            if (i < 0) { head.Inlines.Add(new Run(fmt)); return; }
            head.Inlines.Add(new Run(fmt.Substring(0, i)));
            head.Inlines.Add(new Run(value) { Foreground = B(valueColor) });
            // i + 3 skips the three characters of "{0}". For example, "Found {0}" with "2.4 GB"
            // gives the runs "Found ", a green "2.4 GB", and an empty tail.
            head.Inlines.Add(new Run(fmt.Substring(i + 3)));
        }

        void UpdateHead()
        {
            // Returns early while busy, so a toggle's Changed event cannot overwrite the scanning
            // or cleaning headline.
            if (busy) return;
            if (cleaned)
            {
                // Done state: shows the freed total, and the main button offers a rescan. The sub
                // line shows the dry-run note only in dry mode.
                SetHead(Program.S("head_done"), Program.Gb(freedBytes), Green);
                sub.Text = Program.Dry ? Program.S("dry") : "";
                mainBtnText.Text = "↻  " + Program.S("rescan");
                ghostBtn.Visibility = Visibility.Collapsed;
            }
            else if (scanned)
            {
                SetHead(Program.S("head_found"), Program.Gb(Selected()), Green);
                // Counts every item with something to clean, not just the selected ones. A second
                // line is added whenever Program.BrowserRunning() returns true.
                sub.Text = string.Format(Program.S("sub_found"), items.Count(i => i.Size > 0))
                    + (Program.BrowserRunning() ? "\n" + Program.S("browser_open") : "");
                mainBtnText.Text = "✨  " + Program.S("clean");
                ghostBtnText.Text = "↻  " + Program.S("rescan");
                ghostBtn.Visibility = Visibility.Visible;
            }
            else
            {
                // Before any scan the value is empty, so only the ready text shows.
                SetHead(Program.S("head_ready"), "", Ink);
                sub.Text = Program.S("hint");
                mainBtnText.Text = Program.S("scan");
                ghostBtn.Visibility = Visibility.Collapsed;
            }
        }

        void Busy(bool on)
        {
            busy = on;
            // Also disables the language chip and every toggle, so the selection and the language
            // stay fixed while a worker runs.
            mainBtn.IsEnabled = ghostBtn.IsEnabled = lang.IsEnabled = !on;
            foreach (var t in toggles.Values) t.IsEnabled = !on;
            prog.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            // AppStarting shows the busy cursor; null returns the window to its default cursor.
            Cursor = on ? Cursors.AppStarting : null;
        }

        // ------------------------------------------------------- scan/clean

        void DoScan()
        {
            // Clearing cleaned first means a rescan after a clean ends in the found state.
            cleaned = false;
            SetHead(Program.S("scanning"), "", Ink);
            sub.Text = ""; prog.IsIndeterminate = true; Busy(true);
            var bg = new BackgroundWorker();
            // This runs off the UI thread and only writes each item's Size. A Measure that throws
            // records 0, so one failing item does not stop the rest.
            bg.DoWork += delegate
            {
                foreach (var it in items)
                    try { it.Size = it.Measure(); } catch { it.Size = 0; }
            };
            // Back on the UI thread, each row shows its size, with zero sizes in pale grey, and
            // any highlight left from a clean is removed.
            bg.RunWorkerCompleted += delegate
            {
                foreach (var it in items)
                {
                    sizes[it].Text = Program.Gb(it.Size);
                    sizes[it].Foreground = B(it.Size > 0 ? Ink : Color.FromRgb(203, 213, 225));
                    rowBorders[it].Background = Brushes.Transparent;
                }
                // scanned is set before Busy(false) and UpdateHead, because UpdateHead does
                // nothing while busy and needs scanned to choose the found state.
                scanned = true; Busy(false); ShowSpace(); UpdateHead();
                // In demo mode the clean follows 4 seconds after the scan.
                if (Program.Shot != null)
                    // let the gauge, buttons and list settle before the frame is read
                    Dispatcher.BeginInvoke(new Action(SaveShot), DispatcherPriority.ApplicationIdle);
                else if (Program.Demo) After(4, delegate { DoClean(); });
            };
            bg.RunWorkerAsync();
        }

        void SaveShot()
        {
            // The PNG's pixel size equals the content's layout size at 96 dpi, including the
            // transparent margin and the shadow. The window closes once the file is written.
            var frame = (FrameworkElement)Content;
            var bmp = new RenderTargetBitmap((int)frame.ActualWidth, (int)frame.ActualHeight,
                96, 96, PixelFormats.Pbgra32);
            bmp.Render(frame);
            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bmp));
            using (var f = File.Create(Program.Shot)) png.Save(f);
            Close();
        }

        void DoClean()
        {
            // Every switched-on item is chosen, even one whose size is zero, so each of them gets
            // its Clean call.
            var chosen = items.Where(i => toggles[i].IsOn).ToList();
            if (chosen.Count == 0) return;
            // With nothing chosen it returns silently. Demo mode skips the confirmation, and any
            // answer other than Yes stops before anything changes.
            if (!Program.Demo && MessageBox.Show(this, Program.S("confirm"), Program.S("title"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            // Free space is read before cleaning so that the real amount freed can be taken as the
            // difference afterwards. Program.Dry is read once so the worker and the completion use
            // the same value.
            var before = Program.FreeC();
            var dry = Program.Dry;
            cleaning = true; Busy(true);
            // The bar counts items rather than bytes, so its maximum is the number of chosen
            // items.
            prog.IsIndeterminate = false; prog.Maximum = chosen.Count; prog.Value = 0;

            var w = new BackgroundWorker { WorkerReportsProgress = true };
            // The worker reports an item index, not a percent. Rows before it get a green check,
            // the current row gets a highlight and an ellipsis, and later rows keep their sizes.
            // The final report equals chosen.Count, which marks every row done and fills the bar.
            w.ProgressChanged += delegate(object s, ProgressChangedEventArgs e)
            {
                var at = e.ProgressPercentage;
                for (var i = 0; i < chosen.Count; i++)
                {
                    var c = chosen[i];
                    rowBorders[c].Background = i == at ? B(Color.FromRgb(239, 246, 255)) : Brushes.Transparent;
                    if (i < at) { sizes[c].Text = "✔"; sizes[c].Foreground = B(Green); }
                    else if (i == at) { sizes[c].Text = "…"; sizes[c].Foreground = B(Blue); }
                }
                prog.Value = Math.Min(at, chosen.Count);
                // An item whose key is "dism" switches the bar to indeterminate and shows the slow
                // message instead of the item's own text.
                var slow = at < chosen.Count && chosen[at].Key == "dism";
                prog.IsIndeterminate = slow;
                if (at < chosen.Count)
                {
                    SetHead(Program.S("cleaning"), "", Ink);
                    // For example, index 1 of 3 chosen items gives "2/3" followed by that item's
                    // text.
                    sub.Text = (at + 1) + "/" + chosen.Count + "  ·  " + (slow ? Program.S("slow") : Program.S(chosen[at].Key));
                }
            };
            w.DoWork += delegate
            {
                // Each item is logged before it is cleaned. A thrown exception is logged and the
                // loop moves on to the next item, and the log is saved on this worker thread after
                // the last one.
                for (var i = 0; i < chosen.Count; i++)
                {
                    // Progress is reported before each clean, so the row being worked on is
                    // highlighted while its Clean runs.
                    w.ReportProgress(i);
                    Program.Log.Add("== " + chosen[i].Key);
                    try { chosen[i].Clean(dry); }
                    catch (Exception ex) { Program.Log.Add("error " + chosen[i].Key + ": " + ex.Message); }
                }
                w.ReportProgress(chosen.Count);
                Program.SaveLog();
            };
            w.RunWorkerCompleted += delegate
            {
                // In dry mode the freed amount is the scanned size of the chosen items. Otherwise
                // it is the rise in Program.FreeC() since the start, floored at zero. For example,
                // a reading 2.5 GB higher than before gives 2.5 GB.
                freedBytes = dry ? chosen.Where(i => i.Size > 0).Sum(i => i.Size)
                                 : Math.Max(0, Program.FreeC() - before);
                // cleaned is set before Busy(false) and UpdateHead so that the done state is what
                // gets shown.
                cleaning = false; cleaned = true; Busy(false); ShowSpace(); UpdateHead();
                // In demo mode the window closes 7 seconds after the result is shown.
                if (Program.Demo) After(7, delegate { Close(); });
            };
            w.RunWorkerAsync();
        }

        void After(double sec, Action a)
        {
            // A one-shot timer on the UI dispatcher. It stops itself on the first tick, so the
            // action runs once, on the UI thread, after sec seconds.
            var t = new DispatcherTimer { Interval = TimeSpan.FromSeconds(sec) };
            t.Tick += delegate { t.Stop(); a(); };
            t.Start();
        }
    }
}

/*
 * Shows a small borderless, always-on-top notification window with a title, a message and a type
 * icon, and closes it by itself after five seconds. The constructor fills the bound properties
 * from the type string, defers placement to the Loaded event and starts the close timer. Placement
 * puts the toast 15 units inside the bottom-right corner of the parent window, or of the desktop
 * work area, and fades it in. A close click stops the timer and fades the window out before
 * closing. Every close path ends in the Closed handler, which stops the timer and passes this
 * instance to the optional callback.
 */
using Eplan.EplAddin.TelsaNix.Properties;
using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace Eplan.EplAddin.TelsaNix
{
    /// <summary>
    /// Логика взаимодействия для FrmToastWPF.xaml
    /// </summary>
    public partial class FrmToastWPF : Window
    {
        /// <summary>
        /// Fires once after 5 seconds and closes the window directly, without a fade; it is stopped
        /// on close and before a manual fade-out, so it cannot close the window again
        /// mid-animation.
        /// </summary>
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Optional; it is invoked from the Closed handler with this toast, so the owner learns
        /// which instance went away.
        /// </summary>
        private readonly Action<FrmToastWPF> _onClosedCallback;

        public Window ParentWindow { get; }
        /// <summary>
        /// Set once in the constructor from DateTime.Now, so it is local time.
        /// </summary>
        public DateTime CreatedTime { get; }
        public string ToastIcon { get; set; }
        public string ToastTitle { get; set; }
        public string ToastMessage { get; set; }

        // Свойства для изображений
        public ImageSource TypeIcon { get; set; }
        /// <summary>
        /// Typed as object because it holds either a 16×16 Image control or, when the PNG cannot be
        /// loaded, the plain text glyph from GetCloseIcon.
        /// </summary>
        public object CloseIcon { get; set; }

        /// <summary>
        /// type must not be null because InitializeContent calls ToLower on it; any value other
        /// than success, error or warning falls back to the info look.
        /// </summary>
        public FrmToastWPF(Window parentWindow, string message, string type = "info",
                          Action<FrmToastWPF> onClosedCallback = null)
        {
            InitializeComponent();

            ParentWindow = parentWindow;
            _onClosedCallback = onClosedCallback;
            CreatedTime = DateTime.Now;

            InitializeWindow();
            InitializeContent(message, type);

            // Placement waits for Loaded because SizeToContent.Height leaves ActualHeight unknown
            // until layout has run, and the bottom edge is computed from it.
            Loaded += (s, e) => PositionToParent();

            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            _timer.Tick += (s, e) => Close();
            _timer.Start();

            // Runs on every close path (timer tick, fade-out completion or an external Close), so
            // the timer stop and the callback live here rather than in each caller.
            Closed += (s, e) =>
            {
                _timer.Stop();
                _onClosedCallback?.Invoke(this);
            };
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower, so "Error" and "ERROR" both select the
        /// error title and icon.
        /// </summary>
        private void InitializeContent(string message, string type)
        {
            // Установка заголовка и иконки в зависимости от типа через PNG
            string title;
            ImageSource typeIcon;

            switch (type.ToLower())
            {
                case "success":
                    title = "Успешно";
                    typeIcon = LoadPngIcon("success.png");
                    break;
                case "error":
                    title = "Ошибка";
                    typeIcon = LoadPngIcon("error.png");
                    break;
                case "warning":
                    title = "Внимание";
                    typeIcon = LoadPngIcon("warning.png");
                    break;
                case "info":
                default:
                    title = "Информация";
                    typeIcon = LoadPngIcon("info.png");
                    break;
            }

            // The window is its own binding source; the properties below are plain auto-properties
            // without change notification, so they are assigned here before the window is shown.
            DataContext = this;
            ToastTitle = title;
            ToastMessage = message;
            TypeIcon = typeIcon;

            // Устанавливаем иконку закрытия
            CloseIcon = GetCloseIcon();
        }

        /// <summary>
        /// Loads an icon from the assembly's Resources folder by pack URI; if building the
        /// BitmapImage throws, a coloured circle drawn by GetFallbackIcon is returned instead.
        /// </summary>
        private ImageSource LoadPngIcon(string iconName)
        {
            try
            {
                // Загрузка из ресурсов сборки
                var uri = new Uri($"pack://application:,,,/Eplan.EplAddin.TelsaNix;component/Resources/{iconName}");
                return new System.Windows.Media.Imaging.BitmapImage(uri);
            }
            catch (Exception ex)
            {
                // Запасной вариант - возвращаем пустую иконку
                return GetFallbackIcon(iconName);
            }
        }
  

        /// <summary>
        /// Returns a 16×16 Image of x.png, or the text glyph "✕" when loading the image throws.
        /// </summary>
        private object GetCloseIcon()
        {
            try
            {
                // Пытаемся загрузить x.png из ресурсов
                var uri = new Uri("pack://application:,,,/Eplan.EplAddin.TelsaNix;component/Resources/x.png");
                var bitmap = new System.Windows.Media.Imaging.BitmapImage(uri);

                return new System.Windows.Controls.Image
                {
                    Source = bitmap,
                    Width = 16,
                    Height = 16
                };
            }
            catch
            {
                // Текстовый вариант как запасной
                return "✕";
            }
        }

        /// <summary>
        /// Draws a filled circle centred at (12, 12) with radius 10 and chooses its colour by icon
        /// file name: green, red, orange or blue for the four known names, and gray for any other.
        /// </summary>
        private ImageSource GetFallbackIcon(string iconName)
        {
            var drawingGroup = new DrawingGroup();
            using (var context = drawingGroup.Open())
            {
                var color = Brushes.Gray;

                // Цвета для разных типов
                switch (iconName)
                {
                    case "success.png": color = Brushes.Green; break;
                    case "error.png": color = Brushes.Red; break;
                    case "warning.png": color = Brushes.Orange; break;
                    case "info.png": color = Brushes.Blue; break;
                }

                // Рисуем простой кружок как запасной вариант
                context.DrawEllipse(color, null, new Point(12, 12), 10, 10);
            }
            return new DrawingImage(drawingGroup);
        }


        /// <summary>
        /// AllowsTransparency requires WindowStyle.None and has to be set before the window is
        /// shown, which is why this runs from the constructor.
        /// </summary>
        private void InitializeWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            Topmost = true;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Width is fixed at 400 while height follows the content; the positioning maths uses
            // this Width together with ActualHeight.
            this.Width = 400;
            this.MinWidth = 400;
        }

        /// <summary>
        /// The Loaded handler always overwrites Left and Top through PositionToParent, so a
        /// position set before the window loads is replaced.
        /// </summary>
        public void SetPosition(double left, double top)
        {
            Left = left;
            Top = top;
        }

        /// <summary>
        /// Example: parent Left 100, ActualWidth 1200, Top 50, ActualHeight 800 and toast height 90
        /// give Left = 100 + 1200 − 400 − 15 = 885 and Top = 50 + 800 − 90 − 15 = 745.
        /// </summary>
        private void PositionToParent()
        {
            if (ParentWindow != null && ParentWindow.IsLoaded)
            {
                var toastSize = new Point(this.Width, this.ActualHeight);
                var toastPosition = new Point(
                    ParentWindow.Left + ParentWindow.ActualWidth - toastSize.X - 15,
                    ParentWindow.Top + ParentWindow.ActualHeight - toastSize.Y - 15);

                Left = toastPosition.X;
                Top = toastPosition.Y;
            }
            else
            {
                // Used when there is no parent or it is not loaded yet; WorkArea is the primary
                // screen area without the taskbar, so the toast sits 15 units above and left of
                // its corner.
                var desktopWorkingArea = SystemParameters.WorkArea;
                Left = desktopWorkingArea.Right - this.Width - 15;
                Top = desktopWorkingArea.Bottom - this.ActualHeight - 15;
            }

            // Opacity is reset to 0 so the 300 ms animation always starts from fully transparent.
            Opacity = 0;
            var animation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(300));
            BeginAnimation(OpacityProperty, animation);
        }

        /// <summary>
        /// Runs the same 300 ms fade-in from zero; a later BeginAnimation on OpacityProperty
        /// replaces any earlier one.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Opacity = 0;
            var animation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(300));
            BeginAnimation(OpacityProperty, animation);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWithAnimation();
        }

        /// <summary>
        /// The timer is stopped first so a Tick cannot close the window while it fades to 0 over
        /// 200 ms; Close runs only when the animation completes, which then triggers the Closed
        /// handler.
        /// </summary>
        private void CloseWithAnimation()
        {
            _timer.Stop();

            var animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(200));
            animation.Completed += (s, e) => Close();
            BeginAnimation(OpacityProperty, animation);
        }
    }
}

// Stand-in for the ToastNotifications library, which NuGet does not serve here.
// Each message is shown as a small borderless, non-activating window with a red card at a corner
// of the parent window, stacked with the others, closed after the configured lifetime, and at most
// the configured count at once (one more closes the oldest). Only error messages; nothing more.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class DisplayOptions
    {
        /// <summary>Whether toasts stay above all other windows (otherwise only above the parent window).</summary>
        public bool TopMost { get; set; }
    }

    public class NotifierConfiguration
    {
        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }

        public WindowPositionProvider PositionProvider { get; set; }

        /// <summary>The dispatcher the toasts are shown on (default: the application's).</summary>
        public Dispatcher Dispatcher { get; set; }

        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();
    }

    public class Notifier
    {
        private const double Spacing = 5;

        private readonly NotifierConfiguration config = new NotifierConfiguration();
        private readonly List<Window> toasts = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configure)
        {
            configure?.Invoke(config);
            Window parent = config.PositionProvider?.ParentWindow;
            if (parent != null)
            {
                parent.LocationChanged += (sender, e) => Arrange();
                parent.SizeChanged += (sender, e) => Arrange();
            }
        }

        /// <summary>Shows <paramref name="message"/> on a card of <paramref name="background"/>; callable from any thread.</summary>
        internal void Show(string message, Brush background)
        {
            Dispatcher dispatcher = config.Dispatcher ?? Application.Current?.Dispatcher;
            dispatcher?.BeginInvoke(new Action(() => ShowNow(message, background)));
        }

        private void ShowNow(string message, Brush background)
        {
            TimeAndCountBasedLifetimeSupervisor supervisor = config.LifetimeSupervisor;
            int maximum = supervisor?.MaximumCount ?? int.MaxValue;
            while (toasts.Count > 0 && toasts.Count >= maximum)
                Close(toasts[0]);

            var card = new Border
            {
                Background = background,
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(12, 8, 12, 8),
                MaxWidth = 320,
                Child = new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap },
            };
            card.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var toast = new Window
            {
                Content = card,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.Manual,
                ShowInTaskbar = false,
                ShowActivated = false,
                Focusable = false,
                Topmost = config.DisplayOptions.TopMost,
            };
            Window parent = config.PositionProvider?.ParentWindow;
            if (parent != null && parent.IsVisible)
                toast.Owner = parent;   // stays above the parent, closes with it
            toast.Closed += (sender, e) =>
            {
                if (toasts.Remove(toast))
                    Arrange();
            };

            toasts.Add(toast);
            Arrange();
            toast.Show();

            if (supervisor != null)
            {
                new DispatcherTimer(supervisor.Lifetime, DispatcherPriority.Normal, (sender, e) =>
                {
                    ((DispatcherTimer)sender).Stop();
                    Close(toast);
                }, toast.Dispatcher);
            }
        }

        private void Close(Window toast)
        {
            if (toasts.Remove(toast))
            {
                toast.Close();
                Arrange();
            }
        }

        /// <summary>Places the toasts, oldest nearest the corner.</summary>
        private void Arrange()
        {
            WindowPositionProvider position = config.PositionProvider ?? new WindowPositionProvider(null, Corner.TopRight, 10, 10);
            double stacked = 0;
            foreach (Window toast in toasts)
            {
                Size size = ((FrameworkElement)toast.Content).DesiredSize;
                Point topLeft = position.Place(size, stacked);
                toast.Left = topLeft.X;
                toast.Top = topLeft.Y;
                stacked += size.Height + Spacing;
            }
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        internal int Count { get; }

        public static MaximumNotificationCount FromCount(int count)
        {
            if (count < 1)
                throw new ArgumentOutOfRangeException(nameof(count), "At least one notification must be allowed.");
            return new MaximumNotificationCount(count);
        }
    }

    /// <summary>Closes each toast after a fixed time and keeps at most a given number on screen.</summary>
    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            Lifetime = notificationLifetime;
            MaximumCount = maximumNotificationCount?.Count ?? int.MaxValue;
        }

        internal TimeSpan Lifetime { get; }

        internal int MaximumCount { get; }
    }
}

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopRight,
    }

    /// <summary>Places toasts at a corner of a window's client area, offset inwards by offsetX/offsetY.</summary>
    public class WindowPositionProvider
    {
        private readonly double offsetX;
        private readonly double offsetY;

        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            ParentWindow = parentWindow;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        internal Window ParentWindow { get; }

        /// <summary>Screen position (in DIPs) of a toast of <paramref name="size"/> with <paramref name="stacked"/> DIPs of earlier toasts before it.</summary>
        internal Point Place(Size size, double stacked)
        {
            Rect area = ParentArea();
            // Corner.TopRight, the only corner: offsetX in from the right, offsetY down from the top.
            return new Point(area.Right - offsetX - size.Width, area.Top + offsetY + stacked);
        }

        /// <summary>The parent's client area on screen in DIPs, or the desktop work area if it is not shown.</summary>
        private Rect ParentArea()
        {
            UIElement root = ParentWindow?.Content as UIElement ?? ParentWindow;
            PresentationSource source = root != null ? PresentationSource.FromVisual(root) : null;
            if (source?.CompositionTarget == null)
                return SystemParameters.WorkArea;
            Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
            Point topLeft = fromDevice.Transform(root.PointToScreen(new Point(0, 0)));
            Point bottomRight = fromDevice.Transform(root.PointToScreen(new Point(root.RenderSize.Width, root.RenderSize.Height)));
            return new Rect(topLeft, bottomRight);
        }
    }
}

namespace ToastNotifications.Messages
{
    public static class NotifierMessages
    {
        private static readonly Brush ErrorBrush = CreateErrorBrush();

        /// <summary>Shows <paramref name="message"/> as a red error toast.</summary>
        public static void ShowError(this Notifier notifier, string message) => notifier.Show(message, ErrorBrush);

        private static Brush CreateErrorBrush()
        {
            var brush = new SolidColorBrush(Color.FromRgb(0xD3, 0x2F, 0x2F));
            brush.Freeze();
            return brush;
        }
    }
}

// Stand-in for the DialogHost of the MaterialDesignThemes library (MaterialDesignInXamlToolkit),
// which NuGet does not serve here. While IsOpen is true it shows DialogContent centred on a card
// over a semi-transparent overlay and disables the Content beneath; CloseDialogCommand closes it.
// Nothing more (no animation, no dialog identifiers, no Show/await API).
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        /// <summary>Executed by an element inside the host (e.g. a Button's Command), it sets IsOpen to false.</summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost),
            new FrameworkPropertyMetadata(null, OnDialogContentChanged));

        private static readonly ControlTemplate HostTemplate = BuildTemplate();

        static DialogHost()
        {
            FocusableProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(false));
        }

        public DialogHost()
        {
            // Set locally so the theme's ContentControl style does not replace it.
            Template = HostTemplate;
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (sender, e) =>
            {
                SetCurrentValue(IsOpenProperty, false);
                e.Handled = true;
            }));
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>Content and DialogContent, so both inherit DataContext and names from the host.</summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                IEnumerator contentChildren = base.LogicalChildren;
                if (contentChildren != null)
                    while (contentChildren.MoveNext())
                        children.Add(contentChildren.Current);
                if (DialogContent != null)
                    children.Add(DialogContent);
                return children.GetEnumerator();
            }
        }

        private static void OnDialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if (e.OldValue != null)
                host.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null)
                host.AddLogicalChild(e.NewValue);
        }

        /// <summary>
        /// Grid
        ///   ContentPresenter "PART_Content"  (the Content; disabled while open)
        ///   Grid "PART_Overlay"               (semi-transparent, catches input; visible while open)
        ///     Border (card, centred)
        ///       ContentPresenter              (the DialogContent)
        /// </summary>
        private static ControlTemplate BuildTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentPresenter), "PART_Content");

            var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
            dialog.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DialogContentProperty));

            var card = new FrameworkElementFactory(typeof(Border));
            card.SetValue(Border.BackgroundProperty, Brushes.White);
            card.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
            card.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            card.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            card.AppendChild(dialog);

            var dim = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
            dim.Freeze();
            var overlay = new FrameworkElementFactory(typeof(Grid), "PART_Overlay");
            overlay.SetValue(Panel.BackgroundProperty, dim);
            overlay.SetValue(VisibilityProperty, Visibility.Collapsed);
            overlay.AppendChild(card);

            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(content);
            root.AppendChild(overlay);

            var open = new Trigger { Property = IsOpenProperty, Value = true };
            open.Setters.Add(new Setter(IsEnabledProperty, false, "PART_Content"));
            open.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "PART_Overlay"));

            var template = new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
            template.Triggers.Add(open);
            template.Seal();
            return template;
        }
    }
}

/*
 * Attached property that lets a CustomListBox forward scroll events from its inner ScrollViewer to
 * a bound ICommand. Setting the property to a command hooks the list's Loaded event. On load, the
 * ScrollViewer child named "s" is found and one shared static handler is attached to it. On each
 * scroll, the handler walks from that ScrollViewer back up to the owning CustomListBox, reads the
 * command stored there, and runs it with the ScrollChangedEventArgs as parameter when CanExecute
 * allows.
 */
using accelerlib;
using welrario.UI.ListBox;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace welrario.MVVM.Command
{
    public static class CustomListBoxScrollChangedCommand
    {

        /// <summary>
        /// 命令属性的依赖属性
        /// </summary>
        public static readonly DependencyProperty ChangedCommandProperty =
            DependencyProperty.RegisterAttached("ChangedCommand",
                typeof(ICommand),
                typeof(CustomListBoxScrollChangedCommand),
                new PropertyMetadata(default(ICommand), OnCommandChanged));


        /// <summary>
        /// 获取命令属性
        /// </summary>
        public static ICommand GetChangedCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ChangedCommandProperty);
        }

        /// <summary>
        /// 设置命令属性
        /// </summary>
        public static void SetChangedCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ChangedCommandProperty, value);
        }

        /// <summary>
        /// 依赖属性的值发生变化的时候触发，其中DependencyObject就是依赖属性的所有者，即绑定此依赖属性的对象。DependencyPropertyChangedEventArgs是依赖属性变化的数据的封装
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a non-null command hooks Loaded. The templated ScrollViewer is looked up once
            // the list has loaded, not at the moment the property is set.
            if (d is UIElement element)
            {
                //判断新值是否为空
                if (e.NewValue != null)
                {
                    (element as CustomListBox).Loaded += ScrollChangedCommand_Loaded;
                }
                else
                {
                    (element as CustomListBox).Unloaded += ScrollChangedCommand_Unloaded;
                }
            }
        }

        private static void ScrollChangedCommand_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the shared handler from the same named ScrollViewer that the Loaded handler
            // attached it to.
            var scroolviewer = WPFUIHelper.GetChildObject<ScrollViewer>(sender as CustomListBox, "s");
            scroolviewer.ScrollChanged -= Scroolviewer_ScrollChanged;
        }

        private static void ScrollChangedCommand_Loaded(object sender, RoutedEventArgs e)
        {
            var scroolviewer = WPFUIHelper.GetChildObject<ScrollViewer>(sender as CustomListBox, "s");
            // A list loaded again keeps the handler from its first load; removing it first keeps
            // one call per scroll.
            scroolviewer.ScrollChanged -= Scroolviewer_ScrollChanged;
            scroolviewer.ScrollChanged += Scroolviewer_ScrollChanged;
        }

        /// <summary>
        /// 判断传递进来的命令属性是否可执行
        /// </summary>
        private static void Scroolviewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The handler is static and shared by every list, so it keeps no command in a field.
            // It reads the command from the CustomListBox that contains the scrolling
            // ScrollViewer. The event args go to both CanExecute and Execute, so the command can
            // inspect values such as VerticalOffset.
            if (sender is DependencyObject element)
            {
                var command = GetChangedCommand(WPFUIHelper.GetParentObject<CustomListBox>(element));
                if (command != null && command.CanExecute(e))
                {
                    command.Execute(e);
                }

            }
        }
    }
}

// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package: Interaction.Triggers, EventTrigger and
// InvokeCommandAction, so XAML can pass an element's events (with their args) to view-model commands.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "i")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Holds the triggers of an element. The collection is a Freezable set on the element, so the
    /// triggers and actions in it take the element's DataContext for their bindings.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// Only Triggers is provided here; the library's Interaction also has the Behaviors
        /// collection, which this stub lacks.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            TriggerCollection triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public class TriggerCollection : FreezableCollection<TriggerBase>
    {
        internal TriggerCollection(DependencyObject owner)
        {
            AssociatedObject = owner;
            ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (TriggerBase trigger in e.NewItems)
                    {
                        trigger.Attach(AssociatedObject);
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (TriggerBase trigger in e.OldItems)
                    {
                        trigger.Detach();
                    }
                }
            };
        }

        public DependencyObject AssociatedObject { get; }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection(AssociatedObject);
        }
    }

    public class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Actions), typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsProperty); }
        }

        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        /// <summary>
        /// Runs every action with the trigger's argument (for EventTrigger, the event args).
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>
    /// Fires its actions when the associated element raises the CLR event named EventName (default
    /// Loaded).
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", (d, e) =>
            {
                EventTrigger trigger = (EventTrigger)d;
                trigger.UnhookEvent();
                trigger.HookEvent();
            }));

        private EventInfo hookedEvent;
        private Delegate hookedHandler;
        private object hookedSource;

        public EventTrigger() { }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        protected override void OnAttached()
        {
            HookEvent();
        }

        protected override void OnDetaching()
        {
            UnhookEvent();
        }

        private void HookEvent()
        {
            // Only the associated element's own events are hooked; the library's SourceObject and
            // SourceName, which listen on another object, are absent here.
            object source = AssociatedObject;
            if (source == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }
            EventInfo eventInfo = source.GetType().GetEvent(EventName);
            if (eventInfo == null)
            {
                throw new ArgumentException($"{source.GetType().Name} has no event {EventName}");
            }
            // (object, EventArgs) binds to any standard event handler type by contravariance.
            MethodInfo method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            hookedHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, method);
            eventInfo.AddEventHandler(source, hookedHandler);
            hookedEvent = eventInfo;
            hookedSource = source;
        }

        private void UnhookEvent()
        {
            if (hookedEvent != null)
            {
                hookedEvent.RemoveEventHandler(hookedSource, hookedHandler);
                hookedEvent = null;
                hookedHandler = null;
                hookedSource = null;
            }
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    public abstract class TriggerAction : Animatable
    {
        internal void CallInvoke(object parameter)
        {
            // Invoke always runs here: there is no IsEnabled property, which in the library makes
            // a disabled action skip Invoke.
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    /// <summary>
    /// Executes Command when its trigger fires. The command gets CommandParameter when one is set,
    /// else the event args when PassEventArgsToCommand is true, else null; it is run only if
    /// CanExecute allows.
    /// </summary>
    public class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));
        public static readonly DependencyProperty PassEventArgsToCommandProperty = DependencyProperty.Register(
            nameof(PassEventArgsToCommand), typeof(bool), typeof(InvokeCommandAction), new PropertyMetadata(false));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool PassEventArgsToCommand
        {
            get { return (bool)GetValue(PassEventArgsToCommandProperty); }
            set { SetValue(PassEventArgsToCommandProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            ICommand command = Command;
            if (command == null)
            {
                return;
            }
            object commandParameter;
            // A CommandParameter set locally, even to null or by a binding that yields null, is
            // passed as it is, so the event args are then never used; the library instead checks
            // whether the value is null and, when it is and PassEventArgsToCommand is true, passes
            // the event args.
            if (ReadLocalValue(CommandParameterProperty) != DependencyProperty.UnsetValue)
            {
                commandParameter = CommandParameter;
            }
            else if (PassEventArgsToCommand)
            {
                commandParameter = parameter;
            }
            else
            {
                commandParameter = null;
            }
            if (command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}

/*
 * Attaching hooks a handler onto the view's event named EventName and keeps this behaviour's
 * BindingContext in step with the view's. Detaching removes that handler and the context
 * subscription. EventName is read only once, on attach, so it must be set before the behaviour is
 * added to a view.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Behaviors
{
    /// <summary>
    /// Runs Command when the view raises the event named EventName. The behaviour takes the view's
    /// BindingContext, so CommandParameter can be bound to the row; while it is unset the event
    /// args are passed instead.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private View view;
        private EventInfo eventInfo;
        private Delegate handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            // GetRuntimeEvent also finds events declared on base types. A name the view's type
            // does not have gives null, and the next line then throws.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            // OnEvent takes object parameters, so CreateDelegate can bind it to the event's own
            // handler type, e.g. EventHandler<ItemTappedEventArgs>. The same delegate instance is
            // stored so OnDetachingFrom can remove exactly it.
            handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            eventInfo.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Keeps Command and CommandParameter bindings resolving against whatever context the
            // view gets later, not just the one present at attach time.
            BindingContext = view.BindingContext;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // Only null falls back to the event args. A bound parameter that is false or 0 is
            // still passed as is.
            var parameter = CommandParameter ?? eventArgs;
            // With no Command, or when CanExecute returns false, the event is ignored.
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }
}

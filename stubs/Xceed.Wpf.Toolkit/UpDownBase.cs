// Stand-in for Xceed.Wpf.Toolkit's up-down controls: a value box with increase/decrease buttons raising Spinned.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Wires the template's increase and decrease buttons to OnSpin, which raises Spinned, then
    /// sets Value to Value plus or minus Increment, null counting as zero; subclasses supply the
    /// arithmetic and an Increment default of 1. Unlike the toolkit, no Minimum or Maximum bounds
    /// the result, there is no text entry, and neither the mouse wheel nor the arrow keys spin.
    /// </summary>
    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    public abstract class UpDownBase<T> : Control where T : struct
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(T?), typeof(UpDownBase<T>),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register(nameof(Increment), typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T)));

        public event EventHandler<SpinEventArgs> Spinned;

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpDownBase<T>)d).RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        protected abstract T Add(T a, T b);

        protected abstract T Subtract(T a, T b);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((ButtonBase)GetTemplateChild("PART_IncreaseButton")).Click += (s, e) => OnSpin(SpinDirection.Increase);
            ((ButtonBase)GetTemplateChild("PART_DecreaseButton")).Click += (s, e) => OnSpin(SpinDirection.Decrease);
        }

        /// <summary>
        /// Raises Spinned, then steps Value by Increment.
        /// </summary>
        private void OnSpin(SpinDirection direction)
        {
            Spinned?.Invoke(this, new SpinEventArgs(direction));
            T current = Value ?? default(T);
            Value = direction == SpinDirection.Increase ? Add(current, Increment) : Subtract(current, Increment);
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
            IncrementProperty.OverrideMetadata(typeof(IntegerUpDown), new PropertyMetadata(1));
        }

        protected override int Add(int a, int b) { return a + b; }

        protected override int Subtract(int a, int b) { return a - b; }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        static DoubleUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
            IncrementProperty.OverrideMetadata(typeof(DoubleUpDown), new PropertyMetadata(1d));
        }

        protected override double Add(double a, double b) { return a + b; }

        protected override double Subtract(double a, double b) { return a - b; }
    }
}

// Stand-in for ClaySharp: the interface view of a Clay object, built with Castle DynamicProxy.
using System;
using System.ComponentModel;
using Castle.DynamicProxy;

namespace ClaySharp
{
    /// <summary>
    /// Implements an interface over a <see cref="Clay"/> object: property getters and setters read
    /// and write its members, and PropertyChanged reports its changes with the view as sender.
    /// </summary>
    internal class ClayInterfaceView : IInterceptor
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        private readonly Clay _clay;
        private object _view;
        private PropertyChangedEventHandler _propertyChanged;

        private ClayInterfaceView(Clay clay)
        {
            _clay = clay;
            _clay.PropertyChanged += (sender, e) => _propertyChanged?.Invoke(_view, e);
        }

        public static object Create(Clay clay, Type interfaceType)
        {
            var additional = typeof(INotifyPropertyChanged).IsAssignableFrom(interfaceType)
                ? Type.EmptyTypes
                : new[] { typeof(INotifyPropertyChanged) };
            var interceptor = new ClayInterfaceView(clay);
            interceptor._view = Generator.CreateInterfaceProxyWithoutTarget(interfaceType, additional, interceptor);
            return interceptor._view;
        }

        public void Intercept(IInvocation invocation)
        {
            var method = invocation.Method;
            var name = method.Name;
            if (method.IsSpecialName && name.StartsWith("get_"))
            {
                var value = _clay.GetMember(name.Substring(4));
                // A member never set reads as the property type's default.
                invocation.ReturnValue = value ?? (method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null);
            }
            else if (method.IsSpecialName && name.StartsWith("set_"))
            {
                _clay.SetMember(name.Substring(4), invocation.Arguments[0]);
            }
            else if (name == "add_PropertyChanged")
            {
                _propertyChanged += (PropertyChangedEventHandler)invocation.Arguments[0];
            }
            else if (name == "remove_PropertyChanged")
            {
                _propertyChanged -= (PropertyChangedEventHandler)invocation.Arguments[0];
            }
            else if (name == nameof(ToString) && invocation.Arguments.Length == 0)
            {
                invocation.ReturnValue = _clay.ToString();
            }
            else
            {
                throw new NotSupportedException($"A Clay object has no method {method.DeclaringType?.Name}.{name}.");
            }
        }
    }
}

// Stand-in for an Eto.Forms platform (the native toolkits are not served): every handler is a bag of the properties Eto sets on it.
using System.Reflection;
using Eto;
using Eto.Forms;

namespace RhinoStandIn
{
    /// <summary>Registers a property-bag handler for every handler interface of Eto.Forms.</summary>
    public class EtoPlatform : Platform
    {
        public EtoPlatform()
        {
            var handlerTypes = typeof(Platform).Assembly.GetTypes()
                .Where(t => t.IsInterface && t.IsNested && typeof(Widget.IHandler).IsAssignableFrom(t));
            foreach (var type in handlerTypes)
            {
                var handlerType = type;
                Add(handlerType, () => DispatchProxy.Create(handlerType, typeof(PropertyBagHandler)));
            }
        }

        public override string ID => "StandIn";

        /// <summary>Makes this the Eto platform of the process, once.</summary>
        public static void Initialize()
        {
            if (Platform.Instance == null)
                Platform.Initialize(new EtoPlatform());
        }

        /// <summary>The control tree as text: one line per control, labels and texts shown, children indented.</summary>
        public static IEnumerable<string> Describe(Control control, string indent = "")
        {
            string name = control.GetType().Name;
            if (control is TextArea area)
            {
                yield return $"{indent}{name}:";
                foreach (string line in (area.Text ?? string.Empty).Replace("\r", "").TrimEnd('\n').Split('\n'))
                    yield return $"{indent}  {line}";
            }
            else if (control is Button button)
                yield return $"{indent}{name} [{button.Text}]";
            else if (control is TextControl text)
                yield return $"{indent}{name}: {text.Text}";
            else
                yield return $"{indent}{name}";
            if (control is Container container)
            {
                foreach (var child in container.Controls)
                {
                    foreach (string line in Describe(child, indent + "  "))
                        yield return line;
                }
            }
        }
    }

    /// <summary>A handler keeping what is set on it; anything never set reads as empty.</summary>
    public class PropertyBagHandler : DispatchProxy
    {
        readonly Dictionary<string, object> values_ = new Dictionary<string, object>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            string name = targetMethod.Name;
            if (name.StartsWith("get_") && args.Length == 0)
                return values_.TryGetValue(name.Substring(4), out object value) ? value : Empty(targetMethod.ReturnType);
            if (name.StartsWith("set_") && args.Length == 1)
            {
                values_[name.Substring(4)] = args[0];
                return null;
            }
            return Empty(targetMethod.ReturnType);
        }

        static object Empty(Type type)
        {
            if (type == typeof(void))
                return null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return Array.CreateInstance(type.GetGenericArguments()[0], 0);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}

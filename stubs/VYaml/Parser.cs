// Stand-in for VYaml.Parser (VYaml): how VYaml's annotations map onto YamlDotNet's reading and writing of objects.
using System.Reflection;
using VYaml.Annotations;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.EventEmitters;
using YamlDotNet.Serialization.ObjectFactories;
using YamlIgnoreAttribute = VYaml.Annotations.YamlIgnoreAttribute;
using YamlMemberAttribute = VYaml.Annotations.YamlMemberAttribute;

namespace VYaml.Parser;

/// <summary>
/// Names a type's members by its [YamlObject] naming convention (types without one use the options'
/// convention), renames [YamlMember] members and leaves out [YamlIgnore] members.
/// </summary>
internal sealed class MemberInspector : ITypeInspector
{
    private readonly ITypeInspector inner;
    private readonly NamingConvention defaultConvention;

    public MemberInspector(ITypeInspector inner, NamingConvention defaultConvention)
    {
        this.inner = inner;
        this.defaultConvention = defaultConvention;
    }

    public IEnumerable<IPropertyDescriptor> GetProperties(Type type, object container)
    {
        var convention = type.GetCustomAttribute<YamlObjectAttribute>()?.NamingConvention ?? defaultConvention;
        foreach (var property in inner.GetProperties(type, container))
        {
            if (property.GetCustomAttribute<YamlIgnoreAttribute>() != null)
            {
                continue;
            }
            var name = property.GetCustomAttribute<YamlMemberAttribute>()?.Name ?? KeyOf(property.Name, convention);
            yield return new PropertyDescriptor(property) { Name = name };
        }
    }

    /// <summary>
    /// caseInsensitivePropertyMatching is ignored in this stub, so a key must equal the converted
    /// member name exactly.
    /// </summary>
    public IPropertyDescriptor GetProperty(Type type, object container, string name, bool ignoreUnmatched, bool caseInsensitivePropertyMatching)
    {
        var property = GetProperties(type, container).FirstOrDefault(p => p.Name == name);
        if (property == null && !ignoreUnmatched)
        {
            throw new YamlException($"Property '{name}' not found on type '{type.FullName}'.");
        }
        return property;
    }

    public string GetEnumName(Type enumType, string name) => inner.GetEnumName(enumType, name);

    public string GetEnumValue(object enumValue) => inner.GetEnumValue(enumValue);

    public bool HasParseMethod(Type type) => inner.HasParseMethod(type);

    public object Parse(string value, Type type) => inner.Parse(value, type);

    private static string KeyOf(string name, NamingConvention convention)
    {
        if (convention == NamingConvention.Original || name.Length == 0)
        {
            return name;
        }
        return char.ToLowerInvariant(name[0]) + name.Substring(1);
    }
}

/// <summary>Creates objects through their [YamlConstructor] constructor when they have one.</summary>
internal sealed class ConstructorFactory : DefaultObjectFactory
{
    public override object Create(Type type)
    {
        // Only a [YamlConstructor] constructor without parameters is used here, and any other type
        // falls back to the default factory; VYaml also accepts a [YamlConstructor] constructor
        // with parameters and fills them from the YAML members of the same names.
        var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .FirstOrDefault(c => c.GetCustomAttribute<YamlConstructorAttribute>() != null && c.GetParameters().Length == 0);
        return constructor != null ? constructor.Invoke(null) : base.Create(type);
    }
}

/// <summary>A char is written as its character code, as VYaml does, and read back from it.</summary>
internal sealed class CharAsNumber : IYamlTypeConverter
{
    public bool Accepts(Type type) => type == typeof(char);

    public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
    {
        var text = parser.Consume<Scalar>().Value;
        return int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var code)
            ? (char)code
            : char.Parse(text);
    }

    public void WriteYaml(IEmitter emitter, object value, Type type, ObjectSerializer serializer)
    {
        var code = ((int)(char)value!).ToString(System.Globalization.CultureInfo.InvariantCulture);
        emitter.Emit(new Scalar(code));
    }
}

/// <summary>A null is written as <c>null</c>, as VYaml does, rather than as an empty value.</summary>
internal sealed class NullAsWord : ChainedEventEmitter
{
    public NullAsWord(IEventEmitter next) : base(next)
    {
    }

    public override void Emit(ScalarEventInfo eventInfo, IEmitter emitter)
    {
        if (eventInfo.Source.Value == null)
        {
            eventInfo.RenderedValue = "null";
            eventInfo.IsPlainImplicit = true;
        }
        base.Emit(eventInfo, emitter);
    }
}

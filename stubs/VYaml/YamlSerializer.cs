// Stand-in for VYaml.Serialization (VYaml): YamlSerializer and its options, serializing with YamlDotNet.
using System.Text;
using VYaml.Annotations;
using VYaml.Parser;
using YamlDotNet.Serialization;

namespace VYaml.Serialization;

/// <summary>Serializer settings; <see cref="Standard"/> names members of unannotated types in lower camel case.</summary>
public sealed class YamlSerializerOptions
{
    public static YamlSerializerOptions Standard { get; } = new YamlSerializerOptions(NamingConvention.LowerCamelCase);

    internal ISerializer Serializer { get; }
    internal IDeserializer Deserializer { get; }

    private YamlSerializerOptions(NamingConvention namingConvention)
    {
        // Works by YamlDotNet reflection, so classes without YamlObject serialize too; VYaml uses
        // formatters its source generator makes for YamlObject classes.
        Serializer = new SerializerBuilder()
            .WithTypeInspector(inner => new MemberInspector(inner, namingConvention))
            .WithTypeConverter(new CharAsNumber())
            .WithEventEmitter(next => new NullAsWord(next), where => where.OnBottom())
            .DisableAliases()
            .Build();
        Deserializer = new DeserializerBuilder()
            .WithTypeInspector(inner => new MemberInspector(inner, namingConvention))
            .WithObjectFactory(new ConstructorFactory())
            .WithTypeConverter(new CharAsNumber())
            .IgnoreUnmatchedProperties()
            .Build();
    }
}

public static class YamlSerializer
{
    public static string SerializeToString<T>(T value, YamlSerializerOptions options = null)
    {
        return (options ?? YamlSerializerOptions.Standard).Serializer.Serialize(value, typeof(T));
    }

    public static T Deserialize<T>(ReadOnlyMemory<byte> memory, YamlSerializerOptions options = null)
    {
        var text = Encoding.UTF8.GetString(memory.Span);
        return (options ?? YamlSerializerOptions.Standard).Deserializer.Deserialize<T>(text);
    }
}

// Stand-in for VYaml.Annotations (VYaml): the attributes and naming conventions the ZALVAREN plug-in puts on its YAML classes.
namespace VYaml.Annotations;

/// <summary>How member names are written as YAML keys.</summary>
public enum NamingConvention
{
    /// <summary>First letter lower case: <c>CatchExceptions</c> is written <c>catchExceptions</c>.</summary>
    LowerCamelCase,

    /// <summary>The member name exactly as declared.</summary>
    Original,
}

/// <summary>Marks a class as a YAML object; its members are named by <see cref="NamingConvention"/>.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class YamlObjectAttribute : Attribute
{
    public NamingConvention NamingConvention { get; }

    public YamlObjectAttribute(NamingConvention namingConvention = NamingConvention.LowerCamelCase)
    {
        NamingConvention = namingConvention;
    }
}

/// <summary>Writes the member under the given key instead of its converted name.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class YamlMemberAttribute : Attribute
{
    public string Name { get; }

    public YamlMemberAttribute(string name = null)
    {
        Name = name;
    }
}

/// <summary>The member is neither written nor read.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class YamlIgnoreAttribute : Attribute
{
}

/// <summary>The constructor that deserialization creates the object with.</summary>
[AttributeUsage(AttributeTargets.Constructor)]
public sealed class YamlConstructorAttribute : Attribute
{
}

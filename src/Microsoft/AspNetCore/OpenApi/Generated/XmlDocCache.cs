// The XML documentation that ActionOperationTransformer and SchemaDocumentationTransformer look up:
// read once from the file that the build writes next to the assembly, keyed by documentation id.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

/// <summary>
/// A text property stays null when its element is absent, while Examples, Parameters and Responses
/// start empty and are never null.
/// </summary>
internal sealed class XmlComment
{
    public string Summary { get; set; }
    public string Description { get; set; }
    public string Remarks { get; set; }
    public string Returns { get; set; }
    public string Value { get; set; }
    public List<string> Examples { get; } = new();
    public List<XmlParameterComment> Parameters { get; } = new();
    public List<XmlResponseComment> Responses { get; } = new();
}

/// <summary>
/// Deprecated is true only for the exact attribute text "true", so "True" or a missing attribute
/// gives false.
/// </summary>
internal sealed record XmlParameterComment(string Name, string Description, string Example, bool Deprecated);

internal sealed record XmlResponseComment(string Code, string Description);

internal static class XmlDocCache
{
    /// <summary>
    /// The static initializer fills this on first use, so the file is read once per process. A
    /// malformed file makes that initializer throw, and every later use throws
    /// TypeInitializationException.
    /// </summary>
    public static readonly Dictionary<string, XmlComment> Cache = Load();

    private static Dictionary<string, XmlComment> Load()
    {
        var cache = new Dictionary<string, XmlComment>();
        // The documentation file is the assembly path with its extension swapped, e.g. bin/App.dll
        // gives bin/App.xml.
        var path = Path.ChangeExtension(typeof(XmlDocCache).Assembly.Location, ".xml");
        if (!File.Exists(path))
        {
            return cache;
        }

        foreach (var member in XDocument.Load(path).Descendants("member"))
        {
            var comment = new XmlComment
            {
                Summary = Text(member.Element("summary")),
                Remarks = Text(member.Element("remarks")),
                Returns = Text(member.Element("returns")),
                Value = Text(member.Element("value"))
            };
            comment.Examples.AddRange(member.Elements("example").Select(Text));
            comment.Parameters.AddRange(member.Elements("param").Select(a => new XmlParameterComment(
                (string)a.Attribute("name"), Text(a), (string)a.Attribute("example"), (string)a.Attribute("deprecated") == "true")));
            comment.Responses.AddRange(member.Elements("response").Select(a => new XmlResponseComment((string)a.Attribute("code"), Text(a))));
            // Keys are normalized so that ids from CreateDocumentationId, which never carry '~',
            // also find conversion operators. A repeated id keeps the last member read.
            cache[XmlDocIdentifiers.NormalizeDocId((string)member.Attribute("name"))] = comment;
        }

        return cache;
    }

    /// <summary>
    /// The element's text with its line breaks and indentation folded into single spaces.
    /// </summary>
    private static string Text(XElement element)
    {
        // A null separator splits on any whitespace and RemoveEmptyEntries drops the gaps, so a
        // newline, spaces, "Gets the", a newline and "id." become "Gets the id.". Text that is
        // only whitespace gives an empty string, not null.
        return element == null ? null : string.Join(" ", element.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
    }
}

/// <summary>
/// Documentation ids as the compiler writes them: nested types joined by '.', generic definitions
/// with `n, and generic arguments of parameter types in braces.
/// </summary>
internal static class XmlDocIdentifiers
{
    public static string CreateDocumentationId(Type type)
    {
        return "T:" + TypeName(type, false);
    }

    public static string CreateDocumentationId(PropertyInfo property)
    {
        return CreateDocumentationId(property.DeclaringType, property.Name);
    }

    public static string CreateDocumentationId(Type type, string propertyName)
    {
        return "P:" + TypeName(type, false) + "." + propertyName;
    }

    public static string CreateDocumentationId(MethodInfo method)
    {
        var id = "M:" + TypeName(method.DeclaringType, false) + "." + method.Name;
        if (method.IsGenericMethod)
        {
            // Generic methods add two backticks and their type-parameter count, e.g. Find<T>(T) in
            // Ns.C gives M:Ns.C.Find``1(``0).
            id += "``" + method.GetGenericArguments().Length;
        }

        var parameters = method.GetParameters();
        // A method without parameters gets no parentheses at all.
        return parameters.Length == 0 ? id : id + "(" + string.Join(",", parameters.Select(a => TypeName(a.ParameterType, true))) + ")";
    }

    /// <summary>
    /// Drops the return type that the compiler appends to conversion operators after '~'.
    /// </summary>
    public static string NormalizeDocId(string id)
    {
        var returnType = id.IndexOf('~');
        // E.g. M:Ns.C.op_Explicit(Ns.C)~System.Int32 becomes M:Ns.C.op_Explicit(Ns.C).
        return returnType < 0 ? id : id[..returnType];
    }

    private static string TypeName(Type type, bool asParameter)
    {
        if (type.IsGenericParameter)
        {
            // A type's parameter becomes `n and a method's becomes ``n, where n is its position.
            return (type.DeclaringMethod == null ? "`" : "``") + type.GenericParameterPosition;
        }

        if (type.IsByRef)
        {
            // ref and out parameter types end in @, e.g. ref int gives System.Int32@.
            return TypeName(type.GetElementType(), asParameter) + "@";
        }

        if (type.IsArray)
        {
            return TypeName(type.GetElementType(), asParameter) + "[]";
        }

        var name = type.Name;
        var arity = name.IndexOf('`');
        // Generic arguments are spelled out only in parameter lists, e.g. List<int> gives
        // System.Collections.Generic.List{System.Int32}. As a declaring type, the name keeps its
        // arity, as in List`1.
        if (asParameter && arity >= 0 && type.IsConstructedGenericType)
        {
            name = name[..arity] + "{" + string.Join(",", type.GetGenericArguments().Select(a => TypeName(a, true))) + "}";
        }

        // Nested types join their owner with '.', e.g. Ns.Outer+Inner gives Ns.Outer.Inner. A type
        // without a namespace is just its name.
        var owner = type.IsNested ? TypeName(type.DeclaringType, asParameter) : type.Namespace;
        return owner == null ? name : owner + "." + name;
    }
}

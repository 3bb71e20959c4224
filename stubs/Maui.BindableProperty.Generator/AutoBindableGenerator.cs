// Stand-in for the Maui.BindableProperty.Generator package (not served here): the [AutoBindable] attribute and a
// source generator that writes XProperty and X for each marked field.
//
// For a field `[AutoBindable] T _x;` in `partial class C` it writes, in another part of C:
//   public static readonly BindableProperty XProperty = BindableProperty.Create("X", typeof(T), typeof(C), ...);
//   public T X { get => (T)GetValue(XProperty); set => SetValue(XProperty, value); }
// It works from the field's syntax and symbols only and never needs to see C's base class (which may come
// from XAML), so GetValue/SetValue are simply expected to be inherited from BindableObject.
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Maui.BindableProperty.Generator
{
    [Generator(LanguageNames.CSharp)]
    public sealed class AutoBindableGenerator : IIncrementalGenerator
    {
        private const string Maui = "global::Microsoft.Maui.Controls.";

        // `global::` names with `?` on nullable reference types, for declarations and casts.
        private static readonly SymbolDisplayFormat TypeFormat = SymbolDisplayFormat.FullyQualifiedFormat
            .AddMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.IncludeNullableReferenceTypeModifier);

        // The same without `?` on reference types: typeof() does not accept it.
        private static readonly SymbolDisplayFormat TypeOfFormat = SymbolDisplayFormat.FullyQualifiedFormat;

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            context.RegisterPostInitializationOutput(static c =>
                c.AddSource("AutoBindableAttribute.g.cs", AutoBindableAttributeSource.Text));

            var fields = context.SyntaxProvider
                .ForAttributeWithMetadataName(
                    AutoBindableAttributeSource.MetadataName,
                    static (node, _) => node is VariableDeclaratorSyntax { Parent: VariableDeclarationSyntax { Parent: FieldDeclarationSyntax } },
                    static (ctx, ct) => Describe(ctx, ct))
                .Where(static f => f is not null)
                .Collect();

            context.RegisterSourceOutput(fields, static (spc, all) => Emit(spc, all));
        }

        /// <summary>Everything needed to write one field's members, as plain strings so the pipeline can cache it.</summary>
        private sealed record FieldModel(
            string GroupKey,    // the class and the file the field is in: one generated file per pair
            string HintName,
            string Usings,      // the source file's own using directives, so DefaultValue text resolves as it does there
            string Namespace,
            string NamespaceUsings,
            string TypeOpenings, // "partial class Outer\n partial class C<T>" (outermost first), one per line
            string Members);

        private static FieldModel? Describe(GeneratorAttributeSyntaxContext ctx, CancellationToken ct)
        {
            if (ctx.TargetSymbol is not IFieldSymbol field || field.ContainingType is not INamedTypeSymbol type)
                return null;
            var attribute = ctx.Attributes.FirstOrDefault();
            if (attribute is null)
                return null;

            string name = PropertyName(field.Name);
            if (name.Length == 0)
                return null;

            string t = field.Type.ToDisplayString(TypeFormat);
            string typeOfT = field.Type.WithNullableAnnotation(NullableAnnotation.NotAnnotated).ToDisplayString(TypeOfFormat);
            string c = type.ToDisplayString(TypeOfFormat);

            string defaultValue = $"default({t})";
            string bindingMode = "OneWay";
            string? onChanged = null;
            foreach (var arg in attribute.NamedArguments)
            {
                var value = arg.Value;
                switch (arg.Key)
                {
                    case "DefaultValue" when value.Value is string text && text.Trim() is { Length: > 0 } source && source != "null":
                        defaultValue = $"({t})({source})";
                        break;
                    case "DefaultBindingMode" when value.Value is string mode && mode.Trim().Length > 0:
                        bindingMode = mode.Trim().Split('.').Last();
                        break;
                    case "BindingMode" when value.Value is not null:
                        bindingMode = EnumMemberName(value) ?? $"({Maui}BindingMode){value.Value}";
                        break;
                    case "OnChanged" when value.Value is string method && method.Length > 0:
                        onChanged = ChangedCallback(ctx.SemanticModel.Compilation, type, field.Type, method.Trim(), c, t);
                        break;
                }
            }
            if (!bindingMode.StartsWith("("))
                bindingMode = Maui + "BindingMode." + bindingMode;

            ct.ThrowIfCancellationRequested();

            var members = new StringBuilder()
                .Append("public static readonly ").Append(Maui).Append("BindableProperty ").Append(name).Append("Property = ")
                .Append(Maui).Append("BindableProperty.Create(\n")
                .Append("    \"").Append(name).Append("\", typeof(").Append(typeOfT).Append("), typeof(").Append(c).Append("),\n")
                .Append("    ").Append(defaultValue).Append(",\n")
                .Append("    ").Append(bindingMode)
                .Append(onChanged is null ? "" : ",\n    propertyChanged: " + onChanged).Append(");\n\n")
                .Append("public ").Append(t).Append(' ').Append(name).Append("\n{\n")
                .Append("    get => (").Append(t).Append(")GetValue(").Append(name).Append("Property);\n")
                .Append("    set => SetValue(").Append(name).Append("Property, value);\n")
                .Append("}\n")
                .ToString();

            var tree = ctx.TargetNode.SyntaxTree;
            var root = (CompilationUnitSyntax)tree.GetRoot(ct);
            var namespaceUsings = ctx.TargetNode.Ancestors().OfType<BaseNamespaceDeclarationSyntax>().Reverse()
                .SelectMany(n => n.Usings);
            string ns = type.ContainingNamespace is { IsGlobalNamespace: false } n ? n.ToDisplayString() : "";

            var openings = new List<string>();
            for (var outer = type; outer is not null; outer = outer.ContainingType)
                openings.Insert(0, "partial " + Kind(outer) + " " + outer.Name +
                    (outer.TypeParameters.Length == 0 ? "" : "<" + string.Join(", ", outer.TypeParameters.Select(p => p.Name)) + ">"));

            string typeKey = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
            string fileName = System.IO.Path.GetFileNameWithoutExtension(tree.FilePath ?? "");
            string hint = new string((typeKey.Replace("global::", "") + "." + fileName)
                .Select(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == '_' ? ch : '_').ToArray());

            return new FieldModel(
                typeKey + "|" + tree.FilePath,
                hint,
                UsingsText(root.Usings, ""),
                ns,
                UsingsText(namespaceUsings, "    "),
                string.Join("\n", openings),
                members);
        }

        private static void Emit(SourceProductionContext spc, ImmutableArray<FieldModel?> all)
        {
            var usedHints = new HashSet<string>();
            foreach (var group in all.Where(f => f is not null).GroupBy(f => f!.GroupKey))
            {
                var first = group.First()!;
                string hint = first.HintName;
                for (int i = 2; !usedHints.Add(hint); i++)
                    hint = first.HintName + "_" + i;

                var sb = new StringBuilder()
                    .Append("// <auto-generated/>\n")
                    .Append("// Written by the stand-in Maui.BindableProperty.Generator for the [AutoBindable] fields of this class.\n")
                    .Append("#nullable enable\n")
                    .Append(first.Usings).Append('\n');
                string indent = "";
                if (first.Namespace.Length > 0)
                {
                    sb.Append("namespace ").Append(first.Namespace).Append("\n{\n").Append(first.NamespaceUsings)
                        .Append(first.NamespaceUsings.Length > 0 ? "\n" : "");
                    indent = "    ";
                }
                var openings = first.TypeOpenings.Split('\n');
                foreach (var opening in openings)
                {
                    sb.Append(indent).Append(opening).Append('\n').Append(indent).Append("{\n");
                    indent += "    ";
                }
                sb.Append(string.Join("\n", group.Select(f => Indent(f!.Members, indent))));
                foreach (var _ in openings)
                {
                    indent = indent.Substring(4);
                    sb.Append(indent).Append("}\n");
                }
                if (first.Namespace.Length > 0)
                    sb.Append("}\n");
                spc.AddSource(hint + ".g.cs", sb.ToString());
            }
        }

        /// <summary>`_firstName` / `firstName` -> `FirstName`.</summary>
        private static string PropertyName(string fieldName)
        {
            string s = fieldName.TrimStart('_');
            return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// A lambda calling the named method of the class (or of a visible base) with the new value, the old and new
        /// values, or nothing, whichever overload fits first. Null when there is no such method: no call is made.
        /// </summary>
        private static string? ChangedCallback(Compilation compilation, INamedTypeSymbol type, ITypeSymbol fieldType,
            string methodName, string c, string t)
        {
            var methods = new List<IMethodSymbol>();
            for (var current = type; current is not null; current = current.BaseType)
                methods.AddRange(current.GetMembers(methodName).OfType<IMethodSymbol>()
                    .Where(m => m.MethodKind == MethodKind.Ordinary && !m.IsGenericMethod &&
                                (SymbolEqualityComparer.Default.Equals(current, type) || m.DeclaredAccessibility != Accessibility.Private)));

            bool Accepts(IParameterSymbol p) => p.RefKind == RefKind.None &&
                (SymbolEqualityComparer.Default.Equals(p.Type, fieldType) || compilation.HasImplicitConversion(fieldType, p.Type));

            foreach (int count in new[] { 2, 1, 0 })
            {
                var m = methods.FirstOrDefault(x => x.Parameters.Length == count && x.Parameters.All(Accepts));
                if (m is null)
                    continue;
                string target = m.IsStatic ? c : $"(({c})bindable)";
                // Cast to the parameter's own type when it is the field's type (nullability aside), so that a
                // `Color?` field handed to a `Color` parameter reads as the method expects; otherwise to the field's.
                string Cast(IParameterSymbol p) => SymbolEqualityComparer.Default.Equals(p.Type, fieldType)
                    ? p.Type.ToDisplayString(TypeFormat) : t;
                string args = count switch
                {
                    2 => $"({Cast(m.Parameters[0])})oldValue, ({Cast(m.Parameters[1])})newValue",
                    1 => $"({Cast(m.Parameters[0])})newValue",
                    _ => "",
                };
                return $"static (bindable, oldValue, newValue) => {target}.{m.Name}({args})";
            }
            return null;
        }

        private static string? EnumMemberName(TypedConstant value) =>
            value.Type?.GetMembers().OfType<IFieldSymbol>()
                .FirstOrDefault(f => f.HasConstantValue && Equals(f.ConstantValue, value.Value))?.Name;

        private static string Kind(INamedTypeSymbol type) =>
            type.IsRecord ? (type.TypeKind == TypeKind.Struct ? "record struct" : "record")
            : type.TypeKind == TypeKind.Struct ? "struct"
            : type.TypeKind == TypeKind.Interface ? "interface"
            : "class";

        private static string UsingsText(IEnumerable<UsingDirectiveSyntax> usings, string indent) =>
            string.Concat(usings.Where(u => u.GlobalKeyword.IsKind(SyntaxKind.None))
                .Select(u => indent + u.WithoutTrivia().ToString() + "\n"));

        private static string Indent(string text, string indent) =>
            string.Concat(text.TrimEnd('\n').Split('\n').Select(l => (l.Length == 0 ? "" : indent + l) + "\n"));
    }
}

namespace System.Runtime.CompilerServices
{
    // netstandard2.0 lacks this marker type, which the compiler needs for records.
    internal static class IsExternalInit { }
}

// Stand-in for Script#'s compiler: compiles stubs/ScriptSharp, lib/ and src/ with Roslyn and writes the
// JavaScript that Script# wrote for this code (one file). A construct that lib/ and src/ do not use stops it.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;

class Unsupported : Exception {
    public Unsupported(SyntaxNode node, string what)
        : base(node.GetLocation().GetLineSpan().Path + ":" + (node.GetLocation().GetLineSpan().StartLinePosition.Line + 1) +
               ": not supported by ssc: " + what + " `" + node.ToString().Split('\n')[0].Trim() + "`") { }
}

class Program {
    static readonly JsonSerializerOptions StringOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    SemanticModel _model;
    string _indent = "";
    readonly StringBuilder _classes = new StringBuilder();
    readonly StringBuilder _statics = new StringBuilder();
    readonly SortedSet<string> _namespaces = new SortedSet<string>();

    static int Main(string[] args) {
        var files = new[] { "stubs/ScriptSharp", "lib", "src" }
            .SelectMany(dir => Directory.GetFiles(dir, "*.cs").OrderBy(f => f, StringComparer.Ordinal));
        var options = new CSharpParseOptions(LanguageVersion.CSharp12);
        var trees = files.Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), options, f)).ToList();
        var compilation = CSharpCompilation.Create("gladhearts", trees,
            new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var errors = compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
        errors.ForEach(e => Console.Error.WriteLine(e));
        if (errors.Count > 0) return 1;
        var program = new Program();
        try {
            foreach (var tree in trees) {
                program._model = compilation.GetSemanticModel(tree);
                foreach (var type in tree.GetRoot().DescendantNodes().OfType<BaseTypeDeclarationSyntax>()) program.Type(type);
            }
        }
        catch (Unsupported e) {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        // The output is plain JavaScript with each namespace as an empty object and no runtime
        // script, unlike Script#, whose output relied on its own runtime library for type
        // registration and helpers.
        string js = "// Written by stubs/ssc from lib/ and src/.\n" +
                    string.Concat(program._namespaces.Select(ns => "var " + ns + " = {};\n")) +
                    program._classes + program._statics;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(args[0])));
        File.WriteAllText(args[0], js);
        Console.WriteLine("wrote " + args[0]);
        return 0;
    }

    static string Attr(ISymbol symbol, string name) {
        var attr = symbol.GetAttributes().FirstOrDefault(a => a.AttributeClass.Name == name);
        return attr == null ? null : attr.ConstructorArguments.Length > 0 ? (string)attr.ConstructorArguments[0].Value : "";
    }

    static bool Imported(ITypeSymbol type) => Attr(type, "ImportedAttribute") != null;

    static bool InSource(ISymbol symbol) => symbol.Locations.Any(l => l.IsInSource);

    static string TypeRef(ITypeSymbol type) =>
        Imported(type) ? Attr(type, "ScriptNameAttribute") ?? type.Name : type.ContainingNamespace.ToDisplayString() + "." + type.Name;

    static string Name(ISymbol member) {
        string name = Attr(member, "ScriptNameAttribute");
        if (name != null) return name;
        return Imported(member.ContainingType) ? char.ToLowerInvariant(member.Name[0]) + member.Name.Substring(1) : member.Name;
    }

    static string StaticRef(ISymbol member) => Attr(member, "ScriptAliasAttribute") is string alias
        ? (alias.Contains(' ') ? "(" + alias + ")" : alias)
        : TypeRef(member.ContainingType) + "." + Name(member);

    static string Literal(object value) => value switch {
        null => "null",
        bool b => b ? "true" : "false",
        string text => JsonSerializer.Serialize(text, StringOptions),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)
    };

    static string Default(ITypeSymbol type) =>
        type.SpecialType == SpecialType.System_Boolean ? "false" : type.IsValueType ? "0" : "null";

    // Types: one JavaScript class each; static initialisers and the static constructor run after all classes
    void Type(BaseTypeDeclarationSyntax decl) {
        var type = (INamedTypeSymbol)_model.GetDeclaredSymbol(decl);
        if (Imported(type)) return;
        // Only top-level classes are accepted; Script# also translated enums and interfaces.
        if (decl is not ClassDeclarationSyntax cls || type.ContainingType != null) throw new Unsupported(decl, "this kind of type");
        string ns = type.ContainingNamespace.ToDisplayString();
        if (ns.Contains('.')) throw new Unsupported(decl, "a nested namespace");
        _namespaces.Add(ns);
        string name = TypeRef(type);
        bool derived = type.BaseType.SpecialType != SpecialType.System_Object;
        var fields = new StringBuilder();
        var members = new StringBuilder();
        var names = new HashSet<string>();
        string ctor = null, ctorBody = "", staticCtor = "";
        foreach (var member in cls.Members) {
            switch (member) {
                case FieldDeclarationSyntax field:
                    foreach (var v in field.Declaration.Variables) {
                        var symbol = (IFieldSymbol)_model.GetDeclaredSymbol(v);
                        if (symbol.IsConst) continue;
                        string value = v.Initializer == null ? Default(symbol.Type)
                            : E(((IFieldInitializerOperation)_model.GetOperation(v.Initializer)).Value);
                        if (symbol.IsStatic) _statics.Append(name + "." + symbol.Name + " = " + value + ";\n");
                        else fields.Append("        this." + symbol.Name + " = " + value + ";\n");
                    }
                    break;
                case ConstructorDeclarationSyntax c when c.Modifiers.Any(SyntaxKind.StaticKeyword):
                    staticCtor = Block(((IConstructorBodyOperation)_model.GetOperation(c)).BlockBody, "") + "\n";
                    break;
                case ConstructorDeclarationSyntax c:
                    if (ctor != null || c.Initializer != null) throw new Unsupported(c, "a second constructor or a constructor initialiser");
                    ctor = Params(_model.GetDeclaredSymbol(c));
                    ctorBody = Block(((IConstructorBodyOperation)_model.GetOperation(c)).BlockBody, "    ").Substring(2);
                    break;
                case MethodDeclarationSyntax m:
                    var method = _model.GetDeclaredSymbol(m);
                    if (method.IsExtern || method.IsAbstract) continue;
                    if (!names.Add(method.Name)) throw new Unsupported(m, "an overload without [AlternateSignature]");
                    members.Append("    " + (method.IsStatic ? "static " : "") + method.Name + "(" + Params(method) + ") " +
                                   Block(((IMethodBodyOperation)_model.GetOperation(m)).BlockBody, "    ") + "\n");
                    break;
                case PropertyDeclarationSyntax p when p.AccessorList != null && p.AccessorList.Accessors.All(a => a.Body != null):
                    var property = _model.GetDeclaredSymbol(p);
                    foreach (var a in p.AccessorList.Accessors)
                        members.Append("    " + (property.IsStatic ? "static " : "") + (a.Keyword.Text == "get" ? "get " : "set ") +
                                       property.Name + (a.Keyword.Text == "get" ? "() " : "(value) ") +
                                       Block((IBlockOperation)_model.GetOperation(a.Body), "    ") + "\n");
                    break;
                default:
                    throw new Unsupported(member, "this kind of member");
            }
        }
        if (ctor == null && fields.Length > 0) ctor = "";
        // Emits ES2015 class syntax, whereas Script# wrote constructor functions with members on
        // their prototypes.
        _classes.Append(name + " = class " + type.Name + (derived ? " extends " + TypeRef(type.BaseType) : "") + " {\n");
        if (ctor != null)
            _classes.Append("    constructor(" + ctor + ") {\n" + (derived ? "        super();\n" : "") + fields + (ctorBody == "" ? "    }" : ctorBody) + "\n");
        _classes.Append(members + "};\n");
        _statics.Append(staticCtor);
    }

    static string Params(IMethodSymbol method) =>
        string.Join(", ", method.Parameters.Select(p => (p.IsParams ? "..." : "") + p.Name));

    // Statements
    string Block(IOperation op, string indent) {
        if (op is not IBlockOperation block) return "{\n" + S(op, indent + "    ") + indent + "}";
        return "{\n" + string.Concat(block.Operations.Select(s => S(s, indent + "    "))) + indent + "}";
    }

    string S(IOperation op, string indent) {
        _indent = indent;
        switch (op) {
            case IBlockOperation:
                return indent + Block(op, indent) + "\n";
            case IExpressionStatementOperation e:
                return indent + E(e.Operation) + ";\n";
            case IVariableDeclarationGroupOperation g:
                return string.Concat(g.Declarations.SelectMany(d => d.Declarators).Select(v => indent + "let " + v.Symbol.Name +
                    (v.GetVariableInitializer() is { } init ? " = " + E(init.Value) : "") + ";\n"));
            case IConditionalOperation c:
                return indent + "if (" + E(c.Condition) + ") " + Block(c.WhenTrue, indent) +
                       (c.WhenFalse == null ? "" : " else " + Block(c.WhenFalse, indent)) + "\n";
            case IReturnOperation r:
                if (r.IsImplicit && r.ReturnedValue == null) return "";
                return indent + "return" + (r.ReturnedValue == null ? "" : " " + E(r.ReturnedValue)) + ";\n";
            case IBranchOperation b when b.BranchKind == BranchKind.Continue:
                return indent + "continue;\n";
            case IForEachLoopOperation f:
                var collection = f.Collection is IConversionOperation conv ? conv.Operand : f.Collection;
                string items = collection.Type.Name == "Dictionary"
                    ? "Object.entries(" + E(collection) + ").map(e => ({Key: e[0], Value: e[1]}))"
                    : E(collection);
                return indent + "for (const " + ((IVariableDeclaratorOperation)f.LoopControlVariable).Symbol.Name + " of " + items + ") " +
                       Block(f.Body, indent) + "\n";
            case ITryOperation t when t.Catches.Length == 1 && t.Finally == null:
                return indent + "try " + Block(t.Body, indent) + " catch " + Block(t.Catches[0].Handler, indent) + "\n";
        }
        // Only blocks, expression statements, local declarations, if, return, continue, foreach
        // and try with one catch are handled above; Script# also translated for, while, switch,
        // break and throw.
        throw new Unsupported(op.Syntax, "this statement");
    }

    // Expressions
    string E(IOperation op) {
        if (op.ConstantValue.HasValue) return Literal(op.ConstantValue.Value);
        switch (op) {
            case IConversionOperation c: return E(c.Operand);
            case IDelegateCreationOperation d: return E(d.Target);
            case ILocalReferenceOperation l: return l.Local.Name;
            case IParameterReferenceOperation p: return p.Parameter.Name;
            case IInstanceReferenceOperation: return "this";
            case IFieldReferenceOperation f when InSource(f.Field):
                return f.Field.IsStatic ? StaticRef(f.Field) : E(f.Instance) + "." + Name(f.Field);
            case IPropertyReferenceOperation p: return Property(p);
            case IMethodReferenceOperation m when InSource(m.Method):
                if (m.Method.IsStatic) return StaticRef(m.Method);
                string target = E(m.Instance);
                return target + "." + Name(m.Method) + ".bind(" + target + ")";
            case IAnonymousFunctionOperation a:
                bool noList = a.Syntax is AnonymousMethodExpressionSyntax am && am.ParameterList == null;
                string indent = _indent, body = Block(a.Body, indent);
                _indent = indent;
                return "(" + (noList ? "" : Params(a.Symbol)) + ") => " + body;
            case IInvocationOperation i: return Invoke(i);
            case IObjectCreationOperation o: return Create(o);
            case ISimpleAssignmentOperation s: return E(s.Target) + " = " + E(s.Value);
            case ICompoundAssignmentOperation c: return E(c.Target) + " " + Operator(c.OperatorKind, c) + "= " + E(c.Value);
            case IIncrementOrDecrementOperation i:
                string step = i.Kind == OperationKind.Increment ? "++" : "--";
                return i.IsPostfix ? E(i.Target) + step : step + E(i.Target);
            case IBinaryOperation b: return "(" + E(b.LeftOperand) + " " + Operator(b.OperatorKind, b) + " " + E(b.RightOperand) + ")";
            case IUnaryOperation u when u.OperatorKind is UnaryOperatorKind.Not or UnaryOperatorKind.Minus:
                return "(" + (u.OperatorKind == UnaryOperatorKind.Not ? "!" : "-") + E(u.Operand) + ")";
            case ICoalesceOperation c: return "(" + E(c.Value) + " ?? " + E(c.WhenNull) + ")";
            case IConditionalOperation c: return "(" + E(c.Condition) + " ? " + E(c.WhenTrue) + " : " + E(c.WhenFalse) + ")";
            case IArrayElementReferenceOperation a: return E(a.ArrayReference) + "[" + E(a.Indices[0]) + "]";
        }
        throw new Unsupported(op.Syntax, "this expression");
    }

    static string Operator(BinaryOperatorKind kind, IOperation op) {
        // Only eight operators are mapped; Script# also translated multiplication, division and
        // the other C# operators.
        return kind switch {
            BinaryOperatorKind.Add => "+", BinaryOperatorKind.Subtract => "-",
            BinaryOperatorKind.Equals => "==", BinaryOperatorKind.NotEquals => "!=",
            BinaryOperatorKind.LessThan => "<", BinaryOperatorKind.GreaterThan => ">",
            BinaryOperatorKind.ConditionalAnd => "&&", BinaryOperatorKind.ConditionalOr => "||",
            _ => throw new Unsupported(op.Syntax, "this operator")
        };
    }

    string Property(IPropertyReferenceOperation p) {
        if (p.Instance is ITypeOfOperation t && p.Property.Name == "FullName") return Literal(TypeRef(t.TypeOperand));
        if (p.Property.IsIndexer) return E(p.Instance) + "[" + E(p.Arguments[0].Value) + "]";
        if (!InSource(p.Property)) {
            string type = p.Property.ContainingType.Name;
            if (type == "KeyValuePair") return E(p.Instance) + "." + p.Property.Name;
            if (type == "List" && p.Property.Name == "Count") return E(p.Instance) + ".length";
            throw new Unsupported(p.Syntax, "this library property");
        }
        return p.Property.IsStatic ? StaticRef(p.Property) : E(p.Instance) + "." + Name(p.Property);
    }

    string Args(IEnumerable<IArgumentOperation> args) => string.Join(", ", args.Select(a =>
        a.ArgumentKind == ArgumentKind.ParamArray ? string.Join(", ", Elements(a.Value).Select(E))
        : a.ArgumentKind == ArgumentKind.DefaultValue ? throw new Unsupported(a.Syntax, "an optional parameter")
        : (a.Parameter.IsParams ? "..." : "") + E(a.Value)).Where(s => s != ""));

    static IEnumerable<IOperation> Elements(IOperation array) => ((IArrayCreationOperation)array).Initializer.ElementValues;

    string Invoke(IInvocationOperation i) {
        var method = i.TargetMethod;
        var args = i.Arguments;
        if (method.MethodKind == MethodKind.DelegateInvoke) return E(i.Instance) + "(" + Args(args) + ")";
        switch (method.ContainingType.Name + "." + method.Name) {
            case "Script.Literal":
                var values = Elements(args[1].Value).Select(E).ToList();
                return "(" + Regex.Replace((string)args[0].Value.ConstantValue.Value, @"\{(\d+)\}", m => values[int.Parse(m.Groups[1].Value)]) + ")";
            case "Script.Value": return "(" + E(args[0].Value) + " || " + E(args[1].Value) + ")";
            case "String.Format": return "String.format(" + Args(args) + ")";
            case "String.IsNullOrEmpty": return "(!" + E(args[0].Value) + ")";
            case "String.TrimEnd" when args.Length == 0: return E(i.Instance) + ".trimEnd()";
            case "Math.Max": return "Math.max(" + Args(args) + ")";
            case "List.Add": return E(i.Instance) + ".push(" + Args(args) + ")";
            case "List.Sort" when args.Length == 1: return E(i.Instance) + ".sort(" + Args(args) + ")";
            case "Dictionary.Remove" when args.Length == 1: return "delete " + E(i.Instance) + "[" + Args(args) + "]";
        }
        if (!InSource(method)) throw new Unsupported(i.Syntax, "this library method");
        return (method.IsStatic ? StaticRef(method) : E(i.Instance) + "." + Name(method)) + "(" + Args(args) + ")";
    }

    string Create(IObjectCreationOperation o) {
        var type = (INamedTypeSymbol)o.Type;
        string js;
        if (type.Name == "Dictionary" && !type.IsGenericType || type.Name == "PositionOptions") {
            var pairs = Elements(o.Arguments[0].Value).Select(p => p is IConversionOperation c ? c.Operand : p).ToList();
            js = "{" + string.Join(", ", Enumerable.Range(0, pairs.Count / 2).Select(n =>
                (pairs[2 * n].ConstantValue.HasValue ? E(pairs[2 * n]) : "[" + E(pairs[2 * n]) + "]") + ": " + E(pairs[2 * n + 1]))) + "}";
        }
        else if (type.Name == "Dictionary" && o.Arguments.Length == 0) js = "{}";
        else if (type.Name == "List" && o.Arguments.Length == 0) js = "[]";
        else if (InSource(type)) js = "new " + TypeRef(type) + "(" + Args(o.Arguments) + ")";
        else throw new Unsupported(o.Syntax, "this library type");
        if (o.Initializer == null || o.Initializer.Initializers.Length == 0) return js;
        return "Object.assign(" + js + ", {" + string.Join(", ", o.Initializer.Initializers.Select(a =>
            a is ISimpleAssignmentOperation s && s.Target is IMemberReferenceOperation m
                ? Name(m.Member) + ": " + E(s.Value)
                : throw new Unsupported(a.Syntax, "a collection initialiser"))) + "})";
    }
}

// Stand-in declarations of the Script# library members that src/ and lib/ call. Nothing here is
// emitted: stubs/ssc maps each call to the browser's own JavaScript (ScriptName, ScriptAlias).
using System;
using System.Html;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices {
    [Imported] public sealed class ImportedAttribute : Attribute { }
    [Imported] public sealed class AlternateSignatureAttribute : Attribute { }
    /// <summary>
    /// This stub drops the name, where Script#'s ScriptNameAttribute keeps it in a Name property;
    /// ssc reads the constructor argument instead, so the name still takes effect.
    /// </summary>
    [Imported] public sealed class ScriptNameAttribute : Attribute { public ScriptNameAttribute(string name) { } }
    [Imported] public sealed class ScriptAliasAttribute : Attribute { public ScriptAliasAttribute(string alias) { } }
}

namespace System {
    [Imported]
    public static class Script {
        public static extern object Literal(string script, params object[] args);
        public static extern T Value<T>(T value, T alternateValue);
    }

    [Imported]
    public sealed class Date {
        public extern Date(int milliseconds);
        [ScriptAlias("new Date()")] public static extern Date Now { get; }
        public extern int GetTime();
        public extern string Format(string format);
    }

    [Imported]
    public sealed class Dictionary {
        public extern Dictionary(params object[] nameValuePairs);
        public extern object this[string key] { get; set; }
    }
}

namespace System.Serialization {
    [Imported]
    [ScriptName("JSON")]
    public static class Json {
        public static extern object Parse(string json);
        public static extern string Stringify(object value);
    }
}

namespace System.Html {
    [Imported]
    [ScriptName("window")]
    public static class Window {
        public static extern Location Location { get; }
        public static extern object Self { get; }
        public static extern int SetInterval(Action callback, int milliseconds);
        public static extern void ClearInterval(int intervalId);
        public static extern int SetTimeout(Action callback, int milliseconds);
        public static extern void Open(string url, string targetName, string features);
    }

    [Imported]
    public sealed class Location {
        public extern string Protocol { get; }
        [ScriptName("host")] public extern string HostnameAndPort { get; }
        public extern string Pathname { get; }
        public extern string Href { get; set; }
    }

    [Imported]
    [ScriptName("document")]
    public static class Document {
        public static extern Element Body { get; }
    }

    [Imported]
    public class Element {
        public extern int ScrollHeight { get; }
    }
}

namespace jQueryApi {
    public delegate void jQueryEventHandler(jQueryEvent e);

    [Imported]
    public sealed class jQueryEvent {
        public extern Element Target { get; }
    }

    [Imported]
    public static class jQuery {
        [ScriptAlias("$")] public static extern jQueryObject Select(string selector);
        [ScriptAlias("$")] public static extern jQueryObject FromHtml(string html);
        [ScriptAlias("$")] public static extern jQueryObject FromObject(object o);
        [ScriptAlias("$")] public static extern jQueryObject FromElement(Element element);
        [ScriptAlias("$")] public static extern void OnDocumentReady(Action callback);
        [ScriptAlias("$.getJSON")] public static extern void GetJson(string url, Action<object> callback);
        [ScriptAlias("$.post")] public static extern void Post(string url, Dictionary data, Action<Dictionary> callback);
    }

    [Imported]
    public class jQueryObject {
        public extern int Length { get; }
        public extern Element this[int index] { get; }
        public extern jQueryObject AddClass(string className);
        public extern jQueryObject Append(jQueryObject content);
        public extern jQueryObject Append(string html);
        public extern jQueryObject AppendTo(jQueryObject target);
        public extern jQueryObject AppendTo(Element target);
        [ScriptName("attr")] public extern jQueryObject Attribute(string name, string value);
        [ScriptName("attr")] public extern string GetAttribute(string name);
        public extern jQueryObject Blur(jQueryEventHandler handler);
        public extern jQueryObject Click(jQueryEventHandler handler);
        public extern jQueryObject Closest(string selector);
        [ScriptName("css")] public extern jQueryObject CSS(Dictionary nameValueMap);
        public extern jQueryObject Data(string key, object value);
        [ScriptName("data")] public extern object GetDataValue(string key);
        public extern jQueryObject Each(Action<int, Element> callback);
        public extern jQueryObject Empty();
        public extern jQueryObject Find(string selector);
        public extern jQueryObject First();
        public extern jQueryObject Focus();
        [ScriptName("height")] public extern int GetHeight();
        [ScriptName("html")] public extern string GetHtml();
        [ScriptName("innerHeight")] public extern int GetInnerHeight();
        [ScriptName("scrollTop")] public extern int GetScrollTop();
        public extern jQueryObject Html(string html);
        public extern jQueryObject Keyup(jQueryEventHandler handler);
        [ScriptName("mouseenter")] public extern jQueryObject MouseEnter(jQueryEventHandler handler);
        [ScriptName("mouseleave")] public extern jQueryObject MouseLeave(jQueryEventHandler handler);
        public extern jQueryObject Prepend(jQueryObject content);
        public extern jQueryObject PrependTo(jQueryObject target);
        public extern jQueryObject Remove();
        public extern jQueryObject RemoveClass(string className);
        public extern jQueryObject ScrollTop(int value);
        [ScriptName("val")] public extern jQueryObject Value(string value);
    }
}

namespace jQueryApi.UI {
    [Imported]
    public sealed class PositionOptions {
        public extern PositionOptions(params object[] nameValuePairs);
    }
}

namespace jQueryApi.UI.Widgets {
    [Imported]
    public class PositionObject : jQueryObject {
        public extern PositionObject Position(jQueryApi.UI.PositionOptions options);
    }
}

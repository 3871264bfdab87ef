/*
 * Small browser helpers, most written as Script.Literal JavaScript that ssc inlines with its {n}
 * arguments filled in: ids, fire-and-forget pings, timers, console logging, URL building, one-time
 * style tags, TinyMCE setup and Facebook login.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace SudoNsb {
    public static class Snsb {
        public static string NewId {
            // Base-36 millisecond time followed by up to six random base-36 characters.
            get { return (string)Script.Literal("Date.now().toString(36) + Math.random().toString(36).slice(2, 8)"); }
        }

        // Sends the event (one of GladHeartPingItems) to the backend
        public static void Ping(string name) {
            jQuery.GetJson("/ping".AddPair("name", name), null);
        }

        [AlternateSignature]
        public static extern void Defer(Action fn);

        /// <summary>
        /// The one-argument Defer shares this JavaScript function, so ms is undefined there and
        /// setTimeout treats that as zero.
        /// </summary>
        public static void Defer(Action fn, int ms) {
            Window.SetTimeout(fn, ms);
        }
    }

    public static class Inform {
        public static void Debug(string format, params object[] args) {
            Script.Literal("console.log({0})", String.Format(format, args));
        }
    }

    public static class Uri {
        /// <summary>
        /// Parsed once when the script loads; for a repeated key the last value wins.
        /// </summary>
        public static readonly Dictionary QueryData = (Dictionary)Script.Literal("Object.fromEntries(new URLSearchParams(location.search))");

        public static string Join(string baseUrl, string path) {
            // Trims slashes on both sides of the join, so "a/" and "/b" give "a/b".
            return (string)Script.Literal("{0}.replace(/\\/+$/, '') + '/' + {1}.replace(/^\\/+/, '')", baseUrl, path);
        }

        public static string Uniqueify(string url) {
            // Adds u with a fresh id so each call gives a different URL.
            return url.AddPair("u", Snsb.NewId);
        }

        public static string AddPair(this string url, string name, string value) {
            // Uses "?" unless the URL already has one, then "&": "/ping" with name=x gives
            // "/ping?name=x", and a second pair adds "&".
            return (string)Script.Literal("{0} + ({0}.includes('?') ? '&' : '?') + encodeURIComponent({1}) + '=' + encodeURIComponent({2})", url, name, value);
        }

        public static string PrettyJson(this object value) {
            return (string)Script.Literal("JSON.stringify({0}, null, 2)", value);
        }
    }

    public static class MyCss {
        private static readonly Dictionary<string, bool> Added = new Dictionary<string, bool>();

        public static void AddStyleOnce(string key, string css) {
            // A key never added reads as undefined in the emitted JavaScript, which is falsy, so
            // the first call for a key goes on.
            if (Added[key]) return;
            Added[key] = true;
            jQuery.FromHtml("<style/>").Html(css).AppendTo(jQuery.Select("head"));
        }

        public static void AddStyleTag(string url) {
            jQuery.FromHtml("<link rel='stylesheet'/>").Attribute("href", url).AppendTo(jQuery.Select("head"));
        }
    }

    public static class TinyMce {
        // TinyMCE 6 through its jQuery integration, so that html() on the textarea reads the editor
        public static Dictionary SimpleEdit {
            get {
                return new Dictionary(
                    "menubar", false,
                    "statusbar", false,
                    "branding", false,
                    "promotion", false,
                    "plugins", "lists",
                    "toolbar", "bold italic | bullist numlist",
                    "height", 220
                );
            }
        }

        public static void Preload() {
            // Loads the script without waiting; InitAw polls every 100 ms for window.tinymce, so
            // its chain never moves on until this script has loaded.
            Script.Literal("document.head.appendChild(Object.assign(document.createElement('script'), {src: {0}}))", "/node_modules/tinymce/tinymce.min.js");
        }

        public static void InitAw(Await aw, string selector, Dictionary config) {
            // An inner chain with aw as parent waits for the global, starts the editor through the
            // jQuery plugin and continues when its promise resolves; the inner chain's last Done
            // then calls aw.Done.
            new Await()
            .WaitDx(() => (bool)Script.Literal("!!window.tinymce"))
            .AddDl(inner => Script.Literal("$({0}).tinymce({1}).then(() => {2}.Done())", selector, config, inner))
            .Commit(aw);
        }

        public static void Remove(string selector) {
            Script.Literal("window.tinymce && tinymce.remove({0})", selector);
        }
    }

    public static class FbApi {
        // Calls fn with the visitor's login, asking Facebook's SDK to log in first where there is none
        public static void ForLogin(Action<FbAuthResponse> fn) {
            Script.Literal("FB.getLoginStatus({0})", new Action<FbResponse>(res => {
                // If the visitor closes the login dialog without logging in, fn is never called.
                if (res.authResponse != null) fn(res.authResponse);
                else Script.Literal("FB.login({0})", new Action<FbResponse>(res2 => {
                    if (res2.authResponse != null) fn(res2.authResponse);
                }));
            }));
        }
    }

    public sealed class FbResponse {
        public FbAuthResponse authResponse;
    }

    public sealed class FbAuthResponse {
    }
}

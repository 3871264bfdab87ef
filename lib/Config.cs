/*
 * Holds page-wide settings: a shared ConfigCommon instance, base URLs built from the browser's
 * location, a load flag, and document-ready hooks that let an Await chain wait for jQuery.
 */
using System;
using System.Html;
using jQueryApi;
using SudoNsb;

namespace PnxCommon {
    public class ConfigCommon {
        public static readonly ConfigCommon Data = new ConfigCommon();
        public string partitionKey; // null unless the site sets another partition
    }
}

namespace Project {
    public static class Config {
        public static readonly string HostUrl = Window.Location.Protocol + "//" + Window.Location.HostnameAndPort;
        public static readonly string MelneBexUrl = HostUrl + "/";
        public static bool AllLoaded;
    }
}

namespace BelriniaCommon {
    public static class NsbSite {
        public static void ReadyAw(Await aw) {
            // Hands aw.Done to jQuery, so the chain's next step waits for document ready.
            Ready(aw.Done);
        }

        public static void Ready(Action fn) {
            jQuery.OnDocumentReady(fn);
        }
    }
}

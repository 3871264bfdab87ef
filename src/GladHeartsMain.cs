/*
 * Starts the hearts page from a static constructor: it adds styles, preloads TinyMce, then waits
 * for the site to be ready and the browser session lock. It then fills #Game with a loading image
 * and creates the shared Hearts list that Asker saves into. A popid in the query string first
 * fetches that one heart and opens it in MorePop, then loads the list from the data already
 * fetched; otherwise the list loads directly. The page's first wsite button is wired as the
 * add-heart button.
 */
using System.Html;
using jQueryApi;
using Project;
using SudoNsb;

namespace GladHearts
{
    public class GladHeartsMain
    {
        private const string Html = @"
<div id='Hearts'><img src='/files/belrinia/img2/fbloading.gif'></div>
";

        private const string Css = @"
#AddButton {
    font-size: 32pt;
    float: right;
    margin-top: -80px;
    margin-right: 150px;
}
.ghButton {
    color: grey;
    line-height: initial;
}
#Game {
    position: relative;
    margin-top: 0px;
    background: transparent;
}
#Hearts {
    position: relative;
    background: transparent;
    padding-bottom: 200px;
}
";

        private static jQueryObject GameElement;
        private static jQueryObject HeartsDiv;
        /// <summary>
        /// Shared list that Asker.DoneButton writes edited hearts into; it is null until the
        /// site-ready callback runs.
        /// </summary>
        public static Hearts MyHearts;

        static GladHeartsMain()
        {
            MyCss.AddStyleOnce(typeof (GladHeartsMain).FullName, Css);
            TinyMce.Preload();
            // and now off to the races!
            new Await()
                .AddAw(BelriniaCommon.NsbSite.ReadyAw)
                .AddAw(BrowserUser.WaitSessionLockAw)
                .AddDx(delegate
                {
                    BelriniaCommon.NsbSite.Ready(delegate
                    {
                        MyCss.AddStyleTag("/files/belrinia/css/custom.css");
                        jQuery.Select("#logo a").Attribute("href", Config.MelneBexUrl);
                        GameElement = jQuery.Select("#Game");
                        GameElement.Html(Html);
                        HeartsDiv = jQuery.Select("#Hearts");
                        MyHearts = new Hearts(HeartsDiv);
                        var id = (string)Uri.QueryData["popid"];
                        if (id == null)
                        {
                            MyHearts.LoadHearts();
                        }
                        else
                        {
                            new Await()
                                .AddAw(MyHearts.Data.GetHeartAw, id)
                                .AddDx(delegate
                                {
                                    // MorePop opens only if the fetch found the heart; the list
                                    // loads either way.
                                    if (MyHearts.Data.Hearts[id] != null)
                                    {
                                        HelpTip.ClearTips();
                                        MorePop.Show(MyHearts.Data.Hearts[id]);
                                    }
                                    MyHearts.LoadHearts(MyHearts.Data.Hearts);
                                }
                                )
                                .Commit();
                        }

                        jQuery.Select("a.wsite-button").First().Click(MyHearts.AddButton);
                        Snsb.Defer(delegate { HelpTip.AddTips(jQuery.FromObject(Document.Body)); }, -1);
                    });
                })
                .Commit();
        }

        /// <summary>
        /// True whenever a popid query value is present, whatever its content.
        /// </summary>
        public static bool IsPop
        {
            get { return Uri.QueryData["popid"] != null; }
        }
        public static string PopId
        {
            get { return (string) Uri.QueryData["popid"]; }
        }

        /// <summary>
        /// The URL is rebuilt from protocol, host with port and path only, so the query string,
        /// including any popid, is dropped from the reloaded page.
        /// </summary>
        public static void SafeReload()
        {
            // makes sure we don't reload instantly on a bookmark-reopen: ;)
            Window.Location.Href = Uri.Uniqueify(Window.Location.Protocol + "//" + Window.Location.HostnameAndPort +
                                                 Window.Location.Pathname);
        }
    }
}

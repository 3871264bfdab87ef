/*
 * Shows a page of "hearts" (short sanitized texts, each with an image) kept in one data partition
 * through Sql, and lets the browser's owner or an admin edit or remove them. Hearts.LoadHearts
 * either takes a dictionary or fetches one through HeartData.GetHeartsAw, then draws each heart
 * with AddHeartToPage and CreateHeart and starts Gameon. Gameon polls HeartData.GetChangedAw every
 * 7 seconds and reloads the page when a change is reported. Project.Config.AllLoaded is false
 * while a load runs and true once drawing ends, and MorePop waits on it before resurfacing. Saving
 * or removing a heart ends with a full reload, which also restarts the polling.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using PnxCommon;
using SudoNsb;

namespace GladHearts {
    /// <summary>
    /// One static interval id is shared by every caller, and each tick acts on the single
    /// GladHeartsMain.MyHearts instance.
    /// </summary>
    public static class Gameon {
        // Polls for changed hearts every 7 seconds and reloads them

        private static int _tmr;

        /// <summary>
        /// Stop runs first, so calling Start twice never leaves two intervals running.
        /// </summary>
        public static void Start() {
            Stop();
            _tmr = Window.SetInterval(Tick, 7000);
        }

        /// <summary>
        /// The id is read and zeroed before clearing, so later calls pass 0, which clearInterval
        /// treats as a no-op.
        /// </summary>
        public static void Stop() {
            int t = _tmr;
            _tmr = 0;
            Window.ClearInterval(t);
        }

        /// <summary>
        /// A true result triggers LoadHearts, which stops this timer while it loads and starts it
        /// again after drawing. Exceptions thrown while building or committing the chain are
        /// discarded.
        /// </summary>
        public static void Tick() {
            try {
                new Await()
                .AddAw(aw => GladHeartsMain.MyHearts.Data.GetChangedAw(aw))
                .AddDx(aw => {
                    bool changed = (bool)aw.Result;
                    if (changed) {
                        GladHeartsMain.MyHearts.LoadHearts();
                    }
                })
                .Commit();
            }
            catch {}
        }
    }

    /// <summary>
    /// Wraps Sql calls under one partition key and keeps the dictionary from the latest fetch,
    /// along with a JSON snapshot of it.
    /// </summary>
    public class HeartData {
        internal Dictionary<string, HeartRecord> Hearts; // hearts by id
        private static readonly string PartitionKey;
        public int heartCnt = 24;
        public int LastCache = 0;
        public string LastHearts = ""; // Json of current Hearts before it is reassigned

        /// <summary>
        /// The default key stays only when the configured partitionKey is null.
        /// </summary>
        static HeartData() {
            PartitionKey = "GladHearts";
            PartitionKey = ConfigCommon.Data.partitionKey ?? PartitionKey;
        }

        /// <summary>
        /// An empty id asks for the whole partition. The result replaces Hearts, is snapshotted,
        /// and is handed to the parent through awp.Result; Commit(awp) then resumes the parent
        /// chain.
        /// </summary>
        public void GetHeartsAw(Await awp) {
            new Await()
            .AddAw(Sql.GetDataAw, PartitionKey, "")
            .AddDx(aw => {
                Hearts = (Dictionary<string, HeartRecord>)aw.Result;
                LastHearts = System.Serialization.Json.Stringify(Hearts);
                awp.Result = Hearts;
            })
            .Commit(awp);
        }

        /// <summary>
        /// Same as GetHeartsAw but for one id. Whatever dictionary comes back replaces Hearts
        /// entirely, even if it holds fewer entries.
        /// </summary>
        public void GetHeartAw(Await awp, string id) {
            new Await()
            .AddAw(Sql.GetDataAw, PartitionKey, id)
            .AddDx(aw => {
                Hearts = (Dictionary<string, HeartRecord>)aw.Result;
                LastHearts = System.Serialization.Json.Stringify(Hearts);
                awp.Result = Hearts;
            })
            .Commit(awp);
        }


        /// <summary>
        /// Passes the store's change flag straight up; Gameon.Tick casts it to bool.
        /// </summary>
        public void GetChangedAw(Await awp) {
            new Await()
            .AddAw(Sql.DataChangedAw, PartitionKey, "")
            .AddDx(aw => {
                awp.Result = aw.Result;
            })
            .Commit(awp);
        }

        /// <summary>
        /// Script.Value keeps utc_added when it is truthy and otherwise uses now, so a zero
        /// utc_added becomes the current time in milliseconds, while utc_modified is always reset
        /// to now.
        /// </summary>
        public void SaveHeartDataAw(Await awp, object heartAsObject) {
            HeartRecord heart = (HeartRecord)heartAsObject;
            heart.utc_added = Script.Value(heart.utc_added, Date.Now.GetTime());
            heart.utc_modified = Date.Now.GetTime();
            new Await()
            .AddAw(BrowserUser.GetGeoInfoAw)
            .AddDl(aw => {
                // The owner id and any geo details are copied onto the heart before storing;
                // without geo info those fields keep their old values.
                heart.uid = BrowserUser.Data.id;
                GeoInfo gi = BrowserUser.Data.geoInfo;
                if (gi != null) {
                    heart.ip = gi.ip;
                    heart.country_code = gi.country_code;
                    heart.region_name = gi.region_name;
                    heart.city = gi.city;
                    heart.zipcode = gi.zipcode;
                }
                // aw.Result, as left by the previous step, is read as the hearts dictionary, and
                // null becomes an empty one.
                var hearts = (Dictionary<string, HeartRecord>)aw.Result ?? new Dictionary<string, HeartRecord>();
                foreach (var pair in hearts) {
                    // An entry stored under the key "null" is given a fresh id and moved under
                    // that id.
                    if (pair.Key == "null") {
                        pair.Value.id = Snsb.NewId;
                        hearts[pair.Value.id] = pair.Value;
                        hearts.Remove("null");
                    }
                }
                // The saved heart replaces any entry with the same id.
                hearts[heart.id] = heart;
                BrowserUser.Save();
                Sql.StoreDataAw(aw, PartitionKey, heart.id, hearts);
            })
            .Commit(awp);
        }

        /// <summary>
        /// The local dictionary only loses the id from aw.Result; the stored record is removed by
        /// RemoveDataAw, which continues the chain.
        /// </summary>
        public void RemHeartAw(Await awp, string id) {
            new Await().AddDl(aw => {
                BrowserUser.Save();
                var hearts = (Dictionary<string, HeartRecord>)aw.Result ?? new Dictionary<string, HeartRecord>();
                hearts.Remove(id);
                Sql.RemoveDataAw(aw, PartitionKey, id);
            })
            .Commit(awp);
        }

        /// <summary>
        /// Runs the text through DOMPurify.sanitize in the page; both CreateHeart and MorePop
        /// insert the result as HTML.
        /// </summary>
        public static string Htmlify(string text) {
            return (string)Script.Literal("DOMPurify.sanitize({0})", text);
        }
    }

    /// <summary>
    /// Image offsets and text box size for one heart picture; AddHeartToPage also builds it by
    /// casting a plain dictionary.
    /// </summary>
    public abstract class HeartMetrics {
        public int top, left, width, height;
    }

    /// <summary>
    /// Timestamps hold Date.GetTime milliseconds. uid matches BrowserUser.Data.id for the ownership
    /// check in OwnsHeart.
    /// </summary>
    public sealed class HeartRecord {
        public string id;
        public string text;
        public string url;
        public int utc_added;
        public int utc_modified;

        public string ip;
        public string uid;
        public string country_code;
        public string region_name;
        public string city;
        public string zipcode;

    }

    /// <summary>
    /// Shows a heart's full text in an info popup, with its image enlarged behind it.
    /// </summary>
    public static class MorePop {
        #region css
        private const string Css = @"
div.PnxPop.NsbPopInfo.MoreHeartInfo {
    width: 540px;
    border-radius: 12px;
}
div.PnxPop.NsbPopInfo.MoreHeartInfo > div.NsbPopMsg {
    padding: 20px;
    width: 500px;
    margin: 0;
    font-size: 16pt;
    line-height: 19pt;
    text-align: left;
    font-style: normal;
    font-weight: normal;
    vertical-align: top;
    font-family: open sans-serif, arial;
    color: white;
    text-shadow: -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000, 1px 1px 0 #000; 
    background: rgba(255,255,255,.45);
    border-radius: 12px;
}
div.PnxPop.NsbPopInfo.MoreHeartInfo > div.NsbPopMsg p {
    margin: 0;
    font-family: open sans-serif, arial;
    font-size: 24pt;
    line-height: 30pt;
    color: white;
    text-shadow: -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000, 1px 1px 0 #000;
}
img.HeartMoreImg {
    position: absolute;
    top: -150px;
    left: -130px;
    width: 800px;
    height: 700px;
    z-index: -5;
}
";
        #endregion

        /// <summary>
        /// Styles are added once under the class's full name, and open tips are cleared before the
        /// popup opens.
        /// </summary>
        public static void Show(HeartRecord heart) {
            MyCss.AddStyleOnce(typeof(MorePop).FullName, Css);
            HelpTip.ClearTips();
            Pop.Info(options => {
                options.Msg = HeartData.Htmlify(heart.text);
                options.Classes = "MoreHeartInfo";
                options.ModifyFn = po => {   // we need to modify the msg a little bit: insert an extra 
                    jQueryObject e = po.Pop.Element;
                    jQueryObject xtra =
                    jQuery.FromHtml("<img class='HeartMoreImg'/>")
                    .Attribute("src", heart.url)
                    .PrependTo(e);
                    // The image height is the popup height plus 600, but at least 700: a 200px
                    // popup gives 800, and a 50px one gives 700.
                    xtra.CSS(new Dictionary(
                        "height", Math.Max(e.GetHeight() + 600, 700)
                        ));
                    jQuery.Select("#HiderSurface").CSS(new Dictionary("opacity", 0.9, "background", "#FFF"));
                    // The overlay is whitened, then ReSurface runs only once AllLoaded is true, so
                    // it waits for any load in progress.
                    new Await().WaitDx(() => Project.Config.AllLoaded).AddFn(Surface.ReSurface).Commit();

                    jQuery.FromHtml("<div class='FBHeartShareBtn'/>")
                    .Append(MyFacebook.FbShareBtn(heart, "<img src='/files/pnx/img2/FBShareBtn65x22.png'>"))
                    .AppendTo(e);
                };
            });
        }
    }

    public static class MyFacebook {
        #region css
        private const string Css = @"
";
        #endregion
        public static void Initialize() {
            MyCss.AddStyleOnce(typeof(MyFacebook).FullName, Css);
        }

        /// <summary>
        /// The site root comes from the current location. The link carries a popid pair with the
        /// heart id, and the picture is made absolute from the root. The FB global must already be
        /// present; its callback logs the response and closes every popup.
        /// </summary>
        public static void ShareToWall(HeartRecord heart) {
            string us = Window.Location.Protocol + "//" + Window.Location.HostnameAndPort + "/";
            Dictionary parms = new Dictionary(
                "method", "feed",
                "display", "popup",
                "redirect_uri", us,
                "link", us.AddPair("popid", heart.id),
                "picture", Uri.Join(us, heart.url),
                "name", "glad hearts game",
                "description", heart.text,
                "show_error", true
            );
            Script.Literal("FB.ui({0},{1})", parms, new Action<FbResponse>(res => {
                Inform.Debug("ShareToWall() result: {0}", res.PrettyJson());
                Pop.CloseAll();
            }));
        }

        /// <summary>
        /// Markup for a like box pointing at gladheart.php with the heart id as popid.
        /// </summary>
        public static string FbLikeBtn(string id) {
            return @"<div class='fb-like' data-href='" + Uri.Join(Project.Config.HostUrl, "/files/pnx/App/gladheart.php").AddPair("popid", id) +
                @"' data-send='false' data-width='450' data-show-faces='false'></div>";
        }

        /// <summary>
        /// The sharer URL wraps the same gladheart.php link used by FbLikeBtn.
        /// </summary>
        public static jQueryObject FbShareBtn(HeartRecord heart, string face) {
            string url =
                "https://www.facebook.com/sharer/sharer.php"
                .AddPair("u", Uri.Join(Project.Config.HostUrl, "/files/pnx/App/gladheart.php").AddPair("popid", heart.id));
            return jQuery.FromHtml(@"<a href='#'/>")
            .Html(face)
            .Attribute("title", "Share on Facebook")
            .Click(e => {
                // The anchor's href is '#' and default is not prevented, so the scroll position is
                // saved and restored after a defer to undo the jump to the top.
                int scrollTop = jQuery.FromObject(Document.Body).GetScrollTop();
                Window.Open(url, "facebook-share-dialog", "width=626,height=436");
                Snsb.Defer(() => {
                    jQuery.FromObject(Document.Body).ScrollTop(scrollTop);
                });
            });
        }
    }

    /// <summary>
    /// Draws every heart into the given container and wires the edit, remove, more and share
    /// buttons.
    /// </summary>
    public class Hearts {
        #region css
        private const string Css = @"

li { display: list-item }
ol, ul {
    list-style-position: inside; 
    display: block;
    margin: 12px 20px;
}
ol {list-style-type: decimal;}
ul {list-style-type: disc;}

.Heart {
    display: inline-block;
    position: relative;
    width: 420px;
    margin: 80px 20px;
    padding: 0;
    border: 0 none;
    border-radius: 20px;
    /*background: url(/files/pnx/img/two-hearts280.png);*/
    /*background: url(http://openclipart.org/people/craigmj/craigmj_heart.svg);*/
    /*background-color: rgba(99, 31, 31, 0.46);*/
    line-height: 0;
    font-size: 0;
    vertical-align: top;
}
.HeartHeight {
    height: 336px;
}
.HeartText {
    padding: 0;
    width: 380px;
    height: 300px;
    margin: 0;
    overflow: hidden;
    font-size: 24pt;
    line-height: 30pt;
    text-align: center;
    font-style: normal;
    font-weight: normal;
    vertical-align: top;
    font-family: open sans-serif, arial;
    background-color: transparent;
    border: 0 none;
    color: white;
    text-shadow: -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000, 1px 1px 0 #000;
    /*border: 1px dotted rgba(255,215,0,0);*/
    border: 1px dotted transparent;
}
.HeartText p {
    margin: 0;
    font-family: open sans-serif, arial;
    font-size: 24pt;
    line-height: 30pt;
    color: white;
    text-shadow: -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000, 1px 1px 0 #000;
}
.HeartText li {
    margin: 0;
    font-family: open sans-serif, arial;
    font-size: 18pt;
    line-height: 21pt;
    color: white;
    text-shadow: -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000, 1px 1px 0 #000;
}
/*
.HeartText li:before {
    content:counter(li);
    counter-increment:li;
    font-family: open sans-serif, arial;
    font-size: 18pt;
    line-height: 21pt;
    color: white;
    text-shadow: -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000, 1px 1px 0 #000;
}*/
img.HeartImg {
    position: absolute;
    top: -120px;
    left: -75px;
    width: 520px;
    z-index: -5;
}

div.HeartBtns {
    position: absolute;
    display: inline-block;
    white-space: nowrap;
    top: -22px;
    right: 50px;
    margin: 0;
    padding: 0;
    font-size: 11pt;
    font-weight: bold;
    line-height: 11pt;
    color: #900;
    background: transparent;
    border: 1px solid transparent;
}
div.EditHeartBtn, div.RemHeartBtn {
    visibility: hidden;
    display: inline-block;
    vertical-align: top;
    cursor: pointer;
    margin: 0;
    padding: 2px 3px;
}
div.EditHeartBtn {
    padding: 5px 3px 0 3px;
    height: 20px;
    border-right: 1px solid rgb(42,42,189);
}
div.EditHeartBtn:hover { color: blue; }
div.ShowX div.HeartBtns {
    background: #CCC;
    border: 1px solid rgb(42,42,189);
}
div.ShowX div.EditHeartBtn, div.ShowX div.RemHeartBtn {
    visibility: visible !important;
}
div.MoreHeartBtn {
    position: relative;
    bottom: -14px;
    width: 100%;
    text-align: center;
    margin: 0;
    color: white;
    text-shadow: -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000, 1px 1px 0 #000;
    cursor: pointer;
    font-size: 14pt;
    font-style: italic;
    font-weight: bold;
    z-index: 2;
}
div.MoreHeartBtn:hover {
    color: rgb(171,171,213);
}
div.FBHeartLikeBtn {
    display: inline-block;
    background: rgba(255,255,255,.5);
}
div.FBHeartShareBtn {
    display: inline-block;
    position: relative;
    top: 5px;
    left: 50px;
    width: 65px;
    height: 22px;
    background: rgba(255,255,255,.5);
    font-size: 14pt;
    line-height: 14pt;
}
div.FBHeartShareBtn img {
    width: 100%;
    height: 100%;
}

.tooltip {
    display:none;
    background:url(/files/pnx/img2/white_arrow.png);
    height:69px;
    padding:40px 30px 10px 30px;
    width:149px;
    font-size:11px;
    color:#000;
}
";
        #endregion

        private const string DefaultUrl = "/files/pnx/img/heart2.png";
        public readonly HeartData Data;
        private readonly jQueryObject _heartsDiv;
        /// <summary>
        /// Set by AddHeartToPage for each heart and read by CreateHeart, so CreateHeart must run
        /// after it is assigned.
        /// </summary>
        private HeartMetrics _metrics;
        public bool Loaded;

        public Hearts(jQueryObject el) {
            
            // Initialize css
            MyCss.AddStyleOnce(typeof(Hearts).FullName, Css);

            _heartsDiv = el;
            Data = new HeartData();
        }

        /// <summary>
        /// Lets LoadHearts be called with no argument, as Gameon and the AddFn chains do; hearts is
        /// then null and a fetch follows.
        /// </summary>
        [AlternateSignature]
        public extern void LoadHearts();

        // Show all the hearts in the database
        public void LoadHearts(Dictionary<string, HeartRecord> hearts) {
            // Polling stops before the spinner goes in, so no tick can start a second load while
            // this one runs.
            Project.Config.AllLoaded = false;
            Gameon.Stop();
            _heartsDiv.Html("<div style='text-align:center;margin-top: 200px;'><img src='/files/pnx/img2/fbloading.gif'></div>");
            Await loader = new Await();
            if (hearts == null) loader.AddAw(Data.GetHeartsAw);
            loader.AddDx(aw => {
                _heartsDiv.Empty();
                // A passed dictionary wins; otherwise the fetched result is used.
                ShowHearts(hearts ?? (Dictionary<string, HeartRecord>)aw.Result);
                Gameon.Start();
                Project.Config.AllLoaded = true;
            })
            .Commit();
        }

        public void ShowHearts(Dictionary<string, HeartRecord> hearts) {
            var top = 0;

            List<HeartRecord> heartList = new List<HeartRecord>();
            foreach(var pair in hearts) {
                heartList.Add(pair.Value);
            }
            // Sorts newest modification first: for values 500 and 300, the comparer returns 300 -
            // 500 = -200, so 500 comes first.
            heartList.Sort((s1, s2) => s2.utc_modified - s1.utc_modified);

            // When IsPop, the heart named by PopId is read from Data.Hearts, the latest fetch, and
            // drawn first; the loop then skips it.
            var hid = GladHeartsMain.PopId;
            if (GladHeartsMain.IsPop) {
                AddHeartToPage(top, Data.Hearts[GladHeartsMain.PopId]);
                top += 170;
            }
            foreach (HeartRecord heart in heartList) {
                if (hid != null && heart.id == hid) continue;
                AddHeartToPage(top, heart);
                top += 170;
                // top alternates 0 then 170; the second heart pushes it to 340, which resets it to
                // 0 and adds a break. A pop heart at 0 pairs with the first listed heart.
                if (top > 170) {    // two to a row
                    top = 0;
                    _heartsDiv.Append("<br/>");
                }
            }
        }

        public void AddHeartToPage(int top, HeartRecord heart) {
            // Metrics stored for this picture are used when present; otherwise the defaults are
            // 120, 75, 336 and 285.
            string hpic = heart.url ?? DefaultUrl;
            _metrics = Asker.Metrics[hpic] ?? (HeartMetrics)(object)new Dictionary(
                "top", 120,
                "left", 75,
                "width", 336,
                "height", 285
            );
            jQueryObject theHeart = CreateHeart(heart);

            jQueryObject btns = jQuery.FromHtml("<div class='HeartBtns'/>");
            jQuery.FromHtml("<div class='EditHeartBtn'>edit</div>")
            .Click(EditButton)
            .AppendTo(btns)
            .Attribute("title", "edit this heart");
            jQuery.FromHtml("<div class='RemHeartBtn'><img src='/files/pnx/img2/close20.png' ></div>")
            .Click(RemButton)
            .AppendTo(btns)
            .Attribute("title", "delete this heart");
            // Edit and remove become visible through ShowX only when OwnsHeart approves the
            // hovered element.
            theHeart.Prepend(btns)
            .MouseEnter(e => {
                if (OwnsHeart(jQuery.FromElement(e.Target))) theHeart.AddClass("ShowX");
            })
            .MouseLeave(e => {
                theHeart.RemoveClass("ShowX");
            })
            .CSS(new Dictionary("top", top));
            // The image is shifted up and left by the metric offsets, so its text area lines up
            // with the text box.
            jQuery.FromHtml("<img class='HeartImg'/>")
            .Attribute("src", heart.url ?? DefaultUrl)
            .CSS(new Dictionary("top", -_metrics.top, "left", -_metrics.left))
            .PrependTo(theHeart);
            // The heart goes into the page before measuring, since heights are read from the
            // laid-out element.
            _heartsDiv.Append(theHeart);

            jQueryObject heartText = theHeart.Find("div.HeartText");
            // Text whose scroll height exceeds its inner height is clipped, so a "more..." button
            // that opens MorePop is added.
            if (heartText.Length > 0 && heartText.GetInnerHeight() < heartText[0].ScrollHeight) {
                jQuery.FromHtml("<div class='MoreHeartBtn'>more...</div>")
                .Click(MoreButton)
                .Data("id", heart.id)
                .AppendTo(theHeart);
            }
            jQuery.FromHtml("<div class='FBHeartShareBtn'/>")
            .Append(MyFacebook.FbShareBtn(heart, "<img src='/files/pnx/img2/FBShareBtn65x22.png'>"))
            .AppendTo(theHeart);
        }

        public jQueryObject CreateHeart(HeartRecord heart) {
            string txt = HeartData.Htmlify(heart.text);
            // A missing url is written back onto the record as the default, so the record attached
            // with Data also carries it.
            heart.url = heart.url ?? DefaultUrl;
            jQueryObject theHeart =
            jQuery.FromHtml("<div class='Heart HeartHeight'/>")
            .Append(
            jQuery.FromHtml("<div class='HeartText'/>")
            .Html(txt)
            .CSS(new Dictionary("width", _metrics.width, "height", _metrics.height))
            ).Data("heart", heart);
            // The tooltip date and place appear only when a country code was stored.
            if (!String.IsNullOrEmpty(heart.country_code))
                theHeart.Attribute("title", String.Format("{0} - {1} {2}, {3}",
                    new Date(heart.utc_modified).Format("MMMM d yyyy hh:mm tt"),
                    heart.city, heart.region_name, heart.country_code
                ));
            return theHeart;
        }

        // Return true if this is the one the Browser owns
        public bool OwnsHeart(jQueryObject el) {
            // The heart comes from the data attached to the enclosing div.Heart; admins own every
            // heart.
            HeartRecord heart = (HeartRecord)el.Closest("div.Heart").GetDataValue("heart");
            return heart != null && (BrowserUser.Session.admin || heart.uid == BrowserUser.Data.id);
        }

        // Save the heart to database
        public void ReplaceHeart(HeartRecord heart) {
            // Saves, then reloads every heart from the store.
            new Await().AddAw(Data.SaveHeartDataAw, heart)
                .AddFn(LoadHearts).Commit();
        }

        public void AddButton(jQueryEvent e) {
            HelpTip.ClearTips();
            // Opens the asker with no heart, for a new entry.
            Asker.PopAsker();
        }

        public void MoreButton(jQueryEvent e) {
            HeartRecord heart = (HeartRecord)jQuery.FromElement(e.Target).Closest(".Heart").GetDataValue("heart");
            MorePop.Show(heart);
        }

        public void RemButton(jQueryEvent e) {
            // The removal runs only after the confirm result passes RequireResultAw with true, and
            // it is followed by a full reload.
            new Await().AddAw(Pop.OkCancelAw, "Remove for sure?").AddAw(Await.RequireResultAw, true)
            .AddDx(y => {
                HeartRecord heart = (HeartRecord)jQuery.FromElement(e.Target).Closest("div.Heart").GetDataValue("heart");
                new Await().AddAw(Data.RemHeartAw, heart.id)
                .AddFn(LoadHearts).Commit();
            }).Commit();
        }

        public void EditButton(jQueryEvent e) {
            HeartRecord heart = (HeartRecord)jQuery.FromElement(e.Target).Closest("div.Heart").GetDataValue("heart");
            HelpTip.ClearTips();
            // Opens the asker preloaded with the clicked heart.
            Asker.PopAsker(heart);
        }
    }
}

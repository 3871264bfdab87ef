/*
 * Runs a single modal editor in which a visitor writes a heart's text and picks one of several
 * heart images, then stores the record through GladHeartsMain.MyHearts. PopAsker builds the
 * dialog, takes a JSON snapshot of the record being edited and wires the buttons, the image
 * choices and a TinyMce editor onto the textarea. Every keystroke copies the editor's HTML into an
 * outline box drawn over the chosen image, and ReMetric sizes that box for each image from the
 * Metrics table. DoneButton or the cancel handler tears the dialog down. All state sits in static
 * fields, so only one dialog can be open at a time.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using System.Serialization;
using SudoNsb;
using jQueryApi;
using jQueryApi.UI;
using jQueryApi.UI.Widgets;

namespace GladHearts
{
    public  static class Asker
    {
        /// <summary>
        /// Each choice image src must match a key in Metrics, or ReMetric falls back to its default
        /// sizes; the ids here are the ones the code later selects by.
        /// </summary>
        private const string AskerHtml = @"
    <button id='HeartAskerDone' title='click here when you are finished:HelpTipTop:click here when you are finished'>add now</button>
    <button id='HeartAskerCancel'>cancel</button>
    <div id='ChooseWrapper'>
    <div class='HeartChoice'><img src='/files/belrinia/img/heart2.png'></div>
    <div class='HeartChoice' title=':HelpTipRight:click on these hearts to
change your heart image'><img src='/files/belrinia/img/TurquoiseHeart.png'></div>
    <div class='HeartChoice'><img src='/files/belrinia/img/BlackHeartSwirls.png'></div>
    <div class='HeartChoice'><img src='/files/belrinia/img/PinkSkyHeart.png'></div>
    <div class='HeartChoice'><img src='/files/belrinia/img/MusicHeart800.png'></div>
    <div class='HeartChoice'><img src='/files/belrinia/img/CreamHeart800.png'></div>
    <div class='HeartChoice'><img src='/files/belrinia/img/GreenYellowHeart800.png'></div>
    <div class='HeartChoice'><img src='/files/belrinia/img/PinkTwinHearts800.png'></div>
    <div class='HeartChoice'><img src='/files/belrinia/img/PinkDiaphonousHeart800.png'></div>
    </div>
    <div class='AskerTextWrapper Heart'>
        <img class='HeartImg' src='/files/belrinia/img/heart2.png'/>
        <div id='AskerOutline' class='HeartText'></div>
        <div title=':HelpTipLeft:enter your heart text here

the first few lines will
be featured in the heart

the rest will be seen when
a person clicks on <i>more...</i>' style='margin-top: 20px'><textarea id='HeartAskerText' class=''></textarea></div>
    </div>
";
        /// <summary>
        /// Added to the page once, keyed by this class's full name, the first time PopAsker runs.
        /// </summary>
        private const string Css = @"
#AskerThinLine {
    border: 2px solid #B00;
    margin: 0;
    padding: 0;
    border-radius: 14px;
    min-height: 550px;
}
.AskerTextWrapper {
    display: inline-block;
    position: relative;
    margin: 50px 30px 0 30px;
    vertical-align: top;
}
#HeartAsker {
    position: absolute;
    width: 650px;
    background: rgba(255,255,255,.8);
    border-radius: 20px;
    border: 6px solid rgba(0,0,0,.6);
}
#HeartAskerDone, #HeartAskerCancel {
    float: right;
    margin: 8px 20px 8px 0;
}
#AskerOutline {
    position: realitive;
    border: 1px dashed rgb(224,255,0);
}
#HeartAskerText {
    position: relative;
    height: 220px;
    margin: 2px 0 20px 0;
    padding: 2px 4px;
    border: none transparent;
    background: rgba(255,255,255,.85);
    font-size: 12pt;
    font-family: open sans-serif, arial;
    line-height: 14pt;
    text-align: left;
    overflow-x: hidden;
    overflow-y: auto;
}
#ChooseWrapper {
    display: inline-block;
    float: right;
    width: 120px;
    height: 100%;
    text-align: center;
    vertical-align: top;
    clear: both;
}
div.HeartChoice {
    display: inline-block;
    width: 50px;
    margin: 5px;
    padding: 0;
    border: 1px solid transparent;
    border-radius: 11px;
    background-color: transparent;
}
div.HeartChoice:hover {
    background-color: rgba(0,0,0,.15);
}
div.HeartChoice img {
    width: 100%;
    height: 100%;
}
div.BelriniaPop.NsbPopInfo.FBShare {
    border-radius: 8px;
    border: 8px solid rgba(0,0,0,.5);
}
div.BelriniaPop.NsbPopInfo.FBShare > div.NsbPopMsg {
    padding: 20px;
    margin: 0;
    font-size: 16pt;
    line-height: 19pt;
    text-align: left;
    font-style: normal;
    font-weight: normal;
    text-align: center;
    vertical-align: top;
    font-family: open sans-serif, arial;
    color: #FFF;
    background: #6d84b4;
    border: 1px solid #355998;
    border-radius: 0;
}
div.BelriniaPop.NsbPopInfo.FBShare > div.NsbPopMsg h2 {
    color: #FFF;
    font-weight: normal;
    font-size: 22pt;
    font-family: 'lucida grande', tahoma, verdana, arial, sans-serif;
    margin: 0 0 22px 0;
}
div.BelriniaPop.NsbPopInfo.FBShare > div.NsbPopMsg button {
    margin: 0 20px;
    color: #006;
    background: #FFF;
    font-weight: normal;
    font-size: 11pt;
    font-family: 'lucida grande', tahoma, verdana, arial, sans-serif;
    border: 2px raised #007;
    padding: 4px 8px;
}
";

        private static string FbAskHtml = @"
<h2>Share this heart on facebook?</h2>
<button id='NotOnFb'>no thank you</button>
<button id='ShareOnFb'>yes share it please :)</button>
";

        /// <summary>
        /// Keyed by image src. top and left are how far the heart image is shifted up and left
        /// behind the text, and width and height size the outline box over it.
        /// </summary>
        public static readonly Dictionary<string, HeartMetrics> Metrics = (Dictionary<string, HeartMetrics>)(object) new Dictionary
        (
            "/files/belrinia/img/heart2.png", new Dictionary("top", 80, "left", 46, "width", 420, "height", 246),
            "/files/belrinia/img/TurquoiseHeart.png", new Dictionary("top", 120, "left", 60, "width", 380, "height", 202),
            "/files/belrinia/img/PinkSkyHeart.png", new Dictionary("top", 90, "left", 25, "width", 450, "height", 119),
            "/files/belrinia/img/BlackHeartSwirls.png", new Dictionary("top", 105, "left", 35, "width", 420, "height", 158),
            "/files/belrinia/img/MusicHeart800.png", new Dictionary("top", 40, "left", 44, "width", 370, "height", 119),
            "/files/belrinia/img/CreamHeart800.png", new Dictionary("top", 95, "left", 25, "width", 436, "height", 119),
            "/files/belrinia/img/GreenYellowHeart800.png", new Dictionary("top", 90, "left", 50, "width", 380, "height", 160),
            "/files/belrinia/img/PinkTwinHearts800.png", new Dictionary("top", 80, "left", 55, "width", 380, "height", 160),
            "/files/belrinia/img/PinkDiaphonousHeart800.png", new Dictionary("top", 120, "left", 75, "width", 336, "height", 285)
        );

        /// <summary>
        /// Root element of the open dialog; DoneButton and cancel remove it.
        /// </summary>
        private static PositionObject _asker;
        private static HeartRecord _heart;
        private static HeartMetrics _metrics;
        private static jQueryObject _askerOutline;
        private static jQueryObject _askerText;
        /// <summary>
        /// JSON of the record when the dialog opened. It is empty for a new heart, so any
        /// stringified record differs from it and is saved.
        /// </summary>
        private static string _lastHeart;
        /// <summary>
        /// Lets callers open the dialog with no argument, which arrives as a null heart and starts
        /// a new one.
        /// </summary>
        [AlternateSignatureAttribute]
        public static extern void PopAsker();

        /// <summary>
        /// Lets ReMetric and the editor setup call CopyText without an event.
        /// </summary>
        [AlternateSignatureAttribute]
        public static extern void CopyText();

        /// <summary>
        /// Saves only when the trimmed text is non-empty and the record's JSON differs from
        /// _lastHeart. For example, editing a heart and pressing done with unchanged text and image
        /// sends nothing. The editor is detached before the dialog that holds its textarea is
        /// removed.
        /// </summary>
        public static void DoneButton(jQueryEvent e)
        {
            var text = (_askerText.GetHtml() ?? "").TrimEnd();
            var src = _asker.Find("img.HeartImg").GetAttribute("src");

            if (!string.IsNullOrEmpty(text))
            {
                _heart.text = text;
                _heart.url = src;
                if (Json.Stringify(_heart) != _lastHeart)
                {
                    GladHeartsMain.MyHearts.ReplaceHeart(_heart);
                    Snsb.Ping(GladHeartPingItems.SaveHeart);
                }
            }
            TinyMce.Remove("#HeartAskerText");
            _asker.Remove();
            Surface.Hider(false);
            HelpTip.ClearTips();
        }

        /// <summary>
        /// The order matters: ReMetric and CopyText use _askerOutline and _askerText, so both must
        /// be found before ReMetric runs at the end of the DOM setup. Help tips are added only
        /// after the TinyMce editor has finished initialising.
        /// </summary>
        public static void PopAsker(HeartRecord heart)
        {
            FbApi.ForLogin(delegate(FbAuthResponse e) { });
            // A null heart creates a fresh record with a new id and sends the NewHeart ping;
            // otherwise it snapshots the record and sends EditHeart.
            _heart = heart;
            if (_heart == null)
            { // new heart creator
                _lastHeart = "";
                _heart = new HeartRecord
                {
                    id = Snsb.NewId
                };
                Snsb.Ping(GladHeartPingItems.NewHeart);
            }
            else
            {
                _lastHeart = Json.Stringify(_heart);
                Snsb.Ping(GladHeartPingItems.EditHeart);
            }
            Surface.Hider(true);
            MyCss.AddStyleOnce(typeof(Asker).FullName, Css);
            // Clicking anywhere on the dialog returns focus to the text field.
            _asker = (PositionObject)jQuery.FromHtml("<div id='HeartAsker' class='AboveHider'/>")
                .Click(delegate { _askerText.Focus(); });
            _asker.AppendTo(Document.Body);
            jQuery.FromHtml(AskerHtml).AppendTo(_asker);
            jQuery.Select("#HeartAskerDone").Click(DoneButton);

            // Change the "add now" to "done"
            if (heart != null) jQuery.Select("#HeartAskerDone").Html("done");

            // Same teardown as DoneButton but nothing is saved, and a CancelHeart ping is sent.
            jQuery.Select("#HeartAskerCancel").Click(delegate
            {
                TinyMce.Remove("#HeartAskerText");
                _asker.Remove();
                Surface.Hider(false);
                HelpTip.ClearTips();
                Snsb.Ping(GladHeartPingItems.CancelHeart);
            });
            _asker.Position(new PositionOptions("my", "center", "at", "center", "of", Window.Self, "collision", "fit fit"));
            _askerOutline = _asker.Find("#AskerOutline").Click(delegate { _askerText.Focus(); });
            _askerText = _asker.Find("#HeartAskerText");
            // Blurring the textarea pulls focus back after 100 ms, so typing always lands in the
            // editor.
            _askerText.Keyup(CopyText).Blur(delegate { Snsb.Defer(delegate { _askerText.Focus(); }, 100); });
            _askerText.Value(_heart.text ?? "").Focus();
            // Records without a url start on the first choice image.
            _asker.Find("img.HeartImg").Attribute("src", _heart.url ?? "/files/belrinia/img/heart2.png");
            _asker.Find("div.HeartChoice img").Click(ChangeHeart).Attribute("title", "click to choose this heart");
            ReMetric();

            // ReSharper disable UseObjectOrCollectionInitializer
            // ReSharper disable InconsistentNaming
            var mce_config = TinyMce.SimpleEdit;
            // Once the editor exists, it is focused, CopyText is hooked to its keyup, change, redo
            // and undo events, and any blur schedules a refocus. A deferred CopyText then fills
            // the outline with the starting text.
            mce_config["setup"] = (Action<object>) (ed =>
            {
                Snsb.Defer(() => { Script.Literal(@"{0}.focus()", ed); });
                Script.Literal(@"{0}.on('keyup change redo undo', {1})", ed, new Action(CopyText));
                var focuser = new Action(() => Snsb.Defer(() => { Script.Literal(@"{0}.focus()", ed); }));
                Script.Literal(@"{0}.on('blur', {1})", ed, focuser);
                Snsb.Defer(CopyText);
            });
            mce_config["content_css"] = @"/files/belrinia/css/asker.tinymce.css";
            // ReSharper restore InconsistentNaming
            // ReSharper restore UseObjectOrCollectionInitializer
            new Await()
                .AddAw(TinyMce.InitAw, "#HeartAskerText", mce_config)
                .AddDx(e => HelpTip.AddTips(_asker))
                .Commit();
        }

        /// <summary>
        /// Mirrors the field's current HTML into the outline box so the text is previewed over the
        /// heart image.
        /// </summary>
        public static void CopyText(jQueryEvent e)
        {
            _askerOutline.Html(_askerText.GetHtml());
        }

        /// <summary>
        /// Takes the clicked choice's src as the main heart image, then resizes the outline for it.
        /// </summary>
        public static void ChangeHeart(jQueryEvent e)
        {
            var src = jQuery.FromElement(e.Target).GetAttribute("src");
            _asker.Find("img.HeartImg").Attribute("src", src);
            jQuery.Select("#HeartAskerText").Focus();
            ReMetric();
        }

        /// <summary>
        /// For heart2.png the image is shifted to top -80 and left -46, the outline becomes 420 by
        /// 246 and the textarea 416 wide. The textarea is 4 narrower than the outline, which
        /// matches its 2px left and right padding.
        /// </summary>
        private static void ReMetric()
        {
            var src = _asker.Find("img.HeartImg").GetAttribute("src");
            // A src missing from Metrics gets the same sizes as the PinkDiaphonousHeart entry.
            _metrics = Metrics[src] ?? (HeartMetrics)(object) new Dictionary("top", 120, "left", 75, "width", 336, "height", 285);
            _asker.Find("img.HeartImg").CSS(new Dictionary("top", -_metrics.top, "left", -_metrics.left));
            _askerOutline.CSS(new Dictionary("width", _metrics.width, "height", _metrics.height));
            _askerText.CSS(new Dictionary("width", _metrics.width - 4));
            CopyText();
        }
    }

    /// <summary>
    /// Event names passed to Snsb.Ping when a heart is created, edited, saved or cancelled.
    /// </summary>
    public abstract class GladHeartPingItems : PingItems
    {
        public const string CancelHeart = "CancelHeart";
        public const string SaveHeart = "SaveHeart";
        public const string NewHeart = "NewHeart";
        public const string EditHeart = "EditHeart";
    }
}

/*
 * Builds page overlays with jQuery and jQuery UI positioning: a dimming layer, tips read from
 * title attributes, and centred message boxes above the layer. Each class adds its CSS to the head
 * once, keyed by its type name. Pop.Show raises the layer before adding its box, and CloseAll
 * removes every box and the layer together.
 */
using System;
using System.Html;
using jQueryApi;
using jQueryApi.UI;
using jQueryApi.UI.Widgets;

namespace SudoNsb {
    public static class Surface {
        /// <summary>
        /// Layer order: the hider at 1000, AboveHider elements at 1001, help tips at 1002.
        /// </summary>
        private const string Css = @"
#HiderSurface {
    position: absolute;
    top: 0;
    left: 0;
    width: 100%;
    z-index: 1000;
    background: #000;
    opacity: .5;
}
.AboveHider {
    z-index: 1001;
}
";

        // Lays a translucent layer over the whole page beneath elements of class AboveHider
        public static void Hider(bool show) {
            MyCss.AddStyleOnce(typeof(Surface).FullName, Css);
            // Removing first keeps at most one layer, and a new layer carries none of the click
            // handlers bound to the old one.
            jQuery.Select("#HiderSurface").Remove();
            if (show) {
                jQuery.FromHtml("<div id='HiderSurface'/>").AppendTo(Document.Body);
                ReSurface();
            }
        }

        public static void ReSurface() {
            // Uses the document's height, not the window's, so the layer also covers content
            // scrolled below; a page that grows later needs another call.
            jQuery.Select("#HiderSurface").CSS(new Dictionary("height", Script.Literal("$(document).height()")));
        }
    }

    public static class HelpTip {
        private const string Css = @"
div.HelpTip {
    position: absolute;
    max-width: 220px;
    padding: 6px 10px;
    font-size: 10pt;
    line-height: 13pt;
    white-space: pre-line;
    color: #000;
    background: #FFC;
    border: 1px solid #999;
    border-radius: 6px;
    z-index: 1002;
}
";

        // Titles read "plain title:HelpTipTop:tip text" (or Right, Left); shows the tip beside its element
        public static void AddTips(jQueryObject el) {
            MyCss.AddStyleOnce(typeof(HelpTip).FullName, Css);
            el.Find("[title*=':HelpTip']").Each((i, item) => {
                jQueryObject target = jQuery.FromElement(item);
                // The capturing group keeps the matched side in the array: "Name:HelpTipRight:Type
                // your name" gives ["Name", "HelpTipRight", "Type your name"].
                string[] parts = (string[])Script.Literal("{0}.split(/:(HelpTip\\w+):/)", target.GetAttribute("title"));
                target.Attribute("title", parts[0]);
                // Any side other than HelpTipTop or HelpTipRight places the tip on the left.
                string side = parts[1];
                // The tip goes into el, not into target, and its text is inserted as HTML.
                PositionObject tip = (PositionObject)jQuery.FromHtml("<div class='HelpTip'/>").Html(parts[2]).AppendTo(el);
                // The 10 pixel offsets leave a gap from the element; collision none keeps the tip
                // on its side even past the window edge.
                tip.Position(new PositionOptions(
                    "my", side == "HelpTipTop" ? "center bottom-10" : side == "HelpTipRight" ? "left+10 center" : "right-10 center",
                    "at", side == "HelpTipTop" ? "center top" : side == "HelpTipRight" ? "right center" : "left center",
                    "of", target,
                    "collision", "none"
                ));
            });
        }

        public static void ClearTips() {
            jQuery.Select("div.HelpTip").Remove();
        }
    }

    public class PopOptions {
        public string Msg;
        public string Classes;
        public Action<PopOptions> ModifyFn;
        public Pop Pop;
    }

    public class Pop {
        private const string Css = @"
div.PnxPop {
    position: absolute;
    min-width: 240px;
    text-align: center;
    background: #FFF;
    border-radius: 8px;
}
div.PnxPop > div.NsbPopMsg {
    padding: 20px;
}
div.PnxPop > button {
    margin: 0 10px 16px 10px;
}
";

        public jQueryObject Element;

        // Shows options.Msg over the hider; a click outside the pop closes it
        public static void Info(Action<PopOptions> fill) {
            PopOptions options = new PopOptions();
            fill(options);
            options.Pop = Show(options.Msg, options.Classes);
            // Show has just made a fresh layer, so this handler does not pile up over repeated
            // calls.
            jQuery.Select("#HiderSurface").Click(e => CloseAll());
            if (options.ModifyFn != null) options.ModifyFn(options);
            // Centring comes after ModifyFn so anything it adds counts in the box's size.
            options.Pop.Center();
        }

        // aw.Result is true for ok, false for cancel
        public static void OkCancelAw(Await aw, string msg) {
            // No handler on the layer here: only a button closes this box and continues the chain.
            Pop pop = Show(msg, "NsbPopOkCancel");
            jQuery.FromHtml("<button class='NsbPopOk'>ok</button>").Click(e => pop.Answer(aw, true)).AppendTo(pop.Element);
            jQuery.FromHtml("<button class='NsbPopCancel'>cancel</button>").Click(e => pop.Answer(aw, false)).AppendTo(pop.Element);
            pop.Center();
        }

        public static void CloseAll() {
            jQuery.Select("div.PnxPop").Remove();
            Surface.Hider(false);
        }

        private static Pop Show(string msg, string classes) {
            MyCss.AddStyleOnce(typeof(Pop).FullName, Css);
            Surface.Hider(true);
            Pop pop = new Pop();
            pop.Element = jQuery.FromHtml("<div class='PnxPop NsbPopInfo AboveHider'/>")
            .AddClass(classes)
            .Append(jQuery.FromHtml("<div class='NsbPopMsg'/>").Html(msg))
            .AppendTo(Document.Body);
            return pop;
        }

        private void Center() {
            ((PositionObject)Element).Position(new PositionOptions("my", "center", "at", "center", "of", Window.Self, "collision", "fit"));
        }

        private void Answer(Await aw, bool ok) {
            // Result is set before Done because the next step reads it; closing first leaves no
            // overlay when that step runs.
            CloseAll();
            aw.Result = ok;
            aw.Done();
        }
    }
}

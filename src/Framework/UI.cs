/*
 * Renders an HTML page as a single posted form. Window writes, in order, the hidden status fields
 * from XStatus, the tab links, the toolbar buttons, the messages, the input form and the result
 * grid, then a script block. Buttons post their key as ZZEventStatus and either a page number or
 * '' as ZZEventArgs, which BaseAction.Process reads on the next request. Fields read their values
 * back from the posted form, so a page keeps its input between requests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using Dot.StreamObject;
using Ixlelin.Framework.Util;
using E = System.Web.HttpUtility;

namespace Ixlelin.Framework.UI {
	public class XStatus : Dictionary<String, String> {
		public void OnInit(HttpContext objHttpContext) {
			foreach(String aKey in new String[] { "ZZLiveBlock", "ZZEventStatus", "ZZEventArgs", "ZZVIEW_STATUS_CODE", "LOGON_LANG" }) {
				// Writing through base stores each key directly and leaves "" for any value
				// missing from the request.
				base[aKey]	= objHttpContext.Request[aKey] ?? "";
			}
		}

		/// <summary>
		/// Hides the Dictionary indexer so that reading a missing key gives "" instead of throwing;
		/// a call made through a Dictionary reference still reaches the base indexer.
		/// </summary>
		public new String this[String aKey] {
			get { String aValue; return TryGetValue(aKey, out aValue) ? aValue : ""; }
			set { base[aKey] = value; }
		}

		// ZZEventStatus is left out: the clicked button sends it.
		public void CodeBlock(TextWriter objTextWriter) {
			// Every other key becomes a hidden input, so the next post sends it back.
			foreach(KeyValuePair<String, String> aStatus in this.Where(a => a.Key != "ZZEventStatus")) {
				objTextWriter.Write("<input type=hidden name=\"{0}\" value=\"{1}\">", E.HtmlEncode(aStatus.Key), E.HtmlEncode(aStatus.Value));
			}
		}
	}

	public class WebBrowser {
		public String	UGET_CODE, Data_Viewer, ACTIVE_FIELD;
	}

	public class WebTextBox {
		public String		Name, Caption = "", STATUS_CODE, OnBlurEvents = "", UGET_CODE;
		public Int32		Length, Height, Decimal_Point, COLSPAN, ROWSPAN, Index;
		public Boolean		Compulsory, NEW_LINE, NEW_CELL, LINE_REVEAL;
		public WebBrowser	Browser;
		private String		sText;

		// A field keeps its posted value until the page sets another.
		public String Text {
			get { return sText ?? ZZGeneral.XRequest(Name); }
			set { sText = value; }
		}

		public virtual void Render(TextWriter objTextWriter) {
			// NEW_LINE closes the current table row and opens a new one, so fields flow along one
			// row until a field asks for a new line.
			if(NEW_LINE) {
				objTextWriter.Write("</tr><tr>");
			}
			// Each field takes two cells: the caption, followed by " *" when compulsory, and then
			// the input spanning COLSPAN columns.
			objTextWriter.Write("<td>{0}{1}</td><td colspan={2}>", E.HtmlEncode(Caption), Compulsory ? " *" : "", COLSPAN);
			Input(objTextWriter);
			objTextWriter.Write("</td>");
		}

		protected virtual void Input(TextWriter objTextWriter) {
			Input(objTextWriter, "size=" + Length + " onblur=\"" + E.HtmlEncode(OnBlurEvents) + "\"");
			if(Browser != null) {
				// The lookup button passes UGET_CODE, Data_Viewer, ACTIVE_FIELD and the field's
				// name to the page's ZZBrowser function, and the whole onclick text is
				// HTML-encoded.
				objTextWriter.Write("<button type=button onclick=\"{0}\">...</button>", E.HtmlEncode("ZZBrowser('" + Browser.UGET_CODE + "','" + Browser.Data_Viewer + "','" + Browser.ACTIVE_FIELD + "','" + Name + "');"));
			}
		}

		protected void Input(TextWriter objTextWriter, String aAttributes) {
			objTextWriter.Write("<input name=\"{0}\" value=\"{1}\" tabindex={2} {3}>", E.HtmlEncode(Name), E.HtmlEncode(Text), Index, aAttributes);
		}
	}

	public class WebDateBox : WebTextBox {
		protected override void Input(TextWriter objTextWriter) {
			Input(objTextWriter, "type=date");
		}
	}

	public class WebDigitBox : WebTextBox {
		protected override void Input(TextWriter objTextWriter) {
			// Decimal_Point sets the step, so 2 gives 10^-2 = 0.01 and 0 gives 1; InvariantCulture
			// keeps a dot as the separator whatever the server culture.
			Input(objTextWriter, "type=number step=" + Math.Pow(10, -Decimal_Point).ToString(CultureInfo.InvariantCulture));
		}
	}

	public class WebCheckBox : WebTextBox {
		protected override void Input(TextWriter objTextWriter) {
			// The box is checked only when Text is exactly "1". An unchecked box posts nothing, so
			// afterwards Text reads "" from the request.
			objTextWriter.Write("<input type=checkbox name=\"{0}\" value=1 tabindex={1}{2}>", E.HtmlEncode(Name), Index, Text == "1" ? " checked" : "");
		}
	}

	public class WebOption : WebTextBox {
		public VContexts	Option;

		protected override void Input(TextWriter objTextWriter) {
			objTextWriter.Write("<select name=\"{0}\" tabindex={1}>", E.HtmlEncode(Name), Index);
			foreach(KeyValuePair<String, Object> aOption in Option) {
				// The entry whose key equals Text is marked selected, so an empty Text selects the
				// blank All_Opt entry.
				objTextWriter.Write("<option value=\"{0}\"{1}>{2}</option>", E.HtmlEncode(aOption.Key), aOption.Key == Text ? " selected" : "", E.HtmlEncode(aOption.Value.ToString()));
			}
			objTextWriter.Write("</select>");
		}
	}

	public class WebHideBox : WebTextBox {
		/// <summary>
		/// Overriding Render rather than Input means no caption cells or row break are written for
		/// this field.
		/// </summary>
		public override void Render(TextWriter objTextWriter) {
			Input(objTextWriter, "type=hidden");
		}
	}

	public class WebCaption : WebTextBox {
		protected override void Input(TextWriter objTextWriter) {
			objTextWriter.Write(E.HtmlEncode(Text));
		}
	}

	public class WebTR {
	}

	public class XForm {
		public String			ZZLiveBlock, UID_CODE, LOGON_LANG;
		public StreamContext	Trans;
		private List<WebTextBox>	oObjects	= new List<WebTextBox>();
		private List<VContexts>		oXFuns		= new List<VContexts>();

		public void AddObject(WebTextBox objWebTextBox) {
			oObjects.Add(objWebTextBox);
		}

		public void AuthObject(WebCaption objWebCaption) {
			// Inserted at the front, so it renders before every field, whenever those were added.
			oObjects.Insert(0, objWebCaption);
		}

		public void AddXFuns(VContexts aXFuns) {
			oXFuns.Add(aXFuns);
		}

		public void Render(TextWriter objTextWriter) {
			objTextWriter.Write("<table class=form><tr>");
			oObjects.ForEach(a => a.Render(objTextWriter));
			objTextWriter.Write("</tr></table>");
			foreach(VContexts aXFuns in oXFuns) {
				// XEVENT_CODE is written as the button's onclick script, and Caption as its label.
				objTextWriter.Write("<button type=button id=\"{0}\" onclick=\"{1}\">{2}</button>", E.HtmlEncode(aXFuns.getValue("BUTTON_ID")), E.HtmlEncode(aXFuns.getValue("XEVENT_CODE")), E.HtmlEncode(aXFuns.getValue("Caption")));
			}
		}
	}

	public class WebBTNS : VContexts {
		public void Render(TextWriter objTextWriter) {
			foreach(KeyValuePair<String, Object> aButton in this) {
				// Each button submits the form with its key as ZZEventStatus after clearing
				// ZZEventArgs, so a toolbar action does not carry the page number from an earlier
				// pager click.
				objTextWriter.Write("<button name=ZZEventStatus value=\"{0}\" onclick=\"ZZEventArgs.value=''\">{1}</button>", E.HtmlEncode(aButton.Key), E.HtmlEncode(aButton.Value.ToString()));
			}
		}
	}

	public class WebPanels : VContexts {
		public void Render(TextWriter objTextWriter) {
			foreach(KeyValuePair<String, Object> aPanel in this) {
				objTextWriter.Write("<a class=tab href=\"{0}\">{1}</a> ", E.HtmlEncode(aPanel.Key), E.HtmlEncode(aPanel.Value.ToString()));
			}
		}
	}

	public class WebCells {
		public Wxf				WXFLite;
		public String			Name, ZZLiveBlock, DbName, LOGON_LANG, LOGON_CACHE, OperationMode, STATUS_CODE, VIEW_STATUS_CODE;
		public StreamContext	Trans;
		public Boolean			CHECKBOX, PickUp, AsyncWxfPage, Wxf_LLViewer;
		public Int32			PageSize;
		private List<String[]>	oRows	= new List<String[]>();

		// The asked page comes in ZZEventArgs; a pager button runs the search again for it.
		public void Process() {
			Int32	aPage;
			Int32.TryParse(ZZGeneral.XRequest("ZZEventArgs"), out aPage);
			if(WXFLite != null) {
				// Page numbers start at 1, and 0, negative or unparseable values show the first
				// page. Page 3 with a PageSize of 20 skips 40 rows and takes the next 20; a page
				// past the end gives no rows.
				oRows	= WXFLite.Rows.Skip((Math.Max(aPage, 1) - 1) * PageSize).Take(PageSize).ToList();
			}
		}

		public void Render(TextWriter objTextWriter) {
			objTextWriter.Write("<table class=grid id=\"{0}\">", E.HtmlEncode(Name));
			if(WXFLite != null) {
				objTextWriter.Write("<tr>");
				WXFLite.Columns.ForEach(a => objTextWriter.Write("<th>" + E.HtmlEncode(a.Caption) + "</th>"));
				foreach(String[] aRow in oRows) {
					// Each data row closes the header row or the previous row before opening its
					// own.
					objTextWriter.Write("</tr><tr>");
					foreach(String aCell in aRow) {
						objTextWriter.Write("<td>" + E.HtmlEncode(aCell) + "</td>");
					}
				}
				objTextWriter.Write("</tr>");
			}
			objTextWriter.Write("</table>");
			// There is one pager button per started page: with 45 records and a PageSize of 20, i
			// runs from 1 to 3, because (3-1)*20 = 40 < 45 while (4-1)*20 = 60 is not. Each button
			// posts SEARCH with its page number in ZZEventArgs.
			for(Int32 i = 1; WXFLite != null && (i - 1) * PageSize < WXFLite.RecordCount; i++) {
				objTextWriter.Write("<button name=ZZEventStatus value=SEARCH onclick=\"ZZEventArgs.value={0}\">{0}</button>", i);
			}
		}
	}

	public class WebDocViewer {
		public String	FileUrl;

		public void Render(TextWriter objTextWriter) {
			objTextWriter.Write("<iframe src=\"{0}\" style=\"width:100%;height:95vh\"></iframe>", E.HtmlEncode(FileUrl));
		}
	}

	public class Window {
		public String			ZZLiveBlock, DbName, VIEW_STATUS_CODE, UID_CODE, LOGON_LANG, APP_PATH, Template, Java_Script = "";
		public StreamContext	Trans;
		public XStatus			WindowsStatus;
		private WebPanels		oPanels;
		private WebBTNS			oToolBar	= new WebBTNS();
		private XForm			oForm;
		private WebCells		oCells;
		private List<String>	oMessages	= new List<String>();

		public void AddPanels(WebPanels objWebPanels) {
			oPanels	= objWebPanels;
		}

		public void AddToolBar(WebBTNS objWebBTNS) {
			oToolBar	= objWebBTNS;
		}

		public void AddWebForm(XForm objXForm) {
			oForm	= objXForm;
		}

		public void AddWxfPanel(WebCells objWebCells) {
			oCells	= objWebCells;
		}

		public void MessageBox(String aMessage) {
			oMessages.Add(aMessage);
		}

		public void OnInit(HttpContext objHttpContext) {
		}

		public void Render(HtmlTextWriter objTextWriter) {
			objTextWriter.Write("<!DOCTYPE html><html><head><meta charset=utf-8><title>{0}</title></head><body><form method=post>", UID_CODE);
			// The status fields sit inside the form, so every post of this form sends them back.
			WindowsStatus.CodeBlock(objTextWriter);
			oPanels.Render(objTextWriter);
			oToolBar.Render(objTextWriter);
			oMessages.ForEach(a => objTextWriter.Write("<p class=msg>{0}</p>", E.HtmlEncode(a)));
			// The grid is rendered only when a form is present.
			if(oForm != null) {
				oForm.Render(objTextWriter);
				oCells.Render(objTextWriter);
			}
			objTextWriter.Write("</form>");
			// The script comes after the form, so the form's elements already exist when it runs.
			CodeBlock(objTextWriter);
			objTextWriter.Write("</body></html>");
		}

		public void CodeBlock(TextWriter objTextWriter) {
			// llViewer opens a window on PrintableDocument.ashx with f as Txt_FileURL, but only
			// when f is non-empty; Java_Script from the page follows it.
			objTextWriter.Write("<script>function llViewer(a, u, f) { if(f) window.open('PrintableDocument.ashx?Txt_FileURL=' + f); }\n" + Java_Script + "</script>");
		}
	}
}

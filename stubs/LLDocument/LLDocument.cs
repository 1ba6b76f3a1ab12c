// Stand-in for the List & Label renderer (combit), which is not rebuilt: instead of rendering the .lst layout it
// writes the result as a plain HTML document, its variables first, then the declared columns and the rows.
using System;
using System.Collections.Generic;
using System.Text;
using Ixlelin.Framework;
using E = System.Web.HttpUtility;

public class LLDocument : PrintableDocument {
	public override void Execute() {
		StringBuilder	aHtml	= new StringBuilder("<!DOCTYPE html><html><head><meta charset=utf-8><title>" + E.HtmlEncode(UID_CODE) + "</title></head><body><table>");
		foreach(KeyValuePair<String, String> aVariable in WXFLite.Variables) {
			aHtml.Append("<tr><th>" + E.HtmlEncode(aVariable.Key) + "</th><td>" + E.HtmlEncode(aVariable.Value) + "</td></tr>");
		}
		aHtml.Append("</table><table border=1><tr>");
		WXFLite.Columns.ForEach(a => aHtml.Append("<th>" + E.HtmlEncode(a.Caption) + "</th>"));
		foreach(String[] aRow in WXFLite.Rows) {
			aHtml.Append("</tr><tr>");
			foreach(String aCell in aRow) {
				aHtml.Append("<td>" + E.HtmlEncode(aCell) + "</td>");
			}
		}
		Write(".html", aHtml + "</tr></table></body></html>");
	}
}

/*
 * Builds the whole workbook text in one StringBuilder and passes it to the base class's Write,
 * which writes the file and sets FileUrl for the caller.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using Ixlelin.Framework;

// The result as an Excel workbook in XML Spreadsheet 2003: the columns' captions, then the rows.
public class XlsDocument : PrintableDocument {
	public override void Execute() {
		StringBuilder	aXml	= new StringBuilder("<?xml version=\"1.0\"?><?mso-application progid=\"Excel.Sheet\"?>"
								+ "<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">"
								+ "<Worksheet ss:Name=\"" + SecurityElement.Escape(UID_CODE) + "\"><Table>");
		_Row(aXml, WXFLite.Columns.ConvertAll(a => a.Caption));
		WXFLite.Rows.ForEach(a => _Row(aXml, a));
		Write(".xls", aXml + "</Table></Worksheet></Workbook>");
	}

	private void _Row(StringBuilder aXml, IEnumerable<String> aCells) {
		aXml.Append("<Row>");
		foreach(String aCell in aCells) {
			// Every cell is typed String, so numbers and dates appear as text;
			// SecurityElement.Escape replaces <, >, &, double quotes and apostrophes.
			aXml.Append("<Cell><Data ss:Type=\"String\">" + SecurityElement.Escape(aCell) + "</Data></Cell>");
		}
		aXml.Append("</Row>");
	}
}

/*
 * Holds the request helpers plus the query-building and result types that the business layer
 * shares. ZZGeneral wraps the current HTTP request, configuration and SQL quoting. ZZSQLStatement
 * reads a stored query definition into a ZZQLite, whose Make joins the columns, FROM and collected
 * WHERE clauses into one SELECT, while ZZRefx reads the column mappings of a reference lookup. Wxf
 * carries a result between steps: columns are declared first, rows are then added one at a time,
 * and PrintableDocument subclasses turn it into a file under App_Data/Documents.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using Dot.StreamObject;
using Ixlelin.Framework.Business;
using Ixlelin.Framework.Util;

namespace Ixlelin.Framework.Util {
	public static class ZZGeneral {
		public static String XRequest(String aName) {
			// Request[name] searches the query string, form, cookies and server variables; a
			// missing value becomes "" instead of null, so callers compare against "".
			return HttpContext.Current.Request[aName] ?? "";
		}

		public static String XUID() {
			// The "N" format gives 32 hex digits without hyphens, which fits in a file name.
			return Guid.NewGuid().ToString("N");
		}

		public static String IPAddress() {
			return HttpContext.Current.Request.UserHostAddress;
		}

		public static String ReadStream(String aPath) {
			return File.ReadAllText(aPath);
		}

		public static String XUrlEncode(String aValue) {
			return HttpUtility.UrlEncode(aValue);
		}

		public static String DbName() {
			// Returns null when the DbName key is absent from appSettings.
			return ConfigurationManager.AppSettings["DbName"];
		}

		public static Boolean IsMobile() {
			// A request with no user agent counts as not mobile.
			return (HttpContext.Current.Request.UserAgent ?? "").Contains("Mobi");
		}

		/// <summary>
		/// Wraps the value in single quotes and doubles each inner quote, so O'Neil becomes
		/// 'O''Neil' and null becomes ''.
		/// </summary>
		public static String XQuote(String aValue) {
			return "'" + (aValue ?? "").Replace("'", "''") + "'";
		}
	}
}

namespace Ixlelin.Framework {
	public abstract class BBTask {
		public String			ZZLiveBlock, ZZLOGON_ID, UID_CODE;
		public StreamContext	Trans;

		public abstract void OnInit();
		public abstract void Process();
	}

	public class ZZDataPermission {
	}

	public class XConvert {
		public String			ZZLiveBlock;
		public StreamContext	Trans;
	}

	/// <summary>
	/// Captions are cached under the key UID_CODE.LABEL_ID, so "" and "SAVE" give ".SAVE". Before
	/// LoadCaption, each missing key triggers a query for that one label; after it, the cache
	/// counts as complete and a miss returns the label id itself.
	/// </summary>
	public class ZZCaptions {
		public String	ZZLiveBlock, DbName, LOGON_LANG;
		private Dictionary<String, String>	oCaptions	= new Dictionary<String, String>();
		private Boolean	bLoaded;

		public String Caption(String aLABEL_ID) {
			return Caption("", aLABEL_ID);
		}

		public String Caption(String aUID_CODE, String aLABEL_ID) {
			String	aKey	= aUID_CODE + "." + aLABEL_ID;
			// A label that is not in the table is queried again on every call before LoadCaption,
			// because nothing records that it is missing.
			if(!bLoaded && !oCaptions.ContainsKey(aKey)) {
				_Load(" AND UID_CODE=" + ZZGeneral.XQuote(aUID_CODE) + " AND LABEL_ID=" + ZZGeneral.XQuote(aLABEL_ID));
			}
			return oCaptions.ContainsKey(aKey) ? oCaptions[aKey] : aLABEL_ID;
		}

		public void LoadCaption() {
			_Load("");
			bLoaded	= true;
		}

		private void _Load(String aWhere) {
			// An explicit LOGON_LANG wins; otherwise the language comes from the login block,
			// which needs XLiveManagement's DbName set.
			String		aLANG	= String.IsNullOrEmpty(LOGON_LANG) ? XLiveManagement.getInstance()[ZZLiveBlock].getValue("LOGON_LANG") : LOGON_LANG;
			QueryRows	aRows	= new QueryRows(new StreamContext(DbName));
			// aWhere is appended as it stands, so it must be empty or begin with " AND ".
			aRows.CommandText	= "SELECT * FROM ZZCAPTIM WHERE LOGON_LANG=" + ZZGeneral.XQuote(aLANG) + aWhere;
			for(aRows.Open(); !aRows.EOF; aRows.MoveNext()) {
				oCaptions[aRows.getValue("UID_CODE") + "." + aRows.getValue("LABEL_ID")]	= aRows.getValue("CAPTION");
			}
			aRows.Close();
		}
	}

	[Serializable]
	public class AttributeMapping {
		public String	Name, Caption;
	}

	public class ZZQLite {
		public String	ZZLiveBlock, FROM, SQLStatement;
		public List<AttributeMapping>	AttributeMappings	= new List<AttributeMapping>();
		private List<String>	oWhere	= new List<String>();

		public void AddWhereClause(String aTABLE_NAME, String aCOLUMN_NAME, String aValue) {
			oWhere.Add(aTABLE_NAME + "." + aCOLUMN_NAME + " = " + ZZGeneral.XQuote(aValue));
		}

		/// <summary>
		/// Only a value other than "" adds a filter, so blank search fields are skipped; null still
		/// adds a comparison with ''.
		/// </summary>
		public void AddXWhereClause(String aTABLE_NAME, String aCOLUMN_NAME, String aValue) {
			if(aValue != "") {
				AddWhereClause(aTABLE_NAME, aCOLUMN_NAME, aValue);
			}
		}

		public void Make() {
			// Columns A and B, FROM T and one clause T.X = '1' give SELECT A, B FROM T WHERE T.X =
			// '1'; with no clauses the WHERE part is left out.
			SQLStatement	= "SELECT " + String.Join(", ", AttributeMappings.ConvertAll(a => a.Name)) + " FROM " + FROM
							+ (oWhere.Count > 0 ? " WHERE " + String.Join(" AND ", oWhere) : "");
		}
	}

	public class ZZSQLStatement {
		public String			UID_CODE, ZZLiveBlock;
		public StreamContext	Trans;
		public ZZQLite			oZZQLite;

		/// <summary>
		/// Each call starts a new ZZQLite. The rows supply the columns in ORDINAL order, and FROM
		/// ends up as the last row's FROM_CLAUSE, or null when there are no rows.
		/// </summary>
		public void Process(String aUSQL_CODE) {
			oZZQLite			= new ZZQLite();
			QueryRows	aRows	= new QueryRows(Trans);
			aRows.CommandText	= "SELECT * FROM ZZUSQLDM JOIN ZZUSQLTM USING(USQL_CODE) WHERE USQL_CODE=" + ZZGeneral.XQuote(aUSQL_CODE) + " ORDER BY ORDINAL";
			for(aRows.Open(); !aRows.EOF; aRows.MoveNext()) {
				AttributeMapping	aColumn	= new AttributeMapping();
				aColumn.Name		= aRows.getValue("COLUMN_NAME");
				aColumn.Caption		= aRows.getValue("LABEL_ID");
				oZZQLite.AttributeMappings.Add(aColumn);
				oZZQLite.FROM		= aRows.getValue("FROM_CLAUSE");
			}
			aRows.Close();
		}
	}

	public class ZZMapping {
		public String	TABLE_NAME, COLUMN_NAME, ACCESS_TABLE_NAME, ACCESS_COLUMN_NAME;
	}

	public class ZZRefx {
		public String			UGET_CODE, USQL_CODE;
		public StreamContext	Trans;
		public List<ZZMapping>	Ref_Mapping	= new List<ZZMapping>();

		/// <summary>
		/// Ref_Mapping is not cleared first, so a second call appends the rows again; USQL_CODE
		/// keeps the last row's value.
		/// </summary>
		public void Refx() {
			QueryRows	aRows	= new QueryRows(Trans);
			aRows.CommandText	= "SELECT * FROM ZZREFXTM WHERE UGET_CODE=" + ZZGeneral.XQuote(UGET_CODE);
			for(aRows.Open(); !aRows.EOF; aRows.MoveNext()) {
				ZZMapping	aMapping		= new ZZMapping();
				aMapping.TABLE_NAME			= aRows.getValue("TABLE_NAME");
				aMapping.COLUMN_NAME		= aRows.getValue("COLUMN_NAME");
				aMapping.ACCESS_TABLE_NAME	= aRows.getValue("ACCESS_TABLE_NAME");
				aMapping.ACCESS_COLUMN_NAME	= aRows.getValue("ACCESS_COLUMN_NAME");
				Ref_Mapping.Add(aMapping);
				USQL_CODE					= aRows.getValue("USQL_CODE");
			}
			aRows.Close();
		}
	}

	/// <summary>
	/// The calls must come in this order: XDeclareStart, XDeclare for each column, XDeclareFinal,
	/// then for each row AddNew, the indexer for each field, and Update. Cells are stored as
	/// strings in Columns order.
	/// </summary>
	[Serializable]
	public class Wxf {
		public Dictionary<String, String>	Variables	= new Dictionary<String, String>();
		public List<AttributeMapping>		Columns;
		public List<String[]>				Rows;
		private String[]					oRow;

		public void Variable(String aName, String aValue, String aType = "") {
			Variables[aName]	= aValue;
		}

		public void XDeclareStart() {
			Columns	= new List<AttributeMapping>();
		}

		public void XDeclare(AttributeMapping aColumn) {
			Columns.Add(aColumn);
		}

		public void XDeclareFinal() {
			Rows	= new List<String[]>();
		}

		public void AddNew() {
			// A new row starts with null cells, and any field that is not set stays null.
			oRow	= new String[Columns.Count];
		}

		public Object this[String aName] {
			// The column is found by Name. An unknown name gives index -1, and the assignment then
			// throws. Convert.ToString turns a null value into "".
			set { oRow[Columns.FindIndex(a => a.Name == aName)] = Convert.ToString(value); }
		}

		public void Update() {
			// The array from AddNew is added itself, not a copy, so AddNew must be called before
			// setting the next row's fields or the stored row would change.
			Rows.Add(oRow);
		}

		public Int32 RecordCount {
			get { return Rows.Count; }
		}
	}

	public abstract class PrintableDocument {
		public String			LOGON_LANG, UID_CODE, APP_PATH, Template, FileUrl;
		public StreamContext	Trans;
		public Wxf				WXFLite;

		public abstract void Execute();

		/// <summary>
		/// Write and PrintableDocumentAction's path check both use this folder, so the two stay in
		/// step.
		/// </summary>
		public static String Folder(String aAPP_PATH) {
			return aAPP_PATH + "App_Data/Documents/";
		}

		protected void Write(String aExtension, String aText) {
			// CreateDirectory does nothing when the folder already exists.
			Directory.CreateDirectory(Folder(APP_PATH));
			// The file name is UID_CODE, an underscore, a new 32-digit id and the extension, so
			// each run writes a new file.
			FileUrl	= Folder(APP_PATH) + UID_CODE + "_" + ZZGeneral.XUID() + aExtension;
			File.WriteAllText(FileUrl, aText);
		}
	}
}

/*
 * Drives the running web program over HTTP and checks the HTML, document and spreadsheet it
 * returns, plus one in-process check of the ZZQLite query builder. xUnit builds a new instance for
 * each test, so the constructor lays a project, 21 parts and two sessions through a direct SQLite
 * connection, and Dispose removes them. Most tests call Post, which sends the screen's form with
 * defaults that each test overrides by name, then look for fragments in the decoded reply.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Ixlelin.Framework;
using Mono.Data.Sqlite;
using Xunit;

// Runs against the program that test.sh starts, on its database: each test lays its own rows (T-...) and takes them away.
public class ProgramTests : IDisposable {
	/// <summary>
	/// Every request in this class is built from this base address, so the program must be
	/// listening here before the tests run.
	/// </summary>
	const String	Url		= "http://127.0.0.1:8080/UPl/";
	/// <summary>
	/// Rows are deleted only by the T- prefix and the 'T' table, class and option codes. It runs
	/// before seeding, to clear leftovers from an aborted run, and again after each test.
	/// </summary>
	const String	Clean	= "DELETE FROM PARTBLM WHERE PROJ_NO = 'T-P'; DELETE FROM PROJTBM WHERE PROJ_NO = 'T-P'; DELETE FROM ZZLIVETM WHERE LIVE_BLOCK LIKE 'T-%';"
							+ "DELETE FROM ZUPRGDTM WHERE TABLE_NAME = 'T'; DELETE FROM ZUCOLUTM WHERE TABLE_NAME = 'T'; DELETE FROM ZTCLASSM WHERE COLUMN_CLASS_CODE = 'T'; DELETE FROM ZZOPTNTM WHERE OPT_CODE = 'T';";

	public ProgramTests() {
		Sql(Clean + "INSERT INTO PROJTBM VALUES('T-P', 'Test project');"
			+ "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 21) INSERT INTO PARTBLM SELECT printf('T-%02d', i), printf('Part %02d', i), 'Second name', 'T-P' FROM n;"
			+ "INSERT INTO ZZLIVETM VALUES('T-IP', 'ADMIN', 'en', '192.0.2.1'), ('T-NR', 'NORIGHT', 'en', '127.0.0.1');");
	}

	public void Dispose() {
		Sql(Clean);
	}

	static void Sql(String aSql) {
		// The database path climbs three folders up from the test binaries into web/App_Data. The
		// tests therefore only find it when run from their build folder inside the repository.
		using(SqliteConnection aConnection = new SqliteConnection("Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "/../../../web/App_Data/NIX.db")) {
			aConnection.Open();
			// Every semicolon-separated statement in the string runs in this one call.
			new SqliteCommand(aSql, aConnection).ExecuteNonQuery();
		}
	}

	/// <summary>
	/// aFields is read as name/value pairs, for example "ZZEventStatus", "SEARCH". An odd count
	/// makes aFields[i + 1] throw.
	/// </summary>
	static String Post(params String[] aFields) {
		NameValueCollection	aForm	= new NameValueCollection { { "ZZLiveBlock", "STANDIN" }, { "Txt_PARTBLM_ITEM_NO", "T-01" }, { "Txt_PARTBLM_PROJ_NO", "T-P" } };
		for(Int32 i = 0; i < aFields.Length; i += 2) {
			// The indexer replaces a field instead of adding one, so a pair can override a
			// default, such as ZZLiveBlock set to "" for the timeout case.
			aForm[aFields[i]]	= aFields[i + 1];
		}
		// The reply is HTML-decoded, so expected fragments can be written with plain characters
		// instead of entities.
		return WebUtility.HtmlDecode(Encoding.UTF8.GetString(new WebClient().UploadValues(Url + "UID22002A.ashx", aForm)));
	}

	[Fact]
	public void Open_ShowsTabToolbarAndForm() {
		// This GET sends only the session and no event, so the screen opens without running a
		// search.
		String	aPage	= new WebClient().DownloadString(Url + "UID22002A.ashx?ZZLiveBlock=STANDIN");
		foreach(String aPart in new String[] { ">Item lookup</a>", "value=\"SEARCH\"", "value=\"PREVIEW\"", "value=\"CANCEL\"", "<td>Item No *</td>", "name=\"Txt_PARTBLM_ITEM_NO\"",
												"<td>Project No</td>", "<td>Screen ID</td><td colspan=0>UID22002A</td>", "<table class=grid id=\"QID22002A\"></table>" }) {
			Assert.Contains(aPart, aPage);
		}
	}

	/// <summary>
	/// Each case pairs a session key with its expected caption. The empty key matches no ZZLIVETM
	/// row.
	/// </summary>
	[Theory]
	[InlineData("", "Your session has timed out")]
	[InlineData("T-IP", "opened from another address")]
	[InlineData("T-NR", "no access right")]
	public void Open_RefusesWithItsCaption(String aLiveBlock, String aCaption) {
		String	aPage	= Post("ZZLiveBlock", aLiveBlock, "ZZEventStatus", "SEARCH");
		Assert.Contains(aCaption, aPage);
		Assert.DoesNotContain("Txt_PARTBLM_ITEM_NO", aPage);
		Assert.DoesNotContain("Part 01", aPage);
	}

	[Fact]
	public void Open_BuildsEachFieldType() {
		// One ZUPRGDTM row is added per field kind, at ordinals 91 to 97 after the screen's own
		// fields. The 'OFF' row has ACTIVE_BIT 0.
		Sql("INSERT INTO ZUCOLUTM VALUES('T', 'N', 'decimal', 1); INSERT INTO ZTCLASSM VALUES('T', 3); INSERT INTO ZZOPTNTM VALUES('T', 1, 'A', 'en', 'Alpha'), ('T', 2, 'B', 'en', 'Beta');"
			+ "INSERT INTO ZUPRGDTM(UID_CODE, ORDINAL, TABLE_NAME, COLUMN_NAME, COLUMN_TP_CODE, COLUMN_CLASS_CODE, OPT_CODE, RELY_DEFAULT, RELY_VIEW, BASE_TABLE_NAME, BASE_COLUMN_NAME, DATA_VIEWER, COLUMN_NULLABLE, ACTIVE_BIT) VALUES"
			+ "('UID22002A', 91, 'T', 'D', 'datetime', '', '', '', '', '', '', '', 1, 1), ('UID22002A', 92, 'T', 'N', 'nvarchar', 'T', '', '', '', '', '', '', 1, 1),"
			+ "('UID22002A', 93, 'T', 'B', 'boolean', '', '', '', '', '', '', '', 1, 1), ('UID22002A', 94, 'T', 'O', 'nvarchar', '', 'T', '', '', '', '', '', 1, 1),"
			+ "('UID22002A', 95, 'T', 'X', 'nvarchar', '', '', 'UGT', '', 'PARTBLM', 'ITEM_NO', 'DV', 1, 1), ('UID22002A', 96, 'T', 'V', 'nvarchar', '', '', 'UGT', 'VW', '', '', '', 1, 1),"
			+ "('UID22002A', 97, 'T', 'OFF', 'nvarchar', '', '', '', '', '', '', '', 1, 0);");
		// The posted values for O and B must come back as the selected option and the ticked
		// checkbox.
		String	aPage	= Post("Txt_T_O", "B", "Txt_T_B", "1");
		// The datetime column yields a from/to pair of inputs, Txt_T_D_FM and Txt_T_D_TO.
		foreach(String aPart in new String[] { "name=\"Txt_T_D_FM\" value=\"\" tabindex=10002 type=date>", "name=\"Txt_T_D_TO\" value=\"\" tabindex=10003 type=date>",
												"name=\"Txt_T_N\" value=\"\" tabindex=10004 type=number step=0.001>", "type=checkbox name=\"Txt_T_B\" value=1 tabindex=10005 checked>",
												"<option value=\"A\">Alpha</option><option value=\"B\" selected>Beta</option>",
												"onblur=\"RefreshData('UGT','XREF','Txt_T_X');\"><button type=button onclick=\"ZZBrowser('UGT','DV','PARTBLM.ITEM_NO','Txt_T_X');\">",
												"onblur=\"RefreshData('VW','VIEW','Txt_T_V');\"" }) {
			Assert.Contains(aPart, aPage);
		}
		// The inactive field must not be rendered.
		Assert.DoesNotContain("Txt_T_OFF", aPage);
	}

	[Fact]
	public void Cancel_ShowsTheScreenWithoutResult() {
		String	aPage	= Post("ZZEventStatus", "CANCEL");
		Assert.Contains("name=\"ZZVIEW_STATUS_CODE\" value=\"CANCEL\"", aPage);
		Assert.Contains("name=\"Txt_PARTBLM_ITEM_NO\"", aPage);
		Assert.DoesNotContain("Part 01", aPage);
		Assert.DoesNotContain("Export Xls", aPage);
	}

	[Fact]
	public void Search_ListsRowsInPagesWithExportButton() {
		// The first page holds Part 01 to Part 20. Its next-page button sets ZZEventArgs to 2.
		String	aPage	= Post("ZZEventStatus", "SEARCH");
		Assert.Contains("<th>Item No</th><th>Item Name</th><th>Item Name 2</th><th>Project No</th><th>Project Name</th>", aPage);
		Assert.Contains("<td>T-01</td><td>Part 01</td><td>Second name</td><td>T-P</td><td>Test project</td>", aPage);
		Assert.Contains("<td>Part 20</td>", aPage);
		Assert.DoesNotContain("<td>Part 21</td>", aPage);
		Assert.Contains(">Export Xls</button>", aPage);
		Assert.Contains("onclick=\"ZZEventArgs.value=2\"", aPage);

		// Posting page 2 shows only Part 21.
		aPage	= Post("ZZEventStatus", "SEARCH", "ZZEventArgs", "2");
		Assert.Contains("<td>Part 21</td>", aPage);
		Assert.DoesNotContain("<td>Part 01</td>", aPage);
	}

	[Fact]
	public void Search_WithoutItemNo_ShowsDataMiss() {
		String	aPage	= Post("ZZEventStatus", "SEARCH", "Txt_PARTBLM_ITEM_NO", "");
		Assert.Contains("<p class=msg>Data missing: please enter ITEM_NO.</p>", aPage);
		Assert.DoesNotContain("Export Xls", aPage);
	}

	[Fact]
	public void ZZQLite_QuotesValuesAndSkipsEmptyXWhere() {
		ZZQLite	aQuery	= new ZZQLite();
		aQuery.FROM		= "PARTBLM";
		aQuery.AttributeMappings.Add(new AttributeMapping { Name = "PARTBLM.ITEM_NO" });
		aQuery.Make();
		Assert.Equal("SELECT PARTBLM.ITEM_NO FROM PARTBLM", aQuery.SQLStatement);
		// The apostrophe must come out doubled as O''Neil.
		aQuery.AddWhereClause("PARTBLM", "ITEM_NO", "O'Neil");
		// An XWhere clause with an empty value adds nothing, while the non-empty one below is
		// joined with AND.
		aQuery.AddXWhereClause("PARTBLM", "PROJ_NO", "");
		aQuery.AddXWhereClause("PARTBLM", "ITEM_NAME01", "x");
		aQuery.Make();
		Assert.Equal("SELECT PARTBLM.ITEM_NO FROM PARTBLM WHERE PARTBLM.ITEM_NO = 'O''Neil' AND PARTBLM.ITEM_NAME01 = 'x'", aQuery.SQLStatement);
	}

	[Fact]
	public void Preview_OpensTheDocumentAndItsViewer() {
		// The lazy .+? captures the file name from the llViewer call up to the first closing
		// quote.
		String	aFile		= Regex.Match(Post("ZZEventStatus", "PREVIEW"), "llViewer\\('','UID22002A','(.+?)'\\)").Groups[1].Value;
		String	aDocument	= new WebClient().DownloadString(Url + "PrintableDocument.ashx?Txt_FileURL=" + aFile);
		// The document holds every row, including Part 21, not just one page. The timestamp is
		// matched only to the hour.
		foreach(String aPart in new String[] { "<th>PARTBLM.ITEM_NAME01</th><td>Part 01</td>", "<th>PROJTBM.PROJ_NAME01</th><td>Test project</td>", "<th>Item Name</th>", "<td>Part 21</td>",
												"<th>Variables.ZZDATE_TIME</th><td>" + DateTime.Now.ToString("yyyy-MM-dd HH:") }) {
			Assert.Contains(aPart, aDocument);
		}
		// With lnk_FILE_Viewer set to Y, the reply embeds the document in an iframe instead.
		Assert.Contains("<iframe src=\"PrintableDocument.ashx?", Post("ZZEventStatus", "PREVIEW", "lnk_FILE_Viewer", "Y"));
	}

	[Fact]
	public void PrintableDocument_RefusesForeignFileAndUnknownCache() {
		String	aFile	= Regex.Match(Post("ZZEventStatus", "PREVIEW"), "llViewer\\('','UID22002A','(.+?)'\\)").Groups[1].Value;
		// The %2f-encoded ../ steps after the file name point outside its folder, and the handler
		// answers 403.
		WebException	e	= Assert.Throws<WebException>(() => new WebClient().DownloadString(Url + "PrintableDocument.ashx?Txt_FileURL=" + aFile + "%2f..%2f..%2f..%2fweb.config"));
		Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)e.Response).StatusCode);
		// A logon cache that does not exist gets 404.
		e	= Assert.Throws<WebException>(() => new WebClient().DownloadString(Url + "PrintableDocument.ashx?Txt_LOGON_CACHE=none&lnk_DefaultPrintableDocument=xls"));
		Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
	}

	[Fact]
	public void ExportXls_SendsTheCachedResult() {
		WebClient	aClient	= new WebClient();
		// The export link is taken from the search reply's window.open call, with its ../UPl/
		// prefix stripped before it is joined to Url.
		String		aXls	= aClient.DownloadString(Url + Regex.Match(Post("ZZEventStatus", "SEARCH"), "window.open\\('../UPl/(.+?)'\\)").Groups[1].Value);
		Assert.Equal("attachment; filename=UID22002A.xls", aClient.ResponseHeaders["Content-Disposition"]);
		Assert.Contains("<Row><Cell><Data ss:Type=\"String\">Item No</Data></Cell><Cell><Data ss:Type=\"String\">Item Name</Data></Cell>", aXls);
		// Part 21 appearing in the export shows that the whole cached result is sent, not just the
		// displayed page.
		Assert.Contains("<Cell><Data ss:Type=\"String\">Part 21</Data></Cell>", aXls);
	}
}

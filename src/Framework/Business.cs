/*
 * Serves the business layer's web requests and reads the data they need through QueryRows.
 * BaseAction runs each request in a fixed order: store the application path, call OnInit, let
 * Process route ZZEventStatus to OnSearch, OnPreview or OnCancel, then let Render write the page
 * to the response. Each helper class builds one SQL query from its public fields, opens it, copies
 * the rows into a dictionary or list and closes it, so those fields must be set before the call.
 * XDataCache stores a serialized Wxf result under a LOGON_CACHE key, and PrintableDocumentAction
 * reads it back to build and send a document.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Web.UI;
using Dot.StreamObject;
using Ixlelin.Framework.UI;
using Ixlelin.Framework.Util;

namespace Ixlelin.Framework.Business {
	/// <summary>
	/// Only APP_PATH is set by this class; the other public fields stay null unless a subclass sets
	/// them, for example in OnInit, before Process and Render read them.
	/// </summary>
	public abstract class BaseAction : IHttpHandler {
		public String	ZZLiveBlock, ZZLOGON_ID, LOGON_LANG, APP_PATH, UID_CODE, DbName, ZZEventStatus, ZZEventArgs, ZZVIEW_STATUS_CODE;
		public StreamContext	Trans;

		public Boolean IsReusable {
			// Returning false makes ASP.NET create a new handler for each request, so the instance
			// fields here are never shared between requests.
			get { return false; }
		}

		public void ProcessRequest(HttpContext objHttpContext) {
			// Set before OnInit, so a subclass can already build file paths from it there.
			APP_PATH	= objHttpContext.Request.PhysicalApplicationPath;
			OnInit(objHttpContext);
			Process();
			// The writer wraps Response.Output and is flushed after Render, so markup still
			// buffered in the writer reaches the response.
			HtmlTextWriter	objTextWriter	= new HtmlTextWriter(objHttpContext.Response.Output);
			Render(objTextWriter);
			objTextWriter.Flush();
		}

		public abstract void OnInit(HttpContext objHttpContext);
		public abstract void OnSearch();
		public abstract void OnPreview();
		public abstract void OnCancel();
		public abstract void Render(HtmlTextWriter objTextWriter);

		/// <summary>
		/// Any other ZZEventStatus, including the null or empty value of a first visit, matches no
		/// case, so none of the three handlers runs before Render.
		/// </summary>
		public virtual void Process() {
			switch(ZZEventStatus) {
				case "SEARCH":	OnSearch();		break;
				case "PREVIEW":	OnPreview();	break;
				case "CANCEL":	OnCancel();		break;
			}
		}
	}

	/// <summary>
	/// One instance serves the whole application. DbName must be set on it before the indexer is
	/// used, because each lookup opens a new StreamContext from it.
	/// </summary>
	public class XLiveManagement {
		private static XLiveManagement	oInstance	= new XLiveManagement();
		public String	DbName;

		public static XLiveManagement getInstance() {
			return oInstance;
		}

		/// <summary>
		/// Looks up one login block in ZZLIVETM and copies its LOGON_ID, LOGON_LANG and IP_ADDRESS
		/// into a new VContexts. An unknown block gives an empty VContexts, whose getValue returns
		/// "" for every key. Each access runs the query again, since nothing is cached.
		/// </summary>
		public VContexts this[String aZZLiveBlock] {
			get {
				VContexts	aLive	= new VContexts();
				QueryRows	aRows	= new QueryRows(new StreamContext(DbName));
				aRows.CommandText	= "SELECT * FROM ZZLIVETM WHERE LIVE_BLOCK=" + ZZGeneral.XQuote(aZZLiveBlock);
				aRows.Open();
				if(!aRows.EOF) {
					foreach(String aKey in new String[] { "LOGON_ID", "LOGON_LANG", "IP_ADDRESS" }) {
						aLive[aKey]	= aRows.getValue(aKey);
					}
				}
				aRows.Close();
				return aLive;
			}
		}

		/// <summary>
		/// The check is true only when the stored IP_ADDRESS equals the caller's address, so an
		/// unknown block, which reads as "", passes only if the request address is also "".
		/// </summary>
		public Boolean CheckValidRequest(String aZZLiveBlock) {
			return this[aZZLiveBlock].getValue("IP_ADDRESS") == ZZGeneral.IPAddress();
		}
	}

	public class ZZDocsPermission {
		public String			ZZLiveBlock;
		public StreamContext	Trans;

		/// <summary>
		/// SELECT 1 returns a row only when the exact UID_CODE, LOGON_ID and RIGHT_CODE triple
		/// exists. Open reads the first row, so EOF being false means the right is granted.
		/// </summary>
		public Boolean AccessRight(String aUID_CODE, String aLOGON_ID, String aRIGHT_CODE) {
			QueryRows	aRows	= new QueryRows(Trans);
			aRows.CommandText	= "SELECT 1 FROM ZZRIGHTM WHERE UID_CODE=" + ZZGeneral.XQuote(aUID_CODE) + " AND LOGON_ID=" + ZZGeneral.XQuote(aLOGON_ID) + " AND RIGHT_CODE=" + ZZGeneral.XQuote(aRIGHT_CODE);
			aRows.Open();
			Boolean	aRight	= !aRows.EOF;
			aRows.Close();
			return aRight;
		}
	}

	public class MessageInfo {
		public String			DbName, ZZLiveBlock;
		public StreamContext	Trans;

		/// <summary>
		/// Falls back to the aLogistic code itself when no message exists in the login's language.
		/// The text is used as a String.Format pattern: {0} takes aName and {1} takes aRefx, so
		/// "{0} not in {1}" with "Item" and "Stock" gives "Item not in Stock".
		/// </summary>
		public String XMessageInfo(String aUID_CODE, String aName, String aLogistic, String aRefx) {
			String		aText	= aLogistic;
			QueryRows	aRows	= new QueryRows(Trans);
			// The language comes from a separate ZZLIVETM lookup on ZZLiveBlock, so
			// XLiveManagement's DbName must already be set.
			aRows.CommandText	= "SELECT MESSAGE FROM ZZMESSGM WHERE MESSAGE_ID=" + ZZGeneral.XQuote(aLogistic)
								+ " AND LOGON_LANG=" + ZZGeneral.XQuote(XLiveManagement.getInstance()[ZZLiveBlock].getValue("LOGON_LANG"));
			aRows.Open();
			if(!aRows.EOF) {
				aText	= aRows.getValue("MESSAGE");
			}
			aRows.Close();
			return String.Format(aText, aName, aRefx);
		}
	}

	/// <summary>
	/// Write and Read each open their own connection from DbName rather than using a shared
	/// StreamContext.
	/// </summary>
	public class XDataCache {
		public String	LOGON_CACHE, APP_PATH, ZZLOGON_ID, ZZLiveBlock, UID_CODE, IPAddress, DbName;
		public Wxf		CONTEXT;

		public void Write() {
			MemoryStream	aStream	= new MemoryStream();
			// Binary serialization needs the [Serializable] mark on Wxf and on the
			// AttributeMapping items it holds.
			new BinaryFormatter().Serialize(aStream, CONTEXT);
			QueryRows	aRows	= new QueryRows(new StreamContext(DbName));
			// Base64 text contains no single quote, so it goes into the literal directly without
			// XQuote.
			aRows.CommandText	= "INSERT INTO ZZDCACHM VALUES(" + ZZGeneral.XQuote(LOGON_CACHE) + "," + ZZGeneral.XQuote(UID_CODE) + ",'" + Convert.ToBase64String(aStream.ToArray()) + "')";
			aRows.Open();
			aRows.Close();
		}

		/// <summary>
		/// When no row matches, UID_CODE and CONTEXT keep their earlier values, which are null on a
		/// new instance; PrintableDocumentAction tests CONTEXT for null to detect a missing entry.
		/// </summary>
		public void Read() {
			QueryRows	aRows	= new QueryRows(new StreamContext(DbName));
			aRows.CommandText	= "SELECT * FROM ZZDCACHM WHERE LOGON_CACHE=" + ZZGeneral.XQuote(LOGON_CACHE);
			aRows.Open();
			if(!aRows.EOF) {
				UID_CODE	= aRows.getValue("UID_CODE");
				CONTEXT		= (Wxf)new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(aRows.getValue("CONTEXT"))));
			}
			aRows.Close();
		}
	}

	/// <summary>
	/// Each ZZTABSTM row, taken in ORDINAL order, becomes a link to TAB_UID.ashx that carries the
	/// URL-encoded ZZLiveBlock, with CAPTION as the link text.
	/// </summary>
	public class dbTab {
		public String			ZZLiveBlock, LOGON_LANG, UID_CODE;
		public StreamContext	Trans;
		public WebPanels		Panels	= new WebPanels();

		public void Create() {
			QueryRows	aRows	= new QueryRows(Trans);
			aRows.CommandText	= "SELECT * FROM ZZTABSTM WHERE UID_CODE=" + ZZGeneral.XQuote(UID_CODE) + " AND LOGON_LANG=" + ZZGeneral.XQuote(LOGON_LANG) + " ORDER BY ORDINAL";
			for(aRows.Open(); !aRows.EOF; aRows.MoveNext()) {
				// Two rows with the same TAB_UID produce the same key, so the later row's caption
				// replaces the earlier one.
				Panels[aRows.getValue("TAB_UID") + ".ashx?ZZLiveBlock=" + ZZGeneral.XUrlEncode(ZZLiveBlock)]	= aRows.getValue("CAPTION");
			}
			aRows.Close();
		}
	}

	/// <summary>
	/// The XEVENT_CODE key becomes the value the button posts as ZZEventStatus when WebBTNS renders
	/// it, and CAPTION becomes the label.
	/// </summary>
	public class dbToolbar {
		public String			ZZLiveBlock, LOGON_LANG, BTNS_CODE, UID_CODE, ODTP_STATUS_CODE;
		public StreamContext	Trans;
		public WebBTNS			XWebBTNS	= new WebBTNS();

		public void Process() {
			QueryRows	aRows	= new QueryRows(Trans);
			aRows.CommandText	= "SELECT * FROM ZZBTNSTM WHERE BTNS_CODE=" + ZZGeneral.XQuote(BTNS_CODE) + " AND ODTP_STATUS_CODE=" + ZZGeneral.XQuote(ODTP_STATUS_CODE)
								+ " AND LOGON_LANG=" + ZZGeneral.XQuote(LOGON_LANG) + " ORDER BY ORDINAL";
			for(aRows.Open(); !aRows.EOF; aRows.MoveNext()) {
				XWebBTNS[aRows.getValue("XEVENT_CODE")]	= aRows.getValue("CAPTION");
			}
			aRows.Close();
		}
	}

	/// <summary>
	/// Option is rebuilt on each Process call. With All_Opt set, an empty key with an empty caption
	/// is added first, giving a blank choice before the stored ones.
	/// </summary>
	public class XOption {
		public String			ZZLiveBlock, UID_CODE, LOGON_LANG, OPT_CODE;
		public StreamContext	Trans;
		public Boolean			All_Opt;
		public VContexts		Option;

		public void Process() {
			Option	= new VContexts();
			if(All_Opt) {
				Option[""]	= "";
			}
			QueryRows	aRows	= new QueryRows(Trans);
			aRows.CommandText	= "SELECT * FROM ZZOPTNTM WHERE OPT_CODE=" + ZZGeneral.XQuote(OPT_CODE) + " AND LOGON_LANG=" + ZZGeneral.XQuote(LOGON_LANG) + " ORDER BY ORDINAL";
			for(aRows.Open(); !aRows.EOF; aRows.MoveNext()) {
				// A duplicate OPT_VALUE overwrites the earlier caption, and a stored OPT_VALUE of
				// "" replaces the blank All_Opt entry.
				Option[aRows.getValue("OPT_VALUE")]	= aRows.getValue("CAPTION");
			}
			aRows.Close();
		}
	}

	public class ZZUSRDefine {
		public String	ZZLiveBlock;
	}

	public class PrintableDocumentAction : IHttpHandler {
		public Boolean IsReusable {
			get { return false; }
		}

		// Txt_FileURL sends a document written before; else the cached result of Txt_LOGON_CACHE is written anew.
		public void ProcessRequest(HttpContext objHttpContext) {
			String	aAPP_PATH	= objHttpContext.Request.PhysicalApplicationPath;
			String	aFileUrl	= ZZGeneral.XRequest("Txt_FileURL");
			if(aFileUrl == "") {
				XDataCache	aCache	= new XDataCache();
				aCache.LOGON_CACHE	= ZZGeneral.XRequest("Txt_LOGON_CACHE");
				aCache.DbName		= ZZGeneral.DbName();
				aCache.Read();
				// When no cache row exists for the key, the response is a 404 with no body.
				if(aCache.CONTEXT == null) {
					objHttpContext.Response.StatusCode	= 404;
					return;
				}
				// The config file is XML whose child elements map the lnk_DefaultPrintableDocument
				// value to a name. That name is used both as the DLL file under System/Extensions
				// and as the type to create.
				String	aAssembly	= new VContexts(ZZGeneral.ReadStream(aAPP_PATH + "cfg/PrintableDocument.config")).getValue(ZZGeneral.XRequest("lnk_DefaultPrintableDocument"));
				// The created type must derive from PrintableDocument, or the cast throws.
				PrintableDocument	aDocument	= (PrintableDocument)Dot.StreamObject.Util.ReadAssembly(aAPP_PATH + "System/Extensions/" + aAssembly + ".dll").CreateInstance(aAssembly);
				aDocument.LOGON_LANG	= ZZGeneral.XRequest("l");
				aDocument.UID_CODE		= aCache.UID_CODE;
				aDocument.APP_PATH		= aAPP_PATH;
				aDocument.Trans			= new StreamContext(aCache.DbName);
				aDocument.Template		= aAPP_PATH + "Layouts/Default/" + aCache.UID_CODE + ".lst";
				aDocument.WXFLite		= aCache.CONTEXT;
				aDocument.Execute();
				aFileUrl	= aDocument.FileUrl;
				// The download name is UID_CODE plus the extension of the written file, so ORDERS
				// with a .xls file gives ORDERS.xls.
				objHttpContext.Response.AddHeader("Content-Disposition", "attachment; filename=" + aCache.UID_CODE + Path.GetExtension(aFileUrl));
			} else if(!Path.GetFullPath(aFileUrl).StartsWith(PrintableDocument.Folder(aAPP_PATH))) {
				objHttpContext.Response.StatusCode	= 403;
				return;
			}
			// Both branches reach this point with aFileUrl set. The MIME type follows the file
			// extension, and TransmitFile sends the file without buffering it in memory.
			objHttpContext.Response.ContentType	= MimeMapping.GetMimeMapping(aFileUrl);
			objHttpContext.Response.TransmitFile(aFileUrl);
		}
	}
}

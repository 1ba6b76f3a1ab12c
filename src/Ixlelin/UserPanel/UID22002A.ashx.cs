/*
 * Builds a read-only query screen. OnInit resolves the session, language and database, checks
 * login and access rights, and when allowed assembles a toolbar, a search form built from active
 * ZUPRGDTM rows, and a 20-row grid named QID22002A. OnSearch and OnPreview run UID22002ABB and
 * write its WXFLite result into an XDataCache under a new key. That key then goes to the grid, a
 * hidden form field and an Excel export button. OnPreview also loads a printable-document
 * extension and keeps its file URL, which Render uses to choose between a bare viewer page and the
 * normal window.
 */
using System;
using Dot.StreamObject;
using Ixlelin.Framework;
using Ixlelin.Framework.UI;
using Ixlelin.Framework.Business;
using Ixlelin.Framework.Util;

using System.Text;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Ixlelin.UserPanel {
	/// <summary>
	/// Page action for screen UID22002A; the overridden handlers share the fields below, so OnInit
	/// must run first to set UID_CODE, DbName, Trans, LOGON_LANG and oZZCaptions, and, when access
	/// is granted, oXForm.
	/// </summary>
	public  class UID22002AUI : Ixlelin.Framework.Business.BaseAction {
		/// <summary>
		/// Source name passed to every ZZTrace call in this class.
		/// </summary>
		private const String ZFILE_NAME = "UID22002AUI";
		

		/// <summary>
		/// Search form; created in OnInit only on the access-granted path, and later given the
		/// export button by OnSearch and OnPreview.
		/// </summary>
		private XForm			oXForm;
		private WebPanels		objWebPanels;
		
		/// <summary>
		/// Caption lookup for labels and messages; created in OnInit before the login checks so
		/// their message captions can be resolved, with LoadCaption called only after access is
		/// granted.
		/// </summary>
		private ZZCaptions		oZZCaptions;


		private XStatus				objXStatus 			= new XStatus();
		/// <summary>
		/// Result grid; OnSearch and OnPreview give it the same cache key that goes into the hidden
		/// box and the export button URL.
		/// </summary>
		private WebCells			objWebCells			= new WebCells();
		private ZZDocsPermission	_DocsPermission		= new ZZDocsPermission();
		private Window				oWindow				= new Window();
		private WebBTNS				objWebBTNS			= new WebBTNS();
				
		private WebDocViewer		oWebDocViewer 		= new WebDocViewer();
		/// <summary>
		/// True only when the request carries lnk_FILE_Viewer=Y; together with an existing
		/// ZZFILE_Url file it switches Render to the document-viewer page.
		/// </summary>
		private Boolean				FILE_Viewer			= false;
		/// <summary>
		/// File URL produced by the printable-document extension in OnPreview; it stays empty
		/// otherwise, which keeps Render in normal window mode.
		/// </summary>
		private String				ZZFILE_Url			= "";
		
		/// <summary>
		/// Set to 1 by OnInit when the logon id is empty or the live-block request check fails;
		/// Process then returns without calling base.Process.
		/// </summary>
		private Int32		cAUTH_CODE	= 0;
		/// <summary>
		/// Hidden field Txt_LOGON_CACHE carrying the data-cache key into the page; Render also
		/// reads its Text to build the viewer URL.
		/// </summary>
		private WebHideBox	objWebHideBox			= new WebHideBox();

		/// <summary>
		/// Caption showing the screen code, registered on the form through AuthObject rather than
		/// AddObject.
		/// </summary>
		protected WebCaption	objPARTBLM_XUID_CODE	= new WebCaption();
		private	WebTextBox		objPARTBLM_ITEM_NO 		= new WebTextBox();
		private WebBrowser		objPARTBLM_ITEM_NOBrw 	= new WebBrowser();

		//	WXF//
		private UID22002ABB		objUID22002ABB 			= new UID22002ABB();
			
		public  UID22002AUI() {
		}
		
		/// <summary>
		/// Runs the business object, caches its result, then tries to produce a printable document
		/// through an extension assembly; the cache, the grid and the extension all read
		/// objUID22002ABB.WXFLite, so Process must be called before them.
		/// </summary>
		public override void OnPreview() {
			objUID22002ABB.FileName		= "UID22002A";

			objUID22002ABB.ZZLiveBlock	= ZZLiveBlock;
			objUID22002ABB.ZZLOGON_ID	= ZZLOGON_ID;

			objUID22002ABB.Trans		= Trans;

			objUID22002ABB.Process();

			objWebCells.WXFLite			= objUID22002ABB.WXFLite;
			objWebCells.LOGON_LANG		= LOGON_LANG;

			objWebCells.CHECKBOX		= false;

			// A new key is generated on every preview, so each preview starts from a fresh key
			// rather than the one already in the hidden box.
			objWebCells.LOGON_CACHE		= ZZGeneral.XUID();		
			XDataCache objXDataCache = new XDataCache();
			objXDataCache.LOGON_CACHE	= objWebCells.LOGON_CACHE;
			objXDataCache.APP_PATH		= APP_PATH;
			objXDataCache.ZZLOGON_ID	= ZZLOGON_ID;
			objXDataCache.ZZLiveBlock	= ZZLiveBlock;
			objXDataCache.UID_CODE		= "UID22002A";

			objXDataCache.IPAddress		= ZZGeneral.IPAddress();
			objXDataCache.CONTEXT		= objUID22002ABB.WXFLite;
			objXDataCache.DbName		= DbName;
			objXDataCache.Write();
			// The key is read back after Write so the grid uses whatever key the cache holds once
			// written.
			objWebCells.LOGON_CACHE		= objXDataCache.LOGON_CACHE;

			//	xls file show//


			String aPrintableXML	= APP_PATH + @"cfg\PrintableDocument.xml";
			// The .xml settings file takes precedence; the .config name is tried only when the
			// .xml file is missing, and if neither exists no document is produced and ZZFILE_Url
			// stays empty.
			if(!System.IO.File.Exists(aPrintableXML) ) {
				aPrintableXML			= APP_PATH + @"cfg\PrintableDocument.config";
			}
			
			if(System.IO.File.Exists(aPrintableXML)) {
				Dot.StreamObject.VContexts	aArg	= new VContexts(ZZGeneral.ReadStream(aPrintableXML));
				String aVar								= aArg.getValue("DefaultPrintableDocument");

				String aFileName							= "";

				// A missing or empty DefaultPrintableDocument entry falls back to the key ll.
				if(String.IsNullOrEmpty(aVar)) {
					aVar	= "ll";
				}

				// The value under the chosen key names both the DLL and the type created from it;
				// e.g. a value Foo loads System\Extensions\Foo.dll and creates type Foo, and a
				// missing DLL skips the whole step.
				String aAssembly	= aArg.getValue(aVar);
				aFileName			= APP_PATH + @"System\Extensions\" + aAssembly + @".dll";
				if(System.IO.File.Exists(aFileName)) {
					System.Reflection.Assembly zAssembly	= Dot.StreamObject.Util.ReadAssembly(aFileName);
					Ixlelin.Framework.PrintableDocument aPrintableDocument	= (PrintableDocument)zAssembly.CreateInstance(aAssembly);

					// Only the default-language template is checked here, unlike OnSearch and
					// OnInit, which prefer a language folder.
					String	aTemplate	= APP_PATH + @"Layouts\Default\UID22002A.lst";
					if(System.IO.File.Exists(aTemplate)) {
						objWebCells.Wxf_LLViewer = true;	//	LLViewer Flag On //
					}

					aPrintableDocument.LOGON_LANG	= LOGON_LANG;
					aPrintableDocument.UID_CODE		= "UID22002A";
					aPrintableDocument.APP_PATH		= APP_PATH;
					aPrintableDocument.Trans 		= Trans;
					aPrintableDocument.Template		= aTemplate;
					aPrintableDocument.WXFLite		= objUID22002ABB.WXFLite;
				
					// Execute follows all the property assignments above; its FileUrl becomes
					// ZZFILE_Url, which Render later tests with File.Exists.
					aPrintableDocument.Execute();
					ZZFILE_Url						= aPrintableDocument.FileUrl;

					ZZTrace.Error(ZFILE_NAME, ZZFILE_Url);					
				}
			}
			//	xls file show//

			//	WXF Page 에 출력되는 On Click Event//
			if(objXDataCache.LOGON_CACHE != "") {
				VContexts xFuns		= new VContexts();
				xFuns["BUTTON_ID"]		= "btn_" + UID_CODE;
				xFuns["Caption"]		= oZZCaptions.Caption(UID_CODE, "lbl_Export_Xls");
				xFuns["BTN_ATVT_CODE"]	= "javascript";
				xFuns["STAGEU_STATUS"]	= "";
				xFuns["STATUS_CODE"]	= "";
				xFuns["XEVENT_CODE"]	= "window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + objXDataCache.LOGON_CACHE + "&Txt_UID_CODE=" + UID_CODE + "&l=" + ZZGeneral.XUrlEncode(LOGON_LANG) + "&d=" + DbName + "&lnk_DefaultPrintableDocument=xls');";
				xFuns["MESSAGE_ID"]		="";
				xFuns["STAGE_CODE"]		= "";
				xFuns["BTN_HK_CODE"]	= "";
				xFuns["TITLE_ID"]		="";
				xFuns["ICON_CODE"]		= "Xls.gif";

				//	Xls File Preivew//
				oXForm.AddXFuns(xFuns);
				//	Xls File Preivew//
			}
			//	WXF Page 에 출력되는 On Click Event//


			objWebHideBox.Text = objWebCells.LOGON_CACHE;

			// The viewer script receives the URL-encoded file URL, which is an empty string when
			// no document was produced.
			oWindow.Java_Script = String.Format("llViewer('','UID22002A','{0}');",ZZGeneral.XUrlEncode(ZZFILE_Url));
		}
		
		/// <summary>
		/// Same business-object and cache steps as OnPreview, without the extension; here the key
		/// is generated directly on the XDataCache and copied to the grid only after the export
		/// button is built.
		/// </summary>
		public override void OnSearch() {
			objUID22002ABB.FileName		= "UID22002A";

			objUID22002ABB.ZZLiveBlock	= ZZLiveBlock;
			objUID22002ABB.ZZLOGON_ID	= ZZLOGON_ID;

			objUID22002ABB.Trans		= Trans;

			objUID22002ABB.Process();

			objWebCells.WXFLite			= objUID22002ABB.WXFLite;
			objWebCells.LOGON_LANG		= LOGON_LANG;

			//	WXF//
			objWebCells.CHECKBOX	= false;
			
			XDataCache objXDataCache = new XDataCache();
			objXDataCache.LOGON_CACHE = ZZGeneral.XUID();
			objXDataCache.APP_PATH		= APP_PATH;
			objXDataCache.ZZLOGON_ID	= ZZLOGON_ID;
			objXDataCache.ZZLiveBlock	= ZZLiveBlock;
			objXDataCache.DbName		= DbName;
			objXDataCache.UID_CODE		= "UID22002A";

			objXDataCache.IPAddress		= ZZGeneral.IPAddress();
			objXDataCache.CONTEXT 		= objUID22002ABB.WXFLite;

			ZZTrace.Debug(ZFILE_NAME, objUID22002ABB.WXFLite.RecordCount);

			objXDataCache.Write();
			
			// Template choice: e.g. with LOGON_LANG ko, Layouts\Default\ko\UID22002A.lst is used
			// when it resolves inside Layouts\Default and exists, otherwise the default file; an
			// empty language skips the check.
			String	aTemplate	= APP_PATH + @"Layouts\Default\UID22002A.lst";
			if(LOGON_LANG != "") {
				if(_InLayouts(APP_PATH + @"Layouts\Default\" + LOGON_LANG + @"\UID22002A.lst") && System.IO.File.Exists(APP_PATH + @"Layouts\Default\" + LOGON_LANG + @"\UID22002A.lst")) {
					aTemplate = APP_PATH + @"Layouts\Default\" + LOGON_LANG + @"\UID22002A.lst";
				}
			}

			// When a template exists the grid is flagged for the list viewer; a missing template
			// leaves the flag as it was.
			if(System.IO.File.Exists(aTemplate)) {
				objWebCells.Wxf_LLViewer = true;	//	LLViewer Flag On //
			}

			//	WXF Page 에 출력되는 On Click Event//
			if(objXDataCache.LOGON_CACHE != "") {
				VContexts xFuns		= new VContexts();
				xFuns["BUTTON_ID"]		= "btn_" + UID_CODE;
				xFuns["Caption"]		= oZZCaptions.Caption(UID_CODE, "lbl_Export_Xls");
				xFuns["BTN_ATVT_CODE"]	= "javascript";
				xFuns["STAGEU_STATUS"]	= "";
				xFuns["STATUS_CODE"]	= "";
				xFuns["XEVENT_CODE"]	= "window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + objXDataCache.LOGON_CACHE + "&Txt_UID_CODE=" + UID_CODE + "&l=" + ZZGeneral.XUrlEncode(LOGON_LANG) + "&d=" + DbName + "&lnk_DefaultPrintableDocument=xls');";
				xFuns["MESSAGE_ID"]		="";
				xFuns["STAGE_CODE"]		= "";
				xFuns["BTN_HK_CODE"]	= "";
				xFuns["TITLE_ID"]		="";
				xFuns["ICON_CODE"]		= "Xls.gif";

				//	Xls File Preivew//
				oXForm.AddXFuns(xFuns);
				//	Xls File Preivew//
			}
			//	WXF Page 에 출력되는 On Click Event//

			objWebCells.LOGON_CACHE = objXDataCache.LOGON_CACHE;

			objWebHideBox.Text = objXDataCache.LOGON_CACHE;
		}

		/// <summary>
		/// Cancel only copies the event status into the view status, which Render then passes to
		/// the window, the grid and the status block.
		/// </summary>
		public override void OnCancel() {
			ZZVIEW_STATUS_CODE		= ZZEventStatus;
		}
		
		
		/// <summary>
		/// Returns at once when cAUTH_CODE is 1, so nothing in base.Process runs after a failed
		/// session or login check.
		/// </summary>
		public override void Process() {
			if(cAUTH_CODE == 1) {
				return;
			}
			// Catch order matters: a LogisticException is the only case shown to the user; a
			// StreamException and any other exception are only traced, and none is rethrown.
			try {
				base.Process();
			} catch(LogisticException e) {
				MessageInfo msgInfo = new MessageInfo();
				msgInfo.DbName		= DbName;
				msgInfo.Trans		= Trans;
				msgInfo.ZZLiveBlock	= ZZLiveBlock;
				// The message is looked up by screen code together with the exception's Name,
				// Logistic and Refx values, using this page's database and transaction.
				oWindow.MessageBox( msgInfo.XMessageInfo("UID22002A", e.Name, e.Logistic, e.Refx) );
				ZZTrace.Error(ZFILE_NAME,	"<HR>MessageInfo=[" +
											e.Message + "]<HR>Source=[" + 
											e.Source + "]<HR>StackTrace=[" + 
											e.StackTrace + "]<HR>TargetSite=[" + 
											e.TargetSite + "]" );
				
			} catch(StreamException e1) {
				ZZTrace.Error(ZFILE_NAME,	"<HR>MessageInfo=[" + 
											e1.Message + "]<HR>Source=[" + 
											e1.Source + "]<HR>StackTrace=[" + 
											e1.StackTrace + "]<HR>TargetSite=[" + 
											e1.TargetSite + "]" );
			} catch(Exception e2) {
				ZZTrace.Error(ZFILE_NAME,	"<HR>MessageInfo=[" + 
											e2.Message + "]<HR>Source=[" + 
											e2.Source + "]<HR>StackTrace=[" + 
											e2.StackTrace + "]<HR>TargetSite=[" + 
											e2.TargetSite + "]" );
			} finally {
				ZZTrace.Debug(ZFILE_NAME, "Finally");
			}			
		}

		/// <summary>
		/// Sets up per-request state in a fixed order: screen codes first, then status values read
		/// from the context, then database and transaction, then language and logon id from the
		/// live session; every later step relies on them.
		/// </summary>
		public override void OnInit(HttpContext objHttpContext) {
			UID_CODE					= "UID22002A";
			objUID22002ABB.UID_CODE		= UID_CODE;
			
			// objXStatus is initialised from the context before ZZLiveBlock and the other status
			// values are read from it.
			objXStatus.OnInit(objHttpContext);
			objXStatus["ZZXUID_CODE"]	= UID_CODE;
			objXStatus["ZZUSQL_CODE"]	= "QID22002A";
			ZZLiveBlock					= objXStatus["ZZLiveBlock"];
			ZZEventStatus				= objXStatus["ZZEventStatus"];
			ZZEventArgs					= objXStatus["ZZEventArgs"];
			ZZVIEW_STATUS_CODE			= objXStatus["ZZVIEW_STATUS_CODE"];

			LOGON_LANG					= objXStatus["LOGON_LANG"];
			DbName						= ZZGeneral.DbName();
			Trans						= new StreamContext(DbName);

			XLiveManagement objLiveManagement	= XLiveManagement.getInstance();
			objLiveManagement.DbName	= DbName;

				
			// An empty request language falls back to the one stored for the live block and is
			// written back into the status.
			if(LOGON_LANG == "") {
				LOGON_LANG					= objLiveManagement[ZZLiveBlock].getValue("LOGON_LANG");
				objXStatus["LOGON_LANG"]	= LOGON_LANG;
			}

			ZZLOGON_ID						= objLiveManagement[ZZLiveBlock].getValue("LOGON_ID");
			
			_DocsPermission.ZZLiveBlock		= ZZLiveBlock;
			_DocsPermission.Trans			= Trans;


			oZZCaptions						= new ZZCaptions();
			oZZCaptions.ZZLiveBlock			= ZZLiveBlock;
			oZZCaptions.DbName				= DbName;
			oZZCaptions.LOGON_LANG			= LOGON_LANG;

			oWindow.ZZLiveBlock				= ZZLiveBlock;


			// Tab panels are built and attached before the login checks, so the window gets them
			// whatever the outcome.
			dbTab objTab					= new dbTab();
			objTab.ZZLiveBlock				= ZZLiveBlock;			
			objTab.Trans					= Trans;
			objTab.LOGON_LANG				= LOGON_LANG;
			objTab.UID_CODE					= UID_CODE;

			objTab.Create();

			objWebPanels			= objTab.Panels;

			oWindow.DbName			= DbName;
			oWindow.AddPanels(objWebPanels);
			// Three outcomes: an empty logon id shows the session-timeout message and an invalid
			// live-block request shows the invalid-login message, both setting cAUTH_CODE to 1; a
			// valid request without ACCESS right only shows the access message and leaves
			// cAUTH_CODE at 0.
			if(!ZZLOGON_ID.Equals("")) {
				
				if(!objLiveManagement.CheckValidRequest(ZZLiveBlock)) {
					cAUTH_CODE	= 1;
					oWindow.MessageBox(oZZCaptions.Caption(UID_CODE,"lbl_InValidLogin"));
				} else {
					if( _DocsPermission.AccessRight(UID_CODE, ZZLOGON_ID, "ACCESS") ) {

						oZZCaptions.LoadCaption();

						dbToolbar objToolbar					= new dbToolbar();
						objToolbar.ZZLiveBlock					= ZZLiveBlock;
						objToolbar.LOGON_LANG					= LOGON_LANG;
						objToolbar.BTNS_CODE					= "QUERY";
						objToolbar.UID_CODE						= UID_CODE;
						objToolbar.Trans						= Trans;
						
						String	aTemplate	= APP_PATH + @"Layouts\Default\UID22002A.lst";
						if(LOGON_LANG != "") {
							if(_InLayouts(APP_PATH + @"Layouts\Default\" + LOGON_LANG + @"\UID22002A.lst") && System.IO.File.Exists(APP_PATH + @"Layouts\Default\" + LOGON_LANG + @"\UID22002A.lst")) {
								aTemplate = APP_PATH + @"Layouts\Default\" + LOGON_LANG + @"\UID22002A.lst";
							}
						}
						// PRN mode is chosen only when a template file exists and the client is
						// not mobile; otherwise the toolbar gets QRY.
						if(System.IO.File.Exists(aTemplate) && !ZZGeneral.IsMobile()) {
							objToolbar.ODTP_STATUS_CODE	= "PRN";
						} else {
							objToolbar.ODTP_STATUS_CODE	= "QRY";
						}
						objToolbar.Process();
						objWebBTNS								= objToolbar.XWebBTNS;

						oWindow.AddToolBar(objWebBTNS);
						
						oXForm							= new XForm();
						oXForm.ZZLiveBlock				= objXStatus["ZZLiveBlock"];
						oXForm.Trans					= Trans;
						oXForm.UID_CODE					= UID_CODE;
						oXForm.LOGON_LANG				= LOGON_LANG;

						ZZUSRDefine			oZZUSRDefine			= new ZZUSRDefine();
						oZZUSRDefine.ZZLiveBlock		= ZZLiveBlock;

						WebTR				objTR					= new WebTR();
						XOption				oXOption				= new XOption();
						oXOption.ZZLiveBlock	= objXStatus["ZZLiveBlock"];
						oXOption.UID_CODE		= UID_CODE;
						oXOption.Trans			= Trans;
						oXOption.LOGON_LANG		= LOGON_LANG;

						oXOption.All_Opt		= true;
						XOption				oZOption		= new XOption();

						oZOption.ZZLiveBlock		= ZZLiveBlock;
						oZOption.UID_CODE			= UID_CODE;
						oZOption.Trans				= Trans;
						oZOption.LOGON_LANG		= LOGON_LANG;

						// Any value other than Y, including a missing parameter, leaves viewer
						// mode off.
						if(ZZGeneral.XRequest("lnk_FILE_Viewer") == "Y") {
							FILE_Viewer = true;
						} else {
							FILE_Viewer	= false;
						}
						QueryRows rowUPRGDTM			= new QueryRows(Trans);
						// Only active rows for this screen are read, in ORDINAL order, which fixes
						// both the field order on the form and their tab indexes.
						rowUPRGDTM.CommandText	= "SELECT * FROM ZUPRGDTM WHERE UID_CODE = '" + UID_CODE + "' AND ACTIVE_BIT<>0 ORDER BY ORDINAL";
						
						rowUPRGDTM.Open();
						// Tab indexes start at 10000 and rise by one per control; e.g. a first
						// datetime row outside VARIABLE takes 10000 and 10001, so the next row's
						// control gets 10002.
						Int32	aTabIndex	= 10000;
						
						while(!rowUPRGDTM.EOF) {
							String	aTABLE_NAME				= rowUPRGDTM.getValue("TABLE_NAME");
							String	aCOLUMN_NAME			= rowUPRGDTM.getValue("COLUMN_NAME");
							String	aSTAGEU_STATUS			= rowUPRGDTM.getValue("STAGEU_STATUS");
							String	aBASE_COLUMN_NAME		= rowUPRGDTM.getValue("BASE_COLUMN_NAME");
							String	aBASE_TABLE_NAME		= rowUPRGDTM.getValue("BASE_TABLE_NAME");
							
							String	aCOLUMN_CLASS_CODE	= rowUPRGDTM.getValue("COLUMN_CLASS_CODE");
							String	aCOLUMN_TP_CODE		= rowUPRGDTM.getValue("COLUMN_TP_CODE");
							String	aDATA_VIEWER		= rowUPRGDTM.getValue("DATA_VIEWER");
							String	aRELY_DEFAULT		= rowUPRGDTM.getValue("RELY_DEFAULT");
							String	aRELY_VIEW			= rowUPRGDTM.getValue("RELY_VIEW");

							String	aOPT_CODE			= rowUPRGDTM.getValue("OPT_CODE");

							// A field is marked compulsory when its column is not nullable.
							Boolean	aCOMPULSORY			= !rowUPRGDTM.getBoolean("COLUMN_NULLABLE");
							Boolean	aLINE_REVEAL		= rowUPRGDTM.getBoolean("LINE_REVEAL");
							Boolean	aNEW_LINE			= rowUPRGDTM.getBoolean("NEW_LINE");
							
							String	aLABEL_ID			= rowUPRGDTM.getValue("LABEL_ID");
							Int32	aCOLSPAN			= rowUPRGDTM.getInteger("COLS_SPAN");
							Int32	aROWSPAN			= rowUPRGDTM.getInteger("ROWS_SPAN");
							Int32	aCOLUMN_HEIGHT		= rowUPRGDTM.getInteger("COLUMN_HEIGHT");
							Int32	aDECIMAL_POINT		= 0;


							// Cache path combines database, table and column; e.g. database DB1,
							// table PARTBLM and column ITEM_NO give DB1_COLUMN_PARTBLM_ITEM_NO,
							// and the control name becomes Txt_PARTBLM_ITEM_NO.
							String	aPATH_COLUMN_NAME	= aTABLE_NAME + "_" + aCOLUMN_NAME;
							String	aPATH 				= DbName + "_COLUMN_" + aPATH_COLUMN_NAME;

							// A cached entry overrides the row's own type code and decimal point,
							// so the first lookup for a path decides them for later requests as
							// long as the static cache holds it.
							if(oData.ContainsKey(aPATH)) {
								VContexts	rowSource	= oData[aPATH];
								aCOLUMN_TP_CODE 		= rowSource.getValue("COLUMN_TP_CODE");
								aDECIMAL_POINT 			= rowSource.getInteger("DECIMAL_POINT");
							} else {
								// On a miss, ZUCOLUTM supplies type and decimal point; if it has
								// no row, the type from ZUPRGDTM and a decimal point of 0 are
								// cached instead, so the entry is stored either way.
								QueryRows rowData		= new QueryRows(Trans);
								VContexts	rowDataCache	= new VContexts();

								rowData.CommandText	= "SELECT COLUMN_TP_CODE,DECIMAL_POINT FROM ZUCOLUTM WHERE TABLE_NAME = '" + (aTABLE_NAME ?? "").Replace("'", "''") + "' AND COLUMN_NAME='" + (aCOLUMN_NAME ?? "").Replace("'", "''") + "'";
								rowData.Open();
								if(!rowData.EOF) {
									rowDataCache["COLUMN_TP_CODE"]		= rowData.getValue("COLUMN_TP_CODE");
									rowDataCache["DECIMAL_POINT"] 		= rowData.getInteger("DECIMAL_POINT");
								} else {
									rowDataCache["COLUMN_TP_CODE"] 		= aCOLUMN_TP_CODE;
									rowDataCache["DECIMAL_POINT"] 		= 0;
								}
								rowData.Close();

								oData[aPATH]		= rowDataCache;

								aCOLUMN_TP_CODE 	= rowDataCache.getValue("COLUMN_TP_CODE");
								aDECIMAL_POINT 		= rowDataCache.getInteger("DECIMAL_POINT");
							}

							// For decimal columns with a class code, the class's DECIMAL_POINT
							// replaces the cached one; this lookup is not cached and runs for
							// every such row.
							if( aCOLUMN_TP_CODE == "decimal" && aCOLUMN_CLASS_CODE  != ""  ) {
								QueryRows rowCLASSM		= new QueryRows(Trans);
								rowCLASSM.CommandText	= "SELECT DECIMAL_POINT FROM ZTCLASSM WHERE COLUMN_CLASS_CODE = '" + (aCOLUMN_CLASS_CODE ?? "").Replace("'", "''") + "'";

								rowCLASSM.Open();
								if(!rowCLASSM.EOF) {
									aDECIMAL_POINT	= rowCLASSM.getInteger("DECIMAL_POINT");
								}
								rowCLASSM.Close();
							}
							// Control choice follows the order datetime, decimal, boolean, option
							// list, then plain text box, so a datetime, decimal or boolean column
							// with an OPT_CODE still gets its typed control.
							if(aCOLUMN_TP_CODE == "datetime") {
								WebDateBox	objDateFmWebTextBox	= new WebDateBox();
								objDateFmWebTextBox.Name		= "Txt_" + aPATH_COLUMN_NAME + "_FM";
								objDateFmWebTextBox.Length		= 40;
								objDateFmWebTextBox.Height		= aCOLUMN_HEIGHT;
								objDateFmWebTextBox.Decimal_Point= aDECIMAL_POINT;
								objDateFmWebTextBox.STATUS_CODE	= aSTAGEU_STATUS;
								objDateFmWebTextBox.Compulsory	= aCOMPULSORY;
								objDateFmWebTextBox.Caption		= oZZCaptions.Caption(UID_CODE, aLABEL_ID);
								objDateFmWebTextBox.COLSPAN		= aCOLSPAN;
								objDateFmWebTextBox.ROWSPAN		= aROWSPAN;
								objDateFmWebTextBox.NEW_LINE	= aNEW_LINE;
								objDateFmWebTextBox.NEW_CELL	= true;
								objDateFmWebTextBox.LINE_REVEAL	= aLINE_REVEAL;
								objDateFmWebTextBox.Index		= aTabIndex++;
								oXForm.AddObject(objDateFmWebTextBox);

								// Date columns get a from/to pair, but columns of the VARIABLE
								// table get only the _FM box; the _TO box always has NEW_LINE
								// false.
								if(aTABLE_NAME != "VARIABLE") {
									WebDateBox	objDateToWebTextBox	= new WebDateBox();
									objDateToWebTextBox.Name		= "Txt_" + aPATH_COLUMN_NAME + "_TO";
									objDateToWebTextBox.Length		= 40;
									objDateToWebTextBox.Height		= aCOLUMN_HEIGHT;
									objDateToWebTextBox.Decimal_Point= aDECIMAL_POINT;
									objDateToWebTextBox.STATUS_CODE	= aSTAGEU_STATUS;
									objDateToWebTextBox.Compulsory	= aCOMPULSORY;
									objDateToWebTextBox.Caption		= oZZCaptions.Caption(UID_CODE, aLABEL_ID);
									objDateToWebTextBox.COLSPAN		= aCOLSPAN;
									objDateToWebTextBox.ROWSPAN		= aROWSPAN;
									objDateToWebTextBox.NEW_LINE	= false;
									objDateToWebTextBox.NEW_CELL	= true;
									objDateToWebTextBox.LINE_REVEAL	= aLINE_REVEAL;
									objDateToWebTextBox.Index		= aTabIndex++;
									oXForm.AddObject(objDateToWebTextBox);
								}
							} else if(aCOLUMN_TP_CODE == "decimal") {
								WebDigitBox objDigitWebTextBox		= new WebDigitBox();
								objDigitWebTextBox.Name				= "Txt_" + aPATH_COLUMN_NAME;
								objDigitWebTextBox.Length			= 8;
								objDigitWebTextBox.Height			= aCOLUMN_HEIGHT;
								objDigitWebTextBox.Decimal_Point	= aDECIMAL_POINT;
								objDigitWebTextBox.STATUS_CODE		= aSTAGEU_STATUS;
								objDigitWebTextBox.Compulsory		= aCOMPULSORY;
								objDigitWebTextBox.Caption			= oZZCaptions.Caption(UID_CODE, aLABEL_ID);
								objDigitWebTextBox.COLSPAN			= aCOLSPAN;
								objDigitWebTextBox.ROWSPAN			= aROWSPAN;
								objDigitWebTextBox.NEW_LINE			= aNEW_LINE;
								objDigitWebTextBox.NEW_CELL			= true;
								objDigitWebTextBox.LINE_REVEAL		= aLINE_REVEAL;
								objDigitWebTextBox.Index			= aTabIndex++;
								oXForm.AddObject(objDigitWebTextBox);
							} else if(aCOLUMN_TP_CODE == "boolean") {
								WebCheckBox objBoolWebTextBox		= new WebCheckBox();
								objBoolWebTextBox.Name				= "Txt_" + aPATH_COLUMN_NAME;
								objBoolWebTextBox.Length			= 8;
								objBoolWebTextBox.Height			= aCOLUMN_HEIGHT;
								objBoolWebTextBox.STATUS_CODE		= aSTAGEU_STATUS;
								objBoolWebTextBox.Compulsory		= aCOMPULSORY;
								objBoolWebTextBox.Caption			= oZZCaptions.Caption(UID_CODE, aLABEL_ID);
								objBoolWebTextBox.COLSPAN			= aCOLSPAN;
								objBoolWebTextBox.ROWSPAN			= aROWSPAN;
								objBoolWebTextBox.NEW_LINE			= aNEW_LINE;
								objBoolWebTextBox.NEW_CELL			= true;
								objBoolWebTextBox.LINE_REVEAL		= aLINE_REVEAL;
								objBoolWebTextBox.Index				= aTabIndex++;
								oXForm.AddObject(objBoolWebTextBox);
							} else if(aOPT_CODE 	!= "") {
								WebOption objOptWebTextBox			= new WebOption();
								objOptWebTextBox.Name				= "Txt_" + aPATH_COLUMN_NAME;
								objOptWebTextBox.Length				= 40;
								objOptWebTextBox.Height				= aCOLUMN_HEIGHT;
								objOptWebTextBox.Decimal_Point		= aDECIMAL_POINT;
								objOptWebTextBox.STATUS_CODE		= aSTAGEU_STATUS;
								objOptWebTextBox.Compulsory			= aCOMPULSORY;
								objOptWebTextBox.Caption			= oZZCaptions.Caption(UID_CODE, aLABEL_ID);
								// Option lists ignore COLS_SPAN and always span 4 columns, as
								// plain text boxes do.
								objOptWebTextBox.COLSPAN			= 4;
								objOptWebTextBox.ROWSPAN			= aROWSPAN;
								objOptWebTextBox.NEW_LINE			= aNEW_LINE;
								objOptWebTextBox.NEW_CELL			= true;
								objOptWebTextBox.LINE_REVEAL		= aLINE_REVEAL;
								objOptWebTextBox.Index				= aTabIndex++;
								
								oZOption.OPT_CODE					= aOPT_CODE;
								oZOption.Process();

								objOptWebTextBox.Option				= oZOption.Option;

								oXForm.AddObject(objOptWebTextBox);
							} else {
								WebTextBox objWebTextBox			= new WebTextBox();
								objWebTextBox.Name					= "Txt_" + aPATH_COLUMN_NAME;
								objWebTextBox.Length				= 40;
								objWebTextBox.Height				= aCOLUMN_HEIGHT;
								objWebTextBox.Decimal_Point			= aDECIMAL_POINT;
								objWebTextBox.STATUS_CODE			= aSTAGEU_STATUS;
								objWebTextBox.Compulsory			= aCOMPULSORY;
								objWebTextBox.Caption				= oZZCaptions.Caption(UID_CODE, aLABEL_ID);
								objWebTextBox.COLSPAN				= 4;
								objWebTextBox.ROWSPAN				= aROWSPAN;
								objWebTextBox.NEW_LINE				= aNEW_LINE;
								objWebTextBox.NEW_CELL				= true;
								objWebTextBox.LINE_REVEAL			= aLINE_REVEAL;
								objWebTextBox.Index					= aTabIndex++;
								
								// A non-empty RELY_DEFAULT attaches a lookup browser bound to the
								// base table and column, e.g. ACTIVE_FIELD PARTBLM.ITEM_NO.
								if(aRELY_DEFAULT != "") {
									WebBrowser objWebBrowser		= new WebBrowser();
									objWebBrowser.UGET_CODE			= aRELY_DEFAULT;
									objWebBrowser.Data_Viewer		= aDATA_VIEWER;
									objWebBrowser.ACTIVE_FIELD		= aBASE_TABLE_NAME + "." + aBASE_COLUMN_NAME;
									objWebTextBox.Browser			= objWebBrowser;
								}
							
								// RELY_VIEW wins over RELY_DEFAULT for the blur handler; the box's
								// own UGET_CODE is set only when RELY_DEFAULT drives the blur,
								// that is when RELY_VIEW is empty.
								if(aRELY_VIEW != "") {
									objWebTextBox.OnBlurEvents		= "RefreshData('" + aRELY_VIEW + "','VIEW','Txt_" + aPATH_COLUMN_NAME + "');";
								} else if(aRELY_DEFAULT != "") {
									objWebTextBox.OnBlurEvents		= "RefreshData('" + aRELY_DEFAULT + "','XREF','Txt_" + aPATH_COLUMN_NAME + "');";
									objWebTextBox.UGET_CODE			= aRELY_DEFAULT;
								}
								
								oXForm.AddObject(objWebTextBox);
							}
						
							// MoveNext runs after every branch; the loop ends only when EOF is
							// reached.
							rowUPRGDTM.MoveNext();
						}

						objPARTBLM_XUID_CODE.Name		= "Txt_PARTBLM_XUID_CODE";
						objPARTBLM_XUID_CODE.Caption	= oZZCaptions.Caption(UID_CODE,"lbl_XUID_CODE");
						objPARTBLM_XUID_CODE.Text		= "UID22002A";
						oXForm.AuthObject(objPARTBLM_XUID_CODE);
						
						// The hidden box is named here; its Text is filled later by OnSearch or
						// OnPreview with the cache key.
						objWebHideBox.Name				= "Txt_LOGON_CACHE";
						oXForm.AddObject(objWebHideBox);
					
						// Grid for query QID22002A in read-only mode with 20 rows per page.
						objWebCells.Name				= "QID22002A";
						objWebCells.PickUp				= false;
						objWebCells.Trans				= Trans;
						objWebCells.ZZLiveBlock			= ZZLiveBlock;
						objWebCells.AsyncWxfPage		= false;
						objWebCells.OperationMode		= "ReadOnly";
						objWebCells.PageSize			= 20;
						objWebCells.DbName				= DbName;
						objWebCells.LOGON_LANG			= LOGON_LANG;

						oWindow.AddWxfPanel(objWebCells);
						oWindow.AddWebForm(oXForm);

					} else {
						oWindow.MessageBox(oZZCaptions.Caption(UID_CODE,"lbl_AccessRight"));
					}
				}
			} else {
				cAUTH_CODE	= 1;
				oWindow.MessageBox(oZZCaptions.Caption(UID_CODE,"lbl_SessionTimeOut"));
			}
			// Window initialisation and the request prefill run on every path, including the
			// denied and timed-out ones.
			oWindow.OnInit(objHttpContext);

			_Initialize(objHttpContext);
		}
		
		/// <summary>
		/// Returns true only when aPath resolves inside APP_PATH\Layouts\Default\, comparing
		/// without case; e.g. a language of ..\.. resolves outside and gives false, and a path
		/// GetFullPath rejects also gives false.
		/// </summary>
		private Boolean	_InLayouts(String aPath) {
			try {
				String aBase	= System.IO.Path.GetFullPath(APP_PATH + @"Layouts\Default\");
				return System.IO.Path.GetFullPath(aPath).StartsWith(aBase, StringComparison.OrdinalIgnoreCase);
			} catch(Exception) {
				return false;
			}
		}

		/// <summary>
		/// Prefills the item number box from lnk_PARTBLM_ITEM_NO when that request value is
		/// non-empty, tracing it first.
		/// </summary>
		private void	_Initialize(HttpContext objHttpContext) {
			if(ZZGeneral.XRequest("lnk_PARTBLM_ITEM_NO") != "") {
				ZZTrace.Debug(ZFILE_NAME, "lnk_PARTBLM_ITEM_NO=[" + ZZGeneral.XRequest("lnk_PARTBLM_ITEM_NO") + @"]");

				objPARTBLM_ITEM_NO.Text		= ZZGeneral.XRequest("lnk_PARTBLM_ITEM_NO");
			}
		}
		
		/// <summary>
		/// Viewer mode needs both the lnk_FILE_Viewer flag from OnInit and a ZZFILE_Url that exists
		/// as a file, which only OnPreview can set; every other case renders the normal window.
		/// </summary>
		public override void Render(HtmlTextWriter objTextWriter) {
			Boolean aViewer		= false;

			ZZTrace.Debug(ZFILE_NAME, ZZFILE_Url);
			
			if(ZZFILE_Url != "") {
				ZZTrace.Debug(ZFILE_NAME, ZZFILE_Url);
				if(System.IO.File.Exists(ZZFILE_Url)) {
					aViewer = true;
				}
			}

			if(FILE_Viewer && aViewer) {
				objTextWriter.WriteLine(@"<html>");
				objTextWriter.WriteLine(@"<head>");
				objTextWriter.WriteLine(@"</head>");
				objTextWriter.WriteLine(@"<body bgcolor=#F3F6FC topmargin=0 leftmargin=2 marginwidth=0 marginheight=0 border=0 onload='javascript:ZZXWindow();'>");
				objTextWriter.WriteLine(@"<form name=frmGlobal method=post id=frmGlobal>");
				objTextWriter.WriteLine(@"</form>");

				// The viewer loads the document through PrintableDocument.ashx, passing the cache
				// key from the hidden box and the URL-encoded file URL and language.
				oWebDocViewer.FileUrl	= "PrintableDocument.ashx?Txt_LOGON_CACHE=" + objWebHideBox.Text 
										+ "&Txt_UID_CODE=UID22002A&Txt_FileURL=" + Ixlelin.Framework.Util.ZZGeneral.XUrlEncode(ZZFILE_Url) 
										+ "&Txt_LOGON_LANG=" + Ixlelin.Framework.Util.ZZGeneral.XUrlEncode(LOGON_LANG);

				oWebDocViewer.Render(objTextWriter);

   				objTextWriter.WriteLine(@"</body>");
   				objTextWriter.WriteLine(@"</html>");
			} else {
				// Normal mode: the grid is processed in VIEW status with the current view status,
				// and the same status is stored in objXStatus before the window renders with it.
				objWebCells.ZZLiveBlock		= ZZLiveBlock;
				
				oWindow.Trans				= Trans; 
				oWindow.VIEW_STATUS_CODE	= ZZVIEW_STATUS_CODE;

				objXStatus["ZZVIEW_STATUS_CODE"]	= ZZVIEW_STATUS_CODE;
				objWebCells.STATUS_CODE				= "VIEW";
				objWebCells.VIEW_STATUS_CODE		= ZZVIEW_STATUS_CODE;
				objWebCells.LOGON_LANG				= LOGON_LANG;
				objWebCells.Process();
				objWebCells.AsyncWxfPage			= false;

				oWindow.WindowsStatus		= objXStatus;
				oWindow.UID_CODE			= "UID22002A";
				oWindow.LOGON_LANG			= LOGON_LANG;
				oWindow.APP_PATH			= APP_PATH;
				oWindow.Template			= "";
				oWindow.Render(objTextWriter);

				// After rendering, the status and window code blocks are written into a local
				// string buffer.
				System.Text.StringBuilder zArg			= new System.Text.StringBuilder();
				System.IO.StringWriter objStringWriter	= new System.IO.StringWriter(zArg);
	
				objXStatus.CodeBlock(objStringWriter);

				oWindow.CodeBlock(objStringWriter);
			}
		}

			
		/// <summary>
		/// Column type cache shared by all instances and requests; keys are the
		/// database_COLUMN_table_column paths built in OnInit, values hold COLUMN_TP_CODE and
		/// DECIMAL_POINT, and this class only adds or replaces entries.
		/// </summary>
		private static System.Collections.Concurrent.ConcurrentDictionary<String, Dot.StreamObject.VContexts>	oData	= new  System.Collections.Concurrent.ConcurrentDictionary<String, Dot.StreamObject.VContexts>();
	}
}

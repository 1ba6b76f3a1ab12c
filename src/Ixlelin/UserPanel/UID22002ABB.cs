using System;
using Dot.StreamObject;
using Ixlelin.Framework;
using Ixlelin.Framework.Util;

/// <summary>
/// UID22002ABB -> 各ユーザ画面のビジネスロジックカテゴリの.
/// </summary>
namespace Ixlelin.UserPanel
{
	/// <summary>
	/// Business block for UID22002A. It sets header variables from the item lookup, common captions
	/// and date variables, then fills the grid rows from the query resolved through QDD22002A.
	/// </summary>
	public class UID22002ABB:BBTask
	{
		/// <summary>
		/// ZFILE_NAME -> このソースファイルの名前♪.
		/// </summary>
		private const string ZFILE_NAME = "UID22002ABB";

		/// <summary>
		/// _DataPermission -> DataPermission.
		/// </summary>
		private ZZDataPermission _DataPermission = new ZZDataPermission();

		/// <summary>
		/// _FileName -> この画面のファイル名.
		/// </summary>
		private string _FileName = "UID22002A";

		/// <summary>
		/// _Convert -> String型の値を取得する型変換サービス.
		/// </summary>
		private XConvert _Convert = new XConvert();

		/// <summary>
		/// _WXFLite -> Wxf.
		/// </summary>
		private Wxf _WXFLite = new Wxf();

		/// <summary>
		/// _Captions -> Caption Service.
		/// </summary>
		private ZZCaptions _Captions = new ZZCaptions();

		private ZZQLite objZZQLite;

		/// <summary>
		/// Initializes a new instance of the <see cref="Ixlelin.UserPanel.UID22002ABB"/> class.
		/// </summary>
		public UID22002ABB()
		{
		}

		/// <summary>
		/// This function is automatically called by Ixlelin.Framework.ZZUserPanel.
		/// This initializes any procedures before receiving any GET or POST requests.
		/// See also ZZUserPanel.Do() and ZZUserPanel.InitBBService().
		/// </summary>
		public override void OnInit()
		{
		}

		/// <summary>
		/// This function is automatically called by Ixlelin.Framework.ZZUserPanel.
		/// When this is called, it is a good time to perform just before showing the output to the browser.
		/// </summary>
		public override void Process()
		{
			_Captions.ZZLiveBlock = ZZLiveBlock;
			_Captions.DbName = Trans.DbName;

			_Convert.ZZLiveBlock = ZZLiveBlock;
			_Convert.Trans = Trans;

			// Request
			string PARTBLM_ITEM_NO = ZZGeneral.XRequest("Txt_PARTBLM_ITEM_NO");

			// Input check
			if (PARTBLM_ITEM_NO == "")
			{
				// An empty item number stops processing before anything is declared. The UI's
				// Process shows this as a message.
				throw new Dot.StreamObject.LogisticException("ITEM_NO", "DataMiss", "");
			}

			// Run 2nd para query.
			_WXFLite.XDeclareStart();
			QueryRows objRows = new QueryRows(Trans);

			// (016) SQL文を作る
			ZZQLite objQ = new ZZQLite();
			ZZSQLStatement parSql = new ZZSQLStatement();
			parSql.UID_CODE = "UID22002A";
			parSql.Trans = Trans;
			// USQL0003A is the header query, narrowed to the requested item number.
			parSql.Process("USQL0003A");
			objQ = parSql.oZZQLite;
			objQ.AddWhereClause("PARTBLM", "ITEM_NO", PARTBLM_ITEM_NO);
			objQ.Make();
			objRows.CommandText = objQ.SQLStatement;
			// (026) ログに書き残す
			Dot.StreamObject.ZZTrace.Debug(
					ZFILE_NAME,
					objRows.CommandText);
			// (030)実行
			objRows.Open();
			// (032)実行結果があるならば
			if (!objRows.EOF)
			{
				// Only the first row is used.
				_WXFLite.Variable("PARTBLM.ITEM_NAME01", objRows.getValue("ITEM_NAME01"));
				_WXFLite.Variable("PARTBLM.ITEM_NAME02", objRows.getValue("ITEM_NAME02"));
				_WXFLite.Variable("PARTBLM.PROJ_NO", objRows.getValue("PROJ_NO"));
				_WXFLite.Variable("PARTBLM.ITEM_NO", objRows.getValue("ITEM_NO"));
				_WXFLite.Variable("PROJTBM.PROJ_NAME01", objRows.getValue("PROJ_NAME01"));
				
			}
			else
			{
				// An unknown item still defines every variable, as empty strings, so templates can
				// always reference them.
				_WXFLite.Variable("PARTBLM.ITEM_NAME01", "");
				_WXFLite.Variable("PARTBLM.ITEM_NAME02", "");
				_WXFLite.Variable("PARTBLM.PROJ_NO", "");
				_WXFLite.Variable("PARTBLM.ITEM_NO", "");
				_WXFLite.Variable("PROJTBM.PROJ_NAME01", "");
				
			}
			objRows.Close();
			
			_WXFLite.Variable("XCaption.PROJTBM.PROJ_NAME01", _Captions.Caption("lbl_PROJ_NAME01"));
			
			// Common caption and value bindings
			_WXFLite.Variable("Variables.ZZCOMP_CODE", _Captions.Caption("lbl_ZZCOMP_CODE"));
			_WXFLite.Variable("Variables.ZZUID_CODE", "UID22002A");
			_WXFLite.Variable("Variables.ZZLOGON_ID", ZZLOGON_ID);
			_WXFLite.Variable("Variables.ZZDATE_TIME", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			_WXFLite.Variable("Variables.ZZUID_TITLE", _Captions.Caption("lbl_UID22002A"));
			_WXFLite.Variable("Variables.ZZCONTINUE", _Captions.Caption("lbl_ZZCONTINUE"));
			_WXFLite.Variable("Variables.ZZFINISH", _Captions.Caption("lbl_ZZFINISH"));
			_WXFLite.Variable("Variables.ZZRANGE_FM", _Captions.Caption("lbl_ZZRANGE_FM"));
			_WXFLite.Variable("Variables.ZZRANGE_TO", _Captions.Caption("lbl_ZZRANGE_TO"));
			_WXFLite.Variable("Variables.ZZPRINT_DATE", _Captions.Caption("lbl_ZZPRINT_DATE"));
			_WXFLite.Variable("Variables.ZZPRINT_TIME", _Captions.Caption("lbl_ZZPRINT_TIME"));
			// The year digits in the format are literal, so DateTime.MinValue (0001-01-01) gives
			// "1900-01-01".
			_WXFLite.Variable("Variables.DateTime_MinValue", DateTime.MinValue.ToString("1900-MM-dd"), "datetime");

			// Default Captions (Page_No)
			_WXFLite.Variable("XCaption.Page_No", _Captions.Caption(UID_CODE, "lbl_Page_No"));

			_WXFLite.Variable("ZZAsyncWxfPage", "True");

			// (020) SQL文作成用StringBufferを初期化
			objZZQLite = new ZZQLite();

			QueryRows objRows2 = new QueryRows(Trans);
			ZZSQLStatement parSql2 = new ZZSQLStatement();
			parSql2.Trans = Trans;
			parSql2.ZZLiveBlock = ZZLiveBlock;

			// 翻訳先の解析を行うためのRefXdataの生成
			ZZRefx parRef = new ZZRefx();
			// QDD22002A supplies both the SQL code and the mapping from request fields to
			// where-columns.
			parRef.UGET_CODE = "QDD22002A";
			parRef.Trans = Trans;
			parRef.Refx();

			// 翻訳
			Dot.StreamObject.ZZTrace.Debug(
					ZFILE_NAME,
					parRef.USQL_CODE);
			parSql2.UID_CODE = UID_CODE;
			// (010)SQL文をDB要求に変換して受け取る
			parSql2.Process(parRef.USQL_CODE);
			objZZQLite = parSql2.oZZQLite;
			objZZQLite.ZZLiveBlock = ZZLiveBlock;

			// Where句作成
			// (011)指定した条件をDB要求に追加
			string objVal = "";
			foreach ( ZZMapping parM in parRef.Ref_Mapping )
			{
				// Same "Txt_TABLE_COLUMN" pattern the UI uses for its search controls.
				objVal = "Txt_" + parM.ACCESS_TABLE_NAME + "_" + parM.ACCESS_COLUMN_NAME;
				Dot.StreamObject.ZZTrace.Debug(
						ZFILE_NAME,
						objVal);

				Dot.StreamObject.ZZTrace.Debug(
						ZFILE_NAME,
						parM.COLUMN_NAME + ZZGeneral.XRequest(objVal));
				string objGetRequest = ZZGeneral.XRequest(objVal);
				// Each filter value is also exposed to the template as XWhere.TABLE.COLUMN.
				_WXFLite.Variable("XWhere." + parM.TABLE_NAME + "." + parM.COLUMN_NAME, ZZGeneral.XRequest(objVal));
				// (012)Where句
				objZZQLite.AddXWhereClause(parM.TABLE_NAME, parM.COLUMN_NAME, objGetRequest);
			}

			objZZQLite.Make();
			string SQLStatement = objZZQLite.SQLStatement;
			Dot.StreamObject.ZZTrace.Debug(
					ZFILE_NAME,
					SQLStatement);
			// (014)問い合わせ文
			objRows2.CommandText = SQLStatement;

			// DB 要求を実行
			objRows2.Open();

			// 表示のためにキャプションを loading
			_Captions.ZZLiveBlock = ZZLiveBlock;

			// ここから wxf で定義する.
			foreach ( AttributeMapping parAtts in objZZQLite.AttributeMappings )
			{
				// (005) キャプションの解決
				parAtts.Caption = _Captions.Caption(UID_CODE, parAtts.Caption);

				// (003) Web画面用に変換して書く
				_WXFLite.XDeclare(parAtts);
			}
			// All columns must be declared before the first AddNew.
			_WXFLite.XDeclareFinal();
			while (!objRows2.EOF)
			{
				_WXFLite.AddNew();

				// データ挿入
				int nColIdx = 0;
				foreach ( AttributeMapping parAtts in objZZQLite.AttributeMappings )
				{
					// Values are copied by position, so AttributeMappings must be in the same
					// order as the query's columns.
					_WXFLite[parAtts.Name] = objRows2[nColIdx];
					++nColIdx;
				}

				_WXFLite.Update();

				objRows2.MoveNext();
			}

			Dot.StreamObject.ZZTrace.Debug(
					ZFILE_NAME,
					"==**==");
		}

		public Wxf WXFLite
        {
			get { return _WXFLite; }
			set { _WXFLite = value; }
		}

		public string FileName
		{
			get { return _FileName; }
			set { _FileName = value; }
		}

	}
}

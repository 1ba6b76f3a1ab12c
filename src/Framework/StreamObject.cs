/*
 * Wraps SQLite access behind a small cursor and supplies dictionary, exception and logging
 * helpers. A StreamContext names a connection string in configuration. QueryRows opens a new
 * connection on each Open, runs CommandText, is advanced with MoveNext while EOF is false, and is
 * closed by the caller. VContexts is the string-keyed bag the other layers use for lookups, and it
 * reads missing keys as "" or 0.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using Mono.Data.Sqlite;

namespace Dot.StreamObject {
	public class StreamContext {
		public String	DbName;

		public StreamContext(String aDbName) {
			DbName	= aDbName;
		}
	}

	public class QueryRows {
		public String		CommandText;
		/// <summary>
		/// EOF stays true until Open reads a first row, so a cursor that was never opened looks
		/// empty.
		/// </summary>
		public Boolean		EOF			= true;
		private StreamContext		oTrans;
		private SqliteConnection	oConnection;
		private SqliteDataReader	oReader;

		public QueryRows(StreamContext aTrans) {
			oTrans	= aTrans;
		}

		public void Open() {
			// DbName names a connectionStrings entry, not a database file.
			oConnection	= new SqliteConnection(ConfigurationManager.ConnectionStrings[oTrans.DbName].ConnectionString);
			try {
				oConnection.Open();
				oReader	= new SqliteCommand(CommandText, oConnection).ExecuteReader();
			} catch(SqliteException e) {
				// On failure the connection is closed and the SQL text is added to the exception
				// message.
				Close();
				throw new StreamException(e.Message + " [" + CommandText + "]");
			}
			// Open already moves to the first row, so loops test EOF before reading and call
			// MoveNext only after each row.
			MoveNext();
		}

		public void MoveNext() {
			EOF	= !oReader.Read();
		}

		public void Close() {
			// Must follow Open, because oConnection is null before it.
			oConnection.Close();
		}

		public Object this[Int32 aIndex] {
			get { return oReader[aIndex]; }
		}

		public String getValue(String aColumn) {
			return Convert.ToString(oReader[aColumn]);
		}

		public Int32 getInteger(String aColumn) {
			Int32	aValue;
			// Empty or unparseable text gives 0, so "12a" yields 0.
			Int32.TryParse(getValue(aColumn), out aValue);
			return aValue;
		}

		public Boolean getBoolean(String aColumn) {
			// "1" and "-3" are true; "" and "yes" are false.
			return getInteger(aColumn) != 0;
		}
	}

	public class VContexts : Dictionary<String, Object> {
		public VContexts() {
		}

		/// <summary>
		/// Each direct child element of the root becomes a key with its text as the value, so
		/// &lt;r&gt;&lt;a&gt;1&lt;/a&gt;&lt;b&gt;x&lt;/b&gt;&lt;/r&gt; gives a="1" and b="x"; a
		/// repeated element name keeps the last one.
		/// </summary>
		public VContexts(String aXml) {
			XmlDocument	aDocument	= new XmlDocument();
			aDocument.LoadXml(aXml);
			foreach(XmlNode aNode in aDocument.DocumentElement.SelectNodes("*")) {
				this[aNode.Name]	= aNode.InnerText;
			}
		}

		public String getValue(String aKey) {
			Object	aValue;
			return TryGetValue(aKey, out aValue) ? Convert.ToString(aValue) : "";
		}

		public Int32 getInteger(String aKey) {
			Int32	aValue;
			Int32.TryParse(getValue(aKey), out aValue);
			return aValue;
		}
	}

	public class LogisticException : Exception {
		public String	Name, Logistic, Refx;

		/// <summary>
		/// The base message is the Logistic code, a space and the Name.
		/// </summary>
		public LogisticException(String aName, String aLogistic, String aRefx) : base(aLogistic + " " + aName) {
			Name		= aName;
			Logistic	= aLogistic;
			Refx		= aRefx;
		}
	}

	public class StreamException : Exception {
		public StreamException(String aMessage) : base(aMessage) {
		}
	}

	public static class ZZTrace {
		public static void Error(String aFile, String aMessage) {
			Console.Error.WriteLine("ERROR " + aFile + " " + aMessage);
		}

		public static void Debug(String aFile, Object aMessage) {
			Console.Error.WriteLine("DEBUG " + aFile + " " + aMessage);
		}
	}

	public static class Util {
		public static System.Reflection.Assembly ReadAssembly(String aPath) {
			return System.Reflection.Assembly.LoadFrom(aPath);
		}
	}
}

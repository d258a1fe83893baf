/*
 * Defines the parameter and collection types that SAPCommand reads when it runs. SAPParameter
 * stores a name and source column, turning null into "", a DbType that starts as String, and input
 * direction with nulls allowed; its other settings are only stored. SAPParameterCollection keeps
 * its parameters in a list in insertion order. Every lookup by name goes through IndexOf(string),
 * which ignores leading @ signs and letter case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
namespace System.Data.CData.SAP {
	///<summary>
	///A parameter of a SAPCommand: an @name of the statement, or an input of a procedure.
	///</summary>
	public class SAPParameter : DbParameter {
		private string name = "";
		private string sourceColumn = "";
		/// <summary>
		/// The type is never inferred from Value; ResetDbType returns to this same String default.
		/// </summary>
		private DbType dbType = DbType.String;
		public SAPParameter() {
			this.Direction = ParameterDirection.Input;
			this.SourceVersion = DataRowVersion.Current;
			this.IsNullable = true;
		}
		public SAPParameter(string name, object value)
			: this() {
			this.ParameterName = name;
			this.Value = value;
		}
		public override DbType DbType {
			get {
				return this.dbType;
			}
			set {
				this.dbType = value;
			}
		}
		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName {
			get {
				return this.name;
			}
			set {
				this.name = value == null ? "" : value;
			}
		}
		public override int Size { get; set; }
		public override string SourceColumn {
			get {
				return this.sourceColumn;
			}
			set {
				this.sourceColumn = value == null ? "" : value;
			}
		}
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; }
		/// <summary>
		/// Value holds any object, including null, and is handed on as it is.
		/// </summary>
		public override object Value { get; set; }
		public override void ResetDbType() {
			this.dbType = DbType.String;
		}
	}
	///<summary>
	///The parameters of a SAPCommand.
	///</summary>
	public class SAPParameterCollection : DbParameterCollection {
		private List<SAPParameter> items = new List<SAPParameter>();
		public override int Count {
			get {
				return this.items.Count;
			}
		}
		public override object SyncRoot {
			get {
				return ((ICollection)this.items).SyncRoot;
			}
		}
		public override bool IsFixedSize {
			get {
				return false;
			}
		}
		public override bool IsReadOnly {
			get {
				return false;
			}
		}
		public override bool IsSynchronized {
			get {
				return false;
			}
		}
		public override int Add(object value) {
			// Anything that is not a SAPParameter throws InvalidCastException. The result is the
			// new index, so the first Add returns 0.
			this.items.Add((SAPParameter)value);
			return this.items.Count - 1;
		}
		/// <summary>
		/// Adds in array order; if one value fails the cast, the values before it stay added.
		/// </summary>
		public override void AddRange(Array values) {
			foreach (object value in values)
				this.Add(value);
		}
		public override void Clear() {
			this.items.Clear();
		}
		public override bool Contains(object value) {
			return this.items.Contains(value as SAPParameter);
		}
		public override bool Contains(string value) {
			return this.IndexOf(value) >= 0;
		}
		public override void CopyTo(Array array, int index) {
			((ICollection)this.items).CopyTo(array, index);
		}
		public override IEnumerator GetEnumerator() {
			return this.items.GetEnumerator();
		}
		public override int IndexOf(object value) {
			return this.items.IndexOf(value as SAPParameter);
		}
		// The leading @ and the case of a name do not matter.
		public override int IndexOf(string parameterName) {
			// "@Table", "table" and "@@TABLE" all match one another, and the first match wins. A
			// null name throws NullReferenceException.
			return this.items.FindIndex(item => string.Equals(item.ParameterName.TrimStart('@'), parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
		}
		public override void Insert(int index, object value) {
			this.items.Insert(index, (SAPParameter)value);
		}
		public override void Remove(object value) {
			// Removing a parameter that is not in the list changes nothing.
			this.items.Remove(value as SAPParameter);
		}
		public override void RemoveAt(int index) {
			this.items.RemoveAt(index);
		}
		public override void RemoveAt(string parameterName) {
			// An unknown name gives index -1, so the list throws ArgumentOutOfRangeException.
			this.items.RemoveAt(this.IndexOf(parameterName));
		}
		protected override DbParameter GetParameter(int index) {
			return this.items[index];
		}
		protected override DbParameter GetParameter(string parameterName) {
			int index = this.IndexOf(parameterName);
			// An unknown name throws IndexOutOfRangeException carrying that name.
			if (index < 0)
				throw new IndexOutOfRangeException(parameterName);
			return this.items[index];
		}
		protected override void SetParameter(int index, DbParameter value) {
			this.items[index] = (SAPParameter)value;
		}
		protected override void SetParameter(string parameterName, DbParameter value) {
			// An unknown name throws from the list indexer; nothing is added.
			this.items[this.IndexOf(parameterName)] = (SAPParameter)value;
		}
	}
}

/*
 * Defines shared types for the utility library: symbol and value kinds with a function-evaluation
 * delegate, interfaces for keyed value access, name-based type resolution and queued work items,
 * and a list of Windows versions.
 */
#region Using Directives

using System;


using System.Collections.Specialized;

using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;



using System.ComponentModel;

using System.Diagnostics.CodeAnalysis;

using System.Drawing.Imaging;

using System.Xml.Serialization;
using System.Xml.Schema;

using System.Web;
using System.Web.UI;
using System.Linq;
using System.Windows.Forms;

using TELVINIA.Utils.Logging;

using TypeConverter = System.ComponentModel.TypeConverter;

#endregion

namespace TELVINIA.Utils
{
	#region Common enums and delegates

	#region enum SymbolTypes, SymbolValueTypes

	/// <summary>
	/// Kinds of symbol; Empty is 0 and is therefore the default value.
	/// </summary>
	public enum SymbolTypes
	{
		Empty = 0,
		Variable = 1,
		Value = 2,
		Operator = 3,
		Function = 4,
		Result = 5,
		Bracket = 6,
		Comma = 7,
		Error = 8
	}
		
	public enum SymbolValueTypes
	{
		Boolean = 0,
		Number = 1,
		String = 2,
		DateTime = 3,
		Null = 4,
		DBNull = 5,
		Undefined = 6
	}
		
	/// <summary>
	/// Evaluates the named function over the given arguments and returns the result as a Symbol.
	/// </summary>
	public delegate Symbol EvaluateFunctionDelegate(string name,
		params object[] args);
	#endregion
	#endregion

	#region public interface IValueContainer
	public interface IValueContainer
	{
		/// <summary>
		/// Gets a value from underlying collection by unique Key.
		/// </summary>
		object GetValue(string key);
		/// <summary>
		/// Sets or deletes (not supported in NameValueCollection) value in underlying
		/// collection unique Key.
		/// </summary>
		void SetValue(string key, object value);
	}
	#endregion

	#region public interface ITypeResolver
	/// <summary>
	/// The overloads follow Type.GetType: a name, then whether to throw when the type is not found,
	/// then whether to ignore case.
	/// </summary>
	public interface ITypeResolver
	{
		Type GetType(string name);
		Type GetType(string name, bool throwOnError);
		Type GetType(string name, bool throwOnError, bool ignoreCase);
	}
	#endregion

	#region public interface IThreadedQueueItem
	/// <summary>
	/// A work item with an Execute step that takes an argument array and a ChangeStatus hook that
	/// receives async status updates.
	/// </summary>
	public interface IThreadedQueueItem
	{
		void Execute(object[] parameters);
		void ChangeStatus(TELVINIA.Utils.Events.AsyncOpStatus newStatus);
	}
	#endregion

	#region WindowsVersion
	/// <summary>
	/// Unknown is the first member, with value 0, and so it is the default.
	/// </summary>
	public enum WindowsVersion
	{
		Unknown,
		Win95,
		Win98,
		Win98SE,
		WinMe,
		WinNT4,
		Win2000,
		WinXP,
		WinVista,
		Win7
	}
	#endregion
}

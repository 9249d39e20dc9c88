/*
 * Contract for a portal function entity: its identity, names and texts, function module, type
 * flags, optional form reference and accessibility checks.
 */
using System.ComponentModel;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	///	Represents an interface for accessing QIFunction entities.
	/// </summary>
	public interface IQIFunction : IQIObjectBase, IEntity
	{
		#region Members

		/// <summary>
		/// QIModulesModule reads a null module ID as -1, which is FunctionModule.QIPortal.
		/// </summary>
		int? FunctionModuleID { get; set; }

		FunctionModule FunctionModule { get; }

		string FunctionID { get; set; }

		string Name { get; set; }

		string ShortName { get; set; }

		string Description { get; set; }

		string ShortDescription { get; set; }

		int ProgramType { get; set; }

		bool SystemFunction { get; set; }

		/// <summary>
		/// FunctionType is a plain int; QIModulesModule compares it with FunctionType.Function to
		/// decide whether module filtering applies.
		/// </summary>
		int FunctionType { get; set; }

		string TextID { get; set; }

		string Keywords { get; set; }

		bool ISLoginRequired { get; set; }

		long? FormIC { get; set; }

		int? FormU { get; set; }

		bool IsICFunction { get; }

		/// <summary>
		/// QIModulesModule hides itself when the current function is sole and its pane is not
		/// ContentPane.
		/// </summary>
		bool IsSole { get; }

		string Text { get; }

		/// <summary>
		/// One overload takes no argument and the other takes a given user.
		/// </summary>
		bool IsAccessible();

		bool IsAccessible(IUser user);

		#endregion Members
	}
}

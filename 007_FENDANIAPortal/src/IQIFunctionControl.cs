namespace FENDANIA.Portal
{
	/// <summary>
	///	Represents a control that is bound to a function.
	/// </summary>
	public interface IQIFunctionControl
	{
		/// <summary>
		/// Binds the control to the function it renders.
		/// </summary>
		void SetQIFunction(IQIFunction function);
	}
}

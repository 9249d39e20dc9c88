using System;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Entity for UIText.
	/// </summary>
	public class UIText : EntityBase, IUIText
	{
		#region object members
		public static string[] EntityProperties
		{
			get
			{
				return new string[] {
									 "PortalID",
									 "Language",
									 "Text",
									};
			}
		}
		#endregion // object members

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="UIText"/> class.
		/// </summary>
		public UIText()
		{
			initialize();
		}
		
		/// <summary>
		/// Initializes all required information
		/// </summary>
		private void initialize()
		{
			propertiesList.AddRange(EntityProperties);
			
		}
		#endregion // constructors
		
		#region Entity Specific
		private readonly Guid _objectUID = new Guid("{7F2E210D-56A4-49c8-B12E-54DC5A76007B}");

		/// <summary>
		/// UID of this entity type.
		/// </summary>
		public override Guid ObjectUID
		{
			get { return _objectUID; }
		}		

		private readonly UInt16 _objectMajorVersion = 1;

		/// <summary>
		/// Entity major version
		/// </summary>
		public override UInt16 ObjectMajorVersion
		{
			get { return _objectMajorVersion; }
		}		

		private readonly UInt16 _objectMinorVersion = 0;

		/// <summary>
		/// Entity minor version
		/// </summary>
		public override UInt16 ObjectMinorVersion
		{
			get { return _objectMinorVersion; }
		}		
		
		public string PortalID {get {return GetPropertyWithNoCheck<string>("PortalID");}}
		
		public string Language {get {return GetPropertyWithNoCheck<string>("Language");}}
		
		public string Text {get {return GetPropertyWithNoCheck<string>("Text");}}
		
		#endregion // Entity Specific

		#region Methods
		/// <summary>
		/// Returns whether this object equals to the provided one.
		/// This is valid when both objects are the same entity type, and have the same
		/// internal id.
		/// </summary>
		/// <param name="entity">The second entity to compare to.</param>
		/// <returns>Whether both objects are equal.</returns>
		public override bool Equals(IEntity entity)
		{
			return base.InternalIDEquals(entity);
		}

		/// <summary>
		/// Clone the current instance to a new object, with the same data.
		/// </summary>
		/// <returns>A new instance of this object, with same data.</returns>
		public override object Clone()
		{
			UIText clone = new UIText();
			CloneTo(clone);
			return clone;
		}
		#endregion //Methods
	}
}


/*
 * A country entity with A2 and A3 codes, several name forms and a byte Default field.
 */
namespace FENDANIA.Portal
{	
	public interface IQICountry : IQIEntity
	{
		string CodeA2 { get; set; }
		string CodeA3 { get; set; }
		string ISOName { get; set; }
		string ShortName { get; set; }
		string FullName { get; set; }
		string UserName { get; set;}
		byte Default { get; set; }
	}
}

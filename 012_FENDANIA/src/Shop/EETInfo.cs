using System;

using Newtonsoft.Json;
using System.IO;

namespace FENDANIA.Shop
{
	/// <summary>
	/// Class representing EET data which are printed on the receipt.
	/// </summary>
	public class EETInfo
	{
		#region Constructor
		/// <summary>
		/// (Should not be used) Default constructor. Instance properties are expected to be set after construction.
		/// </summary>
		public EETInfo()
		{
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="fik">EET FIK</param>
		/// <param name="bkp">EET BKP</param>
		/// <param name="pkp">EET PKP - base64 format</param>
		public EETInfo(string fik, string bkp, string pkp)
		{
			Fik = fik;
			Bkp = bkp;
			Pkp = pkp;
		}
		#endregion

		#region Properties
		/// <summary>
		/// EET FIK
		/// </summary>
		[JsonProperty("fik")]
		public string Fik { get; set; }

		/// <summary>
		/// EET BKP
		/// </summary>
		[JsonProperty("bkp")]
		public string Bkp { get; set; }

		/// <summary>
		/// EET PKP - base64 format
		/// </summary>
		[JsonProperty("pkp")]
		public string Pkp { get; set; }
		#endregion

		#region Public methods
		/// <summary>
		/// Serializes the values in the instance to JSON representation
		/// </summary>
		/// <returns>JSON serialized values</returns>
		public string Serialize()
		{
			return Serialize(this);
		}

		/// <summary>
		/// Serializes the values in the instance to JSON representation
		/// </summary>
		/// <param name="eetInfo">EETInfo instance</param>
		/// <returns>JSON serialized values</returns>
		public static string Serialize(EETInfo eetInfo)
		{
			string result;

			var serializer = new JsonSerializer();
			// Null properties are left out, so a receipt without one of the codes gives a shorter
			// JSON string, not one with a null value.
			serializer.NullValueHandling = NullValueHandling.Ignore; // Serialize only non-null values

			using (StringWriter sw = new StringWriter())
			{
				using (JsonTextWriter jw = new JsonTextWriter(sw))
				{
					// Property names are written without quotes, for example {fik:"x"}; Json.NET
					// reads this back, but strict JSON parsers reject it.
					jw.QuoteName = false;
					serializer.Serialize(jw, eetInfo);
				}
				result = sw.ToString();
			}
			return result;
		}

		/// <summary>
		/// Deserializes the JSON serialized property values in the JSON representation to a new instance of EETInfo.
		/// </summary>
		/// <param name="serializedEETInfo">JSON serialized EETInfo instance</param>
		/// <returns>EETInfo instance with deserialized property values</returns>
		public static EETInfo Deserialize(string serializedEETInfo)
		{
			var serializer = new JsonSerializer();
			serializer.NullValueHandling = NullValueHandling.Ignore;

			// These readers are never disposed; they hold only the string in memory.
			StringReader stringReader = new StringReader(serializedEETInfo);
			JsonReader jsonReader = new JsonTextReader(stringReader);

			// A null or empty input gives a null result instead of an instance, so callers must
			// check for null.
			EETInfo deserializedEETInfo = serializer.Deserialize<EETInfo>(jsonReader);
			return deserializedEETInfo;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="EETInfo"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="EETInfo"/>.</returns>
		public override string ToString()
		{
			return String.Format("EETInfo [fik={0}, bkp={1}, pkp={2}]", Fik, Bkp, Pkp);
		}
		#endregion
	}
}

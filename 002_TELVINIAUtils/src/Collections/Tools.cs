using System;
using System.Collections;
using System.Collections.Generic;

namespace TELVINIA.Utils.Collections
{
	/// <summary>
	/// Helpers for arrays and collections.
	/// </summary>
	public static class Tools
	{
		/// <summary>
		/// True for a null array or one without elements.
		/// </summary>
		public static bool IsNullOrEmpty(this Array array)
		{
			return array == null || array.Length == 0;
		}

		/// <summary>
		/// Compares the lengths of two arrays (a null one counts as empty): above 0 when the first is longer, 0 when
		/// they are as long, below 0 when it is shorter.
		/// </summary>
		public static int CompareSize(this Array first, Array second)
		{
			return (first == null ? 0 : first.Length).CompareTo(second == null ? 0 : second.Length);
		}

		/// <summary>
		/// True for a null collection or one without items.
		/// </summary>
		public static bool IsNullOrEmpty(ICollection collection)
		{
			return collection == null || collection.Count == 0;
		}

		/// <summary>
		/// Joins two arrays into a new one: the items of the first followed by those of the second.
		/// The result has the element type of the first array (of the second when the first is null);
		/// when one array is null, a copy of the other is returned.
		/// </summary>
		public static Array JoinArrays(Array first, Array second)
		{
			if (first == null && second == null) return null;
			Type elementType = (first ?? second).GetType().GetElementType();
			int firstLength = first == null ? 0 : first.Length;
			int secondLength = second == null ? 0 : second.Length;
			Array result = Array.CreateInstance(elementType, firstLength + secondLength);
			if (firstLength > 0) Array.Copy(first, 0, result, 0, firstLength);
			if (secondLength > 0) Array.Copy(second, 0, result, firstLength, secondLength);
			return result;
		}

		/// <summary>
		/// Copies the list into a new array; null gives null.
		/// </summary>
		public static T[] ListToArray<T>(ICollection<T> list)
		{
			if (list == null) return null;
			T[] result = new T[list.Count];
			list.CopyTo(result, 0);
			return result;
		}

		/// <summary>
		/// Merges two string arrays: the strings of the first followed by those of the second that
		/// are not already in the result (case-sensitive). A null array counts as empty.
		/// </summary>
		public static string[] MergeStringArrays(string[] first, string[] second)
		{
			List<string> result = new List<string>();
			foreach (string[] arr in new string[][] { first, second })
			{
				if (arr == null) continue;
				foreach (string s in arr)
				{
					if (!result.Contains(s)) result.Add(s);
				}
			}
			return result.ToArray();
		}
	}
}
